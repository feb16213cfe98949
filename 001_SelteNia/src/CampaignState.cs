/*
 * Keeps a serializable campaign save: racers, difficulty level, progress counters and a 35-slot
 * stage table indexed by CampaignStage.StageIndex. Read-only properties filter the racers and turn
 * DifficultyLevel into retry counts and a 0 to 1 difficulty. Other methods keep human player
 * numbers unique and compact, and compute the final XP and cash bonuses from a season ranking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteNia;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[Serializable]
public class CampaignState
{
    /// <summary>
    /// A save whose Version differs from this is reported invalid by IsValid.
    /// </summary>
    public const int CURRENT_VERSION = 5;

    public string Name;
    public bool IsGameOver;
    public bool IsWeekFinished;
    public bool IsSeasonFinished;
    public bool IsRacersSelected;
    public bool IsBattlAllowed;
    public bool IsRaceWeaponsAllowed = false;
    public bool IsMissionsAllowed = false;
    public bool IsLoreIntroductionMade = false;
    public bool IsSeasonIntroductionMade = false;

    public int TimesCarLost = 0;

    public Storyline Story;

    public CampaignPlan Plan;

    public int DifficultyLevel;

    public long CreatedAt;
    public long UpdatedAt;
    public bool IsCustomAllowed = false;
    public bool IsWorkshopAllowed = false;

    public int Version = 1;
    public int CurrentSeason = 1;
    public int CurrentWeek = 1;
    public int CurrentStage = 1;
    public bool IsValid => Version == CURRENT_VERSION;

    public List<string> UsedCustomTracks = new List<string>();

    public Racer[] Racers;

    public int RacerCount
    {
        get { return Racers == null ? 0 : Racers.Length; }
    }

    public int HumanRacerCount
    {
        get { return Racers == null ? 0 : Racers.Count(r => r.IsHuman); }
    }

    public List<Racer> HumanRacers
    {
        get { return Racers == null ? new List<Racer>() : Racers.Where(r => r.IsHuman).ToList(); }
    }

    public List<Racer> AliveHumanRacers
    {
        get { return Racers == null ? new List<Racer>() : Racers.Where(r => r.IsHuman && r.IsAlive).ToList(); }
    }

    public List<Racer> AliveRacers
    {
        get { return Racers == null ? new List<Racer>() : Racers.Where(r => r.IsAlive).ToList(); }
    }

    /// <summary>
    /// Levels 0 to 2 allow 3, 2 and 1 retries; any other level, hardcore included, allows none.
    /// </summary>
    public int MaxRetries
    {
        get
        {
            switch (DifficultyLevel)
            {
                case 0: return 3;
                case 1: return 2;
                case 2: return 1;
                default: return 0;
            }
        }
    }

    /// <summary>
    /// Any level above 2 counts as the hardest, 1.0, but IsHardcore holds only for level 3.
    /// </summary>
    public float Difficulty
    {
        get
        {
            switch (DifficultyLevel)
            {
                case 0: return 0.15f;
                case 1: return 0.5f;
                case 2: return 0.75f;
                default: return 1.00f;
            }
        }
    }

    public bool IsHardcore => DifficultyLevel == 3;

    [UnityEngine.SerializeField]
    private CampaignStage[] Stages = new CampaignStage[35];


    public int CurrentStageIndex
    {
        // Once the week is finished, the index points one past the current stage, so week 7 stage
        // 5 gives 35, beyond the table.
        get {
            var currentStage = CampaignStage.StageIndex(CurrentWeek, CurrentStage);
            if (IsWeekFinished) currentStage++;
            return currentStage;
        }
    }

    public List<Racer> RacersWithoutCars => AliveRacers.Where(r => r.CurrentCar == null).ToList();

    public bool IsNext(CampaignStage stage)
    {
        if (IsWeekFinished) return false;
        return CurrentWeek == stage.WeekNumber && CurrentStage == stage.StageNumber;
    }

    /// <summary>
    /// Resets every stage slot and each racer's stage results.
    /// </summary>
    public void ClearStages()
    {
        Stages = new CampaignStage[35];
        foreach (var r in Racers)
        {
            r.ClearStageResults();
        }
    }

    public List<string> TakenAvatars
    {
        get
        {
            // Returns null, not an empty list, when there are no racers.
            if (Racers == null || Racers.Length == 0) return null;
            return Racers.Select(r => r.Avatar).Distinct().ToList();
        }
    }

    public void AddStage(CampaignStage stage)
    {
        var idx = stage.Index;
        // An out-of-range stage is logged and dropped; otherwise it is marked as existing and
        // replaces whatever was in its slot.
        if (idx < 0 || idx > Stages.Length - 1)
        {
            Debug.LogErrorFormat("Trying to add stage: {0}/{1} failed: {2} out of bounds of {3}", stage.WeekNumber, stage.StageNumber, idx, Stages.Length);
            return;
        }

        stage.Exists = true;

        Stages[idx] = stage;
    }

    public CampaignStage GetStage(int week, int num)
    {
        // Week and stage must be in range: StageIndex only logs, so the array access would throw.
        // Empty or zeroed slots yield an unstored placeholder with Exists false.
        var stage = Stages[CampaignStage.StageIndex(week, num)];
        if (stage == null || (stage.WeekNumber == 0 && stage.StageNumber == 0 ))
        {
            stage = new CampaignStage();
            stage.WeekNumber = week;
            stage.StageNumber = num;
            stage.Exists = false;
        }
        return stage;
    }

    public void AddRacer(Racer r)
    {
        // The first racer always gets player number 1 and becomes Racer.Player; later humans get
        // the next free number, while AI racers keep theirs.
        if (Racers == null || Racers.Length == 0)
        {
            r.PlayerNumber = 1;
            Racers = new Racer[] { r };
            Racer.Player = r;
        }
        else
        {
            if (r.IsHuman) r.PlayerNumber = NextFreePlayerNumber(r);
            Array.Resize(ref Racers, Racers.Length + 1);
            Racers[Racers.Length - 1] = r;
        }
        Debug.LogFormat("Added racer: {0}. PN: {1}", r.Name, r.PlayerNumber);
    }

    internal void ImproveRacerSkillLevels()
    {
        foreach (var racer in Racers.Where(r => r.IsAI && r.AiSkill < 1))
        {
            // An AI skill of 0.5 becomes 0.55 to 0.6; the clamp stops growth at 1, and a skill of
            // 0 stays 0.
            racer.AiSkill = Mathf.Clamp01(racer.AiSkill * Random.Range(1.1f, 1.2f));
        }
    }

    public int NextFreePlayerNumber(Racer racer)
    {
        // A human who already has a positive number keeps it. Otherwise the smallest unused
        // positive number is returned: with 1 and 3 taken, it returns 2.
        if (racer.IsHuman && racer.PlayerNumber > 0)
            return racer.PlayerNumber;
        int counter = 1;
        var allPlayerNumbers = Racers.Where(r => r.IsHuman).OrderBy(r => r.PlayerNumber).Select(r => r.PlayerNumber);
        while (allPlayerNumbers.Contains(counter))
        {
            counter++;
        }
        return counter;
    }

    public void CompactPlayerNumbers()
    {
        var counter = 1;
        // Humans with positive numbers are renumbered from 1 in their current order: 1, 3, 4
        // becomes 1, 2, 3.
        foreach (var r in Racers.Where(r => r.IsHuman && r.PlayerNumber > 0).OrderBy(r => r.PlayerNumber))
        {
            r.PlayerNumber = counter++;
        }
    }


    public override string ToString()
    {
        return "CampaignState: [ Name: " + Name + "]";
    }

    public int RacerPosition(Racer racer)
    {
        // Rank is 1-based by total points, with ties kept in array order; a racer not in the array
        // gets 0.
        return Racers.OrderByDescending(r => r.PointsTotal).ToList().IndexOf(racer) + 1;
    }

    public void EnsureIntegrity()
    {
        if (Racers == null) return;

        foreach (var r in Racers)
        {
            r.ValidateOwnedCars();
        }
    }

    public CarSO NextUnownedCarFor(Racer player)
    {
        var ownedCars = player.OwnedCars.Select(c => c.Car.Id);
        // Returns the slowest campaign car the player doesn't own yet, or null if they own them
        // all.
        return CachedResources.CampaignCars.Where(c=>!ownedCars.Contains(c.Id)).OrderBy(c => c.SpeedIndex).FirstOrDefault();
    }

    public int FinalXPBonus(int position)
    {
        // Positions 1 to 10 scale a base of 25 from full down to a tenth: position 5 gives 15, and
        // a season 2 result is 30. Position 1 gets 125 and is multiplied by the season.
        float cp = 25f * (Mathf.Clamp(11 - position, 1, 10) / 10f);

        if (position == 1)
        {
            cp = cp + 100;
        } else if (position == 2)
        {
            cp = cp + 50;
        } else if (position == 3)
        {
            cp = cp + 25;
        }

        return Mathf.CeilToInt(cp * CurrentSeason);
    }

    public void RemoveDeadRacers()
    {
        // Dead racers are dropped and the remaining human numbers closed up.
        Racers = Racers.Where(r => !r.IsDead).ToArray();
        CompactPlayerNumbers();
    }

    public int FinalCashBonus(int position)
    {
        // A position at or past Campaign.TargetRacerCount clamps to 0. The top three are raised by
        // 50%, 25% and 10%, and the result scales by the square root of the season, so season 4
        // doubles it.
        float cv = 2500 * (Campaign.TargetRacerCount - position);
        cv = Mathf.Clamp(cv, 0, cv);

        if (position == 1)
        {
            cv *= 1.5f;
        }
        else if (position == 2)
        {
            cv *= 1.25f;
        } else if (position == 3)
        {
            cv *= 1.10f;
        }

        return Mathf.CeilToInt(cv * Mathf.Sqrt(CurrentSeason));

    }
}
