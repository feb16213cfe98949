/*
 * Keeps a single persistent Unity component that mirrors the player's Steam stats and achievements
 * in local GameStat, GameStatFloat and Achievement objects, and writes changed values back to
 * Steam and to leaderboards. OnEnable calls InitializeStats, which registers the Steam callbacks.
 * Update then requests the current stats, and OnUserStatsReceived loads them through LoadAllStats.
 * If the stored STAT_VERSION differs from VERSION, LoadAllStats starts the ResetAllStats
 * coroutine; otherwise it allows loading and flushing. Game code changes stats through Msg
 * subscriptions, IncrementFloat and UnlockAchievement. Update flushes stats on a timer, and the
 * flags isStatsReceived, canLoadAndFlush and isStatsResetting gate almost every operation.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using JetBrains.Annotations;
using Steamworks;

[DisallowMultipleComponent]
public class SteamStats : MonoBehaviour
{
    /// <summary>
    /// Set once the "Game Start" analytics event has been logged from Update, so that it is sent
    /// only once per instance.
    /// </summary>
    private bool analyticsSent;
    /// <summary>
    /// True from the Steam-side reset in ResetAllStats until the new version is stored. While true,
    /// Update, FlushStats, leaderboard queuing and achievement unlocks do nothing.
    /// </summary>
    private bool isStatsResetting;
    /// <summary>
    /// Becomes true when the loaded STAT_VERSION matches VERSION, or after a reset has stored the
    /// new version; until then no stat or achievement is written.
    /// </summary>
    private bool canLoadAndFlush;

    /// <summary>
    /// Every achievement id the game can unlock; UnlockAchievement only accepts ids found here, and
    /// SetAchievementPercentages fills each entry's Steam data.
    /// </summary>
    Achievement[] possibleAchievements =
    {
        new Achievement("ACH_HIT_1_PEOPLE"),
        new Achievement("ACH_HIT_100_PEOPLE"),
        new Achievement("ACH_HIT_1000_PEOPLE"),
        new Achievement("ACH_HIT_10000_PEOPLE"),
        new Achievement("ACH_TRACK_ED_1_TRACK"),
        new Achievement("ACH_TRACK_ED_10_TRACKS"),
        new Achievement("ACH_TRACK_ED_100_TRACKS"),
        new Achievement("ACH_MENU_GRAB_CAR"),
        new Achievement("ACH_WIN_1_CAMPAIGN"),
        new Achievement("ACH_WIN_5_CAMPAIGNS"),
        new Achievement("ACH_WIN_CAMPAIGN_ALL_GOLD"),
        new Achievement("ACH_WIN_CAMPAIGN_100_DIFF"),
        new Achievement("ACH_WIN_CAMPAIGN_50_DIFF"),
        new Achievement("ACH_WIN_CAMPAIGN_HARDCORE"),
        new Achievement("ACH_COSMOS"),
        new Achievement("ACH_MASS_SQUISH"),
        new Achievement("ACH_FAIL_CAMPAIGN"),
        new Achievement("ACH_WIN_DAMAGED_CAR"),
        new Achievement("ACH_WRECK_CAR"),
        new Achievement("ACH_REPAIR_90_CAR"),
        new Achievement("ACH_CAMPAIGN_COOP_WIN"),
        new Achievement("ACH_PARTY"),
        new Achievement("ACH_FINISH_100_LAPS"),
        new Achievement("ACH_DRIFT_10_SECONDS"),
        new Achievement("ACH_DRIFT_30_SECONDS"),
        new Achievement("ACH_DRIFT_60_SECONDS"),
        new Achievement("ACH_JUMP_50_M"),
        new Achievement("ACH_JUMP_100_M"),
        new Achievement("ACH_JUMP_150_M"),
        new Achievement("ACH_MECHANIC"),
        new Achievement("ACH_DRIVE_1_KM"),
        new Achievement("ACH_DRIVE_5_KM"),
        new Achievement("ACH_DRIVE_10_KM"),
        new Achievement("ACH_DRIVE_21_KM"),
        new Achievement("ACH_DRIVE_42_KM"),
        new Achievement("ACH_DRIVE_100_KM"),
        new Achievement("ACH_DRIVE_1000_KM"),
        new Achievement("ACH_DRIVE_10000_KM"),
        new Achievement("ACH_RESURRECTION"),
        new Achievement("ACH_GRAND_THEFT_AUTO"),
        new Achievement("ACH_PHOTOGRAPHER"),
        new Achievement("ACH_TRANSCENDED"),
        new Achievement("ACH_PEDESTRIAN"),
        new Achievement("ACH_MILLIONAIRE"),
        new Achievement("ACH_FRAG_1"),
        new Achievement("ACH_FRAG_100"),
        new Achievement("ACH_FREEDOM"),
    };

    public Achievement[] Achievements { get { return possibleAchievements; } }

    /// <summary>
    /// Linear search by Id that returns the first match, or null when the id is not listed; the
    /// static UnlockAchievement turns null into an error log.
    /// </summary>
    public Achievement FindAchievement(String type)
    {
        foreach (Achievement ach in possibleAchievements)
        {
            if (ach.Id == type)
                return ach;
        }

        return null;
    }

    /// <summary>
    /// True only when stats have arrived, the version check has passed and no reset is running;
    /// CheckIfStatsReceived uses it to decide whether Steam looks broken.
    /// </summary>
    public bool IsStatsReceived { get { return isStatsReceived && canLoadAndFlush && !isStatsResetting; } }

    /// <summary>
    /// Seconds until the first flush. Update counts it down by deltaTime and sets it to 7 after
    /// each flush.
    /// </summary>
    float timeToNextStatsFlush = 5;

    /// <summary>
    /// Keyed by the same id each GameStat carries. The message handlers index it directly, so an
    /// unlisted stat name throws KeyNotFoundException. STAT_VERSION lives here too, for the version
    /// check in LoadAllStats.
    /// </summary>
    Dictionary<String, GameStat> possibleStats = new Dictionary<String, GameStat>
    {
        { "STAT_NUM_PEOPLE_HIT", new GameStat("STAT_NUM_PEOPLE_HIT") },
        { "STAT_NUM_TRACKS_CREATED", new GameStat("STAT_NUM_TRACKS_CREATED") },
        { "STAT_METERS_JUMPED", new GameStat("STAT_METERS_JUMPED") },
        { "STAT_LONGEST_JUMP", new GameStat("STAT_LONGEST_JUMP") },
        { "STAT_NUM_WINS", new GameStat("STAT_NUM_WINS") },
        { "STAT_NUM_WINS_1ST", new GameStat("STAT_NUM_WINS_1ST") },
        { "STAT_NUM_CAMPAIGNS_WON", new GameStat("STAT_NUM_CAMPAIGNS_WON") },
        { "STAT_LEVEL_REACHED", new GameStat("STAT_LEVEL_REACHED") },
        { "STAT_SEASON_REACHED", new GameStat("STAT_SEASON_REACHED") },
        { "STAT_CASH_EARNED", new GameStat("STAT_CASH_EARNED") },
        { "STAT_XP_GAINED", new GameStat("STAT_XP_GAINED") },
        { "STAT_FRAGS", new GameStat("STAT_FRAGS") },
        {"STAT_VERSION", new GameStat("STAT_VERSION") }
    };

    /// <summary>
    /// Float-valued stats kept apart from the integer ones; IncrementFloat indexes this dictionary.
    /// </summary>
    Dictionary<String, GameStatFloat> possibleStatsFloat = new Dictionary<string, GameStatFloat>
    {
        { "STAT_KM_DRIVEN", new GameStatFloat("STAT_KM_DRIVEN") }
    };

    /// <summary>
    /// Built from the dictionaries' values in InitializeStats, so FlushStats and the reset loops
    /// can walk the same stat objects by index.
    /// </summary>
    GameStat[] possibleStatValues;
    GameStatFloat[] possibleStatFloatValues;

    /// <summary>
    /// Set by the first instance in Awake and cleared by that instance in OnDisable; static helpers
    /// return early while it is null.
    /// </summary>
    public static SteamStats Instance;

    protected Callback<GameOverlayActivated_t> cbGameOverlayActivated;

    /// <summary>
    /// Held in fields so the callback registrations stay referenced for the component's lifetime.
    /// </summary>
    protected Callback<UserStatsReceived_t> cbUserStatsReceived;
    protected Callback<UserStatsStored_t> cbUserStatsStored;
    protected Callback<UserAchievementStored_t> cbUserAchievementStored;

    /// <summary>
    /// App id of the running game, compared against the game id in each stats-received callback.
    /// </summary>
    private CGameID gameId;

    private bool isStatsReceived;
    private bool isStatsRequested;
    private bool isStatsStoreRequired;
    private bool isInitialized;

    /// <summary>
    /// Handler for msg.on_set_stat. Changes that arrive before Steam stats have loaded are dropped,
    /// not queued.
    /// </summary>
    void OnSetStat(string stat, int value)
    {
        if (!isStatsReceived)
            return;

        possibleStats[stat].SetValue(value);
    }

    /// <summary>
    /// One-argument handler for msg.on_increment_stat. OnIncrementStatByAmount is subscribed to the
    /// same message and takes an amount as well.
    /// </summary>
    void OnIncrementStat(string stat)
    {
        if (!isStatsReceived)
            return;

        possibleStats[stat].Increment();
    }

    /// <summary>
    /// Static entry point for float stats. It does nothing without an instance or before stats are
    /// received; for example, calling it with 0.25 km adds 0.25 to STAT_KM_DRIVEN.
    /// </summary>
    public static void IncrementFloat(string stat, float by)
    {
        if (Instance == null)
            return;

        if (Instance.isStatsReceived)
            Instance.possibleStatsFloat[stat].IncrementBy(by);
    }

    void OnIncrementStatByAmount(string stat, int amount)
    {
        if (!isStatsReceived) 
            return;
        
        possibleStats[stat].IncrementBy(amount);
    }

    /// <summary>
    /// An m_bActive of 0 means the overlay closed. Any other value opens the pause panel with
    /// "Steam" as its argument.
    /// </summary>
    void OnGameOverlayActive(GameOverlayActivated_t callback)
    {
        if (callback.m_bActive == 0)
            Msg.Trigger("msg.on_steam_overlay_closed");
        else
            Msg.Trigger("msg.on_show_pause_panel", "Steam");
    }

    public bool IsInitialized { get { return isInitialized; } }

    /// <summary>
    /// Time of the last screenshot, in seconds. TimeBetweenScreenshots is the randomized gap
    /// TakeScreenshot waits before the next one.
    /// </summary>
    private float timeOfLastScreenshot;
    private int TimeBetweenScreenshots = 300;

    /// <summary>
    /// Kept in a field so the delegate handed to SteamUtils.SetWarningMessageHook stays referenced
    /// after InitializeStats returns.
    /// </summary>
    private SteamAPIWarningMessageHook_t warningHook;

    /// <summary>
    /// Throttled screenshot trigger. With a last time of 400 and a gap of 200, a call at 550 does
    /// nothing (150 is not above 200), while a call at 650 records 650 and picks a new gap of
    /// 150–299. The time and gap are updated before the menu-demo/headless check, so a skipped shot
    /// still restarts the wait.
    /// </summary>
    public static void TakeScreenshot()
    {
        if (Instance == null)
            return;
        
        if (!Instance.isInitialized)
        {
            Debug.Log("Not taking screenshot, steam not initialized");
            return;
        }

        float time = Time.time;
        if (time - Instance.timeOfLastScreenshot > Instance.TimeBetweenScreenshots)
        {
            Instance.timeOfLastScreenshot = time;
            Instance.TimeBetweenScreenshots = UnityEngine.Random.Range(150, 300);

            if (MenuDemoLogic.IsRunning || GameRuntime.GetBool(Const.HEADLESS_MP))
            {
                Debug.Log("Not taking screenshot, menu demo logic running");
                return;
            }

            SteamScreenshots.TriggerScreenshot();
        }
    }

    /// <summary>
    /// Queries SteamUtils on every read rather than caching the id.
    /// </summary>
    public static AppId_t AppId { get { return SteamUtils.GetAppID(); } }   

    /// <summary>
    /// Forwards Steam's warning text to the Unity log with its severity number.
    /// </summary>
    static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
    {
        Debug.LogWarningFormat("STEAM: Sev {0}: {1}", nSeverity, pchDebugText);
    }

    /// <summary>
    /// Runs from OnEnable. When Steam is not initialized, it sets SteamIsBroken and returns before
    /// building the stat arrays or registering callbacks, so stats are never requested or flushed
    /// in that session.
    /// </summary>
    void InitializeStats()
    {
        // Delays the first screenshot to 300–1199 seconds after startup.
        timeOfLastScreenshot = Time.realtimeSinceStartup + UnityEngine.Random.Range(300, 1200);

        if (!SteamManager.Initialized)
        {
            Debug.LogWarning("Steam is not launched!");

            SteamIsBroken = true;
            return;
        }
        
        isInitialized = true;

        warningHook = SteamAPIDebugTextHook;
        SteamUtils.SetWarningMessageHook(warningHook);

        SteamMods.DownloadSubscribed();

        // The arrays must exist before any stats-received callback, because LoadAllStats' reset
        // path and FlushStats iterate them.
        possibleStatValues = new List<GameStat>(possibleStats.Values).ToArray();
        possibleStatFloatValues = new List<GameStatFloat>(possibleStatsFloat.Values).ToArray();

        SteamAPI.RestartAppIfNecessary(AppId);

        // Cleared before the callback is registered, so only a callback that arrives after this
        // point marks stats as received.
        isStatsReceived = false;
        cbUserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);

        cbGameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActive);

        gameId = new CGameID(SteamUtils.GetAppID());
    }

    /// <summary>
    /// A game-id mismatch or a non-OK result is only logged. Stats are still marked received and
    /// loaded from whatever Steam returns.
    /// </summary>
    private void OnUserStatsReceived(UserStatsReceived_t callback)
    {
        if ((ulong)gameId != callback.m_nGameID)
            Debug.LogError("Got stats for different game, expected " + (ulong)gameId + ", actual: " + callback.m_nGameID);

        if (callback.m_eResult != EResult.k_EResultOK)
            Debug.LogError("Got non-ok steam result: " + callback.m_eResult);

        isStatsReceived = true;

        StartCoroutine(SteamLeaderboards.PrepareLeaderboardNames());

        LoadAllStats();
    }

    /// <summary>
    /// Reads every stat from Steam into its SteamValue and calls Load on it. A stat whose GetStat
    /// fails skips Load, and FlushStats skips any stat whose IsLoaded is false. For example, a
    /// stored STAT_VERSION of 0 against VERSION 1 triggers a reset. If STAT_VERSION itself cannot
    /// be read, versionIsDifferent stays false and flushing is enabled.
    /// </summary>
    private void LoadAllStats()
    {
        bool versionIsDifferent = false;
        foreach (GameStat st in possibleStats.Values)
        {
            if (!SteamUserStats.GetStat(st.Id, out st.SteamValue))
            {
                Debug.LogError("Could not get steam stat " + st.Id);
            }
            else
            {
                st.Load();

                if (st.Id == "STAT_VERSION")
                {
                    if (st.SteamValue != VERSION)
                        versionIsDifferent = true;
                }
            }
        }

        foreach (GameStatFloat st in possibleStatsFloat.Values)
        {
            if (!SteamUserStats.GetStat(st.Id, out st.SteamValue))
            {
                Debug.LogError("Could not get steam stat " + st.Id);
            }
            else
            {
                st.Load();
            }
        }

        // Clears every local stat mirror and achievement flag before the Steam-side reset, so
        // stale values cannot be flushed back once flushing resumes.
        if (versionIsDifferent)
        {
            foreach (GameStat st in possibleStatValues)
                st.Reset();
            foreach (GameStatFloat st in possibleStatFloatValues)
                st.Reset();

            foreach (KeyValuePair<string, GameStat> pair in possibleStats)
                pair.Value.Reset();

            foreach (KeyValuePair<string, GameStatFloat> pair in possibleStatsFloat)
                pair.Value.Reset();

            foreach (Achievement ach in possibleAchievements)
                ach.IsAchieved = false;

            StartCoroutine(ResetAllStats());
        }
        else
            canLoadAndFlush = true;
    }

    /// <summary>
    /// The STAT_VERSION value this code expects. A stored value that differs sends LoadAllStats
    /// into the reset path.
    /// </summary>
    const int VERSION = 1;

    /// <summary>
    /// Coroutine started by LoadAllStats when the versions differ. It runs once per mismatch, and
    /// OnDisable's StopAllCoroutines ends it early.
    /// </summary>
    IEnumerator ResetAllStats()
    {
        // let steam client launch/error up
        CancelInvoke("CheckIfStatsReceived");

        // Stays false unless the version stat is set (and, on the zero-hit path, stored), and
        // decides whether the reset counts as finished.
        bool finished = false;

        // avoid resets for users that already played
        SteamUserStats.GetStat("STAT_NUM_PEOPLE_HIT", out int numhit);
        // A zero hit count is taken to mean the account has no old progress. Only the version stat
        // is set and stored, so the reset does not run again on the next launch, and stats are requested
        // again so that they load with the new version.
        if (numhit == 0)
        {
            Debug.LogWarning("Hit 0 people, meaning no old stats, not resetting, saving version");
            // still save the new version
            finished = SteamUserStats.SetStat("STAT_VERSION", VERSION) && SteamUserStats.StoreStats();
            if (finished == false)
             {
                 Debug.LogErrorFormat("Player has 0 people hit, but failed setting stats version to {0}", VERSION);
                 SteamIsBroken = true;
             }
            else
                isStatsRequested = isStatsReceived = false;
            yield break;
        }

        // Set only on the real reset path. On the zero-hit path canLoadAndFlush stays false until
        // the re-requested stats load with a matching version.
        isStatsResetting = true;

        // The true argument asks Steam to clear achievements along with the stats.
        bool success = SteamUserStats.ResetAllStats(true);

        if (success)
        {
            Progression.Reset();

            // get new steam stats
            SteamUserStats.RequestCurrentStats();

            // The version is set right after requesting fresh stats, with one frame passing before
            // StoreStats commits it.
            finished = SteamUserStats.SetStat("STAT_VERSION", VERSION);
            yield return null;

            if (finished && SteamUserStats.StoreStats())
            {
                yield return null;

                // Clearing both flags makes Update request and load the stats again.
                // IsStatsReceived stays false until that reload arrives, even though
                // canLoadAndFlush is already true here.
                isStatsRequested = false;
                isStatsReceived = false;
                isStatsResetting = false;
                canLoadAndFlush = true;
            }
            else
                Debug.LogError("Could not store steam stats after setting version");
        }

        // On this path isStatsResetting is left true, so Update and every gated write stay idle
        // for the rest of the session, and SteamIsBroken is raised.
        if (!success || !finished)
        {
            Debug.LogErrorFormat("Failed resetting user stats and achievements! Reset success: {0}, Version set success: {1}", success, finished);
            SteamIsBroken = true;
            yield break;
        }

        Debug.LogWarningFormat("Steam stats and achivements were reset to version: {0} for {1}!", VERSION, SteamFriends.GetPersonaName());

        // The dialog and loading screen may not exist yet when the reset runs, so the coroutine
        // waits frame by frame until both instances appear.
        while (DialogInput.Instance == null || LoadingScreen.Instance == null)
            yield return null;

        // wait for custom resource loading to complete, as it resets some statistics
        while (CachedResources.IsLoading || LoadingScreen.Instance.IsVisible || DialogInput.Instance.IsVisible)
            yield return null;

        yield return null;

        // The callback ignores the dialog's result; the dialog only informs the player.
        DialogInput.Instance.ShowInformationDialog("Due to upcoming full game release, your progression, campaigns, stats and achievements were reset.\n" +
            "This will happen again on February 20, 2020.", (s) => { });
    }

    /// <summary>
    /// Raised when Steam is not launched, when the reset fails, or when stats have not arrived by
    /// the time CheckIfStatsReceived runs.
    /// </summary>
    [HideInInspector]
    public bool SteamIsBroken;

    /// <summary>
    /// Makes the "stats not received" warning in Update log only once.
    /// </summary>
    bool notifiedThatStatsNotReceived = false;

    /// <summary>
    /// Only queues the score. SteamLeaderboards.FlushScores uploads queued scores from Update every
    /// 5 seconds outside VR mode.
    /// </summary>
    void UpdateLeaderboard(string name, int value)
    {
        if (isStatsResetting || !canLoadAndFlush)
            return;

        SteamLeaderboards.EnqueueScore(name, value);
    }

    [HideInInspector]
    public bool GhostFlushRequired;

    /// <summary>
    /// Writes each loaded stat whose IsFlushNeeded is set, or every loaded stat when force is true,
    /// then commits them with one StoreStats call. Update calls it with false every 7 seconds.
    /// </summary>
    public void FlushStats(bool force)
    {
        if (isStatsResetting || !canLoadAndFlush)
            return;

        if (!SteamManager.Initialized)
            return;

        for (int i = 0; i < possibleStatValues.Length; ++i)
        {
            GameStat st = possibleStatValues[i];

            if (!st.IsLoaded)
            {
                Debug.LogErrorFormat("Stat not loaded, will not flush: {0}", st.Id);
                continue;
            }

            // Marking a store as required here also commits any achievements set since the last
            // store.
            if (st.IsFlushNeeded || force)
            {
                isStatsStoreRequired = true;

                if (!SteamUserStats.SetStat(st.Id, st.Value))
                {
                    Debug.LogWarningFormat("Failed flushing steam stat {0}, value {1}, steam value {2}, dirtyValue {3}", st.Id, st.Value, st.SteamValue, st.DirtyValue);
                    // When SetStat fails, DirtyValue is set back to SteamValue rather than the
                    // stat being flushed. The leaderboard below still receives st.Value.
                    st.DirtyValue = st.SteamValue;
                }
                else st.Flush();

                // Maps each stat id to its leaderboard name. A new integer stat needs a case here,
                // or every flush of it logs an error.
                switch (st.Id)
                {
                    case "STAT_VERSION":
                        break;
                    case "STAT_NUM_PEOPLE_HIT":
                        UpdateLeaderboard("People Hit", st.Value);
                        break;
                    case "STAT_METERS_JUMPED":
                        UpdateLeaderboard("Meters Jumped", st.Value);
                        break;
                    case "STAT_LONGEST_JUMP":
                        UpdateLeaderboard("Longest Jump", st.Value);
                        break;
                    case "STAT_NUM_TRACKS_CREATED":
                        UpdateLeaderboard("Tracks Created", st.Value);
                        break;
                    case "STAT_NUM_WINS":
                        UpdateLeaderboard("Campaign Podium Finishes", st.Value);
                        break;
                    case "STAT_NUM_WINS_1ST":
                        UpdateLeaderboard("Campaign Podium Gold", st.Value);
                        break;
                    case "STAT_NUM_CAMPAIGNS_WON":
                        UpdateLeaderboard("Campaign Seasons Won", st.Value);
                        break;
                    case "STAT_LEVEL_REACHED":
                        UpdateLeaderboard("Max Racer Level", st.Value);
                        break;
                    case "STAT_SEASON_REACHED":
                        UpdateLeaderboard("Max Season", st.Value);
                        break;
                    case "STAT_CASH_EARNED":
                        UpdateLeaderboard("Cash Earned", st.Value);
                        break;
                    case "STAT_XP_GAINED":
                        UpdateLeaderboard("XP Gained", st.Value);
                        break;
                    case "STAT_FRAGS":
                        UpdateLeaderboard("Cars Fragged", st.Value);
                        break;
                    default:
                        Debug.LogErrorFormat("Unknown stat in leaderboard update: {0}", st.Id);
                        break;
                }
            }
        }

        for (int i = 0; i < possibleStatFloatValues.Length; ++i)
        {
            GameStatFloat st = possibleStatFloatValues[i];
            if (!st.IsLoaded)
            {
                Debug.LogErrorFormat("Stat not loaded, will not flush: {0}", st.Id);
                continue;
            }

            if (st.IsFlushNeeded || force)
            {
                isStatsStoreRequired = true;

                if (!SteamUserStats.SetStat(st.Id, st.Value))
                {
                    Debug.LogWarningFormat("Failed flushing steam Float stat {0}, value {1}, steam value {2}, dirtyValue {3}", st.Id, st.Value, st.SteamValue, st.DirtyValue);
                    st.DirtyValue = st.SteamValue;
                }
                else st.Flush();

                switch (st.Id)
                {
                    case "STAT_KM_DRIVEN":
                        // The leaderboard takes whole kilometres, so 12.9 km is sent as 12.
                        UpdateLeaderboard("KM Driven", Mathf.FloorToInt(st.Value));
                        break;
                }
            }
        }

        // these changed but not flushed
        if (isStatsStoreRequired && SteamManager.Initialized && !isStatsResetting)
        {
            // On failure the flag stays set, so the next FlushStats retries the store even if no
            // stat changed in between.
            if (!SteamUserStats.StoreStats())
                Debug.LogWarning("Could not store stats in steam :(");
            else
                isStatsStoreRequired = false;
        }
    }

    /// <summary>
    /// Static entry point. It ignores calls while there is no instance, while a reset is running or
    /// before the version check has passed; an unknown id is logged.
    /// </summary>
    public static void UnlockAchievement(String achievment)
    {
        if (Instance == null)
            return;

        if (Instance.isStatsResetting || !Instance.canLoadAndFlush)
            return;

        Achievement ach = Instance.FindAchievement(achievment);

        if (ach == null)
            Debug.LogErrorFormat("Can not unlock achievement {0}: not found in possible list.", achievment);
        else
            Instance.UnlockAchievement(ach);
    }

    /// <summary>
    /// Sets the local flag and the Steam achievement at once. The achievement only reaches Steam's
    /// servers at the next successful StoreStats in FlushStats, up to 7 seconds later.
    /// </summary>
    void UnlockAchievement(Achievement ach)
    {
        if (!isInitialized)
            return;

        if (Instance.isStatsResetting || !Instance.canLoadAndFlush)
            return;

        ach.IsAchieved = true;

        SteamUserStats.SetAchievement(ach.Id);
            
        isStatsStoreRequired = true;
    }

    /// <summary>
    /// True only on the instance kept by Awake. Only that instance clears Instance and logs "Game
    /// End" when disabled.
    /// </summary>
    private bool isInitialCopy;

    /// <summary>
    /// The first instance becomes the persistent singleton with a starting screenshot gap of 30–89
    /// seconds. Any later copy destroys its own GameObject.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            isInitialCopy = true;

            TimeBetweenScreenshots = UnityEngine.Random.Range(30, 90);

            DontDestroyOnLoad(gameObject);
        }
        else
            Destroy(gameObject);
    }
    
    /// <summary>
    /// Sends the event with context values; for example, 100 seconds of play gives playtime_minutes
    /// 2 (1.67 rounded). Any exception is caught and logged so it cannot escape into Update or
    /// OnDisable.
    /// </summary>
    void LogAnalyticsEvent(string ev)
    {
        try
        {
            Dictionary<String, System.Object> aux = new Dictionary<string, object>()
            {
                { "version", VersionInfo.VERSION },
                { "steam", this.IsInitialized },
                { "custom_tracks", CachedResources.CustomTrackCount },
                { "custom_cars", CachedResources.CustomCarCount },
                { "workshop_tracks", CachedResources.WorkshopTrackCount },
                { "workshop_cars", CachedResources.WorkshopCarCount },
                { "localtime_hour", DateTime.Now.Hour },
                { "localtime_weekday", DateTime.Now.DayOfWeek.ToString() },
                { "playtime_minutes", Mathf.RoundToInt(Time.realtimeSinceStartup / 60.0f)}
            };
            MiscUtils.LogAnalyticsEvent(ev, aux);
        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("Exception when logging analytics event from SteamStats: {0}", e.Message);
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Runs 10 seconds after each stats request and flags Steam as broken if stats still are not
    /// usable by then.
    /// </summary>
    void CheckIfStatsReceived()
    {
        if (!IsStatsReceived)
        {
            SteamIsBroken = true;
            Msg.Trigger("msg.on_steam_custom_msg", "Connection to Steam seems broken. Leaderboards, Achievements and Asynchronous Multiplayer will not work. If you are using Steam, try restarting the game.");
        }
    }

    private void Update()
    {
        // Waits until the level has run over 5 seconds and cached resources have finished loading,
        // so the custom and workshop counts in the event are populated.
        if (!analyticsSent && Time.timeSinceLevelLoad > 5.0f && !CachedResources.IsLoading)
        {
            analyticsSent = true;
            LogAnalyticsEvent("Game Start");
        }

        if (!SteamManager.Initialized || isStatsResetting)
            return;

        if (!isStatsRequested)
        {
            // If RequestCurrentStats returns false, the flag stays false and the request, along
            // with another 10-second check, is repeated the next frame.
            isStatsRequested = SteamUserStats.RequestCurrentStats();
            Invoke("CheckIfStatsReceived", 10);
        }

        if (!isStatsReceived)
        {
            // After 30 seconds of real time without stats, a warning is logged once, and the
            // method keeps returning here every frame.
            if (Time.realtimeSinceStartup > 30)
            {
                if (notifiedThatStatsNotReceived == false)
                {
                    notifiedThatStatsNotReceived = true;
                    Debug.LogWarning("Stats not received, Steam won't work");
                }
            }
            return;
        }

        if (!canLoadAndFlush)
            return;

        // Global achievement percentages are requested once, only after stats are loaded and the
        // version check has passed.
        if (isStatsReceived && !isAchievementPercentagesRequested)
        {
            isAchievementPercentagesRequested = true;
            Debug.Log("Requesting achievements");
            SteamAPICall_t handle = SteamUserStats.RequestGlobalAchievementPercentages();
            CallResult<GlobalAchievementPercentagesReady_t> result = new CallResult<GlobalAchievementPercentagesReady_t>();
            // On failure the callback still calls SetAchievementPercentages with the skip flag, so
            // names, descriptions and unlock state are still read.
            result.Set(handle, (rslt, isFail) =>
            {
                bool isFailure = isFail || rslt.m_eResult != EResult.k_EResultOK;

                if (isFailure)
                {
                    Debug.LogWarningFormat("Failed receiving achievement percentages! {0}", rslt.m_eResult);
                }

                SetAchievementPercentages(isFailure);
            });

            StartCoroutine(
                SteamTools.AsyncTrackApiCallStatus(handle, result, "RequestGlobalAchievementPercentages")
            );
        }

        if (timeToNextStatsFlush <= 0)
        {
            timeToNextStatsFlush = 7;
            FlushStats(false);
        }
        else
            timeToNextStatsFlush -= Time.deltaTime;

        // Leaderboard uploads are skipped entirely in VR mode, so queued scores are not sent
        // there.
        if (!GameRuntime.GetBool(Const.VR_MODE))
        {
            if (timeToNextLeaderboardWrite <= 0)
            {
                timeToNextLeaderboardWrite = 5;
                SteamLeaderboards.FlushScores();
            }
            else
                timeToNextLeaderboardWrite -= Time.deltaTime;
        }
    }

    private float timeToNextLeaderboardWrite;

    private bool isAchievementPercentagesRequested;

    /// <summary>
    /// Overwrites each achievement's IsAchieved and UnlockTime with Steam's values and reads its
    /// display attributes. An achievement Steam cannot return keeps its old data.
    /// </summary>
    void SetAchievementPercentages(bool skipPercentages)
    {
        foreach (Achievement ach in possibleAchievements)
        {
            if (SteamUserStats.GetAchievementAndUnlockTime(ach.Id, out ach.IsAchieved, out ach.UnlockTime))
            {
                ach.Name = SteamUserStats.GetAchievementDisplayAttribute(ach.Id, "name");
                ach.Description = SteamUserStats.GetAchievementDisplayAttribute(ach.Id, "desc");
                ach.Hidden = SteamUserStats.GetAchievementDisplayAttribute(ach.Id, "hidden");
                if (skipPercentages)
                {
                    ach.SkipPercentages = true;
                }
                else
                {
                    if (!SteamUserStats.GetAchievementAchievedPercent(ach.Id, out ach.AchievedPercent)) {
                        Debug.LogWarningFormat("Cannot get achievement unlocked %");
                    }
                }
             }
             else
             {
                Debug.LogWarning( "Could not get achievement " + ach.Id  + " from steam" );
            }
        }
    }

    /// <summary>
    /// Stats are initialized before the message handlers are subscribed.
    /// </summary>
    private void OnEnable()
    {
        InitializeStats();

        Msg.Subscribe("msg.on_increment_stat", this.OnIncrementStat);
        Msg.Subscribe("msg.on_increment_stat", this.OnIncrementStatByAmount);
        Msg.Subscribe("msg.on_set_stat", this.OnSetStat);
    }


    /// <summary>
    /// Cancelling invokes and coroutines stops any pending CheckIfStatsReceived and any reset still
    /// in progress.
    /// </summary>
    private void OnDisable()
    {
        if (isInitialCopy)
        {
            Instance = null;
            LogAnalyticsEvent("Game End");
        }

        CancelInvoke();
        StopAllCoroutines();

        Msg.Unsubscribe("msg.on_increment_stat", this.OnIncrementStat);
        Msg.Unsubscribe("msg.on_increment_stat", this.OnIncrementStatByAmount);
        Msg.Unsubscribe("msg.on_set_stat", this.OnSetStat);
    }
}
