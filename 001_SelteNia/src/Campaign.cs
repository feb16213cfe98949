using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelteNia;
using UnityEngine;

/// <summary>
/// The running campaign and its saves. Each campaign has a folder of its own under
/// Data/Saves/Campaigns, named after the campaign, that holds the zipped state and the stage
/// tracks with their screenshots (stage_week_stage.track/.jpg).
/// </summary>
public static class Campaign
{
    const string StateFileName = "Campaign.dat";

    /// <summary>
    /// Loaded or newly created campaign; null outside a campaign.
    /// </summary>
    public static CampaignState Current { get; set; }

    /// <summary>
    /// Opponents the season lineup is filled up to.
    /// </summary>
    public static int TargetRacerCount => 10;

    /// <summary>
    /// Multiplier of all campaign XP after the difficulty scaling.
    /// </summary>
    public static float XPModifier => 1f;

    /// <summary>
    /// Multiplier of the roadside spectators in campaign races: 0.5 at the easiest level, 1 at the
    /// hardest.
    /// </summary>
    public static float PedestrianDensity => Current == null ? 1f : Mathf.Lerp(0.5f, 1f, Current.Difficulty);

    static string SavesDir => string.Format("{0}/Data/Saves/Campaigns", Application.persistentDataPath);

    /// <summary>
    /// Every readable save, read fresh from disk on each access; unreadable ones are logged and
    /// left out.
    /// </summary>
    public static List<CampaignState> AvailableSaves
    {
        get
        {
            var saves = new List<CampaignState>();
            foreach (var dir in FileUtils.ListSubdirectories(SavesDir))
            {
                var file = Path.Combine(dir.FullName, StateFileName);
                if (!File.Exists(file)) continue;
                try
                {
                    var state = JsonUtility.FromJson<CampaignState>(FileUtils.ReadTextZipped(file));
                    if (state != null) saves.Add(state);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("Could not read campaign save {0}: {1}", file, e.Message);
                }
            }
            return saves;
        }
    }

    public static string SaveDir(CampaignState state)
    {
        return string.Format("{0}/{1}", SavesDir, state.Name);
    }

    public static void EnsureSaveDir(CampaignState state)
    {
        FileUtils.EnsureDir(SaveDir(state));
    }

    public static string StageFile(CampaignStage stage, string extension)
    {
        return StageFile(stage.WeekNumber, stage.StageNumber, extension);
    }

    static string StageFile(int week, int stage, string extension)
    {
        return string.Format("{0}/stage_{1}_{2}.{3}", SaveDir(Current), week, stage, extension);
    }

    /// <summary>
    /// A stage exists when its track file is on disk; deleting the file has it generated again.
    /// </summary>
    public static bool StageExists(int week, int stage)
    {
        return File.Exists(StageFile(week, stage, "track"));
    }

    /// <summary>
    /// Starts a new campaign with the difficulty chosen in the new-campaign menu, saves it and
    /// opens the campaign scene.
    /// </summary>
    public static void CreateNew(string name)
    {
        var state = new CampaignState();
        state.Name = name;
        state.Version = CampaignState.CURRENT_VERSION;
        state.DifficultyLevel = GameRuntime.GetInt(Const.CampaignDifficulty);
        state.IsMissionsAllowed = GameRuntime.GetBool(Const.R_NEW_CAMPAIGN_ALLOW_MISSIONS, true);
        state.IsRaceWeaponsAllowed = GameRuntime.GetBool(Const.R_NEW_CAMPAIGN_ALLOW_WEAPONS, true);
        state.IsBattlAllowed = GameRuntime.GetBool(Const.R_NEW_CAMPAIGN_ALLOW_BATTLES, true);
        state.IsCustomAllowed = GameRuntime.GetBool(Const.R_NEW_CAMPAIGN_INCLUDE_CUSTOM_STUFF);
        state.IsWorkshopAllowed = GameRuntime.GetBool(Const.R_NEW_CAMPAIGN_INCLUDE_WORKSHOP_STUFF);
        state.CreatedAt = DateTime.Now.ToFileTime();
        state.Plan = CampaignPlan.Build(state.Difficulty);
        state.Story = Storyteller.Generate();

        Current = state;
        CampaignStage.Current = null;
        Racer.Player = null;
        SaveState();

        Msg.Trigger("msg.on_switch_scene", "Campaign");
    }

    /// <summary>
    /// Writes the current campaign and lets the progression take over its racers' levels; skipped
    /// while a factory reset is pending.
    /// </summary>
    public static void SaveState()
    {
        if (Current == null || FactoryResetButton.IsDeletePending)
        {
            return;
        }
        Progression.SynchronizeWith(Current);
        Current.UpdatedAt = DateTime.Now.ToFileTime();
        var file = Path.Combine(SaveDir(Current), StateFileName);
        FileUtils.WriteTextZipped(file, JsonUtility.ToJson(Current));
        Debug.LogFormat("Written campaign save file: {0}", file);
    }

