/*
 * Tracks one target car's drift, jump and pedestrian-kill stats and its best lap time, and keeps
 * the race HUD texts (position, lap, lap percent, race time, best lap, drift stats) up to date for
 * the player's car. The Target setter links a car, and OnRaceStart then caches that car's
 * checkpoints and physics. Update adds up drift time every frame and refreshes the texts on a
 * timer. FinishCrossed updates the best lap. Messages subscribed in OnEnable feed track exits and
 * entries, kills, jumps, pause and resume.
 */
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Driftometer : MonoBehaviour
{
    public TMP_Text PositionText;
    public GameObject PosContainer;
    bool paused = false;
    bool isDrifting;
    bool isOutOfBounds;
    int driftCount;
    public int DriftCount { get { return driftCount; } }
    int jumpCount;
    public int JumpCount { get { return jumpCount; } }
    int jumpMaxDistance;
    public int JumpMaxDistance { get { return jumpMaxDistance; } }
    bool isTrackOpen;
    public float PreviousLapTime;
    float bestLapTime;
    /// <summary>
    /// Only a best time above 3 seconds counts as recorded.
    /// </summary>
    public bool HasBestLapTime { get { return bestLapTime > 3.0f; } }
    /// <summary>
    /// While no best lap is stored (0), this falls back to the running lap time, so it needs
    /// CarCheckpoints to be set.
    /// </summary>
    public float BestLapTime { get { return bestLapTime > 0 ? bestLapTime : CarCheckpoints.currentLapTime; } }
    float prevBestLapTime;
    public bool IsTrainingMode;
    float longestDrift;
    public float LongestDrift { get { return longestDrift; } }
    float currentDrift = 0.0f;
    float lastDrift = 0.0f;
    /// <summary>
    /// Set on closed tracks in OnRaceStart so that FinishCrossed ignores the first finish-line
    /// crossing.
    /// </summary>
    bool skipFirstFinishCross;
    bool updatePosition = true;
    int numlaps;
    int pedsFragged;
    public int Kills { get { return pedsFragged; } }

    [SerializeField]
    public GameObject BestLapContainer;
    public TMP_Text LapNumberText;
    public TMP_Text LapPercentText;
    public TMP_Text RaceTimeText;
    public Slider RaceTimeLeftSlider;
    public RaceLapText[] LapTexts;
    const int MaxLapContainers = 5;
    public TMP_Text BestLapText;
    public TMP_Text LongestDriftText;
    public TMP_Text DriftCountText;

    SelteNia.Checkpoints CarCheckpoints;
    SelteNia.CarPhysics CarPhysics;

    bool hasTarget;
    bool isPlayer;
    bool hasCheckpoints;
    SelteNia.Car target;
    public SelteNia.Car Target
    {
        get { return target; }
        // The car must not be null, because the setter writes back into its Driftometer field.
        // isPlayer is true for the player's car and for any car in a time-attack session, and it
        // gates text refreshes, achievements and HUD messages.
        set
        {
            target = value;
            hasTarget = true;
            value.Driftometer = this;
            isPlayer = value.IsPlayer || GameRuntime.GetBool(Const.GAMESTATE_TIME_ATTACK);
        }
    }

    public void SetRaceMode(RaceMode.RaceModeType type)
    {
        // Car battle hides the lap and best-lap widgets, and every other mode hides the time-left
        // slider.
        if (type == RaceMode.RaceModeType.CarBattle)
        {
            BestLapText.gameObject.SetActive(false);
            BestLapContainer.SetActive(false);
            LapNumberText.transform.parent.gameObject.SetActive(false);
            LapPercentText.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            RaceTimeLeftSlider.gameObject.SetActive(false);
        }
    }
    public void SetTestDrive(bool isCarEditor)
    {

        if (isCarEditor)
        {
            // hide some elements
            LapNumberText.gameObject.SetActive(false);
            LapPercentText.gameObject.SetActive(false);
            RaceTimeText.gameObject.SetActive(false);
            LongestDriftText.gameObject.SetActive(false);
        }
    }
    void SetNumLaps()
    {
        // A lap setting of 0 or below is clamped to 1, and the lap counter is only written on
        // closed tracks.
        numlaps = Mathf.Max(1, GameRuntime.GetInt(Const.GAMESTATE_LAPS));
        if (!isTrackOpen)
        {
            LapNumberText.SetText("<b>-</b> / {0:0}", numlaps);
        }
        LapPercentText.SetText("<b>0%");
    }
    void Start()
    {
        // BestLapContainer being assigned is the sign that the full race HUD is wired. Free drive
        // then disables the whole object.
        if (BestLapContainer)
        {
            BestLapContainer.SetActive(false);
            RaceTimeText.SetText("{0:2}s", 0f);
            SetNumLaps();
            for (int i = 0; i < LapTexts.Length; i++)
            {
                LapTexts[i].gameObject.SetActive(false);
            }
        }
        if (ConfigurationState.FreeDrive)
        {
            gameObject.SetActive(false);
        }
        if (!RaceMode.IsRace && DriftCountText != null)
        {
            DriftCountText.transform.gameObject.SetActive(false);
        }
        UpdateTexts();
    }
    void Pause()
    {
        paused = true;
    }
    void Resume()
    {
        paused = false;
    }
    /// <summary>
    /// Countdown in seconds until the next UpdateTexts call.
    /// </summary>
    float TimeToTextUpdate;
    void Update()
    {
        if (ConfigurationState.FreeDrive)
        {
            return;
        }
        float deltaTime = Time.deltaTime;

        // Text refresh runs before the pause and target checks, so the HUD keeps updating while
        // controls are locked. It refreshes once a second in training mode, otherwise every 0.05
        // s.
        if (isPlayer)
        {
            if (TimeToTextUpdate <= 0.0f)
            {
                UpdateTexts();
                if (IsTrainingMode)
                {
                    TimeToTextUpdate = 1.0f;
                }
                else
                {
                    TimeToTextUpdate = 0.05f;
                }
            }
            else
                TimeToTextUpdate -= deltaTime;
        }

        if (paused || !hasTarget)
            return;
        if (!hasCheckpoints)
        {
            // Latches true once OnRaceStart has assigned CarCheckpoints, and UpdateTexts also
            // waits on it. The frame on which it flips skips drift tracking.
            hasCheckpoints = CarCheckpoints != null;
            return;
        }
        if (CarCheckpoints.IsFinished)
            return;

        if (CarPhysics.IsDriftingForBonus)
        {
            // A new drift starts from zero only when the car is on track. Time keeps adding every
            // drifting frame, and past 3 seconds nitro is added at 0.5 per second.
            if (!isDrifting && !isOutOfBounds)
            {
                isDrifting = true;
                currentDrift = 0.0f;
            }

            currentDrift += deltaTime;

            if (currentDrift > 3.0f)
            {
                CarPhysics.AddNitro(0.5f * deltaTime);
            }
        }
        else
        {
            if (isDrifting && !isOutOfBounds)
            {
                // Only drifts longer than 1 second are counted. A drift ending at 1 second or less
                // keeps isDrifting set and currentDrift intact, so the next drift keeps adding to
                // the same value.
                if (currentDrift > 1.0f)
                {
                    isDrifting = false;
                    lastDrift = currentDrift;
                    driftCount++;

                    if (longestDrift < currentDrift)
                    {
                        longestDrift = currentDrift;

                        if (isPlayer && GameRuntime.GetBool(Const.GAMESTATE_NEWSTATS))
                        {
                            // Thresholds are checked against the new record on its own, so a 35 s
                            // drift unlocks both the 10 and 30 second achievements.
                            if (longestDrift >= 10.0f)
                            {
                                SteamStats.UnlockAchievement("ACH_DRIFT_10_SECONDS");
                            }
                            if (longestDrift >= 30.0f)
                            {
                                SteamStats.UnlockAchievement("ACH_DRIFT_30_SECONDS");
                            }
                            if (longestDrift >= 60.0f)
                            {
                                SteamStats.UnlockAchievement("ACH_DRIFT_60_SECONDS");
                            }
                        }

                        // Records of at least 3 s are announced as a HUD message with two decimals
                        // in invariant culture, e.g. 12.345 gives "12.35s".
                        if (longestDrift >= 3.0f && this.isPlayer)
                        {
                            Msg.Trigger("msg.on_hud_message", Target.gameObject, "Longest Drift", string.Format(CultureInfo.InvariantCulture, "{0:0.00}s", longestDrift));
                            if (Progression.ShouldShow(TutorialItemId.DRIFTING))
                            {
                                StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.DRIFTING, 1.0f, true));
                            }
                        }
                    }
                    currentDrift = 0.0f;
                }
            }
        }
    }

    /// <summary>
    /// Only runs for the player's car once checkpoints exist. Battle shows remaining time, and
    /// other modes show total race time.
    /// </summary>
    void UpdateTexts()
    {
        if (!isPlayer || !hasCheckpoints)
        {
            return;
        }
        if (ConfigurationState.FreeDrive)
        {
            return;
        }
        
        if (RaceMode.IsBattle)
        {
            float time = BattleTracker.TimeLeftSeconds;
            // Above a minute the time is split, e.g. 125 s gives 2 minutes and a 5-second
            // remainder.
            if (time > 60.0f)
            {
                RaceTimeText.SetText("{0}m {1}s", Mathf.FloorToInt(time / 60.0f), time % 60.0f);
            }
            else
            {
                RaceTimeText.SetText("{0}s", time);
            }

            RaceTimeLeftSlider.value = BattleTracker.TimeLeftPercent;
        }
        else
        {
            RaceTimeText.SetText("{0:2}s", CarCheckpoints.TotalRaceTime);
        }

        // Drift texts are left untouched until the first drift has been counted.
        if (driftCount > 0)
        {
            DriftCountText.SetText(driftCount.ToString());
            LongestDriftText.SetText("{0:2}s", longestDrift);
        }

        if (updatePosition)
            SetPositionText();

        if (RaceMode.IsBattle)
        {
            return;
        }
        int currentLap = CarCheckpoints.CurrentLap;
        // Before the first lap begins (lap 0 or less), placeholders are shown and the rest is
        // skipped.
        if (currentLap <= 0)
        {
            LapNumberText.SetText("<b>-</b> / {0:0}", numlaps);
            LapPercentText.SetText("<b>0%");
            return;
        }

        // Lap rows cycle through five containers, e.g. lap 6 gives (6-1)%5 = 0 and reuses the
        // first row.
        int id = (currentLap - 1) % MaxLapContainers;

        if (LapTexts[id].SetData(currentLap, CarCheckpoints.currentLapTime))
        {
            // The lap counter and percent reset are written only when SetData returns true.
            if (!isTrackOpen && currentLap > 0)
            {
                LapNumberText.SetText("<b>{0:0}</b> / {1:0}", currentLap, numlaps);
                LapPercentText.SetText("<b>0%");
            }
        }

        // DistanceCovered is scaled to a percentage, e.g. 0.42 shows as 42%.
        float crossed = CarCheckpoints.DistanceCovered * 100.0f;

        if (CarCheckpoints.IsFinished)
        {
            LapPercentText.SetText("<b>100%");
        }
        else if (currentLap > 0)
        {
            LapPercentText.SetText("<b>{0:0}%</b>", crossed);
        }

        // Time attack shows the stored best only when it exceeds 1 s. Other modes update from lap
        // 2 onward, and only when the value changed since the last write, as cached in
        // prevBestLapTime.
        if (GameRuntime.GetBool(Const.GAMESTATE_TIME_ATTACK))
        {
            if (bestLapTime > 1.0f)
            {
                BestLapText.SetText("{0:2}s", bestLapTime);
                BestLapContainer.SetActive(true);
            }
            else
            {
                BestLapContainer.SetActive(false);
            }
        }
        else
        {
            if (CarCheckpoints.CurrentLap > 1 && BestLapTime != prevBestLapTime)
            {
                prevBestLapTime = BestLapTime;
                BestLapText.SetText("{0:2}s", BestLapTime);
                BestLapContainer.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Leaving the track cancels a drift in progress and, through isOutOfBounds, stops a new one
    /// from starting until ResumeDrift runs for the same car.
    /// </summary>
    void KillDrift(GameObject car)
    {
        if (!hasTarget)
        {
            return;
        }
        if (car == Target.gameObject)
        {
            isOutOfBounds = true;
            if (isDrifting)
            {
                isDrifting = false;
                currentDrift = 0.0f;
            }
        }
    }

    void ResumeDrift(GameObject car)
    {
        if (!hasTarget)
        {
            return;
        }
        if (car == Target.gameObject)
        {
            isOutOfBounds = false;
        }
    }

    /// <summary>
    /// Counts kills only when the reported car is the target.
    /// </summary>
    void PedFragged(GameObject ped, GameObject car)
    {
        if (!hasTarget)
        {
            return;
        }
        if (car == Target.gameObject)
        {
            pedsFragged++;
        }
    }

    /// <summary>
    /// curPosition is the animated on-screen value that moves toward wantPosition, and position is
    /// the integer last written to the text.
    /// </summary>
    float wantPosition;
    float curPosition = 1;
    int position;
    int carsInGame;

    void SetPositionText()
    {
        // CurrentPosition is zero-based, so 1 is added for display.
        wantPosition = CarCheckpoints.CurrentPosition + 1;

        if (Mathf.Abs(curPosition - wantPosition) > 0.1f)
        {
            // Steps at most 0.4 per call and stops within 0.1 of the target. The ±0.2 offsets
            // rewrite the text as the animated value nears an integer: going from 1 to 3, the text
            // becomes 1, 2 and 3 at 1.4, 1.8 and 2.6.
            curPosition = Mathf.MoveTowards(curPosition, wantPosition, 0.39999998f);
            if (Mathf.RoundToInt(curPosition + 0.2f) > position ||
                Mathf.RoundToInt(curPosition - 0.2f) < position)
            {
                position = Mathf.RoundToInt(curPosition);
                PositionText.SetText("<b>{0:0}</b> / {1:0}", position, carsInGame);
            }
        }
    }

    /// <summary>
    /// Handled through the race-start message. Position display is turned off for time attack,
    /// battle and infinite-nitro sessions. A track whose path is not closed counts as open and
    /// hides the lap counter.
    /// </summary>
    public void OnRaceStart()
    {
        carsInGame = SelteNia.Car.CarsInGame.Count;
        if (RaceMode.IsTimeAttack || RaceMode.IsBattle || GameRuntime.GetBool(Const.GAMESTATE_INFINITE_NITROS))
        {
            updatePosition = false;
            if (isPlayer)
            {
                PosContainer.SetActive(false);
            }
        }
        isTrackOpen = !Track.Current.pc.path.IsClosed;
        if (isPlayer)
        {
            LapNumberText.transform.parent.gameObject.SetActive(!RaceMode.IsBattle && !isTrackOpen);
            DriftCountText.transform.parent.gameObject.SetActive(RaceMode.IsRace && !GameRuntime.GetBool(Const.GAMESTATE_INFINITE_NITROS));
        }

        numlaps = Mathf.Max(1, GameRuntime.GetInt(Const.GAMESTATE_LAPS));

        // Without a target this returns early and leaves CarCheckpoints null, so Update never gets
        // past the hasCheckpoints check.
        if (!hasTarget)
        {
            Debug.LogWarning("Target is null on race start!");
            return;
        }
        CarCheckpoints = Target.Checkpoints;
        if (CarCheckpoints == null)
        {
            Debug.LogErrorFormat(Target.gameObject, "Car Checkpoints is null on target: {0}", Target.name);
        }
        CarPhysics = Target.CarPhysics;
        bestLapTime = 0;

        skipFirstFinishCross = !isTrackOpen;
    }

    /// <summary>
    /// In time attack this forces lap 1 and seeds the best lap with the track's lap record, shown
    /// only when that record exceeds 1 s. This path uses CarCheckpoints, so OnRaceStart must have
    /// run first.
    /// </summary>
    public void ResetTimes()
    {
        bestLapTime = 0;
        driftCount = 0;
        prevBestLapTime = 0;
        PreviousLapTime = 0;
        if (GameRuntime.GetBool(Const.GAMESTATE_TIME_ATTACK))
        {
            CarCheckpoints.CurrentLap = 1;
            bestLapTime = Track.Current.Data.InitialLapRecord;
            if (bestLapTime > 1)
            {
                BestLapContainer.SetActive(true);
                BestLapText.SetText("{0:2}s", bestLapTime);
            }
            else
            {
                BestLapContainer.SetActive(false);
            }
        }
        currentDrift = 0;
        isDrifting = false;
        isOutOfBounds = false;
        for (int i = 0; i < MaxLapContainers; i++)
        {
            LapTexts[i].ResetState();
        }
    }

    /// <summary>
    /// On closed tracks the first crossing only clears the skip flag. After that, a lap replaces
    /// the best time if none is stored, or if it is faster and ReachedMiddle is set: a best of 62.0
    /// with a 58.5 lap and the middle reached gives 58.5. PreviousLapTime is taken after the texts
    /// refresh.
    /// </summary>
    public void FinishCrossed()
    {
        if (skipFirstFinishCross)
        {
            skipFirstFinishCross = false;
            return;
        }
        Debug.LogFormat("Finish crossed, will determine best lap time: BLT: {0}, CLT: {1}, RM: {2}", bestLapTime, CarCheckpoints.currentLapTime, CarCheckpoints.ReachedMiddle);
        if (bestLapTime == 0 || (CarCheckpoints.currentLapTime < bestLapTime && CarCheckpoints.ReachedMiddle))
        {
            bestLapTime = CarCheckpoints.currentLapTime;
        }
        UpdateTexts();
        PreviousLapTime = CarCheckpoints.currentLapTime;
    }

    /// <summary>
    /// Counts jumps of the target car and keeps the longest reported distance.
    /// </summary>
    void CarJumped(GameObject go, int distance)
    {
        if (!hasTarget)
        {
            return;
        }
        if (go == Target.gameObject)
        {
            jumpCount += 1;
            jumpMaxDistance = Mathf.Max(jumpMaxDistance, distance);
        }
    }

    void OnEnable()
    {
        // Each subscription here is matched by an Unsubscribe in OnDisable with the same handler.
        Msg.Subscribe("msg.on_car_leave_track", KillDrift);
        Msg.Subscribe("msg.on_car_enter_track", ResumeDrift);
        Msg.Subscribe("msg.on_ped_frag", PedFragged);
        Msg.Subscribe("msg.on_race_start", OnRaceStart);
        Msg.Subscribe("msg.on_lock_controls", Pause);
        Msg.Subscribe("msg.on_unlock_controls", Resume);
        Msg.Subscribe("msg.on_car_jumped", CarJumped);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_car_leave_track", KillDrift);
        Msg.Unsubscribe("msg.on_car_enter_track", ResumeDrift);
        Msg.Unsubscribe("msg.on_ped_frag", PedFragged);
        Msg.Unsubscribe("msg.on_race_start", OnRaceStart);
        Msg.Unsubscribe("msg.on_lock_controls", Pause);
        Msg.Unsubscribe("msg.on_unlock_controls", Resume);
        Msg.Unsubscribe("msg.on_car_jumped", CarJumped);
    }
}
