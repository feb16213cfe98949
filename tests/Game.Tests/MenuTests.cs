using System;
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
    /// Each test is a fresh start of the game.
    public MenuTests()
    {
        Progression.State = null;
        QuickRace.Current = null;
        Racer.Selected = null;
        AvatarCard.Selected = null;
        MenuSwitch.MenuStack.Clear();
        TutorialPanel.IsVisible = false;
        Application.logMessageReceived += DebugLog; // DEBUG
    }
    static void DebugLog(string m, string st, LogType t) { if (t == LogType.Exception) Console.WriteLine("EXC " + m + "\n" + st); } // DEBUG

    public override void Dispose()
    {
        ConfigurationState.CameraType = 0;
        ConfigurationState.PlayerCamera = new[] { -1, -1, -1, -1 };
        ConfigurationState.FPSCap = "Auto";
        ConfigurationState.ShowTutorials = 1;
        Application.logMessageReceived -= DebugLog; // DEBUG
        base.Dispose();
    }

    [Fact]
    public void AQuickRaceSessionTakesRacersLapsAndWeaponsSavesThemAndStartsTheRace()
    {
        Boot();
        StartSession();
        Setup s = LoadSetupScene();
        Assert.Equal(1, s.List.Container.childCount);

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
    public void ALoneRacerIsNotSentToARace()
    {
        Boot();
        StartSession();
        Setup s = LoadSetupScene();

        s.Start.onClick.Invoke();
        Host.RunFrames(10);
        Assert.True(DialogInput.Instance.IsVisible);
        Assert.Equal("QuickRaceSetup", SceneSwitch.CurrentScene);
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
    public void CarStatsMeasureTheTunedCarAgainstTheBestUpgradedCar()
    {
        Boot();
        var stats = Add<CarStatsContainer>("Stats", Node("Scene"));
        stats.IsForQuickRace = true;
        stats.TunedBars = new[] { Node("Speed", stats.gameObject).AddComponent<Image>() };
        stats.BaseBars = new[] { Node("Speed Base", stats.gameObject).AddComponent<Image>() };
        CarSO fastest = CachedResources.AllCars.OrderBy(c => c.MaxSpeedKMH).Last();
        CarSO slowest = CachedResources.AllCars.OrderBy(c => c.MaxSpeedKMH).First();

        stats.Load(slowest, CarTuning.Blank);
        float plain = stats.TunedBars[0].fillAmount;
        Assert.Equal(plain, stats.BaseBars[0].fillAmount);
        stats.Load(slowest, CarTuning.TimeTrial);
        Assert.True(stats.TunedBars[0].fillAmount > plain);
        Assert.Equal(plain, stats.BaseBars[0].fillAmount);
        Assert.Equal(CarTuning.Blank, slowest.Tuning);

        stats.Load(new OwnedCar(fastest), new CarTuning { Engine = 3, Turbo = 3, Aero = 3, Grip = 3, Transmission = 3 });
        Assert.Equal(1f, stats.TunedBars[0].fillAmount);
    }

    [Fact]
    public void ASettingChangedInTheSettingsMenuIsStoredAppliedAndSurvivesARestart()
    {
        Boot();
        GameObject scene = Root("Settings");
        Node("EventSystem", scene).AddComponent<EventSystem>();
        var menu = Add<SettingsMenu>("Settings Menu", scene);
        menu.SectionNames = new[] { "GAME" };
        menu.PanelWidths = new[] { 400 };
        var camera = Btn<IntMultiTogglerButton>("Camera", menu.gameObject);
        camera.SettingName = "CameraType";
        camera.ValueNames = new[] { "CHASE", "FIXED", "TOP DOWN" };
        var fps = Add<SettingConfigInputField>("FPS Cap", menu.gameObject);
        fps.SettingName = "FPSCap";
        fps.LoadOnStart = true;
        scene.SetActive(true);
        Host.Frame();

        camera.GetComponent<Button>().onClick.Invoke();
        fps.InputField.text = "120";
        Assert.Equal(new[] { 1, 1, 1, 1 }, ConfigurationState.PlayerCamera);
        Assert.Equal("FIXED", camera.ValueText.text);

        // A restart: a fresh process with the default settings boots from the stored ones.
        Host.Reset();
        Progression.State = null;
        ConfigurationState.CameraType = 0;
        ConfigurationState.PlayerCamera = new[] { -1, -1, -1, -1 };
        ConfigurationState.FPSCap = "Auto";
        Boot();
        Assert.Equal(1, ConfigurationState.CameraType);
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
        var reset = Btn<ResetTutorialsButton>("Reset Tutorials", Node("Settings"));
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
        var toggle = Btn<ToggleTutorialsButton>("Tutorials", Node("Settings"));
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
        public GameObject Root;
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
        var s = new Setup { Root = Root("QuickRaceSetup") };
        GameObject prefabs = Root("Prefabs");
        Node("EventSystem", s.Root).AddComponent<EventSystem>();
        Add<GraphicsResources>("Graphics", s.Root).PaintJobs = Resources.LoadAll<Sprite>("PaintJobs");
        GameObject canvas = Node("Canvas", s.Root);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<MenuSwitch>().FirstMenu = "Quick Race Dashboard Menu";

        var top = s.TopBar = Add<QuickRaceSetupTopBar>("Top Bar", canvas);
        top.PlayerIcons = Enumerable.Range(1, 4).Select(i => Node("P" + i, top.gameObject)).ToArray();
        top.PlayerTexts = top.PlayerIcons.Select(p => (TMP_Text)p.AddComponent<TextMeshProUGUI>()).ToArray();

        var dash = s.Dashboard = Add<QuickRaceDashboardMenu>(Menu("Quick Race Dashboard Menu", canvas));
        dash.TopBar = top;
        dash.CarStats = Add<CarStatsContainer>("Stats", dash.gameObject);
        dash.CarStats.IsForQuickRace = true;
        dash.CarUpgrades = Add<CarUpgradesContainer>("Upgrades", dash.gameObject);
        dash.CarUpgrades.Buttons = Enumerable.Range(0, 5).Select(i => Btn<CarUpgradeButton>("Upgrade " + i, dash.CarUpgrades.gameObject)).ToArray();
        dash.CarPreviewImage = Add<CarPreviewImage>("Preview", dash.gameObject);
        dash.CarPaintMenu = Add<CarPaintMenu>("Paint", dash.gameObject);

        var list = s.List = Add<QuickRaceRacerList>("Racers", dash.gameObject);
        list.Container.gameObject.AddComponent<VerticalLayoutGroup>();
        list.Container.gameObject.AddComponent<ContentSizeFitter>();
        GameObject row = Node("Racer Row", prefabs);
        row.AddComponent<Button>();
        list.ItemPrefab = Add<QuickRaceRacerListItem>(row);
        list.ItemPrefab.CarPreview = Add<CarPreviewImage>("Car", row);
        list.ItemPrefab.StrengthIndicator = Add<CarStrengthIndicator>("Strength", row);
        list.ItemPrefab.PlayerIcon = Add<PlayerIcon>("Player", row);
        list.ItemPrefab.PlayerIcon.Tooltip = list.ItemPrefab.PlayerIcon.gameObject.AddComponent<WithTooltip>();
        list.ItemPrefab.PlayerIcon.PlayerIcons = new Sprite[5];
        dash.QuickAddRacerButtons = new[] { list.AddOpponentButton.gameObject, list.AddTenOpponentsButton.gameObject };

        var add = s.AddRacer = Add<AddRacerMenu>(Menu("Add Racer Menu", canvas));
        add.IsForQuickRace = true;
        add.UnselectedAvatar = Art("Unselected");
        add.RndNameButton = Btn<RandomizeTextFieldButton>("Random Name", add.gameObject);
        add.RndTeamButton = Btn<RandomizeTextFieldButton>("Random Team", add.gameObject);
        add.HumanTogglerButton = Btn<IntBoolTogglerButton>("Human", add.gameObject);
        add.SkillSlider = Add<FloatTogglerSlider>("Skill", add.gameObject);
        add.VoicePitchSlider = Add<VoicePitchSlider>("Voice", add.gameObject);
        add.BackButton.gameObject.AddComponent<MenuButton>();
        Node("Text", add.RegisterButton.gameObject).AddComponent<TextMeshProUGUI>();
        add.RegisterButton.gameObject.AddComponent<MenuButton>().TriggerMessage = "msg.on_racer_add";
        Menu("Campaign Garage Menu", canvas);

        s.Laps = Add<LapsTogglerButton>("Laps", canvas);
        s.Weapons = Btn<IntBoolTogglerButton>("Weapons", canvas);
        s.Weapons.IsSettingRuntime = true;
        s.Weapons.SettingConst = Const.UseWeapons;
        GameObject start = Node("Start Race", canvas);
        s.Start = start.AddComponent<ButtonWithSelectCallback>();
        Ui(start.AddComponent<StartQuickRaceButton>());
        Node("Pulse", start).AddComponent<PulsateScale>();

        GameObject paintJobs = Node("Paint Jobs", canvas);
        paintJobs.AddComponent<CanvasGroup>();
        s.PaintJobs = Add<PaintJobChoiceView>(paintJobs);
        s.PaintJobs.IsForQuickRace = true;
        GameObject tile = Node("Paint Job", prefabs);
        tile.AddComponent<Button>();
        s.PaintJobs.ButtonPrefab = Add<PaintJobPatternSelectButton>(tile);

        s.Root.SetActive(true);
        Host.RunFrames(3);
        return s;
    }

    static TutorialPanel LoadTutorialPanel()
    {
        GameObject scene = Root("Tutorial");
        Node("EventSystem", scene).AddComponent<EventSystem>();
        GameObject go = Node("Tutorial Panel", scene);
        go.AddComponent<CanvasGroup>();
        var panel = Add<TutorialPanel>(go);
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

    static GameObject Menu(string name, GameObject canvas)
    {
        GameObject go = Node(name, canvas);
        go.AddComponent<CanvasGroup>();
        go.AddComponent<SwitchableMenu>().MenuName = name;
        return go;
    }

    static Sprite Art(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    static T Add<T>(GameObject go) where T : Component => Ui(go.AddComponent<T>());
    static T Add<T>(string name, GameObject parent) where T : Component => Add<T>(Node(name, parent));

    /// A component on a button of its own.
    static T Btn<T>(string name, GameObject parent) where T : Component
    {
        GameObject go = Node(name, parent);
        go.AddComponent<Button>();
        return Add<T>(go);
    }

    static readonly Type[] uiParts = { typeof(Image), typeof(Button), typeof(Slider), typeof(TMP_InputField), typeof(CanvasGroup) };

    /// Gives a component the plain UI parts its scene gives it: each unset text, image, button, slider, input field,
    /// canvas group or object field a child of its own, each unset list an empty one. The game's own components and art
    /// are left to the test.
    static T Ui<T>(T c) where T : Component
    {
        for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly)
                    continue;
                object v = f.GetValue(c);
                if (v != null && !(v is UnityEngine.Object o && o == null))
                    continue;
                Type ft = f.FieldType;
                if (ft.IsArray)
                    f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft == typeof(GameObject))
                    f.SetValue(c, Node(f.Name, c.gameObject));
                else if (ft == typeof(Transform) || ft == typeof(RectTransform))
                    f.SetValue(c, Node(f.Name, c.gameObject).transform);
                else if (ft == typeof(TMP_Text))
                    f.SetValue(c, Node(f.Name, c.gameObject).AddComponent<TextMeshProUGUI>());
                else if (uiParts.Contains(ft))
                    f.SetValue(c, Node(f.Name, c.gameObject).AddComponent(ft));
            }
        return c;
    }
}