    /// <summary>
    /// Makes the save the current campaign: player 1 becomes the player, the progression takes
    /// over the racers' levels and owned cars whose model is gone are dropped.
    /// </summary>
    public static void LoadState(CampaignState state)
    {
        Current = state;
        CampaignStage.Current = null;
        if (state.Racers != null && state.Racers.Length > 0)
        {
            Racer.Player = state.Racers.FirstOrDefault(r => r.IsHuman && r.PlayerNumber == 1) ?? state.Racers[0];
        }
        Progression.SynchronizeWith(state);
        state.EnsureIntegrity();
        Debug.LogFormat("Loaded campaign: {0}", state.Name);
    }

    public static void DeleteState(CampaignState state)
    {
        FileUtils.ClearDirectory(SaveDir(state), true);
        if (Current != null && Current.Name == state.Name)
        {
            Unload();
        }
    }

    public static void Unload()
    {
        Current = null;
        CampaignStage.Current = null;
    }

    public static CampaignStage CurrentStage()
    {
        return Current.GetStage(Current.CurrentWeek, Current.CurrentStage);
    }

    /// <summary>
    /// After a race of the next stage the campaign moves on to the stage after it; the fifth stage
    /// finishes the week. A retried earlier stage moves nothing.
    /// </summary>
    public static void ToNextStage(CampaignStage stage)
    {
        if (!Current.IsNext(stage))
        {
            return;
        }
        if (Current.CurrentStage < 5)
        {
            Current.CurrentStage++;
        }
        else
        {
            Current.IsWeekFinished = true;
        }
    }

    /// <summary>
    /// The dashboard's advance button: a dead player ends the campaign, a finished season (or the
    /// seventh week) goes to the season results and a finished week starts the next one.
    /// </summary>
    public static void Advance()
    {
        if (Racer.Player.IsDead)
        {
            Current.IsGameOver = true;
            SaveState();
            CutsceneMenu.Show(new RacerDiedCutscene(), "MainMenu");
            return;
        }

        if (Current.IsSeasonFinished || (Current.IsWeekFinished && Current.CurrentWeek >= 7))
        {
            Msg.Trigger("msg.on_switch_menu", "Campaign Season Finished Menu");
            return;
        }

        if (Current.IsWeekFinished)
        {
            Current.CurrentWeek++;
            Current.CurrentStage = 1;
            Current.IsWeekFinished = false;
            SaveState();
            Msg.Trigger("msg.on_switch_menu", "Campaign Main Menu");
        }
    }

    /// <summary>
    /// Starts the next season: the dead are dropped, the AI get better, the stages and their
    /// files go, a new plan is built and the lineup is chosen again.
    /// </summary>
    public static void AdvanceSeason()
    {
        var state = Current;
        state.CurrentSeason++;
        state.CurrentWeek = 1;
        state.CurrentStage = 1;
        state.IsWeekFinished = false;
        state.IsSeasonFinished = false;
        state.IsSeasonIntroductionMade = false;
        state.IsRacersSelected = false;

        state.RemoveDeadRacers();
        state.ImproveRacerSkillLevels();
        state.ClearStages();
        foreach (var r in state.Racers)
        {
            r.Mission = null;
        }
        foreach (var file in FileUtils.ListDirectoryFiles(SaveDir(state), ".track").Concat(FileUtils.ListDirectoryFiles(SaveDir(state), ".jpg")))
        {
            File.Delete(Path.Combine(SaveDir(state), file));
        }
        state.Plan = CampaignPlan.Build(state.Difficulty);
        CampaignStage.Current = null;
        SaveState();

        CutsceneMenu.Show(new SeasonFinishedCutscene());
    }

    /// <summary>
    /// Ends the campaign for good: freedom bought or out of the top 3.
    /// </summary>
    public static void EndCampaign(bool success)
    {
        Current.IsGameOver = true;
        SaveState();

        if (success)
        {
            CutsceneMenu.Show(new CampaignWinCutscene(), "MainMenu");
        }
        else
        {
            CutsceneMenu.Show(new CampaignFailCutscene(), "MainMenu");
        }
    }

    /// <summary>
    /// True when a campaign car faster than the racer's best is unlocked for the racer's level and
    /// affordable.
    /// </summary>
    public static bool CanGetABetterCar(Racer racer)
    {
        var best = racer.BestCar;
        return CachedResources.CampaignCars.Any(c =>
            !racer.Owns(c)
            && c.RequiredLevel <= racer.Level
            && racer.CanAfford(c.Price)
            && (best == null || c.SpeedIndex > best.Car.SpeedIndex));
    }
}
