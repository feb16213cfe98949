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
using static Parts;

/// Scene and prefab parts (engine data) assembled as the engine would give them; no logic of the game's own.
static class Parts
{
    static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type> {
        { typeof(TMP_Text), typeof(TextMeshProUGUI) }, { typeof(Graphic), typeof(Image) }, { typeof(Collider), typeof(BoxCollider) } };

    /// A root built inactive, so that its objects' fields are set before they wake.
    public static GameObject Root(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        return go;
    }

    public static GameObject Node(string name, Component parent, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        foreach (Type t in components) Fill(go.AddComponent(t));
        return go;
    }

    public static T Add<T>(string name, Component parent) where T : Component => Node(name, parent, typeof(T)).GetComponent<T>();

    /// A menu under a canvas: its canvas group, its switchable menu by that name and its logic.
    public static T Menu<T>(string name, Component canvas) where T : Component
    {
        GameObject menu = Node(name, canvas, typeof(CanvasGroup), typeof(SwitchableMenu));
        menu.GetComponent<SwitchableMenu>().MenuName = name;
        return (T)Fill(menu.AddComponent<T>());
    }

    /// A canvas with the menu switch that opens the first menu.
    public static GameObject Canvas(string first, Component parent)
    {
        GameObject canvas = Node("Canvas", parent, typeof(Canvas), typeof(MenuSwitch));
        canvas.GetComponent<MenuSwitch>().FirstMenu = first;
        return canvas;
    }

    /// Every unset serialized field holding an engine part (object, transform, text, image, button, dropdown...) gets an
    /// object of its own in a row below, and every unset array an empty one; game components and art are left to the test.
    public static Component Fill(Component c)
    {
        for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || f.GetValue(c) is UnityEngine.Object o && o != null) continue;
                if (ft.IsArray && f.GetValue(c) == null) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                if (ft != typeof(GameObject) && !(typeof(Component).IsAssignableFrom(ft) && (ft.Namespace ?? "").Split('.')[0] is "UnityEngine" or "TMPro")) continue;
                GameObject part = Node(f.Name, Node(f.Name + " Row", c).transform, ft == typeof(RectTransform) ? new[] { typeof(Image) } : new Type[0]);
                f.SetValue(c, ft == typeof(GameObject) ? part : typeof(Transform).IsAssignableFrom(ft) ? part.transform
                    : part.AddComponent(Concrete.TryGetValue(ft, out Type k) ? k : ft));
            }
        return c;
    }

    public static Sprite Art(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    public static void BootToMainMenu()
    {
        BootScene.Load();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && !CachedResources.IsLoading));
    }
}

/// The track editor: road editing, objects, undo and redo, saving and loading, generating, test driving.
public class EditorTests : GameTest
{
    Transform prefabs;
    TrackEditor editor;
    Track track;
    ObjectsEditor objects;
    RoadEditorControlls handles;
    TrackValidator validator;
    TMP_Text length;
    TrackSelectionPanel selection;
    PlayerCanvasChunk hud;

    public EditorTests() => EditorAction.Current = null;

