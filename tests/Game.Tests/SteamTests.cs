using Steamworks;

/// Steam: stats and achievements, leaderboards, the daily challenge, the workshop, screenshots and the no-Steam notice.
public class SteamTests : GameTest
{
    static SteamStats BootWithSteam()
    {
        Boot();
        return StartSteam();
    }

    /// The main menu scene's kept-on-load Steam object, once its stats are usable.
    static SteamStats StartSteam()
    {
        var stats = new GameObject("Steam Stats").AddComponent<SteamStats>();
        Assert.True(Host.RunUntil(() => stats.IsStatsReceived, 600));
        return stats;
    }

    static int SteamStat(string id)
    {
        SteamUserStats.GetStat(id, out int value);
        return value;
    }

    static string[] Rows(Transform list) => list.GetComponentsInChildren<LeaderboardEntryItem>()
        .Select(e => $"{e.PositionText.text} {e.NameText.text} {e.ValueText.text}").ToArray();

    [Fact]
    public void StatsAreReceivedChangedByARaceStoredAndReadBackAndAnAchievementUnlocksOnceAndShowsAsUnlocked()
    {
        SteamStats stats = BootWithSteam();
        Assert.Equal(1, SteamStat("STAT_VERSION"));

        // A pedestrian hit, cash and kilometres, as the race reports them; they are flushed to Steam.
        Msg.Trigger("msg.on_increment_stat", "STAT_NUM_PEOPLE_HIT");
        Msg.Trigger("msg.on_increment_stat", "STAT_CASH_EARNED", 250);
        SteamStats.IncrementFloat("STAT_KM_DRIVEN", 2.5f);
        Assert.True(Host.RunUntil(() => SteamStat("STAT_NUM_PEOPLE_HIT") == 1, 900));
        Assert.Equal(250, SteamStat("STAT_CASH_EARNED"));
        SteamUserStats.GetStat("STAT_KM_DRIVEN", out float km);
        Assert.Equal(2.5f, km);

        // The next start reads them back and goes on from there.
        Object.Destroy(stats.gameObject);
        Host.Frame();
        StartSteam();
        Msg.Trigger("msg.on_increment_stat", "STAT_NUM_PEOPLE_HIT");
        Msg.Trigger("msg.on_set_stat", "STAT_LEVEL_REACHED", 3);
        Assert.True(Host.RunUntil(() => SteamStat("STAT_NUM_PEOPLE_HIT") == 2, 900));
        Assert.Equal((250, 3), (SteamStat("STAT_CASH_EARNED"), SteamStat("STAT_LEVEL_REACHED")));

        // Cash earned just before a race reaches the stat: the race scene's own Steam object leaves for the kept one.
        Msg.Trigger("msg.on_increment_stat", "STAT_CASH_EARNED", 400);
        Host.RunFrames(60);
        SwitchScene("QuickRace");
        new GameObject("Steam Stats").AddComponent<SteamStats>();
        Assert.True(Host.RunUntil(() => SteamStat("STAT_CASH_EARNED") == 650, 900));

        // An achievement unlocks once.
        SteamStats.UnlockAchievement("ACH_COSMOS");
        SteamUserStats.GetAchievementAndUnlockTime("ACH_COSMOS", out bool achieved, out uint at);
        Assert.True(achieved);
        Host.RunFrames(100, 0.1f);
        SteamStats.UnlockAchievement("ACH_COSMOS");
        SteamUserStats.GetAchievementAndUnlockTime("ACH_COSMOS", out _, out uint again);
        Assert.Equal(at, again);

        // The achievements menu lists every achievement, this one unlocked.
        GameObject scene = Root("Menu Scene");
        var menu = Menu<AchievementsMenu>("Achievements Menu", Canvas("Achievements Menu", scene));
        menu.ItemPrefab = Add<AchievementView>("Achievement", Root("Prefabs"));
        Sprite unlocked = Art("Cosmos"), locked = Art("Cosmos Locked");
        Set(menu.ItemPrefab, "achievementNames", new[] { "ACH_COSMOS", "ACH_PARTY" });
        Set(menu.ItemPrefab, "achievementSprites", new[] { unlocked, unlocked });
        Set(menu.ItemPrefab, "achievementSpritesUnachieved", new[] { locked, locked });
        scene.SetActive(true);
        Assert.True(Host.RunUntil(() => menu.Container.childCount == SteamStats.Instance.Achievements.Length, 60));
        var views = menu.Container.GetComponentsInChildren<AchievementView>();
        AchievementView cosmos = views.Single(v => v.TitleText.text == "ACH_COSMOS"), party = views.Single(v => v.TitleText.text == "ACH_PARTY");
        Assert.Equal((unlocked, true), (cosmos.AchievementImage.sprite, cosmos.AchievedAtText.gameObject.activeSelf));
        Assert.Equal((locked, false), (party.AchievementImage.sprite, party.AchievedAtText.gameObject.activeSelf));
    }

