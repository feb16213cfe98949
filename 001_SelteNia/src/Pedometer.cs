/*
 * Shows race stats for a pedestrian target: photos, good photos, near misses, cash bonus, race
 * time and lap. OnRaceStart reads the lap count and resets the time. FixedUpdate advances the time
 * and refreshes the texts every 0.05 s, and lock/unlock control messages pause and resume it.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using SelteNia;

public class Pedometer : MonoBehaviour
{
    bool paused;
    public float TotalRaceTime;
    public TMP_Text LapNumberText;
    public TMP_Text RaceTimeText;
    public TMP_Text CloseCallsText;
    public TMP_Text PhotosText;
    public TMP_Text GoodPhotosText;
    public TMP_Text EarnedCashText;

    public Pedestrian Target;
    int numlaps;
    /// <summary>
    /// Starts at 0, so the first FixedUpdate refreshes the texts at once.
    /// </summary>
    private float timeTillUpdate;

    void Start()
    {
        if (Target != null)
        {
            UpdateTexts(null);
        }
        // TMP's {0:2} prints the float with two decimals.
        RaceTimeText.SetText("{0:2}s", 0f);
        LapNumberText.SetText("<b>1</b> / {0:0}", numlaps);
    }

    void Pause()
    {
        paused = true;
    }

    void Resume()
    {
        paused = false;
    }

    void FixedUpdate()
    {
        float deltaTime = Time.fixedDeltaTime;
        if (paused || Target == null)
        {
            return;
        }

        var wc = RaceTracker.Instance.WinnerCheckpoints;
        if (wc == null)
        {
            return;
        }
        // On lap 1 the time follows the checkpoint's lap time. After that, fixed steps are added,
        // so the count continues from where lap 1 ended.
        if (wc.CurrentLap == 1)
        {
            TotalRaceTime = wc.currentLapTime;
        }
        else
        {
            TotalRaceTime += deltaTime;
        }

        timeTillUpdate -= deltaTime;
        if (timeTillUpdate <= 0f)
        {
            UpdateTexts(wc);
            timeTillUpdate = 0.05f;
        }
    }

    void UpdateTexts(Checkpoints wc)
    {
        PhotosText.SetText(Target.PhotosTaken.ToString());
        GoodPhotosText.SetText(Target.GoodPhotosTaken.ToString());
        CloseCallsText.SetText(Target.NearMisses.ToString());
        EarnedCashText.SetText("${0}", Target.PhotosCashBonus);
        RaceTimeText.SetText("{0:2}s", TotalRaceTime);
        // Single-lap races keep the lap line set in Start.
        if (wc != null && numlaps > 1)
        {
            LapNumberText.SetText("<b>{0:0}</b> / {1:0}", wc.CurrentLap, numlaps);
        }
    }

    public void OnRaceStart()
    {
        // Never below one lap, even if the setting is 0 or negative.
        numlaps = Mathf.Max(1, GameRuntime.GetInt(Const.RaceLengthInLaps));
        if (Target == null)
        {
            Debug.LogWarning("Target is null on race start!");
            return;
        }
        TotalRaceTime = 0f;
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_race_start", OnRaceStart);
        Msg.Subscribe("msg.on_lock_controls", Pause);
        Msg.Subscribe("msg.on_unlock_controls", Resume);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_race_start", OnRaceStart);
        Msg.Unsubscribe("msg.on_lock_controls", Pause);
        Msg.Unsubscribe("msg.on_unlock_controls", Resume);
    }
}
