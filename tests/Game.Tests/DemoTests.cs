using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelteNia;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// The demos: the example race of the demo menu, the AI demo scene and the menu demo behind the main menu.
public class DemoTests : GameTest
{
    readonly List<string> exceptions = new List<string>();
    Transform prefabs;

    public DemoTests()
    {
        QuickRace.Current = null;
        Application.logMessageReceived += OnLog;
    }

    public override void Dispose()
    {
        // The demo menu's player count would ask every later race of the run for the example race.
        GameRuntime.SetParam(Const.Override_PLAYER_COUNT, 0);
        GameRuntime.SetParam(Const.UseWeapons, false);
        Application.logMessageReceived -= OnLog;
        base.Dispose();
        Assert.Empty(exceptions);
    }

    void OnLog(string message, string stack, LogType type)
    {
        if (type == LogType.Exception) exceptions.Add(message + "\n" + stack);
    }

    // ---- What the scenes and their prefabs hold (engine data), assembled as the engine would. ----

    static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type> {
        { typeof(TMP_Text), typeof(TextMeshProUGUI) }, { typeof(Graphic), typeof(Image) },
        { typeof(Renderer), typeof(SpriteRenderer) }, { typeof(Collider), typeof(BoxCollider) } };

    static GameObject Obj(string name, Component parent, params Type[] components)
    {
        var go = components.Contains(typeof(RectTransform)) ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        foreach (Type t in components.Where(t => t != typeof(RectTransform))) Fill(go.AddComponent(t));
        return go;
    }

    static T Add<T>(string name, Component parent) where T : Component => Obj(name, parent, typeof(T)).GetComponent<T>();