    [Fact]
    public void ATrackTimeIsListedRankedAmongOthersAndTheFriendsSwitchChangesTheRequest()
    {
        BootWithSteam();
        TrackData track = CachedResources.LoadTrackData("Area 51");
        CarSO car = CachedResources.GetFactoryOrWorkshopCarByModel("Hornet");
        string board = SteamLeaderboards.TrackLeaderboardName(track, car);
        var ghost = new GhostData(track.Title, car.Id, "Ann") { Time = 61f };
        ghost.Positions.AddRange(Enumerable.Range(0, 600).Select(i => new Vector2(i, 0)));
        ghost.Rotations.AddRange(Enumerable.Repeat(Quaternion.identity, 600));
        Host.AddLeaderboardScore(board, "Ann", 61000, attachedFile: JsonUtility.ToJson(ghost).Zip());
        Host.AddLeaderboardScore(board, "Bob", 65000);

        // The race results open the track's board.
        GameRuntime.SetParam(Const.RaceTrackSelected, board);
        GameObject scene = Root("Leaderboard Scene");
        var toggle = Add<IntMultiTogglerButton>("Leaderboard Type", scene, typeof(Button));
        (toggle.SettingName, toggle.ValueNames, toggle.TriggerMessageAfterToggle) = ("LeaderboardType", new[] { "Global", "Friends" }, "msg.on_leaderboard_type_change");
        var menu = Menu<TrackLeaderboardMenu>("Track Leaderboard Menu", Canvas("Track Leaderboard Menu", scene));
        menu.EntryPrefab = Add<LeaderboardEntryItem>("Entry", Root("Prefabs"));
        scene.SetActive(true);
        Assert.True(Host.RunUntil(() => menu.ContentMain.childCount == 2, 120));
        Assert.Equal("Area 51 / Hornet", menu.TitleText.text);
        Assert.True(menu.NoScoreView.activeSelf);

        // The time attack's best lap goes up at the next flush; a refresh lists it ranked among the others.
        SteamLeaderboards.WriteTrackLeaderboardEntry(track, car, 63.2f, null);
        Host.RunFrames(400);
        menu.RefreshButton.onClick.Invoke();
        var ranked = new[] { "1 Ann 61.00s", "2 Player 63.20s", "3 Bob 65.00s" };
        Assert.True(Host.RunUntil(() => Rows(menu.ContentMain).SequenceEqual(ranked) && Rows(menu.ContentPlayer).SequenceEqual(ranked), 120));
        Assert.False(menu.NoScoreView.activeSelf);

        // Friends only: the player has no friends on Steam, so the list holds the player alone.
        toggle.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1, ConfigurationState.LeaderboardType);
        Assert.True(Host.RunUntil(() => Rows(menu.ContentMain).SequenceEqual(new[] { "2 Player 63.20s" }), 120));

