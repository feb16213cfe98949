/*
 * Shows one lap's label and time. SetData relabels and activates the object only when the lap
 * number changes, and returns true then. ResetState hides it and sets the lap to -1, so the next
 * lap counts as new.
 */
using TMPro;
using UnityEngine;

public class RaceLapText : MonoBehaviour {
    public TMP_Text LabelText;
    public TMP_Text TimeText;

    private int lapNumber = -1;
    private float lapTime;

    public void ResetState() {
        gameObject.SetActive(false);
        lapTime = 0;
        lapNumber = -1;
    }

    public bool SetData(int lap, float time) {
        var newLap = false;
        if (lapNumber != lap) {
            gameObject.SetActive(true);
            lapNumber = lap;
            SetLap(lap);
            newLap = true;
        }

        SetTime(time);
        return newLap;
    }

    public void SetLap(int lap) {
        lapNumber = lap;
        // Pads the lap to two digits: lap 7 reads "L07" and lap 12 reads "L12".
        if (lap < 10) LabelText.SetText("L0{0:0}", lap);
        else LabelText.SetText("L{0:0}", lap);
    }

    public void SetTime(float time) {
        lapTime = time;
        TimeText.SetText("{0:2}s", time);
    }
}
