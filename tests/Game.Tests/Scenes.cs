/// The engine's part in the tests: scenes and prefabs (engine data) assembled as the engine loads them, their objects'
/// serialized fields set before they wake, with no logic of the game's own; and the start, scene loads and laps.
public static class Scenes
{
    // ---- parts ----

    static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type> {
        { typeof(TMP_Text), typeof(TextMeshProUGUI) }, { typeof(Graphic), typeof(Image) }, { typeof(Selectable), typeof(Button) },
        { typeof(Renderer), typeof(SpriteRenderer) }, { typeof(Collider), typeof(BoxCollider) } };

    static bool IsEngine(Type t) => (t.Namespace ?? "").Split('.')[0] is "UnityEngine" or "TMPro";

    static Transform Of(Object o) => o is GameObject go ? go.transform : (o as Component)?.transform;

    /// A scene root, built inactive so that its objects' fields are set before they wake.
    public static GameObject Root(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        return go;
    }

    /// A scene's root, built inactive, with its event system.
    public static GameObject SceneRoot(string name)
    {
        GameObject scene = Root(name);
        Obj("Event System", scene, typeof(EventSystem));
        return scene;
    }

    /// An object below the parent (an object or a component's object) with the given parts, each filled.
    public static GameObject Obj(string name, Object parent, params Type[] parts)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(Of(parent), false);
        foreach (Type t in parts.Where(t => t != typeof(RectTransform))) Fill(go.AddComponent(t));
        return go;
    }

    /// An object with the given parts and then T.
    public static T Add<T>(string name, Object parent, params Type[] parts) where T : Component =>
        Obj(name, parent, parts.Append(typeof(T)).ToArray()).GetComponent<T>();

    /// T on the target's object, filled.
    public static T AddTo<T>(Object target) where T : Component => (T)Fill(Of(target).gameObject.AddComponent<T>());

    /// Every unset serialized field of a game component that holds an engine part (an object, a transform, a text, an
    /// image, a button, a renderer, particles ...) gets an object of its own in a box below the component, as the prefab's
    /// hierarchy gives it; every unset list an empty one, but a sprite list one sprite. The game's own components are left
    /// to the test.
    public static Component Fill(Component c)
    {
        for (Type t = c.GetType(); t != null && !IsEngine(t); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || f.GetValue(c) is object v && !(v is Object o && o == null))
                    continue;
                if (ft.IsArray)
                    f.SetValue(c, ft == typeof(Sprite[]) ? new[] { Art(f.Name) } : Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && IsEngine(ft))
                {
                    GameObject part = Obj(f.Name, Obj(f.Name + " Box", c), ft == typeof(RectTransform) ? new[] { typeof(Image) } : new Type[0]);
                    f.SetValue(c, ft == typeof(GameObject) ? part : typeof(Transform).IsAssignableFrom(ft) ? part.transform
                        : part.AddComponent(Concrete.TryGetValue(ft, out Type k) ? k : ft));
                }
            }
        return c;
    }

    /// A menu under a canvas: its canvas group and its switchable menu by that name, and with T its logic.
    public static SwitchableMenu Menu(string name, Object canvas)
    {
        var menu = Add<SwitchableMenu>(name, canvas, typeof(CanvasGroup));
        menu.MenuName = name;
        return menu;
    }

    public static T Menu<T>(string name, Object canvas) where T : Component => AddTo<T>(Menu(name, canvas));

    /// A canvas with the menu switch that opens the first menu.
    public static GameObject Canvas(string first, Object parent)
    {
        GameObject canvas = Obj("Canvas", parent, typeof(Canvas), typeof(MenuSwitch));
        canvas.GetComponent<MenuSwitch>().FirstMenu = first;
        return canvas;
    }

    /// The inactive holder of a scene's prefabs.
    public static Transform Prefabs(Object scene)
    {
        GameObject prefabs = Obj("Prefabs", scene);
        prefabs.SetActive(false);
        return prefabs.transform;
    }

    public static Sprite Art(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    static FieldInfo Field(object target, string field) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    public static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);
    public static T Get<T>(object target, string field) => (T)Field(target, field).GetValue(target);
    public static AnimationCurve Flat(float v) => AnimationCurve.Constant(0f, 1000f, v);
    public static void Click(Component c) => c.GetComponent<Button>().onClick.Invoke();

    // ---- the start and the scene loads ----

    /// The start, as a new user has it: the boot scene, until the main menu has loaded and the loading screen is gone.
    public static void Boot()
    {
        BootScene.Load();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && !CachedResources.IsLoading));
        HideLoadingScreen();
    }

    public static void SwitchScene(string name)
    {
        Msg.Trigger("msg.on_switch_scene", name);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == name));
        HideLoadingScreen();
    }

    /// What a loaded scene does once it is ready.
    public static void HideLoadingScreen()
    {
        LoadingScreen.Instance.FadeOutIfNecessary();
        Assert.True(Host.RunUntil(() => !LoadingScreen.Instance.IsVisible, 120));
    }

    /// A scene with its event system, prefabs and resources, then its parts (the track, the race objects, the scene's own)
    /// in that order; then all of it wakes.
    public static GameObject Load(string name, params Action<GameObject, Transform>[] parts)
    {
        GameObject scene = SceneRoot(name);
        Transform prefabs = Prefabs(scene);
        AddResources(scene, prefabs);
        foreach (var part in parts) part(scene, prefabs);
        scene.SetActive(true);
        return scene;
    }

    /// The race scene (with any further parts) once the QuickRace scene has loaded, until every car stands on the grid with
    /// its controls free.
    public static void Race(params Action<GameObject, Transform>[] more)
    {
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "QuickRace"));
        Load("Race Scene", more.Prepend(AddRaceObjects).Prepend(AddTrack).ToArray());
        Assert.True(Host.RunUntil(() => Car.CarsInGame.Count > 0 && Car.CarsInGame.All(c => !c.CarPhysics.ControlsLocked)));
    }

    /// The quick race setup menu's new session: these racers on the factory track.
    public static void NewQuickRace(params Racer[] racers)
    {
        QuickRace.CreateNew();
        foreach (Racer r in racers) QuickRace.Current.AddRacer(r);
        QuickRace.Current.Track = "Demo";
    }

    public static Collider Body(Car c) => c.GetComponent<CapsuleCollider>();

    /// A lap as the trigger colliders report it: each car passes the checkpoints (all, in order, unless given), races on
    /// until the lap is long enough for its top speed, and crosses the line (an open track's own finish line), a car a frame.
    public static void Lap(IList<Car> cars, IEnumerable<int> checkpoints = null)
    {
        foreach (Car car in cars)
            foreach (int i in checkpoints ?? Enumerable.Range(0, TrackCheckpoint.Count))
                Host.Trigger(TrackCheckpoint.Points[i].Col, Body(car));
        Host.RunUntil(() => cars.All(c => c.Checkpoints.currentLapTime * c.CarSO.MaxSpeedMPSTuned > Track.Current.pc.path.LengthMeters * 1.2f), 2000, 0.2f);
        RoadCreator road = Track.Current.rc;
        var line = (road.FinishPlace.activeSelf ? road.FinishPlace : road.StartPlace).GetComponent<StartFinish>();
        foreach (Car car in cars)
        {
            Host.Trigger(line.BoxCollider, Body(car));
            Host.Frame();
        }
    }

    // ---- prefabs and scene objects ----

    /// The car template: body, physics, health, checkpoints, input and the mark of a hittable object on the root, and a
    /// default car model; graphics with the shadow (cast from the car's own sprite once the car is set up), sounds, wheels
    /// (the skid points), lights, minimap tag, camera target, exhausts, weapon mount and speech bubble below it.
    public static Car CarTemplate(Transform prefabs)
    {
        var root = Obj("Car", prefabs, typeof(Rigidbody), typeof(CapsuleCollider), typeof(CarPhysics), typeof(CarHealth), typeof(Checkpoints), typeof(CarInput), typeof(HittableObject));
        (root.tag, root.layer) = ("Car", LayerMask.NameToLayer("Car"));
        var physics = root.GetComponent<CarPhysics>();
        (physics.AccelerationCurve, physics.WindResistanceCurve) = (AnimationCurve.Linear(0f, 0f, 1f, 1f), Flat(1f));
        Set(physics, "offRoadDragCurve", Flat(0f));
        var oil = Add<Puddle>("Oil", prefabs, typeof(BoxCollider), typeof(ParticleSystem));
        (oil.IsOil, oil.SlipperyFactor, oil.SlipperyDuration, root.GetComponent<CarHealth>().OilSpillPrefabs) = (true, 0.6f, 4f, new[] { oil });
        Shadow(Add<CarGraphics>("Graphics", root));
        var sounds = Add<CarSounds>("Sounds", root);
        sounds.CrashSounds = sounds.BumpSounds = sounds.SkidSoundsTarmac = sounds.SkidSoundsDirt = sounds.SkidSoundsSnow = new AudioClip[1];
        var wheels = Add<CarWheels>("Wheels", root);
        Obj("Pebbles", wheels.TireDustPrefab, typeof(ParticleSystem));
        CarWheel Wheel(string n)
        {
            var wheel = Add<CarWheel>(n, wheels, typeof(BoxCollider));
            wheel.gameObject.layer = LayerMask.NameToLayer("CarSkidPoint");
            return wheel;
        }
        (wheels.WheelFL, wheels.WheelFR, wheels.WheelRL, wheels.WheelRR) = (Wheel("FL"), Wheel("FR"), Wheel("RL"), Wheel("RR"));
        Add<CarLights>("Lights", root);
        Obj("Minimap Tag", root, typeof(SpriteRenderer), typeof(CarMinimapTag));
        Add<CameraTarget>("Camera Target", root).VelocityDistanceCurves = new[] { Flat(0f), Flat(0f), Flat(0f) };
        for (int i = 0; i < 2; i++) Obj("Exhaust", root, typeof(ParticleSystem), typeof(ParticleSystemRenderer), typeof(CarExhaustSmoke));
        var car = AddTo<Car>(root);
        Set(car, "aiDistanceTargetingCurve", AnimationCurve.Linear(0f, 5f, 20f, 15f));
        // The engine's serializer gives the serialized Racer field a default racer.
        (car.Racer, car.Weapon, car.SpeechBubble) = (new Racer(), Add<CarWeapon>("Weapon", root), Add<CarSpeechBubble>("Speech Bubble", root));
        car.CarSO = Resources.Load<CarSO>("Cars/Hornet");
        return car;
    }

    /// The pedestrian template: body, observer (its sounds, speech bubble and shadow) and input on the root; the camera
    /// target, name and minimap icons below it.
    public static Pedestrian PedestrianTemplate(Transform prefabs)
    {
        var root = Obj("Pedestrian", prefabs, typeof(Rigidbody), typeof(SphereCollider));
        var (body, observer, ped) = (root.GetComponent<Rigidbody>(), root.AddComponent<Observer>(), root.AddComponent<Pedestrian>());
        (observer.rbAlive, observer.CameraSounds, observer.ScreamSounds) = (body, new AudioClip[1], new AudioClip[1]);
        (observer.SpeechBubble, observer.ObserverShadow) = (Add<CarSpeechBubble>("Speech Bubble", root), Add<WithShadow>("Shadow", root, typeof(SpriteRenderer)));
        (ped.Rigidbody, ped.Observer, ped.Input, ped.CameraTarget) = (body, observer, AddTo<PedestrianInput>(root), Add<CameraTarget>("Camera Target", root));
        (ped.CameraTarget.IsForACar, ped.CameraTarget.VelocityDistanceCurves) = (false, new[] { Flat(0f), Flat(0f), Flat(0f) });
        Fill(observer);
        return (Pedestrian)Fill(ped);
    }

    static void Shadow(CarGraphics graphics) =>
        (graphics.CarShadow = Add<WithShadow>("Shadow", graphics, typeof(SpriteRenderer))).ManualInitialization = true;

    public static CarGearboxSO Gearbox()
    {
        var g = ScriptableObject.CreateInstance<CarGearboxSO>();
        (g.MaxAccelerationByGearCurve, g.DriftBySpeedMultiplierCurve) = (AnimationCurve.Linear(0f, 1f, 6f, 0.6f), Flat(1f));
        g.VelocityToRPMByGearCurve = Enumerable.Range(0, 7).Select(_ => AnimationCurve.Linear(0f, 0.2f, 1f, 1f)).ToArray();
        return g;
    }

    /// A driftometer with its lap texts.
    public static Driftometer AddDriftometer(Object parent)
    {
        var drifto = Add<Driftometer>("Driftometer", parent);
        drifto.LapTexts = Enumerable.Range(0, 5).Select(i => Add<RaceLapText>("Lap " + i, drifto)).ToArray();
        return drifto;
    }

    /// A car's stat bars and texts, one of each a stat.
    public static CarStatsContainer CarStats(Object parent)
    {
        var stats = Add<CarStatsContainer>("Stats", parent);
        stats.TunedBars = Enumerable.Range(0, 4).Select(i => Add<Image>("Tuned", stats)).ToArray();
        stats.BaseBars = Enumerable.Range(0, 4).Select(i => Add<Image>("Base", stats)).ToArray();
        stats.ValueTexts = Enumerable.Range(0, 4).Select(i => (TMP_Text)Add<TextMeshProUGUI>("Value", stats)).ToArray();
        return stats;
    }

    /// One player's HUD chunk with its widgets.
    public static PlayerCanvasChunk Hud(Object parent)
    {
        var hud = Add<PlayerCanvasChunk>("Player HUD", parent);
        (hud.Drifto, hud.Pedo, hud.NitroBar, hud.RPMMeter) = (AddDriftometer(hud), Add<Pedometer>("Pedometer", hud), Add<NitroBar>("Nitro", hud), Add<RPMMeter>("RPM", hud));
        (hud.PlayerCarMarker, hud.MissionTracker, hud.MissionBriefing) = (Add<PlayerCarMarker>("Marker", hud), Add<MissionTracker>("Mission", hud), Add<MissionBriefingPanel>("Briefing", hud));
        hud.MissionTracker.ProgressSlider = Add<FloatTogglerSlider>("Progress", hud.MissionTracker);
        (hud.HudMessage, hud.RedMessage, hud.WeaponBar) = (Add<HudMessage>("Message", hud), Add<RedMessage>("Red Message", hud), Add<WeaponBar>("Weapon", hud));
        (hud.ControllsContainerOdd, hud.ControllsContainerEven) = (Add<ControlsContainer>("Controls", hud, typeof(CanvasGroup)), Add<ControlsContainer>("Controls", hud, typeof(CanvasGroup)));
        hud.ControllsContainerOdd.ItemPrefab = hud.ControllsContainerEven.ItemPrefab = Add<ControlsContainerItem>("Control", parent);
        return hud;
    }

    /// The scene's resources: the game's (car and ghost templates, gearbox, engine sounds, track generation templates, an
    /// object group) and the graphics' (paint jobs, the night mask, the target marker and compass); the audio and Steam objects, which keep themselves across scene loads,
    /// are roots of their own, awake before the scene.
    public static GameResources AddResources(GameObject scene, Transform prefabs)
    {
        var res = Add<GameResources>("Game Resources", scene);
        (res.CarTemplatePrefab, res.Gearbox, res.GenParams) = (CarTemplate(prefabs), Gearbox(), Resources.LoadAll<TrackGenerationParamsSO>("TrackGeneration"));
        Shadow((res.CarGhostPrefab = Add<CarGhost>("Ghost", prefabs)).Graphics = Add<CarGraphics>("Graphics", res.CarGhostPrefab));
        res.PedestrianTemplatePrefab = PedestrianTemplate(prefabs);
        res.EngineSounds = new[] { "Inline4", "V8" }.Select(n => Add<RealisticEngineSound>(n, prefabs)).ToArray();
        res.TurboSounds = new[] { Add<TurboCharger>("Turbo", prefabs) };
        GameObject group = ObjectPrefab("Group01");
        foreach (string name in new[] { "Tree01", "Bush01" }) Obj(name, group, typeof(BoxCollider), typeof(EditableObject));
        res.ObjectGroupTemplates = new[] { AddTo<ObjectGroupTemplate>(group) };
        var graphics = Add<GraphicsResources>("Graphics Resources", scene);
        (graphics.PaintJobs, graphics.DayTimeMask) = (Resources.LoadAll<Sprite>("PaintJobs"), Add<SpriteRenderer>("Night", scene));
        (graphics.TargetMarkerPrefab, graphics.TargetCompassPrefab) = (Add<TargetMarker>("Target Marker", prefabs), Add<TargetCompass>("Target Compass", prefabs));
        GameObject audio = Root("Audio Resources"), steam = Root("Steam");
        var sounds = AddTo<AudioResources>(audio);
        sounds.propsAudioSourcePrefab = sounds.pedAudioSourcePrefab = Add<PoolableAudioSource>("Sound", prefabs, typeof(AudioSource));
        AddTo<SteamStats>(steam);
        audio.SetActive(true);
        steam.SetActive(true);
        return res;
    }

    /// The objects that the track generator places and the editor offers, as the prefabs under Resources/Prefabs/Objects
    /// would give them.
    static readonly string[] ObjectPrefabs = ("HayBale03 Tire01 Tree01 " +
        "Wall01 Wall02 Wall03 Wall04 Wall05 Wall06 Wall07 Ramp01 Ramp02 Barrel PuddleOil01 PuddleOil02 PuddleOil03 PuddleIce01 " +
        "PuddleIce02 RainPuddle01 RainPuddle02 Building01 Building02 Building03 Building04 Building05 Building06 Building07 " +
        "Building08 Building09 Building10 Building11 CityBuilding01 CityBuilding02 CityBuilding03 CityBuilding04 Vault01 " +
        "SolarPanels01 Silo01 Rock01 Rock02 Rock03 Rock04 RockDesert01 RockDesert02 Forest01 CityTreeSquare03 FlowerCircle " +
        "TrafficCone TireBlue TireRed Bush01 Bush02 Bush03 Bush04 Bush05 Bush06 CrowdCircle StreetLamp01").Split(' ');

    static Transform assets;

    /// A placeable object's prefab, as the game's Resources hold it.
    public static GameObject ObjectPrefab(string name)
    {
        if (assets == null) assets = Root("Resources").transform;
        GameObject prefab = Obj(name, assets, typeof(BoxCollider), typeof(SphereCollider), typeof(EditableObject));
        Host.AddPrefab("Prefabs/Objects/" + name, prefab);
        return prefab;
    }

    /// The track: its path, road, racing line, generator and surfaces, the objects editor, and the prefabs the road and the
    /// generator place (start and finish line, checkpoints, collider pieces, weapon zones, objects).
    public static void AddTrack(GameObject scene, Transform prefabs)
    {
        var track = Add<Track>("Track", scene, typeof(PathCreator), typeof(MeshFilter), typeof(MeshRenderer), typeof(RacingPath), typeof(RoadCreator), typeof(GenerateTrack));
        (track.TrackSurface, track.GroundSurface) = (Add<DrivableSurface>("Road Surface", track), Add<DrivableSurface>("Ground Surface", track));
        (track.GetComponent<MeshRenderer>().sharedMaterial, track.pc.path) = (new Material((Shader)null), new CurvePath(Vector2.zero, RoadCreator.DefaultRoadWidth));
        var objects = Add<ObjectsEditor>("Objects", track, typeof(ObjectGrid), typeof(BoxCollider));
        objects.ObjectsContainer = objects.transform;
        RoadCreator road = track.rc;
        var line = Add<StartFinish>("Start Finish", prefabs, typeof(BoxCollider), typeof(SpriteRenderer));
        (line.BoxCollider, line.FlagImage, line.PossibleSprites, road.StartPlacePrefab) = (line.GetComponent<BoxCollider>(), line.GetComponent<SpriteRenderer>(), new Sprite[1], line.gameObject);
        var checkpoint = road.CheckpointPrefab = Add<TrackCheckpoint>("Checkpoint", prefabs, typeof(CapsuleCollider));
        (checkpoint.Col, road.TrackColliderPiecePrefab) = (checkpoint.GetComponent<CapsuleCollider>(), Add<TrackColliderPiece>("Collider Piece", prefabs, typeof(BoxCollider)));
        // The queries find the road by its pieces' tag and layer (trigger boxes), the checkpoints and the line by their layer and tag.
        (road.TrackColliderPiecePrefab.tag, road.TrackColliderPiecePrefab.gameObject.layer) = ("Racetrack", LayerMask.NameToLayer("Track"));
        (checkpoint.gameObject.layer, line.gameObject.layer, line.tag) = (LayerMask.NameToLayer("Checkpoint"), LayerMask.NameToLayer("Checkpoint"), "Finish");
        road.TrackColliderPiecePrefab.GetComponent<BoxCollider>().isTrigger = true;
        (road.WeaponZonePrefab = Add<WeaponZone>("Weapon Zone", prefabs, typeof(SpriteRenderer), typeof(BoxCollider))).StateSprites = new Sprite[2];
        var gen = track.GetComponent<GenerateTrack>();
        (gen.roadCr, gen.pc, gen.objectEditor) = (road, track.pc, objects);
        Set(gen, "track", track);
        foreach (string name in ObjectPrefabs) ObjectPrefab(name);
    }

    /// The race scene's own objects: cameras (with photo mode) and HUD, the countdown, the tracker, results, pause (with its
    /// photo mode button), the input categories' handler, exit and restart, and the race starter.
    public static void AddRaceObjects(GameObject scene, Transform prefabs)
    {
        Add<GameInput.RewiredInputHandler>("Input", scene);
        Obj("Main Canvas", scene, typeof(Canvas)).tag = "MainCanvas";
        var cams = Add<RaceCameras>("Race Cameras", scene);
        Rect[] one = { new Rect(0, 0, 1, 1) }, two = { new Rect(0, 0, 0.5f, 1), new Rect(0.5f, 0, 0.5f, 1) };
        (cams.CameraRects1, cams.CanvasRects1, cams.CameraRects2, cams.CanvasRects2) = (one, one, two, two);
        (cams.PlayerCameraPrefab, cams.PlayerCanvasPrefab) = (Add<CameraFollow>("Player Camera", prefabs, typeof(Camera), typeof(CameraPhotoMode)), Hud(prefabs));
        Add<RaceCountdownTimer>("Countdown", scene);
        Add<RaceTracker>("Race Tracker", scene);
        Add<RaceRankingsView>("Results", scene).ItemPrefab = Add<RaceFinishedItem>("Result Row", prefabs);
        GameObject pause = Obj("Pause Panel", scene, typeof(CanvasGroup), typeof(PausePanel));
        Add<MenuButton>("Photo Mode", pause, typeof(Button)).TriggerMessage = "msg.on_camera_photo_mode";
        Obj("Exit", scene, typeof(Button), typeof(RaceExitButton));
        Obj("Restart", scene, typeof(Button), typeof(RaceRestartButton));
        Add<InRace>("In Race", scene);
        Add<RaceEnabler>("Race", scene);
    }

    /// The race scene's news helicopter (its body with drag, its sound, speech bubble, camera target and two shadows) and the
    /// gun it may carry.
    public static void AddHelicopter(GameObject scene, Transform prefabs)
    {
        var heli = Add<Helicopter>("Helicopter", scene, typeof(Rigidbody), typeof(AudioSource));
        // It has no target of its own: it picks one in the race.
        (heli.Target, heli.GetComponent<Rigidbody>().mass, heli.GetComponent<Rigidbody>().drag, heli.ShadowHeightCurve) = (null, 5f, 2f, Flat(1f));
        (heli.SpeechBubble, heli.CameraTarget) = (Add<CarSpeechBubble>("Speech Bubble", heli), Add<CameraTarget>("Camera Target", heli));
        heli.Shadows = new[] { Add<WithShadow>("Body", heli, typeof(SpriteRenderer)), Add<WithShadow>("Rotor", heli, typeof(SpriteRenderer)) };
        var gun = Add<WeaponNailgun>("Nailgun", prefabs);
        gun.BulletPrefab = Add<WeaponBullet>("Nail", prefabs, typeof(Rigidbody), typeof(BoxCollider));
        scene.GetComponentInChildren<GameResources>(true).HelicopterWeaponEasyPrefabs = new BaseWeapon[] { gun };
    }
}
