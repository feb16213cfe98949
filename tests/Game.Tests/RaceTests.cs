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

/// The race: quick and random races run to the end, laps and rankings, driving, damage, ghosts, pause, exit and restart.
public class RaceTests : GameTest
{
    readonly List<string> log = new List<string>();
    Transform prefabs;

    public RaceTests() => Application.logMessageReceived += OnLog;

    void OnLog(string message, string stack, LogType type) => log.Add(type + ": " + message);

    public override void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        // The race kind's flags and settings are static: they are put back for the tests that follow.
        RaceMenuFlags(false);
        QuickRace.Current = null;
        base.Dispose();
    }

    // ---- What the race scene and its prefabs hold (engine data), assembled as the engine would. ----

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

    /// Every unset serialized field holding an engine part (text, image, renderer, particles, transform, object) gets an
    /// object of its own in a box below the component, as the prefab's hierarchy gives it; game parts are placed by hand.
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

    static FieldInfo Field(object target, string field) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);
    static T Get<T>(object target, string field) => (T)Field(target, field).GetValue(target);
    static AnimationCurve Flat(float v) => AnimationCurve.Constant(0f, 1000f, v);

    /// An engine sound preset, found by its name.
    T Sound<T>(string name) where T : Component
    {
        var s = Add<T>(name, prefabs);
        s.name = name;
        return s;
    }

    /// The car template: body, physics, health, checkpoints and input on the root; graphics, sounds, wheels, lights,
    /// minimap tag, camera target, exhausts, weapon mount and speech bubble below it.
    Car CarPrefab()
    {
        var root = Obj("Car", prefabs, typeof(Rigidbody), typeof(CapsuleCollider), typeof(CarPhysics), typeof(CarHealth),
            typeof(Checkpoints), typeof(CarInput));
        root.tag = "Car";
        var physics = root.GetComponent<CarPhysics>();
        (physics.AccelerationCurve, physics.WindResistanceCurve) = (AnimationCurve.Linear(0f, 0f, 1f, 1f), Flat(1f));
        Set(physics, "offRoadDragCurve", Flat(0f));
        root.GetComponent<CarHealth>().OilSpillPrefabs = new[] { Obj("Oil", prefabs, typeof(BoxCollider), typeof(ParticleSystem), typeof(Puddle)).GetComponent<Puddle>() };
        var graphics = Add<CarGraphics>("Graphics", root.transform);
        graphics.CarShadow = Shadow(graphics);
        var sounds = Add<CarSounds>("Sounds", root.transform);
        sounds.CrashSounds = sounds.BumpSounds = sounds.SkidSoundsTarmac = sounds.SkidSoundsDirt = sounds.SkidSoundsSnow = new AudioClip[1];
        var wheels = Add<CarWheels>("Wheels", root.transform);
        Obj("Pebbles", wheels.TireDustPrefab, typeof(ParticleSystem));
        CarWheel Wheel(string n) => Obj(n, wheels, typeof(BoxCollider), typeof(CarWheel)).GetComponent<CarWheel>();
        (wheels.WheelFL, wheels.WheelFR, wheels.WheelRL, wheels.WheelRR) = (Wheel("FL"), Wheel("FR"), Wheel("RL"), Wheel("RR"));
        Add<CarLights>("Lights", root.transform);
        Obj("Minimap Tag", root.transform, typeof(SpriteRenderer), typeof(CarMinimapTag));
        Add<CameraTarget>("Camera Target", root.transform).VelocityDistanceCurves = new[] { Flat(0f), Flat(0f), Flat(0f) };
        for (int i = 0; i < 2; i++) Obj("Exhaust", root.transform, typeof(ParticleSystem), typeof(ParticleSystemRenderer), typeof(CarExhaustSmoke));
        var car = (Car)Fill(root.AddComponent<Car>());
        Set(car, "aiDistanceTargetingCurve", AnimationCurve.Linear(0f, 5f, 20f, 15f));
        (car.Weapon, car.SpeechBubble) = (Add<CarWeapon>("Weapon", root.transform), Add<CarSpeechBubble>("Speech Bubble", root.transform));
        return car;
    }

    /// The car's shadow, cast from the car's own sprite once the car is set up.
    static WithShadow Shadow(Component parent)
    {
        var shadow = Obj("Shadow", parent, typeof(SpriteRenderer), typeof(WithShadow)).GetComponent<WithShadow>();
        shadow.ManualInitialization = true;
        return shadow;
    }

    static CarGearboxSO Gearbox()
    {
        var g = ScriptableObject.CreateInstance<CarGearboxSO>();
        (g.MaxAccelerationByGearCurve, g.DriftBySpeedMultiplierCurve) = (AnimationCurve.Linear(0f, 1f, 6f, 0.6f), Flat(1f));
        g.VelocityToRPMByGearCurve = Enumerable.Range(0, 7).Select(_ => AnimationCurve.Linear(0f, 0.2f, 1f, 1f)).ToArray();
        return g;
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

    /// The race scene's objects: resources, the track, cameras and HUD, countdown, tracker, results, pause panel, exit and
    /// restart buttons and the race starter. Built inactive, then woken together.
    void LoadRaceScene()
    {
        var scene = new GameObject("Race Scene");
        scene.SetActive(false);
        var res = Add<GameResources>("Game Resources", scene.transform);
        (res.CarTemplatePrefab, res.Gearbox, res.CarGhostPrefab) = (CarPrefab(), Gearbox(), Add<CarGhost>("Ghost", prefabs));
        res.CarGhostPrefab.Graphics = Add<CarGraphics>("Graphics", res.CarGhostPrefab);
        res.CarGhostPrefab.Graphics.CarShadow = Shadow(res.CarGhostPrefab.Graphics);
        res.EngineSounds = new[] { Sound<RealisticEngineSound>("Inline4"), Sound<RealisticEngineSound>("V8") };
        res.TurboSounds = new[] { Sound<TurboCharger>("Turbo") };
        res.GenParams = Resources.LoadAll<TrackGenerationParamsSO>("TrackGeneration");
        Add<GraphicsResources>("Graphics Resources", scene.transform).PaintJobs = Resources.LoadAll<Sprite>("PaintJobs");

        var track = Obj("Track", scene.transform, typeof(PathCreator), typeof(MeshFilter), typeof(MeshRenderer), typeof(RacingPath),
            typeof(RoadCreator), typeof(GenerateTrack), typeof(Track)).GetComponent<Track>();
        (track.TrackSurface, track.GroundSurface) = (Add<DrivableSurface>("Road Surface", track), Add<DrivableSurface>("Ground Surface", track));
        track.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
        track.pc.path = new CurvePath(Vector2.zero, RoadCreator.DefaultRoadWidth);
        var objects = Obj("Objects", track, typeof(ObjectGrid), typeof(BoxCollider), typeof(ObjectsEditor)).GetComponent<ObjectsEditor>();
        objects.ObjectsContainer = objects.transform;
        var cache = Get<Dictionary<string, GameObject>>(UnityEngine.Object.FindObjectOfType<CachedResources>(), "gameObjects");
        foreach (string name in ObjectPrefabs)
            cache["Prefabs/Objects/" + name] = Obj(name, prefabs, typeof(BoxCollider), typeof(SphereCollider), typeof(EditableObject));
        var line = Obj("Start Finish", prefabs, typeof(BoxCollider), typeof(StartFinish)).GetComponent<StartFinish>();
        (line.BoxCollider, line.PossibleSprites, track.rc.StartPlacePrefab) = (line.GetComponent<BoxCollider>(), new Sprite[1], line.gameObject);
        var checkpoint = Obj("Checkpoint", prefabs, typeof(CapsuleCollider), typeof(TrackCheckpoint)).GetComponent<TrackCheckpoint>();
        (checkpoint.Col, track.rc.CheckpointPrefab) = (checkpoint.GetComponent<CapsuleCollider>(), checkpoint);
        track.rc.TrackColliderPiecePrefab = Add<TrackColliderPiece>("Collider Piece", prefabs);
        var gen = track.GetComponent<GenerateTrack>();
        (gen.roadCr, gen.pc, gen.objectEditor) = (track.rc, track.pc, objects);
        Set(gen, "track", track);

        Obj("Main Canvas", scene.transform, typeof(Canvas)).tag = "MainCanvas";
        Obj("Event System", scene.transform, typeof(UnityEngine.EventSystems.EventSystem));
        var cams = Add<RaceCameras>("Race Cameras", scene.transform);
        (cams.CameraRects1, cams.CanvasRects1) = (new[] { new Rect(0, 0, 1, 1) }, new[] { new Rect(0, 0, 1, 1) });
        cams.PlayerCameraPrefab = Obj("Player Camera", prefabs, typeof(Camera), typeof(CameraFollow)).GetComponent<CameraFollow>();
        cams.PlayerCanvasPrefab = HudPrefab();
        Add<RaceCountdownTimer>("Countdown", scene.transform);
        Add<RaceTracker>("Race Tracker", scene.transform);
        var rankings = Add<RaceRankingsView>("Results", scene.transform);
        (rankings.ItemPrefab = Add<RaceFinishedItem>("Result Row", prefabs)).BGImages = new Image[0];
        Set(Obj("Pause Panel", scene.transform, typeof(CanvasGroup), typeof(PausePanel)).GetComponent<PausePanel>(), "disableWhenHidden", new GameObject[0]);
        Obj("Exit", scene.transform, typeof(Button), typeof(RaceExitButton));
        Obj("Restart", scene.transform, typeof(Button), typeof(RaceRestartButton));
        Add<InRace>("In Race", scene.transform);
        Add<RaceEnabler>("Race", scene.transform);
        scene.SetActive(true);
    }

    /// One player's HUD chunk with its widgets.
    PlayerCanvasChunk HudPrefab()
    {
        var hud = Obj("Player HUD", prefabs, typeof(RectTransform), typeof(PlayerCanvasChunk)).GetComponent<PlayerCanvasChunk>();
        hud.Drifto = Add<Driftometer>("Driftometer", hud);
        hud.Drifto.LapTexts = Enumerable.Range(0, 5).Select(i => Add<RaceLapText>("Lap", hud.Drifto)).ToArray();
        (hud.Pedo, hud.NitroBar, hud.RPMMeter) = (Add<Pedometer>("Pedometer", hud), Add<NitroBar>("Nitro", hud), Add<RPMMeter>("RPM", hud));
        hud.PlayerCarMarker = Obj("Marker", hud, typeof(RectTransform), typeof(PlayerCarMarker)).GetComponent<PlayerCarMarker>();
        (hud.MissionTracker, hud.MissionBriefing) = (Add<MissionTracker>("Mission", hud), Add<MissionBriefingPanel>("Briefing", hud));
        (hud.HudMessage, hud.RedMessage, hud.WeaponBar) = (Add<HudMessage>("Message", hud), Add<RedMessage>("Red Message", hud), Add<WeaponBar>("Weapon", hud));
        ControlsContainer Controls() => Obj("Controls", hud, typeof(CanvasGroup), typeof(ControlsContainer)).GetComponent<ControlsContainer>();
        (hud.ControllsContainerOdd, hud.ControllsContainerEven) = (Controls(), Controls());
        return hud;
    }

    /// The boot scene, then what the menus keep across scene loads: Steam's stats and the sound effects.
    void BootToMainMenu()
    {
        // The input data's race bindings of player one: steering, throttle, brake, handbrake.
        for (int a = 0; a < 4; a++) Host.MapElement(0, a, "Key" + a);
        BootScene.Load();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu"));
        prefabs = Obj("Prefabs", null).transform;
        prefabs.gameObject.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(prefabs);
        Add<SteamStats>("Steam", null);
        var sound = Obj("Sound", prefabs, typeof(AudioSource), typeof(PoolableAudioSource)).GetComponent<PoolableAudioSource>();
        var audio = Add<AudioResources>("Audio Resources", prefabs);
        (audio.propsAudioSourcePrefab, audio.pedAudioSourcePrefab) = (sound, sound);
        audio.transform.SetParent(null);
    }

    /// The flags the quick race menu sets before a race: a random race (not a time attack or a battle), or a setup one.
    static void RaceMenuFlags(bool random)
    {
        foreach (Const flag in new[] { Const.SCORE_ATTACK_TRACK, Const.SCORE_ATTACK_TRACK_CW, Const.DAILY_CHALLENGE, Const.SELECTED_TRACK })
            GameRuntime.SetParam(flag, false);
        GameRuntime.SetParam(Const.IS_QUICK_RACE, random);
        ConfigurationState.RaceModeType = RaceMode.RaceModeType.Race;
    }

    static Racer NewRacer(string name, bool human, CarSO car) =>
        new Racer { Name = name, IsHuman = human, AiSkill = 0.5f, QuickRaceCar = new OwnedCar(car) };

    /// The setup menu's saved quick race (one human, two AI, two laps) is loaded and its scene started.
    void StartQuickRace(RaceMode.RaceModeType mode = RaceMode.RaceModeType.Race)
    {
        BootToMainMenu();
        RaceMenuFlags(false);
        QuickRace.CreateNew();
        var cars = CachedResources.AllFactoryCars;
        foreach (var racer in new[] { NewRacer("Ann", true, cars[0]), NewRacer("Bob", false, cars[1]), NewRacer("Cid", false, cars[2]) })
            QuickRace.Current.AddRacer(racer);
        QuickRace.Current.Track = "Demo";
        (ConfigurationState.NumberOfLaps, ConfigurationState.RaceModeType) = (2, mode);
        QuickRace.Save();
        QuickRace.Current = null;
        QuickRace.Load();
        EnterRace();
    }

    void EnterRace()
    {
        Msg.Trigger("msg.on_switch_scene", "QuickRace");
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "QuickRace"));
        LoadRaceScene();
        Assert.True(Host.RunUntil(() => Car.CarsInGame.Count > 0 && Car.CarsInGame.All(c => !Locked(c))), string.Join("\n", log));
    }

    static void Click<T>() where T : Component => UnityEngine.Object.FindObjectOfType<T>().GetComponent<Button>().onClick.Invoke();
    static bool Locked(Car c) => Get<bool>(c.CarPhysics, "ControlsLocked");
    static Car Player => Car.PlayerCars.Single();
    static Collider Body(Car c) => c.GetComponent<CapsuleCollider>();

    /// A lap as the trigger colliders report it: each car passes the checkpoints, races on until the lap is long enough
    /// for its top speed, and crosses the line (an open track's own finish line), one car a frame.
    static void Lap(IEnumerable<Car> cars, IEnumerable<int> checkpoints = null)
    {
        foreach (Car car in cars)
            foreach (int i in checkpoints ?? Enumerable.Range(0, TrackCheckpoint.Count))
                Host.Trigger(TrackCheckpoint.Points[i].Col, Body(car));
        Host.RunUntil(() => cars.All(c => c.Checkpoints.currentLapTime * c.CarSO.MaxSpeedMPSTuned > Track.Current.pc.path.LengthMeters), 2000, 0.2f);
        var road = Track.Current.rc;
        var line = (road.FinishPlace.activeSelf ? road.FinishPlace : road.StartPlace).GetComponent<StartFinish>();
        foreach (Car car in cars)
        {
            Host.Trigger(line.BoxCollider, Body(car));
            Host.Frame();
        }
    }

    [Fact]
    public void AQuickRaceRunsFromTheCountdownToEveryCarFinished()
    {
        var events = new List<string>();
        foreach (string m in new[] { "msg.on_race_start", "msg.on_race_end", "msg.on_race_end_all_finish" })
            Msg.Subscribe(m, () => events.Add(m));
        StartQuickRace();
        Assert.IsType<CustomRace>(UnityEngine.Object.FindObjectOfType<BaseRace>());
        Assert.Equal(new[] { "msg.on_race_start" }, events);
        Assert.Equal(3, RaceTracker.Instance.CurrentRankings.Count);

        var order = Car.CarsInGame.OrderBy(c => c.IsAI).ToList();
        Lap(order);
        Assert.All(order, c => Assert.Equal(2, c.Checkpoints.CurrentLap));
        Lap(order);

        Assert.Equal(new[] { "msg.on_race_start", "msg.on_race_end", "msg.on_race_end_all_finish" }, events);
        Assert.Equal(order, RaceTracker.Instance.CurrentRankings.Select(c => c.Car));
        Assert.Equal(new[] { 1, 2, 3 }, order.Select(c => c.Position));
        var results = UnityEngine.Object.FindObjectOfType<RaceRankingsView>().Items;
        Assert.Equal(order.Select(c => c.Racer.Name), results.Select(r => r.Racer.Name));
        Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void ACheckpointCrossedOutOfOrderDoesNotCountALap()
    {
        StartQuickRace();
        var messages = new List<string>();
        Msg.Subscribe<GameObject, string>("msg.on_hud_message", (go, m) => messages.Add(m));

        // From the second checkpoint straight to the last one: the way round the track is cut short.
        Lap(new[] { Player }, new[] { 0, 1, TrackCheckpoint.Count - 1 });
        Assert.Equal(1, Player.Checkpoints.CurrentLap);
        Assert.False(Player.Checkpoints.ReachedMiddle);
        Assert.Equal(1, Player.Checkpoints.NumCutCorners);

        Lap(new[] { Player });
        Assert.Equal(2, Player.Checkpoints.CurrentLap);
        Assert.Contains("FINAL LAP!", messages);
    }

    [Fact]
    public void ARandomRaceGeneratesATrackAndOpponentsAndRunsToTheEnd()
    {
        var allFinished = false;
        Msg.Subscribe("msg.on_race_end_all_finish", () => allFinished = true);
        BootToMainMenu();
        UnityEngine.Random.InitState(7);
        RaceMenuFlags(true);
        EnterRace();

        Assert.IsType<RandomRace>(UnityEngine.Object.FindObjectOfType<BaseRace>());
        Assert.True(Track.Current.Data.Path.NumSegments > 3 && TrackCheckpoint.Count > 10);
        Assert.InRange(Car.CarsInGame.Count, 3, 7);
        Assert.Single(Car.PlayerCars);
        for (int i = 0; i < GameRuntime.GetInt(Const.NumberOfLaps); i++) Lap(Car.CarsInGame.ToList());
        Assert.True(allFinished);
        Assert.All(Car.CarsInGame, c => Assert.True(c.Checkpoints.IsFinished));
    }

    [Fact]
    public void ThrottleSpeedsTheCarUpBrakeSlowsItAndSteeringTurnsIt()
    {
        StartQuickRace();
        var physics = Player.CarPhysics;
        Host.SetAction(0, 1, 1f);
        Host.RunFrames(120);
        float fast = physics.SpeedKMH;
        Assert.True(fast > 30f, "speed " + fast);

        Host.SetAction(0, 1, 0f);
        Host.SetAction(0, 2, 1f);
        Host.RunFrames(30);
        Assert.True(physics.SpeedKMH < fast * 0.8f, "speed " + physics.SpeedKMH);

        Host.SetAction(0, 2, 0f);
        Host.SetAction(0, 1, 1f);
        Host.SetAction(0, 0, 1f);
        Vector2 heading = Player.transform.up;
        Host.RunFrames(60);
        Assert.True(Vector2.Angle(heading, Player.transform.up) > 10f);
    }

    [Fact]
    public void ACarLosesHealthOnHitsDiesAtZeroAndRespawns()
    {
        StartQuickRace();
        var health = Player.CarHealth;
        var wall = Obj("Wall", null, typeof(BoxCollider)).GetComponent<Collider>();
        wall.tag = "Wall";

        Host.Collide(Player.gameObject, wall, new Vector3(0f, 12f, 0f));
        Assert.InRange(health.Health, 80f, 95f);
        for (int i = 0; i < 20 && !health.Totalled; i++)
        {
            Host.RunFrames(5);
            Host.Collide(Player.gameObject, wall, new Vector3(0f, 15f, 0f));
        }
        Assert.True(health.Totalled);
        Assert.Equal(0f, health.Health);
        Assert.False(Player.IsEngineRunning);

        Assert.True(Host.RunUntil(() => !health.Totalled, 600));
        Assert.Equal(Player.CarSO.MaxHealth, health.Health);
        Assert.True(Player.IsEngineRunning);
    }

    [Fact]
    public void ALapRecordedByTheGhostRecorderReplaysThroughTheGhost()
    {
        StartQuickRace(RaceMode.RaceModeType.TimeAttack);
        var recorder = Player.Checkpoints.Ghost;
        Lap(new[] { Player });
        Assert.True(recorder.IsRecording);
        Lap(new[] { Player });

        var best = recorder.BestGhost;
        Assert.True(best.Positions.Count > 100);
        Assert.True(recorder.CarGhost.gameObject.activeSelf);
        Host.RunFrames(30);
        Assert.Contains(recorder.CarGhost.transform.position, best.Positions.Select(p => (Vector3)p));
    }

    [Fact]
    public void ThePausePanelStopsTimeAndTheRaceCanBeRestartedAndLeft()
    {
        StartQuickRace();
        UnityEngine.Object.FindObjectOfType<InRace>().SendMessage("OnApplicationFocus", false);
        Assert.Equal(0f, Time.timeScale);
        Host.RunFrames(10);
        Msg.Trigger("msg.on_hide_pause_panel");
        Assert.True(Host.RunUntil(() => Time.timeScale >= ConfigurationState.TimeScale, 600));

        Click<RaceRestartButton>();
        Assert.True(Host.RunUntil(() => Car.CarsInGame.Count == 0));
        Assert.Equal("QuickRace", SceneManager.GetActiveScene().name);
        LoadRaceScene();
        Assert.True(Host.RunUntil(() => Car.CarsInGame.Count == 3 && !Locked(Player)));

        Click<RaceExitButton>();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "QuickRaceSetup"));
        Assert.Empty(Car.CarsInGame);
    }

    [Theory]
    [InlineData(Const.IS_QUICK_RACE, typeof(RandomRace))]
    [InlineData(Const.SELECTED_TRACK, typeof(CampaignRace))]
    [InlineData(Const.NONE, typeof(CustomRace))]
    public void TheRaceKindFollowsTheFlagsTheMenusSet(Const flag, Type race)
    {
        QuickRace.CreateNew();
        GameRuntime.SetParam(flag, true);
        var enabler = new GameObject("Race").AddComponent<RaceEnabler>();
        typeof(RaceEnabler).GetMethod("PrepareMode", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(enabler, null);
        Assert.IsType(race, enabler.GetComponent<BaseRace>());
    }

    [Fact]
    public void ACancelledCountdownNeverUnlocksTheControls()
    {
        var timer = Add<RaceCountdownTimer>("Countdown", null);
        int done = 0;
        timer.StartCountdown(3, () => done++);
        Host.RunFrames(60);
        timer.CancelCountdown();
        Host.RunFrames(300);
        Assert.Equal(0, done);

        timer.StartCountdown(1, () => done++);
        Assert.True(Host.RunUntil(() => done == 1, 120));
    }
}
