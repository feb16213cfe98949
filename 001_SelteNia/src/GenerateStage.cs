/*
 * Drives campaign week generation. A week request sets a flag. Update, whenever no stage is in
 * progress, finds the first of stages 1 to 5 missing from that week and requests it through the
 * message bus. OnGenStage then either copies an unused custom or workshop track or generates one
 * procedurally. Either coroutine fills a CampaignStage through RandomizeStage, adds it, saves,
 * clears isGeneratingNow and announces the stage, which lets Update request the next one. The game
 * stays paused for the whole run; once all five stages exist, the pause is lifted and the menu
 * demo restarted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class GenerateStage : MonoBehaviour
{
    public Track Track;
    public GenerateTrack Gen;
    public ObjectsEditor ObjEd;
    public ScreenshotCamera ScreenshotCamera;

    /// <summary>
    /// -1 means no mission; otherwise 1 to 4. It is rerolled on every DoGenerateWeek pass.
    /// </summary>
    private int hasMission = -1;

    /// <summary>
    /// Set when the first missing stage of a run is found, so pausing, save-dir setup and allowance
    /// loading happen once per run.
    /// </summary>
    private bool isDemoStopped;
    private Queue<TrackGenerationParamsSO> paramQueue;
    /// <summary>
    /// How many more stages may still come from custom tracks; decremented on each copy.
    /// </summary>
    private int customTrackAllowance = 0;
    private int factoryTrackAllowance = 0;
    
    public int weekNum;
    /// <summary>
    /// Only records the week and sets the flag; generation starts on the next Update.
    /// </summary>
    private void OnGenWeek(int weekNum)
    {
        this.weekNum = weekNum;
        doGenerateWeek = true;
    }

    private void Update()
    {
        // While a stage coroutine is running, no further stage is requested.
        if (isGeneratingNow)
        {
            return;
        }

        if (doGenerateWeek)
        {
            DoGenerateWeek();
        }
    }
    
    private void DoGenerateWeek() {
        // Determine, if next week will have a mission
        if (Random.value > 0.8f)
        {
            // Will have a mission
            hasMission = Random.Range(1, 5);
        }
        else
        {
            // No mission
            hasMission = -1;
        }

        // Requests only the first missing stage and returns. The next one is requested from a
        // later Update, once isGeneratingNow clears.
        for (int i = 1; i <= 5; i++)
        {
            if (!Campaign.StageExists(weekNum, i))
            {
                if (!isDemoStopped)
                {
                    isDemoStopped = true;
                    GameRuntime.SetParam(Const.PAUSE, true);
                    Campaign.EnsureSaveDir(Campaign.Current);
                    LoadCustomTrackAllowance();
                    Msg.Trigger("msg.on_menu_demo_stop");
                }

                Msg.Trigger("msg.on_generate_stage", weekNum, i);
                return;
            }
        }

        doGenerateWeek = false;
        Msg.Trigger("msg.on_campaign_updated");
        GameRuntime.SetParam(Const.PAUSE, false);
        Msg.Trigger("msg.on_campaign_gen_end");
        // The demo is restarted only if this run stopped it and the cutscene menu is not showing.
        if (isDemoStopped)
        {
            if (SwitchableMenu.Current?.MenuName != "Cutscene Menu")
            {
                Msg.Trigger("msg.on_menu_demo_start");
            }
        }

        isDemoStopped = false;
    }

    private void LoadCustomTrackAllowance()
    {
        // Workshop or custom permission gives 1 to 3 custom stages; with neither, the previous
        // value is kept.
        if (Campaign.Current.IsWorkshopAllowed)
        {
            customTrackAllowance = Random.Range(1, 4);
        }
        else
        {
            if (Campaign.Current.IsCustomAllowed)
            {
                customTrackAllowance = Random.Range(1, 4);
            }
        }
    }

    /// <summary>
    /// Workshop tracks take precedence over local custom ones. Used names are filtered out and the
    /// rest shuffled. The result is lazy, so each enumeration reshuffles and reads UsedCustomTracks
    /// afresh.
    /// </summary>
    private IEnumerable<string> CustomTracksForSurface(TrackData.Surface surface)
    {
        Debug.LogFormat("Getting list of custom tracks for surface: {0}", surface);
        if (Campaign.Current.IsWorkshopAllowed)
        {
            return CachedResources.AllPassableWorkshopTrackNamesForSurface(surface)
                .Where(n => !Campaign.Current.UsedCustomTracks.Contains(n))
                .OrderBy(t => Random.value);
        }
        else if (Campaign.Current.IsCustomAllowed)
        {
            return CachedResources.AllPassableCustomTrackNamesForSurface(surface)
                .Where(n => !Campaign.Current.UsedCustomTracks.Contains(n))
                .OrderBy(t => Random.value);
        }

        return new List<string>();
    }

    private void OnGenStage(int weekNum, int stageNum)
    {
        int retries = 0;
        try
        {
            if (!isGeneratingNow)
            {
                isGeneratingNow = true;
            }
            
            Debug.Log("Generating stage: " + weekNum + " " + stageNum);
            
            // Half of the stages get a custom track, as long as allowance remains and one exists
            // for the week's surface. WeekSurfaces is 0-based while weeks are 1-based.
            if (customTrackAllowance > 0 &&
                Random.value > 0.5f &&
                CustomTrackIsAvailable(Campaign.Current.Plan.WeekSurfaces[weekNum - 1]))
            {
                --customTrackAllowance;
                StartCoroutine(CopyCustomTrack(weekNum, stageNum));
            }
            else {
                StartCoroutine(DoGenerate(weekNum, stageNum));
            }
        }
        catch (Exception e)
        {
            // An exception while starting is logged and reported to the player, and a procedural
            // generation attempt follows.
            Debug.LogErrorFormat("Caught exception when generating stage: {0}/{1} :{2}", weekNum, stageNum, e.Message);
            Debug.LogError(e);
            Msg.Trigger("msg.on_steam_custom_msg", string.Format("Encountered an error while generating stage {0}/{1}. Retrying now.", weekNum, stageNum));
            if (retries++ < 3)
            {
                StartCoroutine(DoGenerate(weekNum, stageNum));
            }
        }
    }

    private bool CustomTrackIsAvailable(TrackData.Surface surface)
    {
        return CustomTracksForSurface(surface).Count(n => !Campaign.Current.UsedCustomTracks.Contains(n)) > 0;
    }

    private IEnumerator CopyCustomTrack(int weekNum, int stageNum)
    {
        Debug.LogFormat("Will copy custom track for stage {0}/{1}", weekNum, stageNum);
        isGeneratingNow = true;
        // Takes the first of the shuffled unused tracks; null means none is left.
        string track = CustomTracksForSurface(Campaign.Current.Plan.WeekSurfaces[weekNum - 1])
            .Where(n => !Campaign.Current.UsedCustomTracks.Contains(n))
            .FirstOrDefault();
        if (track == null)
        {
            Debug.LogWarning("Coul not copy custom track, none available! Generating instead.");
            // Runs the procedural generator as a nested coroutine and then ends, so this coroutine
            // does not add a second stage.
            yield return DoGenerate(weekNum, stageNum);
            yield break;
        }
        bool isWorkshop = CachedResources.IsTrackWorkshop(track);
        if (isWorkshop)
        {
            // The track file is copied into this stage's campaign slot before its data is read
            // back.
            CachedResources.CopyWorkshopTrackToCampaign(track, weekNum, stageNum);
        }
        else
        {
            CachedResources.CopyCustomTrackToCampaign(track, weekNum, stageNum);
        }

        yield return null;
        
        TrackData td = CachedResources.LoadTrackData(track, !isWorkshop);
        
        CampaignStage stage = new CampaignStage();
        stage.WeekNumber = weekNum;
        stage.StageNumber = stageNum;
        stage.IsWorkshopItem = isWorkshop;
        stage.IsCustom = !isWorkshop;
        
        // RandomizeStage sets a random name and the plan's seed; below, these are overwritten with
        // the custom track's title and -1.
        RandomizeStage(stage, td);
        
        stage.TrackName = td.Title;
        yield return null;

        stage.Seed = -1;
        
        // Recorded as used so that later stages skip this track.
        Campaign.Current.UsedCustomTracks.Add(track);
        Campaign.Current.AddStage(stage);
        
        yield return null;
        Campaign.SaveState();
        isGeneratingNow = false;
        Msg.Trigger("msg.on_campaign_stage_generated", weekNum, stageNum);
    }

    private void RandomizeStage(CampaignStage stage, TrackData td)
    {
        if (Campaign.Current == null)
        {
            Debug.LogError("Trying to randomize stage on null campaign!");
            return;
        }

        int weekNum = stage.WeekNumber;
        int stageNum = stage.StageNumber;
        int index = CampaignStage.StageIndex(weekNum, stageNum);
        
        stage.Mode = RaceMode.RaceModeType.Race;
        stage.TrackName = RandomText.TrackName();
        stage.Seed = Campaign.Current.Plan.StageSeeds[index];
        Debug.LogFormat("Plan: Length: {0}", Campaign.Current.Plan.StageLengthMeters[index]);
        stage.IsClosed = td.Path.IsClosed;
        int trackLength = td.Path.LengthMeters;
        if (stage.IsClosed)
        {
            // Laps are chosen to cover the planned length: a 5000 m plan on an 1800 m loop gives
            // ceil(2.78) = 3 laps and a Distance of 5400.
            stage.Laps = Mathf.Max(1, Mathf.CeilToInt(Campaign.Current.Plan.StageLengthMeters[index] / (float)trackLength));
        }
        else
        {
            stage.Laps = 1;
        }
                
        stage.Distance = stage.Laps * trackLength;

        if (Campaign.Current.IsMissionsAllowed)
        {
            // HasMission and HasWeapons are only written when the campaign allows them; otherwise
            // they keep their defaults.
            stage.HasMission = Campaign.Current.Plan.StageMissions[index] != 0;
        }

        // Only the scaled term is multiplied by the season, not the 300 base. Example: Index 10,
        // difficulty 0.5, season 2 gives 10 * 100 * 0.63 * 0.9 = 567, times 2 is 1134, plus 300 is
        // 1434.
        stage.EntryFee = 300 + Mathf.FloorToInt(stage.Index * 100 * 0.63f * 
                         (Mathf.Lerp(0.50f, 1.0f, Campaign.Current.Difficulty) + 0.15f)) * Campaign.Current.CurrentSeason;

        string length = "";
        string terrain = "";
        
        // Figure out weapons
        if (Campaign.Current.IsRaceWeaponsAllowed)
        {
            stage.HasWeapons = Campaign.Current.Plan.StageWeapons[index];
        }

        switch (td.RoadSurface)
        {
            case TrackData.Surface.Snow: { terrain = "snowy"; } break;
            case TrackData.Surface.Dirt: { terrain = "dirty"; } break;
            case TrackData.Surface.Gravel: { terrain = "dirty"; } break;
            case TrackData.Surface.Tarmac: { terrain = "fast"; } break;
        }
        switch (td.GroundSurface)
        {
            case TrackData.Surface.Snow: { terrain += " winter"; } break;
            case TrackData.Surface.Dirt: { terrain += " rural"; } break;
            // Grass ground prefixes the road word, and Tarmac ground replaces it with "urban"; a
            // dirt road on grass gives "beautiful dirty".
            case TrackData.Surface.Grass: { terrain = "beautiful " + terrain; } break;
            case TrackData.Surface.Tarmac: { terrain = "urban"; } break;
        }
        switch (stage.Laps)
        {
            case 1: { length = "short"; } break;
            case 2: { length = "quick"; } break;
            case 3: { length = "quick"; } break;
            case 4: { length = "regular"; } break;
            case 5: { length = "challenging"; } break;
            case 6: { length = "long"; } break;
            case 7: { length = "crazy"; } break;
            case 8: { length = "tiring"; } break;
            case 9: { length = "unbearable"; } break;
        }
        // Lap counts above 9, or surfaces with no case, leave empty words; the Replace calls
        // collapse the runs of spaces this leaves.
        stage.EventDescription = ("A " + length + " race in " + terrain + " " + stage.TrackName + " track.").Replace("   ", " ").Replace("  ", " ");
    }

    private IEnumerator DoGenerate(int week, int stageNum)
    {
        Debug.LogFormat("Will generate a track for stage {0}/{1}", weekNum, stageNum);
        // This makes sure that SwitchableMenu can resume the demo after we are done generating the track
        yield return new WaitForSeconds(0.05f);

        // Clear the track
        CampaignState cs = Campaign.Current;
        if (Campaign.Current == null)
        {
            Debug.LogErrorFormat("Trying to generate stage when campaign is null!");
            yield break;
        }

        // The scene is reset to the demo track and its objects are cleared before generating, so
        // nothing left over ends up in the new track. A copy, so that the cached factory track is
        // not cleared and overwritten.
        Track.Data = JsonUtility.FromJson<TrackData>(JsonUtility.ToJson(CachedResources.LoadTrackData("Demo")));
        yield return ObjEd.ClearAsync();

        CampaignStage stage = new CampaignStage();
        yield return null;
        stage.WeekNumber = week;
        stage.StageNumber = stageNum;

        // Regenerate the default track
        Track.Data.ClearAll();
        Track.Load(forceLoad: true);
        Gen.TrackSeed = stage.Seed;
        // Instantiate copies the plan's params asset, so the width and length changes below do not
        // alter the plan.
        Gen.Params = Instantiate(Campaign.Current.Plan.GenParamsFor(week, stageNum));

        float difficulty = Campaign.Current.Difficulty;

        // Roads get narrower at higher difficulty: 9 to 12 at difficulty 0, 7 to 11 at difficulty
        // 1.
        float minRoadWidth = Mathf.Lerp(9f, 7f, difficulty);
        float maxRoadWidth = Mathf.Lerp(12, 11f, difficulty);
        
        Gen.Params.MinRoadWidth = minRoadWidth;
        Gen.Params.MaxRoadWidth = maxRoadWidth;
        if (Gen.Params.IsOpen)
        {
            // Open tracks get bounds of at least 1500 and 2500, or twice stage.Distance minus 500
            // and twice stage.Distance when those are larger.
            Gen.Params.MinTrackLength = Mathf.Max(1500, stage.Distance * 2 - 500);
            Gen.Params.MaxTrackLength =
                Mathf.Max(2500, stage.Distance * 2);
        }

        yield return Gen.DoGenerateTrack(forceSeed: 0);
        // Laps, distance and description are computed from the newly generated path.
        RandomizeStage(stage, Track.Data);

        Track.Data.Title = stage.TrackName;
        
        // The object lists are rebuilt from the editor's live objects, one entry per object, so
        // the three lists stay index-aligned.
        Track.Data.ObjectTypes.Clear();
        Track.Data.ObjectPositions.Clear();
        Track.Data.ObjectRotations.Clear();
        
        foreach (var o in ObjEd.Objects)
        {
            Track.Data.ObjectTypes.Add(o.GetComponent<EditableObject>().PrefabName);
            Track.Data.ObjectPositions.Add(o.transform.position);
            Track.Data.ObjectRotations.Add(o.transform.rotation.eulerAngles);
        }

        Track.Save();

        Track.Data.Title = stage.TrackName;
        
        // Save stage track, screenshot
        string saveDir = Campaign.SaveDir(cs);
        // Save ss
        var trackFile = saveDir + "/stage_" + week + "_" + stageNum;
        ScreenshotCamera.TakeScreenshot(trackFile + ".jpg", false);
        yield return null;
        // Save track
        FileUtils.WriteTextZipped(trackFile + ".track", JsonUtility.ToJson(Track.Data));
        yield return null;
        Debug.Log("Saved track: " + trackFile + ".track");

        Campaign.Current.AddStage(stage);
        
        Campaign.SaveState();
        
        yield return null;
        // Clearing the flag lets Update request the next missing stage.
        isGeneratingNow = false;
        Msg.Trigger("msg.on_campaign_stage_generated", week, stageNum);
    }

    private bool doGenerateWeek;
    private bool isGeneratingNow = false;

    private void OnEnable()
    {
        Msg.Subscribe("msg.on_generate_stage", OnGenStage);
        Msg.Subscribe("msg.on_generate_week", OnGenWeek);
    }

    private void OnDisable() {
        // Disabling mid-generation stops the coroutines and lifts pause and the related runtime
        // flags. doGenerateWeek stays set, so an unfinished week continues after re-enabling.
        CancelInvoke();
        StopAllCoroutines();
        isGeneratingNow = false;
        
        GameRuntime.SetParam(Const.MENU_SCREENSHOT, false);
        GameRuntime.SetParam(Const.PAUSE, false);
        GameRuntime.SetParam(Const.DRIFT_NO_FIRE, false);
        GameRuntime.SetParam(Const.FREE_CAM_MODE, false);
        GenerateTrack.IsGenerating = false;
        
        MenuDemoLogic.Instance?.UnstopDemo();
        
        Msg.Unsubscribe("msg.on_generate_stage", OnGenStage);
        Msg.Unsubscribe("msg.on_generate_week", OnGenWeek);
    }
}
