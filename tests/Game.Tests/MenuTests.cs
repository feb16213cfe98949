using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SelteNia;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// The menus: quick race setup, paint jobs, the car editor, settings, tutorials.
public class MenuTests : GameTest
{
    readonly List<string> exceptions = new List<string>();

    /// Each test is a fresh start of the game; no frame may end in an exception.
    public MenuTests()
    {
        Progression.State = null;
        QuickRace.Current = null;
        Racer.Selected = null;
        AvatarCard.Selected = null;
        MenuSwitch.MenuStack.Clear();
        TutorialPanel.IsVisible = false;
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string message, string stack, LogType type)
    {
        if (type == LogType.Exception)
            exceptions.Add(message + "\n" + stack);
    }

    public override void Dispose()
    {
        (ConfigurationState.CameraType, ConfigurationState.CameraShake) = (0, 0);
        ConfigurationState.PlayerCamera = new[] { -1, -1, -1, -1 };
        ConfigurationState.FPSCap = "Auto";
        ConfigurationState.ShowTutorials = 1;
        Application.logMessageReceived -= OnLog;
        base.Dispose();
        Assert.Empty(exceptions);
    }

    [Fact]
    public void AQuickRaceSessionTakesRacersLapsAndWeaponsSavesThemAndStartsTheRace()
    {
        Boot();
        StartSession();
        Setup s = LoadSetupScene();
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
        Boot();
        StartSession();
        Setup s = LoadSetupScene();
        for (int i = 0; i < 4; i++)
        {
            s.List.AddTenOpponentsButton.onClick.Invoke();
            Host.Frame();
        }
        Assert.Equal("41", s.List.RacerCountText.text);
        Assert.Equal(30, s.List.Container.childCount);

        GameObject difficulty = Root("Difficulty");
        var slider = Node("Slider", difficulty).AddComponent<Slider>();
        difficulty.AddComponent<DifficultySlider>();
        difficulty.SetActive(true);
        Host.Frame();
        slider.value = 1f;
        Assert.All(QuickRace.Current.Racers.Where(r => !r.IsHuman), r => Assert.InRange(r.AiSkill, 0.85f, 1f));
    }

    [Fact]
    public void AChosenPaintJobIsPutOnTheRacersCar()
    {
        Boot();
        StartSession();
        Setup s = LoadSetupScene();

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
    }

    [Fact]
    public void ANewCustomCarIsNamedSavedInTheDataFolderAndFoundByTheCache()
    {
        Boot();
        SwitchScene("CarEditor");
        BaseCarPanel panel = LoadCarEditorScene();
        Host.RunFrames(20);

        // A base car from the panel, then a name: a taken one is refused and asked again.
        Msg.Trigger("msg.on_ed_car_select_base_menu");
        Assert.Equal(4, panel.CarButtonContainer.childCount);
        panel.CarButtonContainer.GetComponentsInChildren<CarSelectButton>().Single(b => b.name.EndsWith("_Hornet")).Btn.onClick.Invoke();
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
        Host.Reset();
        Boot();
        CarSO found = Assert.Single(CachedResources.CustomCars);
        Assert.Equal(("Homebrew", car.CarId), (found.Model, found.GraphicsType));
        Assert.Equal(CachedResources.GetCar("factory-hornet").MaxSpeedKMH, found.MaxSpeedKMH);
    }