    /// The editor scene (engine data): resources, the camera, the toolbars, the cursor, the track length, the track picker
    /// and the HUD; the editor with its file menu, undo, road handles and validator; the track with its path, road, objects,
    /// generator and ground. Opened from the main menu's editor button.
    void OpenEditor()
    {
        BootToMainMenu();
        var open = Node("Editor Button", Root("Main Menu").transform, typeof(Button), typeof(OpenEditorMenuButton)).GetComponent<OpenEditorMenuButton>();
        open.TargetSceneName = "TrackEditor";
        open.transform.parent.gameObject.SetActive(true);
        Host.Frame();
        open.GetComponent<Button>().onClick.Invoke();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "TrackEditor"));

        GameObject scene = Root("Track Editor");
        prefabs = Node("Prefabs", scene.transform).transform;
        prefabs.gameObject.SetActive(false);
        Node("EventSystem", scene.transform, typeof(EventSystem));
        var res = Add<GameResources>("Game Resources", scene.transform);
        (res.GenParams, res.CarTemplatePrefab, res.Gearbox) = (Resources.LoadAll<TrackGenerationParamsSO>("TrackGeneration"), CarTemplate(), Gearbox());
        (res.EngineSounds, res.TurboSounds) = (new[] { Add<RealisticEngineSound>("Inline4", prefabs), Add<RealisticEngineSound>("V8", prefabs) }, new[] { Add<TurboCharger>("Turbo", prefabs) });
        var graphics = Add<GraphicsResources>("Graphics Resources", scene.transform);
        (graphics.DayTimeMask, graphics.PaintJobs) = (Add<SpriteRenderer>("Night", scene.transform), Resources.LoadAll<Sprite>("PaintJobs"));
        GameObject cam = Node("Main Camera", scene.transform, typeof(Camera), typeof(CameraFollow), typeof(CameraViewPan));
        (cam.tag, cam.GetComponent<Camera>().orthographicSize) = ("MainCamera", 50);

        GameObject canvas = Canvas(null, scene.transform);
        canvas.tag = "MainCanvas";
        var toolbar = Add<Toolbar>("Toolbar", canvas.transform);
        GameObject group = toolbar.MenuItemButtonPrefab = Node("Group", prefabs, typeof(Button), typeof(TrackEditorToggleButton), typeof(TrackEditorL2MenuButton));
        Add<TextMeshProUGUI>("Label", group.transform);
        group.GetComponent<TrackEditorToggleButton>().enabled = group.GetComponent<TrackEditorL2MenuButton>().enabled = false;
        Add<ToolbarL2>("Toolbar L2", canvas.transform).ActionPrefab = Node("Action", prefabs, typeof(Button), typeof(EditorAction)).GetComponent<EditorAction>();
        Node("Cursor", canvas.transform, typeof(Image), typeof(VirtualCursor));
        Node("Active Tool", canvas.transform, typeof(CanvasGroup), typeof(ShowActiveTool));
        length = Add<TextMeshProUGUI>("Text", Add<TrackLengthView>("Track Length", canvas.transform));
        selection = Menu<TrackSelectionPanel>("Quick Race Tracks Menu", canvas.transform);
        var card = selection.RaceTrackCardPrefab = Node("Card", prefabs, typeof(ButtonWithSelectCallback), typeof(RaceTrackCard)).GetComponent<RaceTrackCard>();
        (selection.IsForTrackEditor, card.Button) = (true, card.GetComponent<ButtonWithSelectCallback>());
        Add<TextMeshProUGUI>("Label", card.RaceButtonBG);
        hud = Hud(canvas.transform);

        editor = Add<TrackEditor>("Editor", scene.transform);
        track = Node("Track", scene.transform, typeof(PathCreator), typeof(MeshFilter), typeof(MeshRenderer), typeof(RacingPath),
            typeof(RoadCreator), typeof(GenerateTrack), typeof(Track)).GetComponent<Track>();
        (track.TrackSurface, track.GroundSurface) = (Add<DrivableSurface>("Road Surface", track), Add<DrivableSurface>("Ground Surface", track));
        objects = Node("Objects", track, typeof(ObjectGrid), typeof(BoxCollider), typeof(ObjectsEditor)).GetComponent<ObjectsEditor>();
        RoadCreator road = track.rc;
        (track.GetComponent<MeshRenderer>().sharedMaterial, track.pc.path) = (new Material((Shader)null), new CurvePath(Vector2.zero, RoadCreator.DefaultRoadWidth));
        var line = Node("StartFinish", prefabs, typeof(BoxCollider), typeof(StartFinish)).GetComponent<StartFinish>();
        (line.BoxCollider, line.PossibleSprites, road.StartPlacePrefab) = (line.GetComponent<BoxCollider>(), new Sprite[1], line.gameObject);
        road.CheckpointPrefab = Node("Checkpoint", prefabs, typeof(CapsuleCollider), typeof(TrackCheckpoint)).GetComponent<TrackCheckpoint>();
        (road.CheckpointPrefab.Col, road.TrackColliderPiecePrefab) = (road.CheckpointPrefab.GetComponent<CapsuleCollider>(), Add<TrackColliderPiece>("Collider Piece", prefabs));
        var gen = track.GetComponent<GenerateTrack>();
        (gen.roadCr, gen.pc, gen.objectEditor) = (road, track.pc, objects);
        Set(gen, "track", track);
        var ground = Node("Ground", track, typeof(BoxCollider), typeof(TrackPathPlacer), typeof(TrackPathSplitter));
        (ground.GetComponent<TrackPathPlacer>().pathCreator, ground.GetComponent<TrackPathPlacer>().roadCreator, ground.GetComponent<TrackPathSplitter>().pathCreator) = (track.pc, road, track.pc);

        Set(cam.GetComponent<CameraViewPan>(), "Road", road);
        (editor.Track, editor.RoadCr, editor.PathCr, editor.ObjectsEd, editor.CameraFoll) = (track, road, track.pc, objects, cam.GetComponent<CameraFollow>());
        var files = Add<FileActionHandler>("File Menu", editor);
        (files.track, files.roadCr, files.pc, files.objectEditor) = (track, road, track.pc, objects);
        files.ScreenshotCamera = Node("Screenshot Camera", scene.transform, typeof(Camera), typeof(ScreenshotCamera)).GetComponent<ScreenshotCamera>();
        files.ScreenshotCamera.Road = road;
        Add<TrackEditorUndo>("Undo", editor);
        Add<RoadTypeEditor>("Road Type", editor);
        handles = Add<RoadEditorControlls>("Road Handles", editor);
        handles.pathCreator = track.pc;
        handles.TrackPointPrefab = handles.ControlPointPrefab = Node("Handle", prefabs, typeof(SpriteRenderer), typeof(DistanceScaler), typeof(VirtualCursorTarget), typeof(ControlHandle));
        validator = Node("Validator", editor, typeof(CanvasGroup), typeof(TrackValidator)).GetComponent<TrackValidator>();
        validator.MarkerPrefab = Add<TrackValidationErrorMarker>("Marker", prefabs);
        scene.SetActive(true);
        Assert.True(Host.RunUntil(() => track.pc.path.NumPoints > 0 && length.text != "", 600));
        Host.RunFrames(90);
    }

    static AnimationCurve Flat(float v) => AnimationCurve.Constant(0f, 1000f, v);

    /// The car template: body, physics, health, checkpoints and input; graphics, sounds, wheels, lights, camera target,
    /// exhausts, weapon mount and speech bubble below.
    Car CarTemplate()
    {
        var root = Node("Car", prefabs, typeof(Rigidbody), typeof(CapsuleCollider), typeof(CarPhysics), typeof(CarHealth), typeof(Checkpoints), typeof(CarInput));
        root.tag = "Car";
        var physics = root.GetComponent<CarPhysics>();
        (physics.AccelerationCurve, physics.WindResistanceCurve) = (AnimationCurve.Linear(0f, 0f, 1f, 1f), Flat(1f));
        Set(physics, "offRoadDragCurve", Flat(0f));
        root.GetComponent<CarHealth>().OilSpillPrefabs = new[] { Node("Oil", prefabs, typeof(BoxCollider), typeof(ParticleSystem), typeof(Puddle)).GetComponent<Puddle>() };
        var graphics = Add<CarGraphics>("Graphics", root.transform);
        graphics.CarShadow = Node("Shadow", graphics, typeof(SpriteRenderer), typeof(WithShadow)).GetComponent<WithShadow>();
        graphics.CarShadow.ManualInitialization = true;
        var sounds = Add<CarSounds>("Sounds", root.transform);
        sounds.CrashSounds = sounds.BumpSounds = sounds.SkidSoundsTarmac = sounds.SkidSoundsDirt = sounds.SkidSoundsSnow = new AudioClip[1];
        var wheels = Add<CarWheels>("Wheels", root.transform);
        Node("Pebbles", wheels.TireDustPrefab, typeof(ParticleSystem));
        CarWheel Wheel(string n) => Node(n, wheels, typeof(BoxCollider), typeof(CarWheel)).GetComponent<CarWheel>();
        (wheels.WheelFL, wheels.WheelFR, wheels.WheelRL, wheels.WheelRR) = (Wheel("FL"), Wheel("FR"), Wheel("RL"), Wheel("RR"));
        Add<CarLights>("Lights", root.transform);
        Add<CameraTarget>("Camera Target", root.transform).VelocityDistanceCurves = new[] { Flat(0f), Flat(0f), Flat(0f) };
        for (int i = 0; i < 2; i++) Node("Exhaust", root.transform, typeof(ParticleSystem), typeof(ParticleSystemRenderer), typeof(CarExhaustSmoke));
        var car = (Car)Fill(root.AddComponent<Car>());
        Set(car, "aiDistanceTargetingCurve", AnimationCurve.Linear(0f, 5f, 20f, 15f));
        (car.Racer, car.Weapon, car.SpeechBubble) = (new Racer(), Add<CarWeapon>("Weapon", root.transform), Add<CarSpeechBubble>("Speech Bubble", root.transform));
        return car;
    }

    static CarGearboxSO Gearbox()
    {
        var g = ScriptableObject.CreateInstance<CarGearboxSO>();
        (g.MaxAccelerationByGearCurve, g.DriftBySpeedMultiplierCurve) = (AnimationCurve.Linear(0f, 1f, 6f, 0.6f), Flat(1f));
        g.VelocityToRPMByGearCurve = Enumerable.Range(0, 7).Select(_ => AnimationCurve.Linear(0f, 0.2f, 1f, 1f)).ToArray();
        return g;
    }

    /// The player's HUD chunk with its widgets.
    static PlayerCanvasChunk Hud(Transform canvas)
    {
        var hud = Add<PlayerCanvasChunk>("HUD", canvas);
        hud.Drifto = Add<Driftometer>("Driftometer", hud);
        hud.Drifto.LapTexts = Enumerable.Range(0, 5).Select(i => Add<RaceLapText>("Lap", hud.Drifto)).ToArray();
        (hud.Pedo, hud.NitroBar, hud.RPMMeter) = (Add<Pedometer>("Pedometer", hud), Add<NitroBar>("Nitro", hud), Add<RPMMeter>("RPM", hud));
        (hud.PlayerCarMarker, hud.MissionTracker, hud.MissionBriefing) = (Add<PlayerCarMarker>("Marker", hud), Add<MissionTracker>("Mission", hud), Add<MissionBriefingPanel>("Briefing", hud));
        (hud.HudMessage, hud.RedMessage, hud.WeaponBar) = (Add<HudMessage>("Message", hud), Add<RedMessage>("Red Message", hud), Add<WeaponBar>("Weapon", hud));
        ControlsContainer Controls() => Node("Controls", hud, typeof(CanvasGroup), typeof(ControlsContainer)).GetComponent<ControlsContainer>();
        (hud.ControllsContainerOdd, hud.ControllsContainerEven) = (Controls(), Controls());
        return hud;
    }

    static TrackEditorToggleButton Group(string id) => TrackEditorToggleButton.AllByName["msg.on_ed_" + id];

    /// A tool from the toolbar: its group opened unless it shows already, then the tool clicked.
    static void Tool(string group, string action)
    {
        if (!ToolbarL2.IsVisible || !ToolbarL2.CurrentActionsByName.ContainsKey(action)) Group(group).InvokeClick();
        ToolbarL2.CurrentActionsByName[action].GetComponent<Button>().onClick.Invoke();
    }

    /// The mouse over a world point, as the main camera sees it.
    static void Point(Vector2 world)
    {
        Camera cam = Camera.main;
        Vector2 local = world - (Vector2)cam.transform.position;
        float perPixel = 2f * cam.orthographicSize / Screen.height;
        Host.SetMousePosition(new Vector3(Screen.width / 2f + local.x / perPixel, Screen.height / 2f + local.y / perPixel));
    }

    /// A mouse message on the object under the pointer, as the engine sends it, and a frame.
    static void Mouse(Component target, string message)
    {
        target.SendMessage(message);
        Host.Frame();
    }

    /// The draw tool's click on the ground, the last road point plus that offset away.
    void Draw(Vector2 offset)
    {
        Tool("track_path", "AddTrackPath");
        Point(track.pc.path.ControlPoint(track.pc.path.ControlPointCount - 1) + offset);
        Mouse(track.GetComponentInChildren<TrackPathPlacer>(), "OnMouseDown");
    }

    static void Near(Vector2 expected, Vector2 actual) => Assert.True((expected - actual).magnitude < 0.01f, $"{expected} != {actual}");

    [Fact]
    public void RoadPointsAddedMovedAndDeletedChangeTheTrackAndItsShownLength()
    {
        OpenEditor();
        CurvePath path = track.pc.path;
        var shown = new List<string> { length.text };
        Vector2 added = path.ControlPoint(1) + new Vector2(60, 0), moved = added + new Vector2(0, 60);
        Draw(new Vector2(60, 0));
        Assert.Equal(3, path.ControlPointCount);
        Near(added, path.ControlPoint(2));
        shown.Add(length.text);

        // The edit tool's handles follow a drag; the delete tool's handles go on a click.
        Tool("track_path", "EditTrackPath");
        Point(moved);
        Mouse(handles.ControlPoints[6].transform, "OnMouseDrag");
        Mouse(handles.ControlPoints[6].transform, "OnMouseUp");
        Near(moved, path.ControlPoint(2));
        shown.Add(length.text);
        Tool("track_path", "DeleteTrackPath");
        Mouse(handles.ControlPoints[3].transform, "OnMouseDown");
        Assert.Equal(2, path.ControlPointCount);
        Near(moved, path.ControlPoint(1));
        shown.Add(length.text);
        Assert.Equal(4, shown.Distinct().Count());
        Assert.Equal(path.LengthMeters + "m", length.text);
    }

    /// A placeable object's prefab, as the game's Resources hold it.
    void ObjectPrefab(string name) => Host.AddPrefab("Prefabs/Objects/" + name, Node(name, prefabs, typeof(BoxCollider), typeof(EditableObject)));

    /// The object's add tool, then a click and release on the ground at a world point.
    GameObject Place(string name, Vector2 at)
    {
        ObjectPrefab(name);
        Tool("add_objects", name);
        Point(at);
        Host.Frame();
        Mouse(objects, "OnMouseDown");
        Mouse(objects, "OnMouseUp");
        return objects.Objects.Last();
    }

    [Fact]
    public void AnObjectPlacedFromTheToolbarStandsOnTheTrackAndIsTakenOutByTheDeleteTool()
    {
        OpenEditor();
        Vector2 spot = track.pc.path.ControlPoint(1) + new Vector2(5, 5);
        GameObject bale = Place("HayBale03", spot);
        Assert.Equal(bale, Assert.Single(objects.Objects));
        Near(spot, bale.transform.position);
        Assert.True(bale.transform.IsChildOf(track.transform));
        Assert.Equal("HayBale03", bale.GetComponent<EditableObject>().PrefabName);

        Tool("edit_object", "DeleteObject");
        Mouse(bale.transform, "OnMouseDown");
        Assert.Empty(objects.Objects);
        Assert.True(bale == null);
    }

    static void Keys(KeyCode key)
    {
        Host.PressKey(KeyCode.LeftControl);
        Host.PressKey(key);
        Host.RunFrames(3);
        Host.ReleaseKey(key);
        Host.ReleaseKey(KeyCode.LeftControl);
        Host.RunFrames(3);
    }

    [Fact]
    public void UndoAndRedoStepThroughTheChanges()
    {
        OpenEditor();
        Place("Tire01", new Vector2(10, 10));
        Draw(new Vector2(60, 0));
        (int, int) State() => (track.pc.path.ControlPointCount, objects.Objects.Count);
        Assert.Equal((3, 1), State());

        // Ctrl+Z and Ctrl+R, then the file menu's undo and redo; there is nothing to undo before the start.
        Keys(KeyCode.Z);
        Assert.Equal((2, 1), State());
        Keys(KeyCode.Z);
        Keys(KeyCode.Z);
        Assert.Equal((2, 0), State());
        Keys(KeyCode.R);
        Assert.Equal((2, 1), State());
        Tool("file", "Redo");
        Host.RunFrames(3);
        Assert.Equal((3, 1), State());
        Tool("file", "Undo");
        Host.RunFrames(3);
        Assert.Equal((2, 1), State());
    }

    /// The dialog's OK, with the text typed in first when given.
    static void Ok(string text = null)
    {
        Assert.True(DialogInput.Instance.IsVisible);
        if (text != null) DialogInput.Instance.InputField.text = text;
        DialogInput.Instance.BtnOk.onClick.Invoke();
        Host.RunFrames(60);
    }

    /// A file action that asks for a track: the track picker's card for that track is clicked.
    void PickTrack(string action, string name)
    {
        Tool("file", action);
        Assert.True(Host.RunUntil(() => TrackSelectionPanel.IsVisible && selection.Container.Find("RaceTrackCard_" + name) != null, 300));
        selection.Container.Find("RaceTrackCard_" + name).GetComponent<RaceTrackCard>().Button.onClick.Invoke();
        Host.RunFrames(60);
    }

    string TrackFile(string name, string ext = "track") => Path.Combine(DataDir, "Data/Tracks", name, "item." + ext);

    [Fact]
    public void ATrackIsSavedUnderANameLoadedRenamedAndDeleted()
    {
        OpenEditor();
        Vector2 spot = new Vector2(12, -6);
        Place("Tire01", spot);
        Draw(new Vector2(60, 30));
        List<Vector2> points = track.pc.path.FullPoints;
        Tool("file", "FileSaveAction");
        Ok("Tire Town");
        Assert.True(File.Exists(TrackFile("Tire Town")) && File.Exists(TrackFile("Tire Town", "jpg")));
        Assert.Equal("Tire Town", track.Data.Title);

        // A new track, then the saved one loaded again: the same road and objects.
        Tool("file", "FileNewAction");
        Ok();
        Assert.Equal((2, 0), (track.pc.path.ControlPointCount, objects.Objects.Count));
        PickTrack("FileOpenAction", "Tire Town");
        Assert.Equal(points, track.pc.path.FullPoints);
        Near(spot, Assert.Single(objects.Objects).transform.position);
        Assert.Equal("Tire01", objects.Objects[0].GetComponent<EditableObject>().PrefabName);

        // Renamed: saved under the new name, and the old one deleted.
        Tool("file", "FileSaveAction");
        Ok("Tire City");
        PickTrack("FileDeleteAction", "Tire Town");
        Ok();
        Assert.False(File.Exists(TrackFile("Tire Town")));
        Assert.True(File.Exists(TrackFile("Tire City")));
        Assert.Equal(new[] { "Tire City" }, CachedResources.CustomTrackNames);
    }

    [Fact]
    public void ATrackGeneratedFromASeedIsValidatedAndABrokenPathIsMarked()
    {
        OpenEditor();
        foreach (string name in ("Wall01 Wall02 Wall03 Wall04 Wall05 Wall06 Wall07 Ramp01 Ramp02 Barrel PuddleOil01 PuddleOil02 PuddleOil03 " +
            "PuddleIce01 PuddleIce02 RainPuddle01 RainPuddle02 Building01 Building02 Building03 Building04 Building05 Building06 Building07 " +
            "Building08 Building09 Building10 Building11 CityBuilding01 CityBuilding02 CityBuilding03 CityBuilding04 Vault01 SolarPanels01 " +
            "Silo01 Rock01 Rock02 Rock03 Rock04 RockDesert01 RockDesert02 Forest01 CityTreeSquare03 FlowerCircle TrafficCone TireBlue " +
            "TireRed Bush01 Bush02 Bush03 Bush04 Bush05 Bush06 CrowdCircle StreetLamp01").Split(' '))
            ObjectPrefab(name);
        track.GetComponent<GenerateTrack>().TrackSeed = 4242;
        Tool("file", "GenerateTrackAction");
        Assert.True(Host.RunUntil(() => !GenerateTrack.IsGeneratingOrLoading && track.Data.Seed == 4242, 5000));
        Host.RunFrames(120);
        CurvePath path = track.pc.path;
        Assert.True(path.ControlPointCount > 3 && path.IsClosed && path.IsValid && objects.Objects.Count > 0);

        // A point dragged across the loop makes the road cross itself: the validator shows it and marks the spots.
        Tool("track_path", "EditTrackPath");
        Point(path.ControlPoint(path.ControlPointCount / 2) + new Vector2(1, 1));
        Mouse(handles.ControlPoints[0].transform, "OnMouseDrag");
        Mouse(handles.ControlPoints[0].transform, "OnMouseUp");
        Host.RunFrames(90);
        Assert.False(TrackValidator.IsValidNow);
        Assert.Equal(1f, validator.GetComponent<CanvasGroup>().alpha);
        Assert.Contains("The road crosses itself", validator.ErrorsText.text);
        Assert.Equal(path.LastValidationErrorLocations.Count, track.GetComponentsInChildren<TrackValidationErrorMarker>().Length);
    }

    [Fact]
    public void TestDriveSwitchesFromEditingToDrivingAndBack()
    {
        OpenEditor();
        Draw(new Vector2(80, 0));
        CameraFollow camera = editor.CameraFoll;
        Group("test_drive_toggle").InvokeClick();
        Assert.True(Host.RunUntil(() => Car.PlayerCars.Count == 1 && !LoadingScreen.Instance.IsVisible, 600));
        Car car = Car.PlayerCars[0];
        Assert.False(TrackEditor.IsEditingMode);
        Assert.Equal((true, false, true), (camera.enabled, camera.GetComponent<CameraViewPan>().enabled, hud.gameObject.activeSelf));
        Assert.True(Vector2.Distance(car.transform.position, track.rc.StartPlace.transform.position) < 4f);

        Group("test_drive_toggle").InvokeClick();
        Assert.True(Host.RunUntil(() => TrackEditor.IsEditingMode && car == null, 600));
        Assert.Equal((false, true, false), (camera.enabled, camera.GetComponent<CameraViewPan>().enabled, hud.gameObject.activeSelf));
    }
}
