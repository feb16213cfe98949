/// The campaign: new campaigns and their saves, stages, race rewards, weeks and seasons, the endings, car upgrades.
public class CampaignTests : GameTest
{
    public CampaignTests()
    {
        GameRuntime.SetParam(Const.CampaignDifficulty, 1);
        ConfigurationState.ShowCutscenes = 0;
    }

    [Fact]
    public void ANewCampaignIsSavedWithItsPlanListedLoadsBackEqualAndIsDeleted()
    {
        NewCampaignMenuPanel panel = NewCampaignPanel(1);
        Racer.Selected = new Racer { Name = "Bob", IsHuman = true };
        // The toggler starts at NORMAL; one click makes it HARD.
        panel.DifficultyToggler.GetComponent<Button>().onClick.Invoke();
        panel.CampaignNameText.text = "Alpha";
        Msg.Trigger("msg.on_campaign_create_new");

        CampaignState c = Campaign.Current;
        Assert.Equal(("Alpha", 2, true, 1, 1, 1), (c.Name, c.DifficultyLevel, c.IsValid, c.CurrentSeason, c.CurrentWeek, c.CurrentStage));
        Assert.NotNull(c.Story);
        Assert.All(c.Plan.StageTemplates, t => Assert.Contains(t, GameResources.Instance.GenParams.Select(p => p.name)));
        Assert.Equal(35, c.Plan.StageSeeds.Distinct().Count());
        Assert.All(c.Plan.StageLengthMeters, l => Assert.InRange(l, 1000, 6400));
        // The fifth day of each week is the boss stage, always with a mission.
        Assert.All(Enumerable.Range(1, 7), w => Assert.NotEqual(Mission.Type.NONE, c.Plan.StageMissions[CampaignStage.StageIndex(w, 5)]));
        Assert.True(Host.RunUntil(() => SceneSwitch.CurrentScene == "Campaign", 30));

        // The Campaign scene asks for the first racer: a new one, whichever racer a quick race had selected before.
        AddRacerMenu add = null;
        Load("Campaign", (scene, p) =>
        {
            GameObject canvas = Canvas("Campaign Main Menu", scene);
            Menu<CampaignMainMenu>("Campaign Main Menu", canvas);
            add = Menu<AddRacerMenu>("Add Racer Menu", canvas);
            add.UnselectedAvatar = Art("Unselected");
            (add.RndNameButton, add.RndTeamButton) = (Add<RandomizeTextFieldButton>("Name", add, typeof(Button)), Add<RandomizeTextFieldButton>("Team", add, typeof(Button)));
            (add.HumanTogglerButton, add.SkillSlider) = (Add<IntBoolTogglerButton>("Human", add, typeof(Button)), Add<FloatTogglerSlider>("Skill", add));
            add.VoicePitchSlider = Add<VoicePitchSlider>("Voice", add);
            Add<TextMeshProUGUI>("Label", add.RegisterButton);
            var lineup = Menu<RacerListMenu>("Racer List Menu", canvas);
            var row = lineup.RacerListItemPrefab = Add<RacerListItem>("Racer Row", p);
            row.PlayerIcon = Add<PlayerIcon>("Player", row, typeof(WithTooltip));
            (row.PlayerIcon.Tooltip, row.PlayerIcon.PlayerIcons, row.PlayerTooltip) = (row.PlayerIcon.GetComponent<WithTooltip>(), new Sprite[5], row.PlayerIcon.GetComponent<WithTooltip>());
        });
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Add Racer Menu", 30));
        Assert.Equal("REGISTER NEW RACER", add.MenuTitleText.text);
        // With the lineup full, its Add Racer after an Edit of another racer asks for a new racer again.
        for (int i = 0; i < Campaign.TargetRacerCount; i++)
            c.AddRacer(new Racer { Name = "R" + i, IsHuman = i == 0, Avatar = "R" + i });
        Msg.Trigger("msg.on_switch_menu", "Racer List Menu");
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Racer List Menu", 10));
        Host.RunFrames(3);
        Object.FindObjectsOfType<RacerListItem>().First(i => i.name == "RacerListItem_R3").EditBtn.onClick.Invoke();
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Add Racer Menu", 10));
        Assert.Equal("EDIT RACER PROFILE", add.MenuTitleText.text);
        Msg.Trigger("msg.on_menu_back");
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Racer List Menu", 10));
        Msg.Trigger("msg.on_switch_menu", "Add Racer Menu");
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Add Racer Menu", 10));
        Assert.Equal("REGISTER NEW RACER", add.MenuTitleText.text);

        CampaignState saved = Campaign.AvailableSaves.Single();
        Assert.NotSame(c, saved);
        Assert.Equal(JsonUtility.ToJson(c), JsonUtility.ToJson(saved));
        Campaign.LoadState(saved);
        Assert.Same(saved, Campaign.Current);
        Campaign.DeleteState(saved);
        Assert.Empty(Campaign.AvailableSaves);
        Assert.Null(Campaign.Current);
        Assert.False(Directory.Exists(Campaign.SaveDir(saved)));
    }

