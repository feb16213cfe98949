/*
 * Keeps one racer's campaign profile: identity, cash, XP and level, owned and wrecked cars, and a
 * fixed array of per-stage results from which points, kills, drifts, positions and race counts are
 * summed. Stage results are read through GetResult, which returns a fresh, unsaved object for
 * empty or unfinished slots, so callers must write changes back with SetResult. GiveXP and
 * GiveCash change progression and also raise stat messages for human racers. AI racers get
 * randomized profiles and a nested purchase strategy that the AI buying code reads when choosing
 * cars and upgrades.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteNia;
using UnityEngine;

[Serializable]
public class Racer : IPerson
{
    /// <summary>
    /// Per-racer settings for AI buying: the chance to take an upgrade at each upgrade level, the
    /// fraction of a car's price at which saving for it starts, and the cash reserves to keep.
    /// </summary>
    [Serializable]
    public class AIPurchaseStrategy
    {
        public float   UpgradeL1Chance;
        public float   UpgradeL2Chance;
        public float   UpgradeL3Chance;

        public float   SaveForBetterCarThreshold;

        public int     MinimumSpareCash;
        public int     MinimumSpareCashForUpgrade;
        public int     MaxUpgradesOnCarBeforeMinimumSpareCash;

        /// <summary>
        /// Each read builds a new strategy. The float ranges include both ends, but the int ranges
        /// exclude the upper end, so MinimumSpareCash falls in 2000..4999 and
        /// MaxUpgradesOnCarBeforeMinimumSpareCash in 3..9.
        /// </summary>
        public static AIPurchaseStrategy Randomize
        {
            get
            {
                AIPurchaseStrategy ret = new AIPurchaseStrategy();

                ret.UpgradeL1Chance                 = UnityEngine.Random.Range(0.7f, 1f);
                ret.UpgradeL2Chance                 = UnityEngine.Random.Range(0.6f, 0.9f);
                ret.UpgradeL3Chance                 = UnityEngine.Random.Range(0.5f, 0.8f);

                ret.SaveForBetterCarThreshold       = UnityEngine.Random.Range(0.8f, 0.99f);

                ret.MinimumSpareCash                = UnityEngine.Random.Range(2000, 5000);
                ret.MinimumSpareCashForUpgrade      = UnityEngine.Random.Range(2000, 7000);
                ret.MaxUpgradesOnCarBeforeMinimumSpareCash = UnityEngine.Random.Range(3, 10);

                return ret;
            }
        }

        /// <summary>
        /// Maps a zero-based upgrade level to its chance: 0 gives UpgradeL1Chance and 2 gives
        /// UpgradeL3Chance. Any other level logs an error and returns 0, which a roll of
        /// Random.value &lt; chance can never pass.
        /// </summary>
        public float UpgradeChance(int level)
        {
            switch (level)
            {
                case 0:
                    return UpgradeL1Chance;
                case 1:
                    return UpgradeL2Chance;
                case 2:
                    return UpgradeL3Chance;
                default:
                    Debug.LogErrorFormat("Unknown upgrade level: {0}", level);
                    return 0;
            }
        }
    }


    public AIPurchaseStrategy PurchaseStrategy;

    [NonSerialized]
    static public Racer Selected;

    /// <summary>
    /// Pedestrians can have missions defined that they will request.
    /// </summary>
    [NonSerialized]
    public Mission Mission;

    /// <summary>
    /// Current racer
    /// </summary>
	static public Racer Player;

    /// <summary>
    /// Racer's vehicle
    /// </summary>
	public string               SelectedCarId;
	public string               Id;
    /// <summary>
    /// AI Competitors joining or interacting should have a unique or random name
    /// </summary>
	public string               Name;
	public string               Avatar;
	public bool                 IsDead;
	public bool                 IsAnnouncedDead;
	public bool                 IsHuman;
	public int                  PlayerNumber;
	public float                AiSkill;

	/// <summary>
	/// Private but serialized, so cash changes only through GiveCash, TakeCash and Buy, and
	/// UsableCash exposes it read-only.
	/// </summary>
	[SerializeField]
	int                         Cash;

    public float                GetVoicePitch()
    {
        return VoicePitch;
    }
    public float VoicePitch = 0.5f;


    /// <summary>
    /// Builds a new AI opponent on each read. Level, cash and XP are set only when a campaign and a
    /// player both exist; otherwise the opponent keeps level 1, no cash and no XP. In hardcore mode
    /// the level is the player's plus 1..4, otherwise plus 0..1. Cash is 12000..15999 per level, so
    /// a level 3 opponent gets 36000..47997.
    /// </summary>
    public static Racer RandomOpponent
    {
        get
        {
            Racer ret = new Racer();
            ret.IsHuman = false;
            ret.Avatar = "_GvmtAnonRacer";
            ret.AiSkill = UnityEngine.Random.Range(0f, 1f);
            ret.VoicePitch = UnityEngine.Random.Range(0f, 1f);
            // The same random pitch picks the argument to FullName and later sets the curse
            // probability and harshness.
            ret.Name = RandomText.FullName( ret.VoicePitch >= .5f);

            if (Campaign.Current != null && Player != null)
            {
                if (Campaign.Current.IsHardcore)
                {
                    ret.Level = Player.Level + UnityEngine.Random.Range(1, 5);
                    ret.GiveCash(UnityEngine.Random.Range(12000, 16000) * ret.Level);
                }
                else
                {
                    ret.Level = Player.Level + UnityEngine.Random.Range(0, 2);
                    ret.GiveCash(UnityEngine.Random.Range(12000, 16000) * ret.Level);
                }
                // XP starts at the current level's threshold plus 10..49.
                ret.XP = ret.XPCurLevel + UnityEngine.Random.Range(10, 50);
            }
            return ret;
        }
    }

    public List<OwnedCar>  OwnedCars = new List<OwnedCar>();
    public List<string>    WreckedCarIds = new List<string>();


    public int                   Level = 1;

    /// <summary>
    /// A complete list of all levels that can be driven having that specific index.
    /// </summary>
    [SerializeField]
    StageResult[]               StageResults = new StageResult[35];

    public int                  XP;
    [NonSerialized]
    public bool                 IsPedestrianForNextRace;
    [NonSerialized]
    public bool                 IsPedestrian;
    public OwnedCar             QuickRaceCar;
    /// <summary>
    /// LevelTitle indexes this by Level / 5, so each title covers five levels.
    /// </summary>
    static readonly private string[]     LevelTitles = {
        "Rookie",
        "Semi Pro",
        "Professional",
        "Veteran",
        "Master",
        "Grand Master",
        "Legend",
        "Epic"
    };

    /// <summary>
    /// Each new racer gets a fresh GUID string as Id, which Equals and GetHashCode use as identity.
    /// </summary>
    public Racer()
    {
        Id = System.Guid.NewGuid().ToString();
    }

    public string   GetName()
    {
        return this.Name;
    }

    public string RandomShortInsult(int amountOfTargets)
    {
        return RandomText.RandomShortInsult( amountOfTargets == 1, GetCurseProbability(), GetCurseHarshness());
    }

    public bool IsAlive
    {
        get
        {
            return !IsDead;
        }
    }

    public int UsableCash
    {
        get
        {
            return Cash;
        }
    }

    public string GetAvatar()
    {
        return this.Avatar;
    }

    /// <summary>
    /// An avatar id ending in "F" gives "Miss" here and "she" in HeOrShe; any other id gives "Mr."
    /// and "he". A null Avatar throws.
    /// </summary>
    public string GetGenderPrefix()
    {
        return Avatar.EndsWith("F") ? "Miss" : "Mr.";
    }

    public string GetFormalTitle()
    {
        return this.LevelTitle + " Racer";
    }

    public string GetInformalTitle()
    {
        // Any owned car makes the informal title "Racer"; wrecked cars no longer count once
        // RemoveCar has taken them out.
        return OwnedCars.Count > 0 ? "Racer" : "Pedestrian";
    }

    public string HeOrShe()
    {
        return Avatar.EndsWith("F") ? "she" : "he";
    }

    /// <summary>
    /// The id goes into WreckedCarIds even when the car was not in OwnedCars.
    /// </summary>
    public void RemoveCar(OwnedCar oc)
    {
        OwnedCars.Remove(oc);
        WreckedCarIds.Add(oc.Id);
    }

    public bool IsAI
    {
        get
        {
            return !IsHuman;
        }
    }

    public float AiSkillRange
    {
        get
        {
            return .05f;
        }
    }

    public int PointsCurrent
    {
        get
        {
            // Needs Campaign.Current to be set, and delegates to PointsForWeek for the current
            // week.
            return PointsForWeek(Campaign.Current.CurrentWeek);
        }
    }

    public int PointsTotal
    {
        get
        {
            // Only finished results count; empty slots are skipped. Kills, Drifts and Races use
            // the same filter.
            return StageResults.Where(r => r != null && r.IsFinished).Sum(r => r.Points);
        }
    }

    public int XPCurLevel
    {
        get
        {
            return XPForLevel(Level);
        }
    }

    public int XPNextLevel
    {
        get
        {
            return XPForLevel(Level + 1);
        }
    }

    public string LevelTitle
    {
        get
        {
            // Integer division: levels 1..4 give "Rookie" and 10..14 give "Professional". From
            // level 35 upward the index is clamped to the last title.
            var titleIndex = Level / 5;

            if (titleIndex >= LevelTitles.Length)
            {
                titleIndex = LevelTitles.Length - 1;
            }

            return LevelTitles[titleIndex];
        }
    }

    public int Kills
    {
        get
        {
            return StageResults.Where(r => r != null && r.IsFinished).Sum(r => r.Kills);
        }
    }

    public int Drifts
    {
        get
        {
            return StageResults.Where(r => r != null && r.IsFinished).Sum(r => r.Drifts);
        }
    }

    /// <summary>
    /// Builds a histogram of finishing positions over finished results. It starts with ten slots
    /// and grows when a position is 10 or more, so position 12 resizes it to 13 slots. A DNF result
    /// is counted in slot 0 and also in the slot for its Position.
    /// </summary>
    public int[] Positions
    {
        get
        {
            var ret = new int[10];
            for (int i = 0; i < StageResults.Length; i++)
            {
                var r = StageResults[i];
                if (r != null && r.IsFinished)
                {
                    if (r.DNF)
                    {
                        ret[0]++;
                    }

                    if (ret.Length <= r.Position)
                    {
                        Array.Resize(ref ret, r.Position + 1);
                    }

                    ret[r.Position]++;
                }
            }

            return ret;
        }
    }

    public int Victories
    {
        get
        {
            var positions = Positions;
            // Sums places 1 to 3. Positions always has at least ten slots, so these indices exist.
            return positions[1] + positions[2] + positions[3];
        }
    }

    public int Races
    {
        get
        {
            // Counts attempts rather than results, so one stage tried three times adds 3.
            return StageResults.Where(r => r != null && r.IsFinished).Sum(r => r.Attempts);
        }
    }

    public void ValidateOwnedCars()
    {
        // Loops over a copy so entries can be removed from OwnedCars inside the loop. Dropping
        // cars whose Car is null protects BestCar, which reads Car.SpeedIndex.
        foreach (var ownedCar in new List<OwnedCar>(OwnedCars))
        {
            if (ownedCar.Car == null)
            {
                Debug.LogWarningFormat("INTEGRITY: Removing owned car, since model no longer available: {0}: {1}", Name, ownedCar.Id);
                OwnedCars.Remove(ownedCar);
            }
        }
    }

    /// <summary>
    /// XP threshold for a level. Level 1 is fixed at 9; any other level gets 1.5 × (29 × (level −
    /// 1) + round(4 × round((level − 1)^2.2) / 3)), rounded. For level 2: val = 1, round(4/3) = 1,
    /// 29 + 1 = 30, and 1.5 × 30 = 45.
    /// </summary>
    int XPForLevel(int level)
    {
        if (level == 1)
        {
            return 9;
        }
        var val = Mathf.RoundToInt(Mathf.Pow(level - 1, 2.2f));
        return Mathf.RoundToInt(1.5f * (29 * (level - 1) + (Mathf.RoundToInt((4 * val) / 3f))));
    }

    public void GiveCash(int cash)
    {
        // The stat message and the millionaire check run before the cash is added, so the check
        // sees the balance from before this gift.
        if (IsHuman)
        {
            Msg.Trigger("msg.on_increment_stat", "STAT_CASH_EARNED", cash);

            if (UsableCash >= 1000000)
            {
                SteamStats.UnlockAchievement("ACH_MILLIONAIRE");
            }
        }

        Cash += cash;
    }

    /// <summary>
    /// Gives the player XP; on reaching the next level, the level goes up and XP starts over.
    /// </summary>
    /// <returns>How many levels the player gained from this XP injection</returns>
    public int GiveXP(int xp)
    {
        if (IsHuman)
        {
            Msg.Trigger("msg.on_increment_stat", "STAT_XP_GAINED", xp);
        }

        XP += xp;

        // The loop body always returns, so one call raises the level by at most one and resets XP
        // to 0, dropping any surplus. With Level 1, XP 40 and 10 gained, 50 ≥ XPForLevel(2) = 45,
        // so Level becomes 2, XP becomes 0 and the call returns 1.
        while (XP >= XPNextLevel)
        {
            Level++;
            XP = 0;
            if (IsHuman)
            {
                Msg.Trigger("msg.on_set_stat", "STAT_LEVEL_REACHED", Level);
            }
            return 1;
        }

        return 0;
    }

    public int ResurrectionCost
    {
        get
        {
            // The base cost is sqrt(Level) × 5000 + 5000, rounded up at the end. For humans in a
            // campaign it is scaled by a factor from 0.5 to 1.5 according to Difficulty, and
            // hardcore adds 5000. Level 4 gives 15000; at Difficulty 0.5 the factor is 1.0, and
            // hardcore raises the cost to 20000.
            float resurrectionCost = Mathf.Sqrt(Level) * 5000 + 5000;

            if (IsHuman && Campaign.Current != null)
            {
                resurrectionCost *= Mathf.Lerp(0.5f, 1.5f, Campaign.Current.Difficulty);
                if (Campaign.Current.IsHardcore)
                {
                    resurrectionCost += 5000;
                }
            }

            return Mathf.CeilToInt(resurrectionCost);
        }
    }

    /// <summary>
    /// Has no balance check, so cash can go negative; ConsiderBuyingSomeUpgrade checks
    /// affordability before calling it.
    /// </summary>
    public void TakeCash(int cash)
    {
        this.Cash -= cash;
    }

    public void ClearStageResults()
    {
        StageResults = new StageResult[35];
    }

    public void ClearStageResult(int week, int stage)
    {
        // GetResult is read first so that Attempts and IsFinished carry over from the stored
        // result, or from a fresh one when the slot is empty. All other details of the stage are
        // reset.
        var oldSr = GetResult(week, stage);

        var idx = CampaignStage.StageIndex(week, stage);
        ValidateIdx(idx);
        StageResults[idx] = new StageResult(week, stage);
        StageResults[idx].Attempts = oldSr.Attempts;
        StageResults[idx].IsFinished = oldSr.IsFinished;
    }

    private void ValidateIdx(int idx)
    {
        if (idx >= 0 && idx < StageResults.Length)
        {
            // validated
        }
    }

    /// <summary>
    /// Never returns null. An empty slot yields a new result for that week and stage, and an
    /// unfinished slot yields a new one that keeps only CarUpgradePerformed. Neither new object is
    /// stored, so edits to it are lost unless passed to SetResult. Only finished results come back
    /// as the stored instance.
    /// </summary>
    public StageResult GetResult(int week, int stage)
    {
        var idx = CampaignStage.StageIndex(week, stage);
        ValidateIdx(idx);
        var ret = StageResults[idx];
        if (ret == null)
        {
            ret = new StageResult(week, stage);
            return ret;
        }

        if (!ret.IsFinished)
        {
            // carry over
            var cc = ret.CarUpgradePerformed;
            ret = new StageResult(week, stage);
            ret.CarUpgradePerformed = cc;
            return ret;
        }
        return ret;
    }

    public StageResult GetResult(CampaignStage stage)
    {
        return GetResult(stage.WeekNumber, stage.StageNumber);
    }

    public int PointsForWeek(int week)
    {
        var ret = 0;
        // Adds up the points of the finished results for stages 1 to 5 of the week.
        for (int i = 0; i < 5; i++)
        {
            var sr = GetResult(week, i + 1);

            if (sr.IsFinished)
            {
                ret += sr.Points;
            }
        }

        return ret;
    }

    public void SetResult(StageResult sr)
    {
        // The slot comes from the result's own Week and StageNum, and whatever was there is
        // replaced.
        var idx = CampaignStage.StageIndex(sr.Week, sr.StageNum);
        ValidateIdx(idx);
        StageResults[idx] = sr;
    }

    public float[] StageTimesFor(int currentWeek)
    {
        // One time for each of stages 1..5, with −1 for any stage not yet finished.
        var ret = new float[] { -1, -1, -1, -1, -1 };
        for (int i = 0; i < 5; i++)
        {
            var sr = GetResult(currentWeek, i + 1);
            if (sr.IsFinished)
            {
                ret[i] = sr.TotalTime;
            }
        }

        return ret;
    }

    public SelteNia.OwnedCar CurrentCar
    {
        get
        {
            // Reading CurrentCar has a side effect: when no id is selected and a car is owned, the
            // fastest owned car becomes the selection. The result is null when no owned car has
            // the selected id.
            if (string.IsNullOrWhiteSpace(SelectedCarId) && OwnedCars.Count > 0)
            {
                SelectedCarId = BestCar.Id;
            }
            return OwnedCars.FirstOrDefault(oc => oc.Id == SelectedCarId);
        }
    }

    public OwnedCar BestCar
    {
        get
        {
            // Ranks by the car model's SpeedIndex; returns null when nothing is owned.
            return OwnedCars.OrderByDescending(c => c.Car.SpeedIndex).FirstOrDefault();
        }
    }

    public List<StageResult> GetLastResults(int amount, int endIndex)
    {
        var ret = new List<StageResult>();
        // Reads slots from max(0, endIndex − amount) up to endIndex − 1 and skips empty ones. For
        // example, amount 3 with endIndex 10 reads slots 7, 8 and 9 and may return fewer than
        // three results. An endIndex past the array length throws.
        for (int i = Mathf.Max(0, endIndex - amount); i < endIndex; i++)
        {
            var result = StageResults[i];
            if (result != null)
            {
                ret.Add(result);
            }
        }

        return ret;
    }

    public bool Owns(CarSO car)
    {
        // Ownership is matched by car id.
        return OwnedCars.Count(oc => oc.Id == car.Id) > 0;
    }

    public OwnedCar Owned(CarSO car)
    {
        return OwnedCars.FirstOrDefault(c => c.Id == car.Id);
    }

    public bool CanAfford(float cash)
    {
        return this.Cash >= cash;
    }

    /// <summary>
    /// Fails only when cash is short. For a human below the car's RequiredLevel, a warning is
    /// logged but the purchase still goes through. The stored car is a clone with new tuning, and
    /// it becomes the selected car.
    /// </summary>
    public bool Buy(CarSO car)
    {
        if (!CanAfford(car.Price))
        {
            return false;
        }

        if (!IsAI)
        {
            if (car.RequiredLevel > Level)
            {
                Debug.LogWarningFormat("Racer trying to buy car with level restriction: {0} {1}", Name, car.Model);
            }
        }

        var oc = new OwnedCar(car.Clone());
        oc.Tuning = new CarTuning();
        OwnedCars.Add(oc);
        this.Cash -= car.Price;
        SelectedCarId = car.Id;

        Msg.Trigger("msg.on_campaign_updated");

        return true;
    }

    public override bool Equals(object x)
    {
        // Two Racer objects with the same Id are equal, and GetHashCode hashes the same Id so the
        // two methods stay consistent.
        return x is Racer && ((Racer)x).Id == this.Id;
    }

    public override int GetHashCode()
    {
        return  string.IsNullOrWhiteSpace(this.Id) ? 0 : Id.GetHashCode() * 13;
    }

    public override string ToString()
    {
        return string.Format("Racer: [{0}, Level {1} / {2} XP, ${3}, Ped/4NR: {4}/{5}, {6}, Owned Cars: {7}, Mission: {8}]", Name, Level, XP, Cash, IsPedestrian, IsPedestrianForNextRace, CurrentCar, OwnedCars.Count, Mission);
    }

    public float GetCurseProbability()
    {
        // Both curse values scale with VoicePitch: a pitch of 0.5 gives probability 0.4 and
        // harshness 0.3.
        return this.VoicePitch * 0.8f;
    }

    public float GetCurseHarshness()
    {
        return this.VoicePitch * 0.6f;
    }
}
