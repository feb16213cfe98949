/// The menus: quick race setup, paint jobs, the car editor, settings, tutorials.
public class MenuTests : GameTest
{
    [Fact]
    public void AQuickRaceSessionTakesRacersLapsAndWeaponsSavesThemAndStartsTheRace()
    {
        Setup s = StartSession();
        Assert.Equal(1, s.List.Container.childCount);

        // Alone, outside time attack, nobody is sent to the race.
        s.Start.onClick.Invoke();
        Assert.True(DialogInput.Instance.IsVisible);
        DialogInput.Instance.BtnOk.onClick.Invoke();
        Host.Frame();
        Assert.Equal("QuickRaceSetup", SceneSwitch.CurrentScene);

        // +1 and +10 opponents, each with a copy of player 1's car.
        s.List.AddOpponentButton.onClick.Invoke();
        Host.Frame();
        s.List.AddTenOpponentsButton.onClick.Invoke();
        Host.Frame();
        Assert.Equal(12, QuickRace.Current.RacerCount);
        Assert.All(QuickRace.Current.Racers, r => Assert.Equal("factory-hornet", r.QuickRaceCar.Id));
        Assert.Equal("12", s.List.RacerCountText.text);

        // A second player registers in the add racer menu, with an avatar from the avatar menu, and picks a car in
        // the garage.
        s.TopBar.AddPlayerButton.onClick.Invoke();
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Add Racer Menu", 10));
        Host.RunFrames(2);
        AvatarCard.Selected = Art("Bob");
        Msg.Trigger("msg.on_switch_menu", "Add Racer Menu");
        Host.RunFrames(3);
        Assert.True(s.AddRacer.RegisterButton.interactable);
        s.AddRacer.NameInput.text = "Bob";
        s.AddRacer.RegisterButton.onClick.Invoke();
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Campaign Garage Menu", 10));
        Racer bob = Racer.Selected;
        Assert.Equal(("Bob", true, 2), (bob.Name, bob.IsHuman, bob.PlayerNumber));
        bob.QuickRaceCar = new OwnedCar(CachedResources.GetCar("factory-viper"));
        Msg.Trigger("msg.on_menu_back");
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current?.MenuName == "Quick Race Dashboard Menu", 10));
        Host.RunFrames(2);
        Assert.True(s.TopBar.PlayerIcons[1].activeSelf);

        // One opponent is removed from its row.
        Racer gone = QuickRace.Current.Racers.First(r => !r.IsHuman);
        s.List.RacerItems[gone].DeleteButton.onClick.Invoke();
        Host.Frame();
        Assert.Equal(12, QuickRace.Current.RacerCount);
        Assert.DoesNotContain(gone, QuickRace.Current.Racers);

        // Five laps, weapons on.
        s.Laps.BtnPlus5.onClick.Invoke();
        s.Laps.BtnMinus1.onClick.Invoke();
        Assert.Equal(5, ConfigurationState.NumberOfLaps);
        s.Weapons.GetComponent<Button>().onClick.Invoke();

        s.Start.onClick.Invoke();
        Assert.True(Host.RunUntil(() => SceneSwitch.CurrentScene == "QuickRace", 30));

        QuickRace.Current = null;
        QuickRace.Load();
        Assert.Equal(12, QuickRace.Current.RacerCount);
        Assert.Equal(new[] { "Ann", "Bob" }, QuickRace.Current.HumanRacers.Select(r => r.Name));
        Assert.Equal((5, true), (QuickRace.Current.Laps, QuickRace.Current.UseWeapons));
        Assert.Equal(5, PlayerPrefs.GetInt("Settings.NumberOfLaps"));
    }

    [Fact]
    public void TheRacerListShowsThirtyRowsAndTheDifficultySetsTheOpponentsSkill()
    {
        Setup s = StartSession();
        for (int i = 0; i < 4; i++)
        {
            s.List.AddTenOpponentsButton.onClick.Invoke();
            Host.Frame();
        }
        Assert.Equal("41", s.List.RacerCountText.text);
        Assert.Equal(30, s.List.Container.childCount);

        GameObject difficulty = Root("Difficulty");
        var slider = Add<Slider>("Slider", difficulty);
        difficulty.AddComponent<DifficultySlider>();
        difficulty.SetActive(true);
        Host.Frame();
        slider.value = 1f;
        Assert.All(QuickRace.Current.Racers.Where(r => !r.IsHuman), r => Assert.InRange(r.AiSkill, 0.85f, 1f));
    }

    [Fact]
    public void AChosenPaintJobIsPutOnTheRacersCar()
    {
        Setup s = StartSession();

        s.Dashboard.PaintCarButton.onClick.Invoke();
        Host.Frame();
        Assert.Equal(3, s.PaintJobs.Container.childCount);
        s.PaintJobs.Container.GetComponentsInChildren<PaintJobPatternSelectButton>()
            .Single(b => b.name.EndsWith("_Flames")).GetComponent<Button>().onClick.Invoke();

        Assert.Equal("Flames", Racer.Selected.QuickRaceCar.PaintJob.Texture[0]);
        Assert.Equal("Flames", Racer.Selected.QuickRaceCar.Car.PaintJob.Texture[0]);
        var saved = JsonUtility.FromJson<QuickRace>(FileUtils.ReadTextZipped(QuickRace.SaveFile));
        Assert.Equal("Flames", saved.Player1.QuickRaceCar.PaintJob.Texture[0]);

        // "No paint job" clears the pattern.
        s.Dashboard.PaintCarButton.onClick.Invoke();
        Host.Frame();
        s.PaintJobs.NoPaintJobButton.onClick.Invoke();
        Assert.Null(Racer.Selected.QuickRaceCar.PaintJob.Texture[0]);

        // A paint job put into the folder that the list opens is in the list the next time it shows.
        s.PaintJobs.OpenFolderButton.onClick.Invoke();
        File.WriteAllBytes(CachedResources.CustomPaintJobsDir + "Zigzag.png", new Texture2D(2, 2).EncodeToPNG());
        s.Dashboard.PaintCarButton.onClick.Invoke();
        Assert.True(Host.RunUntil(() => s.PaintJobs.Container.Find("PaintJobPatternSelectButton_Zigzag") != null, 30));
        Host.Frame();
        Assert.Equal(4, s.PaintJobs.Container.childCount);
        Assert.NotNull(s.PaintJobs.Container.Find("PaintJobPatternSelectButton_Zigzag").GetComponent<PaintJobPatternSelectButton>().PaintJobImage.sprite);
    }

    [Fact]
    public void ANewCustomCarIsNamedSavedInTheDataFolderAndFoundByTheCache()
    {
        // A base car from the panel, then a name: a taken one is refused and asked again.
        Assert.Equal(4, PickBaseCar().CarButtonContainer.childCount);
        var dialog = DialogInput.Instance;
        Assert.True(dialog.IsVisible && dialog.InputField.text.Length > 0);
        dialog.InputField.text = "Viper";
        dialog.BtnOk.onClick.Invoke();
        Assert.True(Host.RunUntil(() => dialog.IsVisible, 30));
        Assert.Equal("Name is taken!", dialog.HeaderText.text);
        dialog.InputField.text = "Homebrew";
        dialog.BtnOk.onClick.Invoke();
        SerializableCar car = CarEditor.Instance.CurrentCar;
        Assert.Equal(("Homebrew", false), (car.CurrentCar.Model, car.IsSaved));

        Msg.Trigger("msg.on_ed_car_save");
        Assert.True(car.IsSaved);
        string dir = Path.Combine(DataDir, "Data/Cars", car.CarId);
        Assert.True(File.Exists(Path.Combine(dir, "item.car")));
        Assert.Equal(10, Directory.GetFiles(dir, "*.png").Length);

        // Found again by the cache at the next start.
        NewProcess();
        Boot();
        CarSO found = Assert.Single(CachedResources.CustomCars);
        Assert.Equal(("Homebrew", car.CarId), (found.Model, found.GraphicsType));
        Assert.Equal(CachedResources.GetCar("factory-mule").MaxSpeedKMH, found.MaxSpeedKMH);
    }

    [Fact]
    public void TheTestDriveDrivesACopyOfTheEditedCarAndItsEndBringsTheCarAndTheGarageCameraBack()
    {
        PickBaseCar();
        DialogInput.Instance.BtnOk.onClick.Invoke();
        CarEditor editor = CarEditor.Instance;
        Msg.Trigger("msg.on_ed_car_max_speed", 321f);
        var toggle = Add<MenuButton>("Test Drive", editor, typeof(Button));
        toggle.TriggerMessage = "msg.on_ed_car_test_drive_toggle";
        Host.Frame();

        Click(toggle);
        Car drive = Car.CarsInGame.Single(c => c != editor.Car);
        Assert.False(editor.Car.gameObject.activeSelf);
        Assert.Equal(321f, drive.CarSO.MaxSpeedKMH);
        Host.PressKey(KeyCode.W);
        Host.RunFrames(120);
        Assert.True(drive.transform.position.y > 1f);

        Click(toggle);
        Assert.True(editor.Car.gameObject.activeSelf && !drive.gameObject.activeSelf);
        Assert.True(editor.CamGarage.enabled && !editor.CamFollow.enabled);
        Assert.Equal(new Vector3(-10, -5, -10), editor.CamGarage.transform.position);
    }

    [Fact]
    public void ASettingChangedInTheSettingsMenuIsStoredAppliedAndSurvivesARestart()
    {
        Boot();
        GameObject scene = SceneRoot("Settings");
        var menu = Add<SettingsMenu>("Settings Menu", scene);
        menu.SectionNames = new[] { "GAME" };
        menu.PanelWidths = new[] { 400 };
        var camera = Add<IntMultiTogglerButton>("Camera", menu, typeof(Button));
        camera.SettingName = "CameraType";
        camera.ValueNames = new[] { "CHASE", "FIXED", "TOP DOWN" };
        var shake = Add<IntBoolTogglerButton>("Camera Shake", menu, typeof(Button));
        shake.SettingName = "CameraShake";
        var fps = Add<SettingConfigInputField>("FPS Cap", menu);
        fps.SettingName = "FPSCap";
        fps.LoadOnStart = true;
        scene.SetActive(true);
        Host.Frame();

        camera.GetComponent<Button>().onClick.Invoke();
        shake.GetComponent<Button>().onClick.Invoke();
        fps.InputField.text = "120";
        Assert.Equal(new[] { 1, 1, 1, 1 }, ConfigurationState.PlayerCamera);
        Assert.Equal("FIXED", camera.ValueText.text);

        // A restart: a fresh process with the default settings boots from the stored ones.
        NewProcess();
        Boot();
        Assert.Equal((1, 1), (ConfigurationState.CameraType, ConfigurationState.CameraShake));
        Assert.Equal(new[] { 1, 1, 1, 1 }, ConfigurationState.PlayerCamera);
        Assert.Equal("120", ConfigurationState.FPSCap);
        Assert.Equal(120, Application.targetFrameRate);
    }

    [Fact]
    public void ATutorialShowsOnceIsMarkedSeenAndShowsAgainAfterTheReset()
    {
        const TutorialItemId intro = TutorialItemId.CUSTOM_RACE_DASHBOARD_INTRO;
        Boot();
        SwitchScene("QuickRaceSetup");
        TutorialPanel panel = LoadTutorialPanel();
        panel.StartCoroutine(TutorialPanel.ShowTutorial(intro, 1f));
        Assert.True(Host.RunUntil(() => TutorialPanel.IsVisible, 200));
        Assert.True(Progression.IsTutorialSeen(intro));
        Assert.Equal("TUTORIAL - CUSTOM RACE", panel.HeaderText.text);
        Assert.Equal("NEXT", panel.GotItButtonText.text);
        panel.GotItButton.onClick.Invoke();
        Assert.Equal("CLOSE", panel.GotItButtonText.text);
        panel.GotItButton.onClick.Invoke();
        Assert.True(Host.RunUntil(() => !TutorialPanel.IsVisible, 120));

        // Seen: asked again, it stays closed.
        panel.StartCoroutine(TutorialPanel.ShowTutorial(intro, 1f));
        Host.RunFrames(200);
        Assert.False(TutorialPanel.IsVisible);

        // The reset button in the main menu, confirmed, marks every tutorial unseen.
        SwitchScene("MainMenu");
        var reset = Add<ResetTutorialsButton>("Reset Tutorials", Obj("Settings", null), typeof(Button));
        reset.GetComponent<Button>().onClick.Invoke();
        DialogInput.Instance.BtnOk.onClick.Invoke();
        Assert.False(Progression.IsTutorialSeen(intro));

        SwitchScene("QuickRaceSetup");
        panel = LoadTutorialPanel();
        panel.StartCoroutine(TutorialPanel.ShowTutorial(intro, 1f));
        Assert.True(Host.RunUntil(() => TutorialPanel.IsVisible, 200));
    }

    [Fact]
    public void TutorialsTurnedOffStayClosed()
    {
        Boot();
        var toggle = Add<ToggleTutorialsButton>("Tutorials", Obj("Settings", null), typeof(Button));
        Add<TextMeshProUGUI>("Text", toggle);
        Host.Frame();
        toggle.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("TUTORIALS: OFF", toggle.GetComponentInChildren<TMP_Text>().text);

        TutorialPanel panel = LoadTutorialPanel();
        panel.StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CUSTOM_RACE_DASHBOARD_INTRO, 1f));
        Host.RunFrames(200);
        Assert.False(TutorialPanel.IsVisible);
        Assert.False(Progression.IsTutorialSeen(TutorialItemId.CUSTOM_RACE_DASHBOARD_INTRO));
    }

    // ---- the scenes, as the engine loads them ----

    /// After the start, a saved session of player 1 with a factory car on the factory track, continued from the quick
    /// race menu.
    static Setup StartSession()
    {
        Boot();
        NewQuickRace(new Racer { Name = "Ann", IsHuman = true, Avatar = "Ann", QuickRaceCar = new OwnedCar(CachedResources.GetCar("factory-hornet")) });
        QuickRace.Save();
        SwitchScene(SceneNames.QUICK_RACE_SETUP);
        return LoadSetupScene();
    }

    sealed class Setup
    {
        public QuickRaceDashboardMenu Dashboard;
        public AddRacerMenu AddRacer;
        public QuickRaceRacerList List;
        public QuickRaceSetupTopBar TopBar;
        public LapsTogglerButton Laps;
        public IntBoolTogglerButton Weapons;
        public Button Start;
        public PaintJobChoiceView PaintJobs;
    }

    /// The QuickRaceSetup scene: under the menu switch the dashboard (racer list, car stats, upgrades, paint), the add
    /// racer menu and the garage; the top bar, the laps and weapons togglers, the start button, the paint job list.
    static Setup LoadSetupScene()
    {
        var s = new Setup();
        Load("QuickRaceSetup", (scene, prefabs) =>
        {
            GameObject canvas = Canvas("Quick Race Dashboard Menu", scene);
            var top = s.TopBar = Add<QuickRaceSetupTopBar>("Top Bar", canvas);
            top.PlayerIcons = Enumerable.Range(1, 4).Select(i => Obj("P" + i, top)).ToArray();
            top.PlayerTexts = top.PlayerIcons.Select(p => (TMP_Text)p.AddComponent<TextMeshProUGUI>()).ToArray();

            var dash = s.Dashboard = Menu<QuickRaceDashboardMenu>("Quick Race Dashboard Menu", canvas);
            (dash.TopBar, dash.CarStats, dash.CarUpgrades) = (top, CarStats(dash), Add<CarUpgradesContainer>("Upgrades", dash));
            dash.CarStats.IsForQuickRace = true;
            dash.CarUpgrades.Buttons = Enumerable.Range(0, 5).Select(i => Add<CarUpgradeButton>("Upgrade", dash.CarUpgrades, typeof(Button))).ToArray();
            (dash.CarPreviewImage, dash.CarPaintMenu) = (Add<CarPreviewImage>("Preview", dash), Add<CarPaintMenu>("Paint", dash));

            var list = s.List = Add<QuickRaceRacerList>("Racers", dash);
            list.Container.gameObject.AddComponent<VerticalLayoutGroup>();
            list.Container.gameObject.AddComponent<ContentSizeFitter>();
            var row = list.ItemPrefab = Add<QuickRaceRacerListItem>("Racer Row", prefabs, typeof(Button));
            (row.CarPreview, row.StrengthIndicator) = (Add<CarPreviewImage>("Car", row), Add<CarStrengthIndicator>("Strength", row));
            row.PlayerIcon = Add<PlayerIcon>("Player", row, typeof(WithTooltip));
            (row.PlayerIcon.Tooltip, row.PlayerIcon.PlayerIcons) = (row.PlayerIcon.GetComponent<WithTooltip>(), new Sprite[5]);
            dash.QuickAddRacerButtons = new[] { list.AddOpponentButton.gameObject, list.AddTenOpponentsButton.gameObject };

            var add = s.AddRacer = Menu<AddRacerMenu>("Add Racer Menu", canvas);
            (add.IsForQuickRace, add.UnselectedAvatar) = (true, Art("Unselected"));
            add.RndNameButton = Add<RandomizeTextFieldButton>("Random Name", add, typeof(Button));
            add.RndTeamButton = Add<RandomizeTextFieldButton>("Random Team", add, typeof(Button));
            add.HumanTogglerButton = Add<IntBoolTogglerButton>("Human", add, typeof(Button));
            (add.SkillSlider, add.VoicePitchSlider) = (Add<FloatTogglerSlider>("Skill", add), Add<VoicePitchSlider>("Voice", add));
            add.BackButton.gameObject.AddComponent<MenuButton>();
            add.RegisterButton.gameObject.AddComponent<MenuButton>().TriggerMessage = "msg.on_racer_add";
            Add<TextMeshProUGUI>("Label", add.RegisterButton);
            Menu("Campaign Garage Menu", canvas);

            s.Laps = Add<LapsTogglerButton>("Laps", canvas);
            s.Weapons = Add<IntBoolTogglerButton>("Weapons", canvas, typeof(Button));
            (s.Weapons.IsSettingRuntime, s.Weapons.SettingConst) = (true, Const.UseWeapons);
            var start = Add<StartQuickRaceButton>("Start Race", canvas, typeof(ButtonWithSelectCallback));
            s.Start = start.GetComponent<Button>();
            Add<PulsateScale>("Pulse", start);
            s.PaintJobs = Add<PaintJobChoiceView>("Paint Jobs", canvas, typeof(CanvasGroup));
            s.PaintJobs.IsForQuickRace = true;
            s.PaintJobs.ButtonPrefab = Add<PaintJobPatternSelectButton>("Paint Job", prefabs, typeof(Button));
        });
        Host.RunFrames(3);
        return s;
    }

    /// The CarEditor scene: resources with the car template, the track the car stands on, the main canvas, the HUD, the input
    /// handler, the cameras, the editor and its base car panel.
    static BaseCarPanel LoadCarEditorScene()
    {
        BaseCarPanel panel = null;
        Load("CarEditor", AddTrack, (scene, prefabs) =>
        {
            Obj("Main Canvas", scene, typeof(Canvas)).tag = "MainCanvas";
            Hud(scene);
            Obj("Rewired Input", scene, typeof(GameInput.RewiredInputHandler));
            var track = scene.GetComponentInChildren<Track>(true);
            var editor = Add<CarEditor>("Car Editor", scene);
            (editor.track, editor.roadCr, editor.pathCr, editor.objectEditor) = (track, track.rc, track.pc, track.GetComponentInChildren<ObjectsEditor>(true));
            editor.CamGarage = Add<GarageCamera>("Camera", scene, typeof(Camera), typeof(CameraFollow));
            (editor.CamFollow, editor.FactoryCars) = (editor.CamGarage.GetComponent<CameraFollow>(), CachedResources.AllFactoryCars.ToArray());
            panel = Add<BaseCarPanel>("Base Car Panel", scene);
            panel.CarSelectButtonPrefab = Add<CarSelectButton>("Car Button", prefabs);
        });
        return panel;
    }

    /// The car editor after the start, its base car panel open and the Mule picked: the name dialog asks.
    static BaseCarPanel PickBaseCar()
    {
        Boot();
        SwitchScene("CarEditor");
        BaseCarPanel panel = LoadCarEditorScene();
        Host.RunFrames(20);
        Msg.Trigger("msg.on_ed_car_select_base_menu");
        panel.CarButtonContainer.GetComponentsInChildren<CarSelectButton>().Single(b => b.name.EndsWith("_Mule")).Btn.onClick.Invoke();
        return panel;
    }

    static TutorialPanel LoadTutorialPanel()
    {
        GameObject scene = SceneRoot("Tutorial");
        var panel = Add<TutorialPanel>("Tutorial Panel", scene, typeof(CanvasGroup));
        scene.SetActive(true);
        Host.Frame();
        return panel;
    }
}
