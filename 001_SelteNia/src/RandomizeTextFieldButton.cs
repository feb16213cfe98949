/*
 * On click, fills a text field with a random racer, team or track name. It checks IsRacerName
 * before IsTeamName and otherwise uses a track name. With RandomizeOnStart, it polls every 0.02 s
 * of real time until RandomText is ready and then fills the field once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RandomizeTextFieldButton : MonoBehaviour
{
    public bool RandomizeOnStart;
    public bool IsRacerName;
    public bool IsRacerMale;
    public bool IsTeamName;
    public TMP_InputField Target;
    void Awake()
    {
        var btn = GetComponent<Button>();
        btn.onClick.AddListener(Act);

        if (RandomizeOnStart)
        {
            StartCoroutine(DoRandomizeOnStart());
        }
    }

    System.Collections.IEnumerator DoRandomizeOnStart()
    {
        while (!RandomText.IsReady)
        {
            yield return new WaitForSecondsRealtime(0.02f);
        }
        Act();
    }

    public void Act()
    {
        if (IsRacerName)
        {
            Target.text = RandomText.FullName(IsRacerMale);
        }
        else if (IsTeamName)
        {
            Target.text = RandomText.TeamName();
        }
        else
        {
            Target.text = RandomText.TrackName();
        }
    }

}