    [Fact]
    public void TheNewCampaignPanelRefusesABlankOrTakenNameOrALockedDifficultyAndOnlyReadableSavesAreListed()
    {
        NewCampaignMenuPanel panel = NewCampaignPanel(3);
        Campaign.CreateNew("Alpha");
        foreach (string name in new[] { " ", "Alpha ", "Beta" })
        {
            // HARD needs level 3, which no racer has reached yet.
            if (name == "Beta")
                panel.DifficultyToggler.GetComponent<Button>().onClick.Invoke();
            panel.CampaignNameText.text = name;
            Msg.Trigger("msg.on_campaign_create_new");
            Assert.True(DialogInput.Instance.IsVisible);
            DialogInput.Instance.HideDialog();
        }
        Assert.Equal(new[] { "Alpha" }, Campaign.AvailableSaves.Select(s => s.Name));

        // An older save is listed but not valid; an unreadable one is left out.
        Campaign.Current.Version = 4;
        Campaign.SaveState();
        string broken = Path.GetDirectoryName(Campaign.SaveDir(Campaign.Current)) + "/Broken";
        Directory.CreateDirectory(broken);
        File.WriteAllText(broken + "/Campaign.dat", "{oops");
        Assert.False(Campaign.AvailableSaves.Single().IsValid);
    }

