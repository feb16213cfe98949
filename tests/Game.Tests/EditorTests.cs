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

    /// The editor scene (engine data), opened from the main menu's editor button: the camera, the toolbars, the cursor,
    /// the track length, the track picker, the HUD and the editor; the track with its ground; the editor's file menu, undo,
    /// road handles and validator.
    void OpenEditor()
    {
        Boot();
        var open = Add<OpenEditorMenuButton>("Editor Button", Root("Main Menu"), typeof(Button));
        open.TargetSceneName = "TrackEditor";
        open.transform.parent.gameObject.SetActive(true);
        Host.Frame();
        Click(open);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "TrackEditor"));

        CameraFollow cam = null;
        Load("Track Editor", (scene, p) =>
        {
            prefabs = p;
            cam = Add<CameraFollow>("Main Camera", scene, typeof(Camera), typeof(CameraViewPan));
            (cam.tag, cam.GetComponent<Camera>().orthographicSize) = ("MainCamera", 50);
            GameObject canvas = Canvas(null, scene);
            canvas.tag = "MainCanvas";
            GameObject group = Add<Toolbar>("Toolbar", canvas).MenuItemButtonPrefab = Obj("Group", prefabs, typeof(Button), typeof(TrackEditorToggleButton), typeof(TrackEditorL2MenuButton));
            Add<TextMeshProUGUI>("Label", group);
            group.GetComponent<TrackEditorToggleButton>().enabled = group.GetComponent<TrackEditorL2MenuButton>().enabled = false;
            Add<ToolbarL2>("Toolbar L2", canvas).ActionPrefab = Add<EditorAction>("Action", prefabs, typeof(Button));
            Obj("Cursor", canvas, typeof(Image), typeof(VirtualCursor));
            Obj("Active Tool", canvas, typeof(CanvasGroup), typeof(ShowActiveTool));
            length = Add<TextMeshProUGUI>("Text", Add<TrackLengthView>("Track Length", canvas));
            selection = Menu<TrackSelectionPanel>("Quick Race Tracks Menu", canvas);
            var card = selection.RaceTrackCardPrefab = Add<RaceTrackCard>("Card", prefabs, typeof(ButtonWithSelectCallback));
            (selection.IsForTrackEditor, card.Button) = (true, card.GetComponent<ButtonWithSelectCallback>());
            Add<TextMeshProUGUI>("Label", card.RaceButtonBG);
            hud = Hud(canvas);
            editor = Add<TrackEditor>("Editor", scene);
        }, AddTrack, (scene, p) =>
        {
            track = scene.GetComponentInChildren<Track>(true);
            (objects, RoadCreator road) = (track.GetComponentInChildren<ObjectsEditor>(true), track.rc);
            var ground = Obj("Ground", track, typeof(BoxCollider), typeof(TrackPathPlacer), typeof(TrackPathSplitter));
            (ground.GetComponent<TrackPathPlacer>().pathCreator, ground.GetComponent<TrackPathPlacer>().roadCreator, ground.GetComponent<TrackPathSplitter>().pathCreator) = (track.pc, road, track.pc);
            Set(cam.GetComponent<CameraViewPan>(), "Road", road);
            (editor.Track, editor.RoadCr, editor.PathCr, editor.ObjectsEd, editor.CameraFoll) = (track, road, track.pc, objects, cam);
            var files = Add<FileActionHandler>("File Menu", editor);
            (files.track, files.roadCr, files.pc, files.objectEditor) = (track, road, track.pc, objects);
            files.ScreenshotCamera = Add<ScreenshotCamera>("Screenshot Camera", scene, typeof(Camera));
            files.ScreenshotCamera.Road = road;
            Add<TrackEditorUndo>("Undo", editor);
            Add<RoadTypeEditor>("Road Type", editor);
            handles = Add<RoadEditorControlls>("Road Handles", editor);
            handles.pathCreator = track.pc;
            handles.TrackPointPrefab = handles.ControlPointPrefab = Obj("Handle", prefabs, typeof(SpriteRenderer), typeof(DistanceScaler), typeof(VirtualCursorTarget), typeof(ControlHandle));
            validator = Add<TrackValidator>("Validator", editor, typeof(CanvasGroup));
            validator.MarkerPrefab = Add<TrackValidationErrorMarker>("Marker", prefabs);
        });
        Assert.True(Host.RunUntil(() => track.pc.path.NumPoints > 0 && length.text != "", 600));
        Host.RunFrames(90);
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

    /// The object's add tool, then a click and release on the ground at a world point.
    GameObject Place(string name, Vector2 at)
    {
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
        GameObject tree = Place("Tree01", spot);
        Assert.Equal(tree, Assert.Single(objects.Objects));
        Near(spot, tree.transform.position);
        Assert.True(tree.transform.IsChildOf(track.transform));
        Assert.Equal("Tree01", tree.GetComponent<EditableObject>().PrefabName);

        Tool("edit_object", "DeleteObject");
        Mouse(tree.transform, "OnMouseDown");
        Assert.Empty(objects.Objects);
        Assert.True(tree == null);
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
        // The last road type and ground of their menus.
        Tool("track", "SetTrackType");
        Tool("ground_type", "SetGround");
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
        Assert.Equal(("Snow01", TrackData.Surface.Snow, "Tarmac01"), (track.Data.RoadSpriteName, track.Data.RoadSurface, track.Data.GroundSpriteName));

        // Renamed: saved under the new name, and the old one deleted.
        Tool("file", "FileSaveAction");
        Ok("Tire City");
        PickTrack("FileDeleteAction", "Tire Town");
        Ok();
        Assert.False(File.Exists(TrackFile("Tire Town")));
        Assert.True(File.Exists(TrackFile("Tire City")));
        Assert.Equal(new[] { "Tire City" }, CachedResources.CustomTrackNames);

        // A track saved with no name is saved as "Untitled".
        Tool("file", "FileSaveAction");
        Ok("");
        Assert.True(File.Exists(TrackFile("Untitled")));
        Assert.Equal(new[] { "Tire City", "Untitled" }, CachedResources.CustomTrackNames.OrderBy(n => n));
    }

    [Fact]
    public void ATrackGeneratedFromASeedIsValidatedAndABrokenPathIsMarked()
    {
        OpenEditor();
        track.GetComponent<GenerateTrack>().TrackSeed = 4242;
        Tool("file", "GenerateTrackAction");
        Assert.True(Host.RunUntil(() => !GenerateTrack.IsGeneratingOrLoading && track.Data.Seed == 4242, 5000));
        Host.RunFrames(120);
        CurvePath path = track.pc.path;
        Assert.True(path.ControlPointCount > 3 && path.IsClosed && path.IsValid && objects.Objects.Count > 0);
        (List<Vector2> points, int objects) generated = (path.FullPoints, objects.Objects.Count);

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

        // Undo takes back the drag and leaves the generated track.
        Keys(KeyCode.Z);
        Host.RunFrames(90);
        Assert.Equal(generated.points, track.pc.path.FullPoints);
        Assert.Equal(generated.objects, objects.Objects.Count);
    }

    [Fact]
    public void WithoutSteamTheNoticeShowsAtOnceAndAnUploadIsRefused()
    {
        Environment.SetEnvironmentVariable("STEAM_RUNNING", "0");
        OpenEditor();
        (NoSteamButton notice, GameObject steamless) = SteamTests.Notices();
        Assert.Equal((1f, true), (notice.GetComponent<CanvasGroup>().alpha, steamless != null));
        Tool("file", "FileUploadAction");
        Assert.Equal("There is no connection to Steam. Cannot share the track!", DialogInput.Instance.HeaderText.text);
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