        // Back to all players: racing Ann's row is a time attack against her downloaded ghost, which drives her lap.
        toggle.GetComponent<Button>().onClick.Invoke();
        Assert.True(Host.RunUntil(() => Rows(menu.ContentMain).SequenceEqual(ranked), 120));
        menu.ContentMain.GetComponentsInChildren<LeaderboardEntryItem>().First().Button.onClick.Invoke();
        DialogInput.Instance.BtnOk.onClick.Invoke();
        Race();
        CarGhostRecorder recorder = Car.PlayerCars.Single().Checkpoints.Ghost;
        Assert.True(Host.RunUntil(() => recorder.BestGhost?.GhostName == "Ann", 600));
        Lap(Car.PlayerCars);
        Host.RunFrames(30);
        Assert.Contains((Vector2)recorder.CarGhost.transform.position, ghost.Positions);
    }

    [Fact]
    public void TheDailyChallengePicksTheSameTrackEveryRunOfTheDayAndItsLeaderboardTakesAScore()
    {
        BootWithSteam();
        // A day's pick is the same in every run: these came from another run.
        Assert.Equal(("Yakuza", "Pebble"), (CachedResources.GetDailyChallengeTrack("03/14/2021").Title, CachedResources.GetDailyChallengeCar("03/14/2021").Model));

        // The menu shows today's challenge; racing it sends the race to today's board.
        string today = MiscUtils.FormatDate(MiscUtils.Today());
        string pick = $"{today} / {CachedResources.GetDailyChallengeTrack(today).Title} / {CachedResources.GetDailyChallengeCar(today).Model}";
        GameObject scene = Root("Daily Scene");
        var menu = Menu<DailyChallengeMenu>("Daily Challenge Menu", Canvas("Daily Challenge Menu", scene));
        menu.EntryPrefab = Add<LeaderboardEntryItem>("Entry", Root("Prefabs"));
        scene.SetActive(true);
        Assert.True(Host.RunUntil(() => menu.TitleText.text == pick, 120));
        Assert.Equal(7, menu.DaysDropdown.options.Count);
        menu.RaceItButton.onClick.Invoke();
        Assert.True(GameRuntime.GetBool(Const.DAILY_CHALLENGE));
        Assert.Equal("Daily:" + today, GameRuntime.GetString(Const.CURRENT_LEADERBOARD_NAME));

        // The race's best lap goes to that board.
        SteamLeaderboards.WriteDailyLeaderboardEntry(GameRuntime.GetString(Const.CURRENT_LEADERBOARD_NAME), 70.5f, null);
        Host.RunFrames(400);
        var scores = new List<int>();
        SteamLeaderboards.LoadDailyLeaderboardEntries(today, true, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, e => scores.AddRange(e.Select(x => x.m_nScore)));
        Assert.True(Host.RunUntil(() => scores.Count == 1, 60));
        Assert.Equal(70500, scores[0]);
    }

    /// What the editors write for an upload: the item file zipped in its own folder, with a preview beside it.
    static string ModFolder(string name, string file, string json)
    {
        string dir = Path.Combine(Application.persistentDataPath, "Uploads", name);
        FileUtils.WriteTextZipped(Path.Combine(dir, file), json);
        File.WriteAllBytes(Path.Combine(dir, "item.jpg"), new Texture2D(2, 2).EncodeToJPG());
        return dir;
    }

    [Fact]
    public void PublishedTracksAndCarsAreListedLoadedAndRemovedOnUnsubscribe()
    {
        BootWithSteam();
        string track = ModFolder("My Loop", "item.track", JsonUtility.ToJson(CachedResources.LoadTrackData("The Loop")));
        SteamMods.CreateOrUpdateItem(track, track + "/item.jpg", "My Loop", "", "track", new[] { "Track", "Closed" });
        CarSO hornet = CachedResources.GetFactoryOrWorkshopCarByModel("Hornet");
        string car = ModFolder("hot-rod", "item.car", JsonUtility.ToJson(hornet).Replace(hornet.Id, "custom-hot-rod"));
        SteamMods.CreateOrUpdateItem(car, car + "/item.jpg", "Hot Rod", "Fast", "car", new[] { "Car" });
        Host.RunFrames(20);

        // The mod manager downloads the subscriptions behind the loading screen; the cache loads them.
        GameObject scene = Root("Mods Scene");
        var mods = Add<ModManagerMenuPanel>("Mod Manager", scene);
        (mods.SectionNames, mods.PanelWidths) = (new[] { "Tracks", "Cars", "Mods" }, new[] { 400, 400, 400 });
        mods.ModItemPrefab = Add<ModItem>("Mod", Root("Prefabs"));
        scene.SetActive(true);
        Host.Frame();
        mods.ReloadModsButton.onClick.Invoke();
        Assert.True(Host.RunUntil(() => !SteamMods.IsDownloading && !CachedResources.IsLoading, 600));
        Assert.Equal(new[] { "My Loop" }, CachedResources.WorkshopTrackNames);
        Assert.Equal(new[] { "Hot Rod" }, CachedResources.WorkshopCars.Select(c => c.Model));
        Assert.Equal(CachedResources.LoadTrackData("The Loop").Path.NumPoints, CachedResources.LoadTrackData("My Loop").Path.NumPoints);

        // Each section lists its kind; removing the track unsubscribes it and drops it from the game's lists.
        Msg.Trigger("msg.on_menu_mods_section", 1);
        Assert.True(Host.RunUntil(() => mods.CarsParent.childCount == 1, 120));
        Assert.Equal("Hot Rod", mods.CarsParent.GetComponentInChildren<ModItem>().TitleText.text);
        Msg.Trigger("msg.on_menu_mods_section", 0);
        Assert.True(Host.RunUntil(() => mods.TracksParent.childCount == 1, 120));
        ModItem item = mods.TracksParent.GetComponentInChildren<ModItem>();
        Assert.Equal(("My Loop", "Player"), (item.TitleText.text, item.AuthorText.text));
        item.RemoveButton.onClick.Invoke();
        Host.RunFrames(5);
        Assert.Empty(CachedResources.WorkshopTrackNames);
        Assert.Equal(new[] { "Hot Rod" }, SteamMods.GetSubscribedItems().Select(m => m.m_rgchTitle));
        Assert.Equal(0, mods.TracksParent.childCount);
    }

    /// The no-Steam notice and an object that only shows without Steam, in a menu.
    internal static (NoSteamButton, GameObject) Notices()
    {
        GameObject scene = Root("Menu Scene");
        var notice = Add<NoSteamButton>("No Steam", scene, typeof(CanvasGroup), typeof(Button));
        GameObject steamless = Obj("Steamless", scene, typeof(DestroyIfSteamWorks));
        scene.SetActive(true);
        Host.RunFrames(300);
        return (notice, steamless);
    }

    [Fact]
    public void ScreenshotsWaitTheirIntervalAndTheNoSteamNoticeShowsWhenFewPlayersAreKnown()
    {
        const string skipped = "Log: Not taking screenshot, menu demo logic running";
        BootWithSteam();
        (NoSteamButton notice, GameObject steamless) = Notices();
        Assert.True(steamless == null);
        Assert.Equal(1f, notice.GetComponent<CanvasGroup>().alpha);
        notice.GetComponent<Button>().onClick.Invoke();
        Assert.True(notice.NoSteamPanel.activeSelf);

        // The first screenshot comes 5 to 20 minutes after the start; behind the menu demo it is skipped, and the next
        // waits a full interval again.
        MenuDemoLogic.IsRunning = true;
        SteamStats.TakeScreenshot();
        Assert.DoesNotContain(skipped, Log);
        Host.RunFrames(5000, 0.3f);
        SteamStats.TakeScreenshot();
        SteamStats.TakeScreenshot();
        Assert.Single(Log, skipped);
    }

    [Fact]
    public void TheNoSteamNoticeLeavesWhenTheBoardsShowFivePlayers()
    {
        foreach (string board in new[] { "People Hit", "Max Racer Level", "KM Driven", "Campaign Podium Finishes" })
            for (int i = 0; i < 5; i++)
                Host.AddLeaderboardScore(board, "Racer " + i, 10 + i, lowerIsBetter: false);
        BootWithSteam();
        (NoSteamButton notice, _) = Notices();
        Assert.False(notice.gameObject.activeSelf);
    }
}
