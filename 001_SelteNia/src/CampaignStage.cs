/*
 * Holds one serializable campaign stage: its track, mode, laps, time limit, fees and attempt
 * count, with the static Current marking the stage being raced. Fees depend on the campaign's
 * difficulty and season, and StageIndex maps week and stage to a slot in the 35-stage table.
 */
using SelteNia;
using System;

[Serializable]
public class CampaignStage
{
    [NonSerialized]
    public static CampaignStage Current = null;

    public bool HasWeapons = false;
    public int WeekNumber;
    public int StageNumber;
    public string TrackName;
    public int TimeOfDay;
    public string EventDescription;
    public int Seed;
    public bool HasMission;
    public int Laps;
    public int Distance;
    public bool Exists;
    public bool IsCustom;
    public bool IsWorkshopItem;
    public bool IsClosed;

    public bool IsCashLotteryGiven = false;

    public bool IsBattle => Mode == RaceMode.RaceModeType.CarBattle;
    public int RegenerationCount;
    public RaceMode.RaceModeType Mode;

    public int TimeLimitSeconds;

    public int EntryFee;

    /// <summary>
    /// Integer division drops the seconds before FloorToInt: 45 gives "45s", 120 gives "2m", 150
    /// gives "2m 30s".
    /// </summary>
    public string TimeLimitHuman
    {
        get
        {
            if (TimeLimitSeconds < 60)
            {
                return string.Format("{0}s", TimeLimitSeconds);
            }
            else if (TimeLimitSeconds % 60 == 0)
            {
                return string.Format("{0}m", UnityEngine.Mathf.FloorToInt(TimeLimitSeconds / 60));
            }
            else
            {
                return string.Format("{0}m {1}s", UnityEngine.Mathf.FloorToInt(TimeLimitSeconds / 60), TimeLimitSeconds % 60);     
            }
        }
    }

    /// <summary>
    /// AI racers pay the base fee. Humans pay ceil(EntryFee + min(cash * 0.02 * difficulty *
    /// season, 3 * EntryFee)), which is at most four times the base: fee 100, cash 10000,
    /// difficulty 0.5, season 2 adds 200, for 300.
    /// </summary>
    public int EntryFeeDynamic(int racerCash, bool isAi)
    {
        if (isAi) return EntryFee;

        return UnityEngine.Mathf.CeilToInt(EntryFee + UnityEngine.Mathf.Min(racerCash * 0.02f * Campaign.Current.Difficulty * Campaign.Current.CurrentSeason, EntryFee * 3));
    }

    public int RetryFee(int racerCash, bool isAi)
    {
        if (isAi) return 0;
        // Twice the difficulty times the dynamic fee, floored: a 300 fee at difficulty 0.5 gives
        // 300, at 0.15 gives 90, at 1.0 gives 600.
        return UnityEngine.Mathf.FloorToInt(Campaign.Current.Difficulty * 2 * EntryFeeDynamic(racerCash, isAi));
    }

    public int CurrentFeeFor(Racer r)
    {
        if (Attempts == 0)
            return EntryFeeDynamic(r.UsableCash, r.IsAI);
        else
            return RetryFee(r.UsableCash, r.IsAI);
    }

    public int Attempts;
    public int Index => StageIndex(WeekNumber, StageNumber);

    /// <summary>
    /// Week 1 to 7 and stage 1 to 5 map to 0 to 34, for example week 2 stage 3 gives 7.
    /// Out-of-range input is only logged and the raw index is still returned, so callers must check
    /// bounds.
    /// </summary>
    public static int StageIndex(int week, int stage)
    {
        var idx = (week - 1) * 5 + (stage - 1);
        if (stage <= 0 || week <= 0 || stage > 5 || week > 7 || idx < 0 || idx >= 35)
        {
            UnityEngine.Debug.LogErrorFormat("Stage index for week {0} stage {1} is {2}", week, stage, idx);
        }
        return idx;
    }
}