    /// Every unset serialized field holding an engine part or an object gets one of its own below the component.
    static Component Fill(Component c)
    {
        for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                bool engine = typeof(Component).IsAssignableFrom(ft) && (ft.Namespace ?? "").Split('.')[0] is "UnityEngine" or "TMPro";
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) as UnityEngine.Object != null || !(engine || ft == typeof(GameObject))) continue;
                Transform box = Obj(f.Name + " Box", c).transform;
                if (ft == typeof(GameObject)) f.SetValue(c, Obj(f.Name, box));
                else if (ft == typeof(RectTransform)) f.SetValue(c, Obj(f.Name, box, typeof(RectTransform), typeof(Image)).transform);
                else if (ft == typeof(Transform)) f.SetValue(c, Obj(f.Name, box).transform);
                else f.SetValue(c, Obj(f.Name, box, Concrete.TryGetValue(ft, out Type k) ? k : ft).GetComponent(ft));
            }
        return c;
    }

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    static AnimationCurve Flat(float v) => AnimationCurve.Constant(0f, 1000f, v);

    /// The car template: body, physics, health, checkpoints and input on the root; its parts below it.
    Car CarPrefab()
    {
        var root = Obj("Car", prefabs, typeof(Rigidbody), typeof(CapsuleCollider), typeof(CarPhysics), typeof(CarHealth),
            typeof(Checkpoints), typeof(CarInput));
        root.tag = "Car";
        var physics = root.GetComponent<CarPhysics>();
        (physics.AccelerationCurve, physics.WindResistanceCurve) = (AnimationCurve.Linear(0f, 0f, 1f, 1f), Flat(1f));
        Set(physics, "offRoadDragCurve", Flat(0f));
        Add<CarGraphics>("Graphics", root.transform).CarShadow = Obj("Shadow", root.transform, typeof(SpriteRenderer), typeof(WithShadow)).GetComponent<WithShadow>();
        var sounds = Add<CarSounds>("Sounds", root.transform);
        sounds.CrashSounds = sounds.BumpSounds = sounds.SkidSoundsTarmac = sounds.SkidSoundsDirt = sounds.SkidSoundsSnow = new AudioClip[1];
        var wheels = Add<CarWheels>("Wheels", root.transform);
        Obj("Pebbles", wheels.TireDustPrefab, typeof(ParticleSystem));
        CarWheel Wheel(string n) => Obj(n, wheels, typeof(BoxCollider), typeof(CarWheel)).GetComponent<CarWheel>();
        (wheels.WheelFL, wheels.WheelFR, wheels.WheelRL, wheels.WheelRR) = (Wheel("FL"), Wheel("FR"), Wheel("RL"), Wheel("RR"));
        Add<CarLights>("Lights", root.transform);
        Add<CameraTarget>("CameraTarget", root.transform).VelocityDistanceCurves = new[] { Flat(0f), Flat(0f), Flat(0f) };
        for (int i = 0; i < 2; i++) Obj("Exhaust" + i, root.transform, typeof(ParticleSystem), typeof(ParticleSystemRenderer), typeof(CarExhaustSmoke));
        var car = (Car)Fill(root.AddComponent<Car>());
        // The engine's serializer gives the serialized Racer field a default racer.
        car.Racer = new Racer();
        Set(car, "aiDistanceTargetingCurve", AnimationCurve.Linear(0f, 5f, 20f, 15f));
        car.Weapon = Add<CarWeapon>("Weapon", root.transform);
        car.SpeechBubble = Add<CarSpeechBubble>("SpeechBubble", root.transform);
        return car;
    }

    /// One player's HUD chunk with its widgets.
    PlayerCanvasChunk Hud(Component parent)
    {
        var hud = Obj("Player HUD", parent, typeof(RectTransform), typeof(PlayerCanvasChunk)).GetComponent<PlayerCanvasChunk>();
        hud.Drifto = Add<Driftometer>("Driftometer", hud);
        hud.Drifto.LapTexts = Enumerable.Range(0, 5).Select(i => Add<RaceLapText>("Lap" + i, hud.Drifto)).ToArray();
        (hud.Pedo, hud.NitroBar, hud.MissionTracker) = (Add<Pedometer>("Pedometer", hud), Add<NitroBar>("Nitro", hud), Add<MissionTracker>("Mission", hud));
        hud.PlayerCarMarker = Obj("Marker", hud, typeof(RectTransform), typeof(PlayerCarMarker)).GetComponent<PlayerCarMarker>();
        (hud.HudMessage, hud.RedMessage, hud.RPMMeter) = (Add<HudMessage>("Message", hud), Add<RedMessage>("Red", hud), Add<RPMMeter>("RPM", hud));
        ControlsContainer Controls(string n) => Obj(n, hud, typeof(CanvasGroup), typeof(ControlsContainer)).GetComponent<ControlsContainer>();
        (hud.ControllsContainerOdd, hud.ControllsContainerEven) = (Controls("Controls Odd"), Controls("Controls Even"));
        (hud.MissionBriefing, hud.WeaponBar) = (Add<MissionBriefingPanel>("Briefing", hud), Add<WeaponBar>("Weapon", hud));
        return hud;
    }

    /// The objects that the track generator places, as the prefabs under Resources/Prefabs/Objects would give them.
    static readonly string[] ObjectPrefabs = {
        "Wall01", "Wall02", "Wall03", "Wall04", "Wall05", "Wall06", "Wall07", "Ramp01", "Ramp02", "Barrel", "PuddleOil01",
        "PuddleOil02", "PuddleOil03", "PuddleIce01", "PuddleIce02", "RainPuddle01", "RainPuddle02", "Building01", "Building02",
        "Building03", "Building04", "Building05", "Building06", "Building07", "Building08", "Building09", "Building10",
        "Building11", "CityBuilding01", "CityBuilding02", "CityBuilding03", "CityBuilding04", "Vault01", "SolarPanels01",
        "Silo01", "Rock01", "Rock02", "Rock03", "Rock04", "RockDesert01", "RockDesert02", "Forest01", "CityTreeSquare03",
        "FlowerCircle", "TrafficCone", "TireBlue", "TireRed", "Bush01", "Bush02", "Bush03", "Bush04", "Bush05", "Bush06",
        "CrowdCircle", "StreetLamp01" };

    /// A scene with the resources and the track; `more` adds the scene's own objects before all of them wake.
    GameObject LoadScene(Action<GameObject> more)
    {
        var scene = new GameObject("Scene");
        scene.SetActive(false);
        prefabs = Obj("Prefabs", scene.transform).transform;
        prefabs.gameObject.SetActive(false);

        var res = Add<GameResources>("Game Resources", scene.transform);
        res.CarTemplatePrefab = CarPrefab();
        res.Gearbox = ScriptableObject.CreateInstance<CarGearboxSO>();
        res.Gearbox.MaxAccelerationByGearCurve = AnimationCurve.Linear(0f, 1f, 6f, 0.6f);
        res.Gearbox.DriftBySpeedMultiplierCurve = Flat(1f);
        res.Gearbox.VelocityToRPMByGearCurve = Enumerable.Range(0, 7).Select(_ => AnimationCurve.Linear(0f, 0.2f, 1f, 1f)).ToArray();
        res.EngineSounds = new[] { "Inline4", "V8" }.Select(n => { var s = Add<RealisticEngineSound>(n, prefabs); s.name = n; return s; }).ToArray();
        res.TurboSounds = new[] { Add<TurboCharger>("Turbo", prefabs) };
        res.GenParams = Resources.LoadAll<TrackGenerationParamsSO>("TrackGeneration");
        Add<GraphicsResources>("Graphics Resources", scene.transform).PaintJobs = Resources.LoadAll<Sprite>("PaintJobs");
        // The audio and Steam objects keep themselves across scene loads, so they are roots of their own.
        var kept = new[] { new GameObject("Audio Resources"), new GameObject("Steam") };
        Array.ForEach(kept, k => k.SetActive(false));
        var audio = kept[0].AddComponent<AudioResources>();
        audio.propsAudioSourcePrefab = audio.pedAudioSourcePrefab = Obj("Sound", prefabs, typeof(AudioSource), typeof(PoolableAudioSource)).GetComponent<PoolableAudioSource>();
        kept[1].AddComponent<SteamStats>();

        var track = Obj("Track", scene.transform, typeof(PathCreator), typeof(MeshFilter), typeof(MeshRenderer), typeof(RacingPath),
            typeof(RoadCreator), typeof(GenerateTrack), typeof(Track));
        var t = track.GetComponent<Track>();
        (t.TrackSurface, t.GroundSurface) = (Add<DrivableSurface>("Road Surface", t), Add<DrivableSurface>("Ground Surface", t));
        var objects = Obj("Objects", t, typeof(ObjectGrid), typeof(BoxCollider), typeof(ObjectsEditor)).GetComponent<ObjectsEditor>();
        objects.ObjectsContainer = objects.transform;
        var cache = (Dictionary<string, GameObject>)typeof(CachedResources).GetField("gameObjects", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(UnityEngine.Object.FindObjectOfType<CachedResources>());
        foreach (string name in ObjectPrefabs)
            cache["Prefabs/Objects/" + name] = Obj(name, prefabs, typeof(BoxCollider), typeof(SphereCollider), typeof(EditableObject));
        var road = track.GetComponent<RoadCreator>();
        track.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
        var line = Obj("StartFinish", prefabs, typeof(BoxCollider), typeof(StartFinish)).GetComponent<StartFinish>();
        (line.BoxCollider, line.PossibleSprites, road.StartPlacePrefab) = (line.GetComponent<BoxCollider>(), new Sprite[1], line.gameObject);
        road.CheckpointPrefab = Obj("Checkpoint", prefabs, typeof(CapsuleCollider), typeof(TrackCheckpoint)).GetComponent<TrackCheckpoint>();
        road.CheckpointPrefab.Col = road.CheckpointPrefab.GetComponent<CapsuleCollider>();
        road.TrackColliderPiecePrefab = Add<TrackColliderPiece>("Collider Piece", prefabs);
        road.WeaponZonePrefab = Obj("Weapon Zone", prefabs, typeof(SpriteRenderer), typeof(BoxCollider), typeof(WeaponZone)).GetComponent<WeaponZone>();
        road.WeaponZonePrefab.StateSprites = new Sprite[2];
        track.GetComponent<PathCreator>().path = new CurvePath(Vector2.zero, RoadCreator.DefaultRoadWidth);
        var gen = track.GetComponent<GenerateTrack>();
        (gen.roadCr, gen.pc, gen.objectEditor) = (road, track.GetComponent<PathCreator>(), objects);
        Set(gen, "track", t);
        Obj("Main Canvas", scene.transform, typeof(Canvas)).tag = "MainCanvas";
        more(scene);
        Array.ForEach(kept, k => k.SetActive(true));
        scene.SetActive(true);
        return scene;
    }

    /// The race scene's own objects: cameras and HUD, the countdown, the tracker, results, pause and the race starter.
    void RaceSceneObjects(GameObject scene)
    {
        Obj("Event System", scene.transform, typeof(UnityEngine.EventSystems.EventSystem));
        var cams = Add<RaceCameras>("Race Cameras", scene.transform);
        (cams.CameraRects1, cams.CanvasRects1) = (new[] { new Rect(0, 0, 1, 1) }, new[] { new Rect(0, 0, 1, 1) });
        (cams.CameraRects2, cams.CanvasRects2) = (new[] { new Rect(0, 0, 0.5f, 1), new Rect(0.5f, 0, 0.5f, 1) }, new[] { new Rect(0, 0, 0.5f, 1), new Rect(0.5f, 0, 0.5f, 1) });
        cams.PlayerCameraPrefab = Obj("Player Camera", prefabs, typeof(Camera), typeof(CameraFollow)).GetComponent<CameraFollow>();
        cams.PlayerCanvasPrefab = Hud(prefabs);
        Add<RaceCountdownTimer>("Countdown", scene.transform);
        Add<RaceTracker>("Race Tracker", scene.transform);
        var rankings = Add<RaceRankingsView>("Results", scene.transform);
        (rankings.ItemPrefab = Add<RaceFinishedItem>("Result Row", prefabs)).BGImages = new Image[0];
        Add<InRace>("In Race", scene.transform);
        Add<RaceEnabler>("Race", scene.transform);
    }

    static void BootToMainMenu()
    {
        // The input data's race bindings of players one and two: steering, throttle, brake, handbrake.
        for (int p = 0; p < 2; p++)
            for (int a = 0; a < 4; a++) Host.MapElement(p, a, "Key" + a);
        BootScene.Load();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu"));
    }

    static void SwitchScene(string name)
    {
        Msg.Trigger("msg.on_switch_scene", name);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == name));
    }

    /// A lap as the trigger colliders report it: each car passes every checkpoint in order, races on until the lap
    /// is long enough for its top speed, and crosses the line.
    static void Lap(IList<Car> cars)
    {
        foreach (Car car in cars)
            foreach (TrackCheckpoint point in TrackCheckpoint.Points)
                Host.Trigger(point.Col, car.GetComponent<CapsuleCollider>());
        Host.RunUntil(() => cars.All(c => c.Checkpoints.currentLapTime * c.CarSO.MaxSpeedMPSTuned > Track.Current.pc.path.LengthMeters * 1.2f), 2000, 0.2f);
        foreach (Car car in cars)
        {
            Host.Trigger(Track.Current.rc.StartPlace.GetComponent<StartFinish>().BoxCollider, car.GetComponent<CapsuleCollider>());
            Host.Frame();
        }
    }

    static float Driven(IEnumerable<Car> cars, Dictionary<Car, Vector3> from) => cars.Min(c => Vector3.Distance(c.transform.position, from[c]));

    // ---- The jobs ----

    [Fact]
    public void TheDemoMenusTwoPlayerWeaponsRaceReachesTheExampleRaceWhichRunsToTheEnd()
    {
        var ended = false;
        Msg.Subscribe("msg.on_race_end_all_finish", () => ended = true);
        BootToMainMenu();
        var menu = Obj("Example Race Menu", null, typeof(DemoExampleRaceMenu)).GetComponent<DemoExampleRaceMenu>();
        Host.Frame();
        ((Button)typeof(DemoExampleRaceMenu).GetField("demoRaceWeapons2PButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu)).onClick.Invoke();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "QuickRace"));
        LoadScene(RaceSceneObjects);
        Assert.True(Host.RunUntil(() => Car.CarsInGame.Count > 0 && Car.CarsInGame.All(c => !c.CarPhysics.ControlsLocked)));

        Assert.IsType<DemoExampleRace>(UnityEngine.Object.FindObjectOfType<BaseRace>());
        Assert.Equal(2, BaseRace.HumanCount);
        Assert.Equal(new[] { 1, 2 }, Car.PlayerCars.Select(c => c.PlayerNumber).OrderBy(n => n));
        Assert.InRange(Car.CarsInGame.Count, 6, 8);
        Assert.True(GameRuntime.GetBool(Const.UseWeapons));
        Assert.NotEmpty(Track.Current.GetComponentsInChildren<WeaponZone>());
        Assert.Contains(Track.Current.Data.Title, FactoryTracks.Names);
        Assert.True(TrackCheckpoint.Count > 10);

        var cars = Car.CarsInGame.ToList();
        for (int i = GameRuntime.GetInt(Const.NumberOfLaps); i > 0; i--) Lap(cars);
        Assert.True(ended);
        Assert.All(cars, c => Assert.True(c.Checkpoints.IsFinished));
    }

    /// The main menu's demo race: its object and camera beside the menu's track.
    void LoadMenuScene() => LoadScene(scene =>
    {
        Add<MenuDemoLogic>("Menu Demo", scene.transform);
        Obj("Menu Demo Camera", scene.transform, typeof(Camera), typeof(MenuDemoCamera));
    });

    [Fact]
    public void TheMenuDemoRacesBehindTheMainMenuStopsOnItsMessageAndStartsAgain()
    {
        BootToMainMenu();
        LoadMenuScene();
        Assert.True(Host.RunUntil(() => MenuDemoLogic.IsRunning));
        Assert.Equal(6, Car.CarsInGame.Count);
        Assert.All(Car.CarsInGame, c => Assert.True(c.IsAI));
        Assert.Equal("Demo", Track.Current.Data.Title);
        var from = Car.CarsInGame.ToDictionary(c => c, c => c.transform.position);
        Host.RunFrames(300);
        Assert.True(Driven(from.Keys, from) > 10f);

        Msg.Trigger("msg.on_menu_demo_stop");
        Host.Frame();
        Assert.False(MenuDemoLogic.IsRunning);
        Assert.Empty(Car.CarsInGame);

        Msg.Trigger("msg.on_menu_demo_start");
        Assert.True(MenuDemoLogic.IsRunning);
        Assert.Equal(6, Car.CarsInGame.Count);
    }

    /// The AI demo scene: the demo logic with its HUD beside the track, told to generate the track.
    void LoadDemoScene() => LoadScene(scene =>
    {
        var demo = Add<DemoLogic>("Demo", scene.transform);
        (demo.IsProcedural, demo.pc, demo.track) = (true, Hud(scene.transform), scene.GetComponentInChildren<Track>(true));
        (demo.roadCr, demo.objectEditor) = (demo.track.rc, demo.track.GetComponentInChildren<ObjectsEditor>(true));
    });

    [Fact]
    public void TheAIDemoGeneratesItsTrackRacesAndReturnsToTheMainMenu()
    {
        BootToMainMenu();
        UnityEngine.Random.InitState(5);
        var demoTrack = CachedResources.LoadTrackData("Demo").Path.FullPoints.ToArray();
        SwitchScene("Demo");
        LoadDemoScene();
        Host.Frame();
        Assert.True(DemoLogic.IsRunning);
        Assert.Equal("Default", Track.Current.Data.TrackGenerationTemplate);
        Assert.NotEqual(demoTrack, Track.Current.pc.path.FullPoints);
        Assert.InRange(Car.CarsInGame.Count, 10, 49);
        var from = Car.CarsInGame.ToDictionary(c => c, c => c.transform.position);
        Host.RunFrames(300);
        Assert.True(Driven(from.Keys, from) > 10f);

        Host.PressKey(KeyCode.Escape);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu"));
        Assert.False(DemoLogic.IsRunning);
        Assert.Equal(demoTrack, CachedResources.LoadTrackData("Demo").Path.FullPoints);
    }

    [Fact]
    public void TheMenuDemoStoppedBeforeItStartsWaitsToBeUnstoppedLeavesOutWeaponZonesAndEndsWithTheMenu()
    {
        BootToMainMenu();
        ConfigurationState.RaceModeType = RaceMode.RaceModeType.Race;
        GameRuntime.SetParam(Const.WEAPONS, true);
        LoadMenuScene();
        // Campaign generation stops it on the menu's first frame.
        Msg.Trigger("msg.on_menu_demo_stop");
        Host.RunFrames(5);
        Assert.False(MenuDemoLogic.IsRunning);
        Assert.Empty(Car.CarsInGame);

        MenuDemoLogic.Instance.UnstopDemo();
        MenuDemoLogic.Instance.UnstopDemo();
        Assert.True(MenuDemoLogic.IsRunning);
        Assert.Equal(6, Car.CarsInGame.Count);
        Host.Frame();
        Assert.Empty(Track.Current.GetComponentsInChildren<WeaponZone>());

        SwitchScene("QuickRace");
        Assert.False(MenuDemoLogic.IsRunning);
        Assert.Null(MenuDemoLogic.Instance);
        Assert.Empty(Car.CarsInGame);
    }

    [Fact]
    public void TheDemoPlayerCountLeavesTheOtherRacesTheirOwn()
    {
        BootToMainMenu();
        GameRuntime.SetParam(Const.Override_PLAYER_COUNT, 2);
        GameRuntime.SetParam(Const.IS_QUICK_RACE, true);
        SwitchScene("QuickRace");
        LoadScene(RaceSceneObjects);
        Assert.True(Host.RunUntil(() => Car.CarsInGame.Count > 0));
        Assert.IsType<RandomRace>(UnityEngine.Object.FindObjectOfType<BaseRace>());
        Assert.Equal(1, BaseRace.HumanCount);
        Assert.Single(Car.PlayerCars);
    }
}