    [Fact]
    public void AStageIsGeneratedFromThePlanIntoItsFilesAndItsRaceGetsThePlannedMission()
    {
        // A plan whose stages generate in seconds (some plans take minutes).
        UnityEngine.Random.InitState(2);
        CampaignScene s = StartCampaign();
        CampaignState c = Campaign.Current;
        AddTrack(s.Root, s.Prefabs);
        var track = s.Root.GetComponentInChildren<Track>(true);
        var stages = Add<GenerateStage>("Stages", s.Root);
        (stages.Track, stages.Gen, stages.ObjEd) = (track, track.GetComponent<GenerateTrack>(), track.GetComponentInChildren<ObjectsEditor>(true));
        (stages.ScreenshotCamera = Add<ScreenshotCamera>("Screenshot Camera", s.Root, typeof(Camera))).Road = track.rc;
        s.Root.SetActive(true);

        // The dashboard asks for the week's stages, each from its planned template, seed and length.
        var seeds = new Dictionary<int, int>();
        UnityEngine.Events.UnityAction<int, int> onStage = (w, n) => seeds[n] = Track.Current.Data.Seed;
        Msg.Subscribe("msg.on_campaign_stage_generated", onStage);
        Assert.True(Host.RunUntil(() => seeds.Count == 5, 20000));
        Msg.Unsubscribe("msg.on_campaign_stage_generated", onStage);
        for (int n = 1; n <= 5; n++)
        {
            CampaignStage stage = c.GetStage(1, n);
            var data = new TrackData();
            JsonUtility.FromJsonOverwrite(FileUtils.ReadTextZipped(Campaign.StageFile(stage, "track")), data);
            Assert.True(File.Exists(Campaign.StageFile(stage, "jpg")));
            Assert.Equal((c.Plan.StageSeeds[stage.Index], stage.TrackName), (stage.Seed, data.Title));
            Assert.StartsWith(c.Plan.StageTemplates[stage.Index], data.TrackGenerationTemplate);
            int laps = Mathf.Max(1, Mathf.CeilToInt(c.Plan.StageLengthMeters[stage.Index] / (float)data.Path.LengthMeters));
            Assert.Equal(data.Path.IsClosed ? laps : 1, stage.Laps);
        }

        // The week's special stage is next (a race at the hardest difficulty, with cutscenes on): its card starts the
        // campaign race with the fee taken and player 1 given the planned mission, shown in the cutscenes first.
        (c.CurrentStage, c.DifficultyLevel, ConfigurationState.ShowCutscenes) = (5, 3, 1);
        c.Plan.StageMissions[CampaignStage.StageIndex(1, 5)] = Mission.Type.MAKE_SURE_CAR_X_COMES_LAST;
        var card = Add<CampaignTrackCard>("Card", s.Root, typeof(ButtonWithSelectCallback));
        (card.CardTextPrefab, card.GeneratingIconRotator) = (Add<CardTextLine>("Line", s.Prefabs), Add<ConstantRotator>("Spinner", card));
        Host.Frame();

        // The card's Regenerate draws a new road for the stage, which still follows its plan.
        CampaignStage first = c.GetStage(1, 1);
        TrackData Saved(CampaignStage st) => JsonUtility.FromJson<TrackData>(FileUtils.ReadTextZipped(Campaign.StageFile(st, "track")));
        List<Vector2> road = Saved(first).Path.FullPoints;
        card.Load(first);
        card.RegenerateButton.onClick.Invoke();
        Assert.True(Host.RunUntil(() => Campaign.StageExists(1, 1) && c.GetStage(1, 1) != first, 20000));
        Host.RunFrames(10);
        CampaignStage again = c.GetStage(1, 1);
        Assert.NotEqual(road, Saved(again).Path.FullPoints);
        Assert.StartsWith(c.Plan.StageTemplates[again.Index], Saved(again).TrackGenerationTemplate);
        Assert.Equal(c.Plan.StageSeeds[again.Index], again.Seed);

        CampaignStage special = c.GetStage(1, 5);
        special.Mode = RaceMode.RaceModeType.Race;
        card.Load(special);
        int cash = c.Racers[0].UsableCash - special.CurrentFeeFor(c.Racers[0]);
        card.Btn.onClick.Invoke();
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Cutscene Menu", 10));
        Assert.Equal((special, true, cash), (CampaignStage.Current, GameRuntime.GetBool(Const.CareerRace), c.Racers[0].UsableCash));
        Assert.Equal(c.Plan.StageMissions[special.Index], c.Racers[0].Mission.MissionType);

        // The cutscene starts over its music and is skipped; in the race the mission's briefing is confirmed, the
        // Director joins armed, the mission's target is marked, and every car's finish raises the rewards flag.
        Host.RunFrames(60);
        s.Cutscene.SkipButton.onClick.Invoke();
        // The AI's own missions need weapons that this race scene leaves out.
        foreach (Racer r in c.Racers.Where(r => !r.IsHuman)) r.Mission = null;
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "QuickRace"));
        // A draw that brings the Director in.
        UnityEngine.Random.InitState(3);
        Load("Race Scene", AddTrack, AddRaceObjects, Firearm);
        Assert.True(Host.RunUntil(() => Object.FindObjectOfType<MissionBriefingPanel>()?.ConfirmButton.interactable == true));
        Object.FindObjectOfType<MissionBriefingPanel>().ConfirmButton.onClick.Invoke();
        Assert.True(Host.RunUntil(() => Car.CarsInGame.All(car => !car.CarPhysics.ControlsLocked)));
        Car director = Assert.Single(Object.FindObjectsOfType<Car>(), car => car.IsPsycho);
        Assert.True(director.Weapon.IsEquipped);
        Assert.Single(Object.FindObjectsOfType<TargetMarker>());
        for (int lap = 0; lap < special.Laps; lap++) Lap(Car.CarsInGame);
        Assert.True(Host.RunUntil(() => GameRuntime.GetBool(Const.RuntimeCampaignRaceFinished), 600));
    }

    /// The race scene's firearm (the Director's, and the gun of a mission against a car), as its resources hold it.
    static void Firearm(GameObject scene, Transform prefabs)
    {
        var gun = Add<WeaponM2>("M2", prefabs);
        gun.BulletPrefab = Add<WeaponBullet>("Bullet", prefabs, typeof(Rigidbody), typeof(BoxCollider));
        gun.ShellPrefab = Add<Rigidbody>("Shell", prefabs, typeof(BoxCollider));
        scene.GetComponentInChildren<GameResources>(true).FirearmPrefabs = new BaseWeapon[] { gun };
    }

    [Fact]
    public void FinishingACampaignRaceGivesItsRewardsAndMovesOnToTheNextStageWeekAndSeason()
    {
        CampaignScene s = StartCampaign();
        CampaignState c = Campaign.Current;
        Racer ann = c.Racers[0];
        (ann.Level, ann.XP) = (3, 150);
        int cash = ann.UsableCash;
        // The race (the track card, RaceRankingsView, CampaignRace) set the stage, wrote the places and raised the flag.
        CampaignStage stage = CampaignStage.Current = c.GetStage(1, 1);
        for (int i = 0; i < c.RacerCount; i++)
            c.Racers[i].SetResult(new StageResult(1, 1) { Position = i + 1, IsFinished = true, CarId = "factory-hornet" });
        GameRuntime.SetParam(Const.RuntimeCampaignRaceFinished, true);
        s.Root.SetActive(true);
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Campaign Race Finished Menu", 60));
        Host.Frame();

        // 1st place: its prize and 22 XP (its 29, scaled by the normal difficulty), which reach level 4 (now the
        // progression's best) and its 400 level-up cash.
        Assert.Equal((4, 0, 25, 1, 4), (ann.Level, ann.XP, ann.PointsTotal, ann.GetResult(stage).Attempts, Progression.State.MaxRacerLevel));
        Assert.Equal(cash + ann.GetResult(stage).PrizeCash + 400, ann.UsableCash);
        var rows = s.RaceFinished.Container.GetComponentsInChildren<StageRewardItem>(true);
        Assert.Equal("22 XP", Get<TMP_Text>(rows.Single(r => Get<TMP_Text>(r, "RacerName").text == "Ann"), "TotalXPText").text);
        Assert.Equal(new[] { 1, 2, 3, 4 }, rows.OrderBy(r => r.transform.GetSiblingIndex()).Select(r => r.Position));
        Assert.Equal(1, rows.Count(r => r.gameObject.activeSelf));
        Assert.False(GameRuntime.GetBool(Const.RuntimeCampaignRaceFinished));
        Assert.Equal((1, 2, 2), (stage.Attempts, c.CurrentStage, Campaign.AvailableSaves.Single().CurrentStage));

        // A retried earlier stage moves nothing; the fifth stage ends the week, and advancing starts the next one.
        c.CurrentStage = 5;
        Campaign.ToNextStage(c.GetStage(1, 4));
        Assert.False(c.IsWeekFinished);
        Campaign.ToNextStage(c.GetStage(1, 5));
        Assert.True(c.IsWeekFinished);
        Campaign.Advance();
        Assert.Equal((2, 1, false), (c.CurrentWeek, c.CurrentStage, c.IsWeekFinished));

        // After the seventh week the season results let Ann, in the top 3, go on: season 2 starts with the dead gone,
        // the stages and results cleared and the lineup filled again, the new racers with the factory avatars.
        File.WriteAllText(Campaign.StageFile(stage, "track"), "");
        c.Racers[3].IsDead = true;
        (c.CurrentWeek, c.IsWeekFinished) = (7, true);
        Campaign.Advance();
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Campaign Season Finished Menu", 10));
        Assert.False(s.SeasonFinished.FailCampaignButton.gameObject.activeSelf);
        s.SeasonFinished.ContinueCampaignButton.onClick.Invoke();
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Racer List Menu", 20));
        Assert.Equal((2, 1, 1, false, false), (c.CurrentSeason, c.CurrentWeek, c.CurrentStage, c.IsSeasonFinished, c.IsGameOver));
        Assert.Equal((10, 0, false), (c.RacerCount, ann.PointsTotal, Campaign.StageExists(1, 1)));
        Assert.All(c.Racers.Skip(3), r => Assert.Contains(r.Avatar, CachedResources.AllAvatarNames));
        Assert.Equal(2, Campaign.AvailableSaves.Single().CurrentSeason);
    }

    [Fact]
    public void TheRaceStarterPicksTheCampaignRaceWhichSettlesOnceEveryCarHasFinishedButNotWhenLeftEarlier()
    {
        StartCampaign();
        CampaignState c = Campaign.Current;
        Racer ann = c.Racers[0];
        // The stage card's choice: a one-lap stage on the factory track, Ann's mission to finish in the bottom one.
        CampaignStage stage = CampaignStage.Current = c.GetStage(1, 1);
        FileUtils.WriteTextZipped(Campaign.StageFile(stage, "track"), JsonUtility.ToJson(CachedResources.LoadTrackData("Demo")));
        stage.Laps = 1;
        new Mission(Mission.Type.FINISH_XTH, ann).HitObjectTargetAmount = -1;
        GameRuntime.SetParam(Const.CareerRace, true);
        // The easiest difficulty, with a draw that brings no Director into the race.
        c.DifficultyLevel = 0;
        UnityEngine.Random.InitState(1);
        SwitchScene("QuickRace");
        Load("Race Scene", AddTrack, AddRaceObjects);
        // The mission briefing is confirmed; then the countdown runs.
        Assert.True(Host.RunUntil(() => Object.FindObjectOfType<MissionBriefingPanel>()?.ConfirmButton.interactable == true));
        Object.FindObjectOfType<MissionBriefingPanel>().ConfirmButton.onClick.Invoke();
        Assert.True(Host.RunUntil(() => Car.CarsInGame.All(car => !car.CarPhysics.ControlsLocked)));
        Assert.IsType<CampaignRace>(Object.FindObjectOfType<BaseRace>());

        Msg.Trigger("msg.on_exit_campaign_race");
        Assert.False(GameRuntime.GetBool(Const.RuntimeCampaignRaceFinished));
        // Ann is the last car home: her place is written before the race is settled.
        Lap(Car.CarsInGame.OrderBy(car => car.Racer == ann).ToList());
        Assert.True(GameRuntime.GetBool(Const.RuntimeCampaignRaceFinished));
        Assert.Equal((c.RacerCount, true), (ann.GetResult(stage).Position, ann.Mission.IsCompleted));
    }

    [Fact]
    public void AnAvoidMissionFailsOnTheFirstHitPastItsAllowanceAndNotBefore()
    {
        StartCampaign();
        Racer ann = Campaign.Current.Racers[0];
        CampaignStage stage = CampaignStage.Current = Campaign.Current.GetStage(1, 1);
        FileUtils.WriteTextZipped(Campaign.StageFile(stage, "track"), JsonUtility.ToJson(CachedResources.LoadTrackData("Demo")));
        GameRuntime.SetParam(Const.CareerRace, true);
        // The easiest difficulty, with a draw that brings no Director into the race.
        Campaign.Current.DifficultyLevel = 0;
        UnityEngine.Random.InitState(1);
        SwitchScene("QuickRace");
        Load("Race Scene", AddTrack, AddRaceObjects);
        Assert.True(Host.RunUntil(() => Car.PlayerCars.Any()));
        Car car = Car.PlayerCars.Single();
        // "Do not hit a single cone", then "do not hit more than 2 cones".
        foreach (int allowance in new[] { 0, 2 })
        {
            var m = new Mission(Mission.Type.HIT_OBJ, ann) { IsNegative = true, HitObjectType = "Traffic Cone", HitObjectTargetAmount = allowance };
            m.InitializeFor(car);
            var failed = new List<string>();
            UnityEngine.Events.UnityAction<string> onFailed = failed.Add;
            Msg.Subscribe("msg.on_mission_failed", onFailed);
            for (int i = 0; i < allowance; i++) m.TrackStat(new HitStat("Traffic Cone", 1, car, null), false);
            Assert.Empty(failed);
            m.TrackStat(new HitStat("Traffic Cone", 1, car, null), false);
            Msg.Unsubscribe("msg.on_mission_failed", onFailed);
            Assert.Equal(new[] { m.Id }, failed);
        }
    }

    [Fact]
    public void ASeasonOutOfTheTopThreeEndsInFailureAndBoughtFreedomEndsInSuccess()
    {
        foreach (bool rich in new[] { false, true })
        {
            CampaignScene s = StartCampaign();
            CampaignState c = Campaign.Current;
            Racer ann = c.Racers[0];
            for (int i = 0; i < c.RacerCount; i++)
                c.Racers[i].SetResult(new StageResult(7, 5) { Position = c.RacerCount - i, IsFinished = true, CarId = "factory-hornet" });
            ann.GiveCash(rich ? 600000 : 0);
            (c.CurrentWeek, c.IsWeekFinished) = (7, true);
            s.Root.SetActive(true);
            Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Campaign Dashboard Menu", 60));
            Campaign.Advance();
            Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Campaign Season Finished Menu", 10));
            Assert.Equal((false, !rich), (s.SeasonFinished.ContinueCampaignButton.gameObject.activeSelf, s.SeasonFinished.FailCampaignButton.gameObject.activeSelf));
            int cash = ann.UsableCash;

            (rich ? s.SeasonFinished.EndCampaignButton : s.SeasonFinished.FailCampaignButton).onClick.Invoke();
            DialogInput.Instance.BtnOk.onClick.Invoke();
            Assert.True(Host.RunUntil(() => SceneSwitch.CurrentScene == "MainMenu", 30));
            Assert.True(Campaign.AvailableSaves.Single(x => x.Name == c.Name).IsGameOver);
            Assert.Equal(rich ? cash - 500000 : cash, ann.UsableCash);
            Campaign.DeleteState(c);
        }
    }

    [Fact]
    public void ACarUpgradeIsBoughtWithEnoughCashAndRefusedWithout()
    {
        CampaignScene s = StartCampaign();
        Racer ann = Campaign.Current.Racers[0];
        ann.Level = 5;
        s.Root.SetActive(true);
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Campaign Dashboard Menu", 60));

        CarTuning tuning = ann.CurrentCar.Tuning;
        s.Upgrade.Load(tuning.Turbo, ann);
        // The cursor is hidden, as after a race: the buy button is selected as the menu opens.
        Cursor.visible = false;
        s.Upgrade.GetComponent<Button>().onClick.Invoke();
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Car Upgrade Menu", 10));
        Assert.Equal(s.UpgradeMenu.BuyButton.gameObject, EventSystem.current.currentSelectedGameObject);
        int cash = ann.UsableCash - ProgressionLock.GetUpgradeCost(0, ann.CurrentCar.Car);
        s.UpgradeMenu.UpgradeButton.onClick.Invoke();
        Assert.Equal((1, cash, 1, true), (tuning.Turbo, ann.UsableCash, s.Upgrade.Level, ann.GetResult(1, 1).CarUpgradePerformed));

        // Without the cash for the next level (after the next stage) the upgrade is refused.
        ann.SetResult(new StageResult(1, 1));
        ann.TakeCash(ann.UsableCash);
        s.UpgradeMenu.UpgradeButton.onClick.Invoke();
        Assert.True(DialogInput.Instance.IsVisible);
        Assert.Equal((1, 0), (tuning.Turbo, ann.UsableCash));
    }

    [Fact]
    public void ABetterCarNeedsItsPriceAndLevelAndADeadPlayerEndsTheCampaign()
    {
        CampaignScene s = StartCampaign();
        Racer ann = Campaign.Current.Racers[0];
        s.Root.SetActive(true);
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Campaign Dashboard Menu", 60));

        (ann.Level, ann.XP) = (30, 0);
        ann.TakeCash(ann.UsableCash);
        Assert.False(Campaign.CanGetABetterCar(ann));
        ann.GiveCash(1000000);
        Assert.True(Campaign.CanGetABetterCar(ann));
        ann.Level = 1;
        Assert.False(Campaign.CanGetABetterCar(ann));
        // None is faster than the fastest.
        ann.Level = 30;
        ann.Buy(CachedResources.CampaignCars.OrderBy(car => car.SpeedIndex).Last());
        Assert.False(Campaign.CanGetABetterCar(ann));

        ann.IsDead = true;
        Campaign.Advance();
        Assert.True(Host.RunUntil(() => SceneSwitch.CurrentScene == "MainMenu", 30));
        Assert.True(Campaign.AvailableSaves.Single().IsGameOver);
    }

    [Fact]
    public void LeavingACampaignRaceBeforeTheFinishWritesTheDnfAndFinishesEveryCarBehind()
    {
        CampaignScene s = StartCampaign();
        CampaignState c = Campaign.Current;
        CampaignStage stage = c.GetStage(1, 1);
        FileUtils.WriteTextZipped(Campaign.StageFile(stage, "track"), JsonUtility.ToJson(CachedResources.LoadTrackData("Demo")));
        (stage.Exists, stage.Laps) = (true, 1);
        GameRuntime.SetParam(Const.SELECTED_TRACK, true);
        CampaignStage.Current = stage;
        // The easiest difficulty, with a draw that brings no Director into the race.
        c.DifficultyLevel = 0;
        UnityEngine.Random.InitState(1);
        Msg.Trigger("msg.on_switch_scene", "QuickRace");
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "QuickRace"));
        Load("Race Scene", AddTrack, AddRaceObjects);
        Assert.True(Host.RunUntil(() => Car.CarsInGame.Count == 4 && Car.CarsInGame.All(car => !car.CarPhysics.ControlsLocked)));

        // One AI finishes; Ann leaves before her finish.
        Lap(new[] { Car.CarsInGame.First(car => car.IsAI) });
        Click(Object.FindObjectOfType<RaceExitButton>());
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Campaign"));
        Assert.True(c.Racers[0].GetResult(stage).DNF);
        Assert.All(c.Racers.Skip(1), r => Assert.True(r.GetResult(stage).IsFinished && r.GetResult(stage).Position > 0));
    }

    [Fact]
    public void AStageWalkedOnFootCountsThePhotosInItsRewardsAndTheMedicsBringBackAPlayerRunOver()
    {
        CampaignScene s = StartCampaign();
        CampaignState c = Campaign.Current;
        // Bo plays too, as player 2; the first stage is a one-lap stage on the factory track, its entry fee from $500.
        Racer ann = c.Racers[0], bo = c.Racers[1];
        (bo.IsHuman, bo.PlayerNumber) = (true, 2);
        CampaignStage stage = c.GetStage(1, 1);
        FileUtils.WriteTextZipped(Campaign.StageFile(stage, "track"), JsonUtility.ToJson(CachedResources.LoadTrackData("Demo")));
        (stage.Exists, stage.Laps, stage.EntryFee) = (true, 1, 500);
        // The dashboard: the standings, the week's stage cards, the player's profile and car.
        CampaignScene WithDashboard(CampaignScene scene)
        {
            var dash = AddTo<CampaignDashboardMenu>(scene.Dashboard);
            var row = (dash.RacerList = Add<SeasonRacerList>("Standings", dash)).SeasonWeekRacerListItemPrefab = Add<SeasonWeekRacerListItem>("Row", scene.Prefabs);
            row.Stages = Enumerable.Range(1, 5).Select(i => (TMP_Text)Add<TextMeshProUGUI>("Stage " + i, row)).ToArray();
            var card = (dash.StageList = Add<SeasonWeekRaceList>("Stages", dash)).CampaignTrackCardPrefab = Add<CampaignTrackCard>("Card", scene.Prefabs, typeof(ButtonWithSelectCallback));
            (card.CardTextPrefab, card.GeneratingIconRotator, card.PosSprites) = (Add<CardTextLine>("Line", scene.Prefabs), Add<ConstantRotator>("Spinner", card), new Sprite[4]);
            card.Button = card.GetComponent<ButtonWithSelectCallback>();
            var box = dash.RacerProfileBox = Add<RacerProfileBox>("Profile", dash);
            (box.MedalCountText, box.ResultChart) = (new TMP_Text[] { Add<TextMeshProUGUI>("Gold", box), Add<TextMeshProUGUI>("Silver", box), Add<TextMeshProUGUI>("Bronze", box) }, Add<InteractiveChart.Chart>("Chart", box));
            var icon = box.PlayerIcon = Add<PlayerIcon>("Icon", box);
            (icon.Tooltip, icon.PlayerIcons) = (AddTo<WithTooltip>(icon), new Sprite[5]);
            (dash.CarStats, dash.CarPreviewImage, dash.CarUpgrades) = (CarStats(dash), Add<CarPreviewImage>("Preview", dash), Add<CarUpgradesContainer>("Upgrades", dash));
            dash.CarUpgrades.Buttons = Enumerable.Range(0, 5).Select(i => Add<CarUpgradeButton>("Upgrade", dash.CarUpgrades, typeof(Button))).ToArray();
            (dash.AdvanceButtonTooltip, _, _) = (AddTo<WithTooltip>(dash.AdvanceButton), AddTo<WithTooltip>(dash.CampaignNameText), AddTo<CampaignGarageButton>(dash.GarageButton));
            scene.Root.SetActive(true);
            return scene;
        }
        WithDashboard(s);
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Campaign Dashboard Menu", 60));
        // The week's five cards come in and start.
        Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<CampaignTrackCard>().Length == 5, 60));
        Host.Frame();
        (int cash, int fee) = (ann.UsableCash, stage.CurrentFeeFor(ann));

        // The walk-on-foot button on the back of the stage's card takes the fee and starts the race with the players on foot.
        Object.FindObjectsOfType<CampaignTrackCard>().Single(card => card.Stage.StageNumber == 1).WalkOnFootButton.onClick.Invoke();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "QuickRace"));
        Assert.Equal(cash - fee, ann.UsableCash);
        Load("Race Scene", AddTrack, AddRaceObjects);
        Assert.True(Host.RunUntil(() => Car.CarsInGame.Count > 0 && Car.CarsInGame.All(car => !car.CarPhysics.ControlsLocked)));
        Pedestrian[] peds = Object.FindObjectsOfType<Pedestrian>().OrderBy(p => p.PlayerNumber).ToArray();
        Assert.Equal(new[] { ann, bo }, peds.Select(p => p.Racer));

        // Ann, beside a car, photographs it; the car runs Bo over. The race runs to its end.
        Car car = Car.CarsInGame[0];
        peds[0].transform.position = car.transform.position + new Vector3(5f, 0f, 0f);
        Host.PressKey(KeyCode.T);
        Host.Frame();
        Host.ReleaseKey(KeyCode.T);
        Host.Collide(peds[1].gameObject, Body(car), new Vector3(0f, 15f, 0f));
        Assert.True(bo.IsDead);
        Lap(Car.CarsInGame);
        Assert.True(Host.RunUntil(() => GameRuntime.GetBool(Const.RuntimeCampaignRaceFinished), 600));
        Click(Object.FindObjectOfType<RaceExitButton>());
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Campaign"));
        HideLoadingScreen();

        // Back in the Campaign scene Ann's rewards count her photos; on the dashboard the medics bring Bo back for their fee.
        s = WithDashboard(CampaignSceneObjects());
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Campaign Race Finished Menu", 60));
        var rewards = s.RaceFinished.Container.GetComponentsInChildren<StageRewardItem>(true).Single(r => Get<TMP_Text>(r, "RacerName").text == "Ann");
        Assert.Contains("Quality Photos Taken", rewards.GetComponentsInChildren<StageRewardItemEntry>(true).Select(e => Get<TMP_Text>(e, "WhatText").text));
        (cash, fee) = (bo.UsableCash, bo.ResurrectionCost);
        Msg.Trigger("msg.on_switch_menu", "Campaign Dashboard Menu");
        Assert.True(Host.RunUntil(() => DialogInput.Instance.IsVisible, 120));
        Assert.StartsWith("Racer Bo was brought back to life by field medics", DialogInput.Instance.HeaderText.text);
        Assert.Equal((false, cash - fee), (bo.IsDead, bo.UsableCash));
    }

    // ---- scene assembly: objects and fields as a scene or prefab holds them ----

    sealed class CampaignScene
    {
        public GameObject Root;
        public Transform Prefabs;
        public SwitchableMenu Dashboard;
        public CampaignRaceFinishedMenu RaceFinished;
        public CampaignSeasonFinishedMenu SeasonFinished;
        public CarUpgradeMenu UpgradeMenu;
        public CarUpgradeButton Upgrade;
        public CutsceneMenu Cutscene;
    }

    /// The main menu's new-campaign panel (name, random name, difficulty toggler whose HARD needs the given level),
    /// after booting.
    static NewCampaignMenuPanel NewCampaignPanel(int hardLevel)
    {
        Boot();
        GameObject menu = Root("Main Menu");
        AddResources(menu, Prefabs(menu));
        var panel = Add<NewCampaignMenuPanel>("New Campaign", menu);
        panel.RandNameButton = Add<RandomizeTextFieldButton>("Random Name", menu, typeof(Button));
        panel.DifficultyToggler = Add<CampaignDifficultyToggler>("Difficulty", menu, typeof(Button));
        panel.DifficultyToggler.LevelRequirements = new[] { 1, 1, hardLevel, 5 };
        menu.SetActive(true);
        Host.Frame();
        return panel;
    }

    /// A new campaign of Ann (a car and some cash) and three AI racers, lineup chosen, introductions made, its
    /// first stage generated (booting first if needed); then the Campaign scene.
    static CampaignScene StartCampaign()
    {
        if (LoadingScreen.Instance == null)
            Boot();
        Load("Main Menu");
        Campaign.CreateNew("Run " + Guid.NewGuid().ToString("N"));
        Assert.True(Host.RunUntil(() => SceneSwitch.CurrentScene == "Campaign", 30));
        CampaignState c = Campaign.Current;
        foreach (string name in new[] { "Ann", "Bo", "Cy", "Di" })
        {
            var r = new Racer { Name = name, IsHuman = name == "Ann", Avatar = name, AiSkill = 0.5f };
            r.GiveCash(200000);
            Assert.True(r.Buy(CachedResources.GetCar("factory-hornet")));
            c.AddRacer(r);
        }
        c.IsRacersSelected = c.IsLoreIntroductionMade = c.IsSeasonIntroductionMade = true;
        c.AddStage(new CampaignStage { WeekNumber = 1, StageNumber = 1 });
        Campaign.SaveState();
        return CampaignSceneObjects();
    }

    /// The Campaign scene, built inactive: its menus under the menu switch.
    static CampaignScene CampaignSceneObjects()
    {
        var s = new CampaignScene { Root = SceneRoot("Campaign") };
        AddResources(s.Root, s.Prefabs = Prefabs(s.Root));
        GameObject canvas = Canvas("Campaign Main Menu", s.Root);
        Menu<CampaignMainMenu>("Campaign Main Menu", canvas);
        SwitchableMenu dashboard = s.Dashboard = Menu("Campaign Dashboard Menu", canvas);
        var lineup = Menu<RacerListMenu>("Racer List Menu", canvas);
        var icon = (lineup.RacerListItemPrefab = Add<RacerListItem>("Racer Row", s.Prefabs)).PlayerIcon = Add<PlayerIcon>("Icon", lineup.RacerListItemPrefab);
        (icon.Tooltip, icon.PlayerIcons) = (AddTo<WithTooltip>(icon), new Sprite[5]);
        var cutscene = s.Cutscene = Menu<CutsceneMenu>("Cutscene Menu", canvas);
        (cutscene.DialogBox = Add<DialogBox>("Dialog Box", cutscene)).ButtonPulsation = Add<PulsateScale>("Pulse", cutscene.DialogBox);

        var row = Add<StageRewardItem>("Reward Row", s.Prefabs);
        var entry = Add<StageRewardItemEntry>("Entry", row);
        Set(entry, "RewardIcons", new Sprite[Enum.GetValues(typeof(StageReward.Type)).Length]);
        Set(row, "ItemEntryPrefab", entry);
        s.RaceFinished = Menu<CampaignRaceFinishedMenu>("Campaign Race Finished Menu", canvas);
        s.SeasonFinished = Menu<CampaignSeasonFinishedMenu>("Campaign Season Finished Menu", canvas);
        s.RaceFinished.RewardPrefab = s.SeasonFinished.RewardPrefab = row;

        s.UpgradeMenu = Menu<CarUpgradeMenu>("Car Upgrade Menu", canvas);
        s.UpgradeMenu.Bars = new[] { Add<Image>("Bar 1", canvas), Add<Image>("Bar 2", canvas), Add<Image>("Bar 3", canvas) };
        s.UpgradeMenu.BuyButton = AddTo<CarUpgradeBuyButton>(s.UpgradeMenu.UpgradeButton);
        (s.UpgradeMenu.CarStats, s.UpgradeMenu.CarPreviewImage) = (CarStats(canvas), Add<CarPreviewImage>("Preview", canvas));
        s.Upgrade = Add<CarUpgradeButton>("Turbo Upgrade", dashboard, typeof(Button));
        s.Upgrade.UpgradeType = CarUpgrade.UpgradeType.TURBO;
        return s;
    }
}