    [Fact]
    public void ASettingChangedInTheSettingsMenuIsStoredAppliedAndSurvivesARestart()
    {
        Boot();
        GameObject scene = Root("Settings");
        Node("EventSystem", scene).AddComponent<EventSystem>();
        var menu = Obj<SettingsMenu>("Settings Menu", scene);
        menu.SectionNames = new[] { "GAME" };
        menu.PanelWidths = new[] { 400 };
        var camera = Obj<IntMultiTogglerButton>("Camera", menu.gameObject, typeof(Button));
        camera.SettingName = "CameraType";
        camera.ValueNames = new[] { "CHASE", "FIXED", "TOP DOWN" };
        var shake = Obj<IntBoolTogglerButton>("Camera Shake", menu.gameObject, typeof(Button));
        shake.SettingName = "CameraShake";
        var fps = Obj<SettingConfigInputField>("FPS Cap", menu.gameObject);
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
        Host.Reset();
        Progression.State = null;
        (ConfigurationState.CameraType, ConfigurationState.CameraShake) = (0, 0);
        ConfigurationState.PlayerCamera = new[] { -1, -1, -1, -1 };
        ConfigurationState.FPSCap = "Auto";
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
        var reset = Obj<ResetTutorialsButton>("Reset Tutorials", Node("Settings"), typeof(Button));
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
        var toggle = Obj<ToggleTutorialsButton>("Tutorials", Node("Settings"), typeof(Button));
        Node("Text", toggle.gameObject).AddComponent<TextMeshProUGUI>();
        Host.Frame();
        toggle.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("TUTORIALS: OFF", toggle.GetComponentInChildren<TMP_Text>().text);

        TutorialPanel panel = LoadTutorialPanel();
        panel.StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CUSTOM_RACE_DASHBOARD_INTRO, 1f));
        Host.RunFrames(200);
        Assert.False(TutorialPanel.IsVisible);
        Assert.False(Progression.IsTutorialSeen(TutorialItemId.CUSTOM_RACE_DASHBOARD_INTRO));
    }

    // ---- the game's start and its scenes, as the engine loads them ----

    static void Boot()
    {
        BootScene.Load();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu"));
        LoadingScreen.Instance.FadeOutIfNecessary();
        Assert.True(Host.RunUntil(() => !LoadingScreen.Instance.IsVisible, 120));
    }

    static void SwitchScene(string scene)
    {
        Msg.Trigger(Msgs.ON_SWITCH_SCENE, scene);
        Assert.True(Host.RunUntil(() => SceneSwitch.CurrentScene == scene, 30));
        LoadingScreen.Instance.FadeOutIfNecessary();
        Assert.True(Host.RunUntil(() => !LoadingScreen.Instance.IsVisible, 120));
    }

    /// A saved session of player 1 with a factory car on the factory track, continued from the quick race menu.
    static void StartSession()
    {
        QuickRace.CreateNew();
        var ann = new Racer { Name = "Ann", IsHuman = true, Avatar = "Ann" };
        QuickRace.Current.AddRacer(ann);
        ann.QuickRaceCar = new OwnedCar(CachedResources.GetCar("factory-hornet"));
        QuickRace.Current.Track = "Demo";
        QuickRace.Save();
        SwitchScene(SceneNames.QUICK_RACE_SETUP);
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
        GameObject scene = Root("QuickRaceSetup"), prefabs = Root("Prefabs"), canvas = Node("Canvas", scene);
        Node("EventSystem", scene).AddComponent<EventSystem>();
        Obj<GraphicsResources>("Graphics", scene).PaintJobs = Resources.LoadAll<Sprite>("PaintJobs");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<MenuSwitch>().FirstMenu = "Quick Race Dashboard Menu";

        var top = s.TopBar = Obj<QuickRaceSetupTopBar>("Top Bar", canvas);
        top.PlayerIcons = Enumerable.Range(1, 4).Select(i => Node("P" + i, top.gameObject)).ToArray();
        top.PlayerTexts = top.PlayerIcons.Select(p => (TMP_Text)p.AddComponent<TextMeshProUGUI>()).ToArray();

        var dash = s.Dashboard = Menu<QuickRaceDashboardMenu>("Quick Race Dashboard Menu", canvas);
        (dash.TopBar, dash.CarStats, dash.CarUpgrades) = (top, Obj<CarStatsContainer>("Stats", dash.gameObject), Obj<CarUpgradesContainer>("Upgrades", dash.gameObject));
        dash.CarStats.IsForQuickRace = true;
        dash.CarUpgrades.Buttons = Enumerable.Range(0, 5).Select(i => Obj<CarUpgradeButton>("Upgrade", dash.CarUpgrades.gameObject, typeof(Button))).ToArray();
        (dash.CarPreviewImage, dash.CarPaintMenu) = (Obj<CarPreviewImage>("Preview", dash.gameObject), Obj<CarPaintMenu>("Paint", dash.gameObject));

        var list = s.List = Obj<QuickRaceRacerList>("Racers", dash.gameObject);
        list.Container.gameObject.AddComponent<VerticalLayoutGroup>();
        list.Container.gameObject.AddComponent<ContentSizeFitter>();
        var row = list.ItemPrefab = Obj<QuickRaceRacerListItem>("Racer Row", prefabs, typeof(Button));
        (row.CarPreview, row.StrengthIndicator) = (Obj<CarPreviewImage>("Car", row.gameObject), Obj<CarStrengthIndicator>("Strength", row.gameObject));
        row.PlayerIcon = Obj<PlayerIcon>("Player", row.gameObject, typeof(WithTooltip));
        (row.PlayerIcon.Tooltip, row.PlayerIcon.PlayerIcons) = (row.PlayerIcon.GetComponent<WithTooltip>(), new Sprite[5]);
        dash.QuickAddRacerButtons = new[] { list.AddOpponentButton.gameObject, list.AddTenOpponentsButton.gameObject };

        var add = s.AddRacer = Menu<AddRacerMenu>("Add Racer Menu", canvas);
        (add.IsForQuickRace, add.UnselectedAvatar) = (true, Art("Unselected"));
        add.RndNameButton = Obj<RandomizeTextFieldButton>("Random Name", add.gameObject, typeof(Button));
        add.RndTeamButton = Obj<RandomizeTextFieldButton>("Random Team", add.gameObject, typeof(Button));
        add.HumanTogglerButton = Obj<IntBoolTogglerButton>("Human", add.gameObject, typeof(Button));
        (add.SkillSlider, add.VoicePitchSlider) = (Obj<FloatTogglerSlider>("Skill", add.gameObject), Obj<VoicePitchSlider>("Voice", add.gameObject));
        add.BackButton.gameObject.AddComponent<MenuButton>();
        add.RegisterButton.gameObject.AddComponent<MenuButton>().TriggerMessage = "msg.on_racer_add";
        Obj<TextMeshProUGUI>("Label", add.RegisterButton.gameObject);
        Obj<SwitchableMenu>("Garage", canvas, typeof(CanvasGroup)).MenuName = "Campaign Garage Menu";

        s.Laps = Obj<LapsTogglerButton>("Laps", canvas);
        s.Weapons = Obj<IntBoolTogglerButton>("Weapons", canvas, typeof(Button));
        (s.Weapons.IsSettingRuntime, s.Weapons.SettingConst) = (true, Const.UseWeapons);
        var start = Obj<StartQuickRaceButton>("Start Race", canvas, typeof(ButtonWithSelectCallback));
        s.Start = start.GetComponent<Button>();
        Obj<PulsateScale>("Pulse", start.gameObject);
        s.PaintJobs = Obj<PaintJobChoiceView>("Paint Jobs", canvas, typeof(CanvasGroup));
        s.PaintJobs.IsForQuickRace = true;
        s.PaintJobs.ButtonPrefab = Obj<PaintJobPatternSelectButton>("Paint Job", prefabs, typeof(Button));

        scene.SetActive(true);
        Host.RunFrames(3);
        return s;
    }

    /// The CarEditor scene: resources with the car template, the track the car stands on, the HUD, the cameras, the editor
    /// and its base car panel.
    static BaseCarPanel LoadCarEditorScene()
    {
        GameObject scene = Root("CarEditor"), prefabs = Root("Prefabs");
        Node("EventSystem", scene).AddComponent<EventSystem>();
        var res = Obj<GameResources>("Game Resources", scene);
        (res.CarTemplatePrefab, res.Gearbox) = (CarPrefab(prefabs), Gearbox());
        (res.EngineSounds, res.TurboSounds) = (new[] { Obj<RealisticEngineSound>("Inline4", prefabs) }, new[] { Obj<TurboCharger>("Turbo", prefabs) });
        Obj<GraphicsResources>("Graphics", scene).PaintJobs = Resources.LoadAll<Sprite>("PaintJobs");
        Obj<PlayerCanvasChunk>("Player HUD", scene);

        var track = Obj<Track>("Track", scene, typeof(PathCreator), typeof(MeshFilter), typeof(MeshRenderer), typeof(RacingPath), typeof(RoadCreator));
        (track.TrackSurface, track.GroundSurface) = (Obj<DrivableSurface>("Road", track.gameObject), Obj<DrivableSurface>("Ground", track.gameObject));
        track.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
        track.pc.path = new CurvePath(Vector2.zero, RoadCreator.DefaultRoadWidth);
        var line = Obj<StartFinish>("Start Finish", prefabs, typeof(BoxCollider));
        (line.BoxCollider, line.PossibleSprites, track.rc.StartPlacePrefab) = (line.GetComponent<BoxCollider>(), new Sprite[1], line.gameObject);
        var checkpoint = track.rc.CheckpointPrefab = Obj<TrackCheckpoint>("Checkpoint", prefabs, typeof(CapsuleCollider));
        (checkpoint.Col, track.rc.TrackColliderPiecePrefab) = (checkpoint.GetComponent<CapsuleCollider>(), Obj<TrackColliderPiece>("Piece", prefabs));

        var editor = Obj<CarEditor>("Car Editor", scene);
        (editor.track, editor.roadCr, editor.pathCr) = (track, track.rc, track.pc);
        editor.objectEditor = Obj<ObjectsEditor>("Objects", track.gameObject, typeof(ObjectGrid), typeof(BoxCollider));
        editor.objectEditor.ObjectsContainer = editor.objectEditor.transform;
        editor.CamGarage = Obj<GarageCamera>("Camera", scene, typeof(Camera), typeof(CameraFollow));
        (editor.CamFollow, editor.FactoryCars) = (editor.CamGarage.GetComponent<CameraFollow>(), CachedResources.AllFactoryCars.ToArray());

        var panel = Obj<BaseCarPanel>("Base Car Panel", scene);
        panel.CarSelectButtonPrefab = Obj<CarSelectButton>("Car Button", prefabs);
        scene.SetActive(true);
        return panel;
    }

    /// The car template: body, physics, health, checkpoints and input on the root; graphics, sounds, wheels, lights,
    /// camera target, exhausts, weapon mount and speech bubble below it.
    static Car CarPrefab(GameObject prefabs)
    {
        var car = Obj<Car>("Car", prefabs, typeof(Rigidbody), typeof(CapsuleCollider), typeof(CarPhysics), typeof(CarHealth), typeof(Checkpoints), typeof(CarInput));
        car.tag = "Car";
        var physics = car.GetComponent<CarPhysics>();
        (physics.AccelerationCurve, physics.WindResistanceCurve) = (AnimationCurve.Linear(0f, 0f, 1f, 1f), Flat(1f));
        typeof(CarPhysics).GetField("offRoadDragCurve", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(physics, Flat(0f));
        typeof(Car).GetField("aiDistanceTargetingCurve", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(car, Flat(5f));
        var graphics = Obj<CarGraphics>("Graphics", car.gameObject);
        (graphics.CarShadow = Obj<WithShadow>("Shadow", graphics.gameObject, typeof(SpriteRenderer))).ManualInitialization = true;
        var sounds = Obj<CarSounds>("Sounds", car.gameObject);
        sounds.CrashSounds = sounds.BumpSounds = sounds.SkidSoundsTarmac = sounds.SkidSoundsDirt = sounds.SkidSoundsSnow = new AudioClip[1];
        var wheels = Obj<CarWheels>("Wheels", car.gameObject);
        Obj<ParticleSystem>("Pebbles", wheels.TireDustPrefab.gameObject);
        CarWheel Wheel(string n) => Obj<CarWheel>(n, wheels.gameObject, typeof(BoxCollider));
        (wheels.WheelFL, wheels.WheelFR, wheels.WheelRL, wheels.WheelRR) = (Wheel("FL"), Wheel("FR"), Wheel("RL"), Wheel("RR"));
        Obj<CarLights>("Lights", car.gameObject);
        Obj<CameraTarget>("Camera Target", car.gameObject).VelocityDistanceCurves = new[] { Flat(0f), Flat(0f), Flat(0f) };
        for (int i = 0; i < 2; i++)
            Obj<CarExhaustSmoke>("Exhaust", car.gameObject, typeof(ParticleSystem), typeof(ParticleSystemRenderer));
        (car.Weapon, car.SpeechBubble) = (Obj<CarWeapon>("Weapon", car.gameObject), Obj<CarSpeechBubble>("Speech Bubble", car.gameObject));
        return car;
    }

    static CarGearboxSO Gearbox()
    {
        var g = ScriptableObject.CreateInstance<CarGearboxSO>();
        (g.MaxAccelerationByGearCurve, g.DriftBySpeedMultiplierCurve) = (AnimationCurve.Linear(0f, 1f, 6f, 0.6f), Flat(1f));
        g.VelocityToRPMByGearCurve = Enumerable.Range(0, 7).Select(_ => AnimationCurve.Linear(0f, 0.2f, 1f, 1f)).ToArray();
        return g;
    }

    static AnimationCurve Flat(float v) => AnimationCurve.Constant(0f, 1000f, v);

    static TutorialPanel LoadTutorialPanel()
    {
        GameObject scene = Root("Tutorial");
        Node("EventSystem", scene).AddComponent<EventSystem>();
        var panel = Obj<TutorialPanel>("Tutorial Panel", scene, typeof(CanvasGroup));
        scene.SetActive(true);
        Host.Frame();
        return panel;
    }

    // ---- scene assembly: objects and fields as a scene or prefab holds them ----

    static GameObject Node(string name, GameObject parent = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// A scene root, built inactive so that its objects' fields are set before they wake.
    static GameObject Root(string name)
    {
        GameObject go = Node(name);
        go.SetActive(false);
        return go;
    }

    /// An object with the given parts and then T, each with its engine parts.
    static T Obj<T>(string name, GameObject parent, params Type[] parts) where T : Component
    {
        GameObject go = Node(name, parent);
        foreach (Type t in parts.Append(typeof(T)))
            if (IsEngine(t))
                go.AddComponent(t);
            else
                Ui(go.AddComponent(t));
        return go.GetComponent<T>();
    }

    static T Menu<T>(string name, GameObject canvas) where T : Component
    {
        var menu = Obj<T>(name, canvas, typeof(CanvasGroup), typeof(SwitchableMenu));
        menu.GetComponent<SwitchableMenu>().MenuName = name;
        return menu;
    }

    static Sprite Art(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    static bool IsEngine(Type t) => (t.Namespace ?? "").Split('.')[0] is "UnityEngine" or "TMPro";

    static readonly Type[][] concrete = { new[] { typeof(TMP_Text), typeof(TextMeshProUGUI) }, new[] { typeof(Graphic), typeof(Image) },
        new[] { typeof(Selectable), typeof(Button) }, new[] { typeof(Renderer), typeof(SpriteRenderer) }, new[] { typeof(Collider), typeof(BoxCollider) } };

    /// Gives a component the engine parts its scene or prefab gives it: each unset serialized field of an engine type
    /// (text, image, button, slider, renderer, particles, object ...) a child object of its own, each unset list an empty
    /// one. The game's own components and art are left to the test.
    static T Ui<T>(T c) where T : Component
    {
        for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                bool engine = typeof(Component).IsAssignableFrom(ft) && IsEngine(ft);
                object v = f.GetValue(c);
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || (v != null && !(v is UnityEngine.Object o && o == null)))
                    continue;
                if (ft.IsArray)
                    f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft == typeof(GameObject))
                    f.SetValue(c, Node(f.Name, c.gameObject));
                else if (ft == typeof(Transform) || ft == typeof(RectTransform))
                    f.SetValue(c, Node(f.Name, c.gameObject).transform);
                else if (engine)
                    f.SetValue(c, Node(f.Name, c.gameObject).AddComponent(concrete.FirstOrDefault(k => k[0] == ft)?[1] ?? ft));
            }
        return c;
    }
}
