/// The track: random generation (closed and open, from a seed), the road, its collider ring and checkpoints, track files,
/// path validation and the quick race pre-generation.
public class TrackTests : GameTest
{
    Track track;
    GenerateTrack gen;
    ObjectsEditor objects;

    /// Boots to the main menu (the resource cache and its factory track), then loads a scene with the track.
    void LoadTrackScene()
    {
        Boot();
        Load("Track Scene", AddTrack);
        (track, gen, objects) = (Track.Current, Track.Current.GetComponent<GenerateTrack>(), Track.Current.GetComponentInChildren<ObjectsEditor>());
        Host.Frame();
    }

    /// A random track as a random race makes it: the placed objects cleared, the track loaded, then generated from the
    /// params and seed.
    List<Vector2> Generate(string paramsName, int seed)
    {
        objects.Clear();
        track.Load();
        gen.Params = GameResources.Instance.GenerationParams(paramsName);
        gen.TrackSeed = seed;
        gen.Generate();
        Host.Frame();
        return track.Data.Path.FullPoints;
    }

    static float DistanceToPath(CurvePath path, Vector2 p) => path.CalculateEvenlySpacedPoints(0.5f, 1f).Min(q => Vector2.Distance(p, q));

    [Fact]
    public void AClosedTrackIsGeneratedFromItsSeed()
    {
        LoadTrackScene();
        var first = Generate("Default", 11);
        Assert.True(track.Data.Path.IsClosed);
        Assert.True(track.Data.Path.IsValid);
        Assert.Same(track.Data.Path, track.pc.path);
        Assert.Equal((11, "Default"), (track.Data.Seed, track.Data.TrackGenerationTemplate));
        Assert.NotEmpty(objects.Objects);
        AssertSceneryBesideTheRoad();

        Assert.Equal(first, Generate("Default", 11));
        Assert.NotEqual(first, Generate("Default", 12));
    }

    [Fact]
    public void AnOpenTrackIsGeneratedFromStartToFinish()
    {
        LoadTrackScene();
        Generate("Open", 5);
        CurvePath path = track.Data.Path;
        Assert.False(path.IsClosed);
        Assert.True(path.IsValid);
        Assert.True(path.Length > 400);
        // The start stands on the road near its first end, the finish line near the other.
        Assert.True(track.rc.StartPlace.GetComponent<StartFinish>().IsStartForOpenTrack);
        Assert.True(track.rc.FinishPlace.activeSelf);
        Assert.True(Vector2.Distance(track.rc.FinishPlace.transform.position, path[path.NumPoints - 1]) < 30f);
        AssertSceneryBesideTheRoad();
    }

    /// No wall or building stands on the road; forests (and rocks off tarmac) stand beside it, off the road.
    void AssertSceneryBesideTheRoad()
    {
        var placed = objects.Objects.Where(o => o != null).ToList();
        var points = track.Data.Path.CalculateEvenlySpacedPoints(0.5f, 1f);
        float OffRoad(GameObject o) => points.Min(q => Vector2.Distance(o.transform.position, q)) - track.rc.RoadWidth / 2f;
        string[] blocks = { "Wall", "Building", "Vault", "Silo", "Solar" }, scenery = { "Forest01", "Rock" };
        Assert.All(placed.Where(o => blocks.Any(o.name.Contains)), o => Assert.True(OffRoad(o) > 0f, o.name));
        foreach (string s in track.Data.GroundSurface == TrackData.Surface.Tarmac ? scenery.Take(1) : scenery)
            Assert.Contains(placed, o => o.name.StartsWith(s) && OffRoad(o) > 0f && OffRoad(o) < gen.Params.ForestMaxDistToTrack);
    }

    [Fact]
    public void TheRoadItsColliderRingAndCheckpointsFollowThePath()
    {
        LoadTrackScene();
        Generate("Default", 3);
        CurvePath path = track.Data.Path;
        Assert.True(RoadCreator.ColliderPiecesUpdated);
        Assert.Equal(2 * path.CalculateEvenlySpacedPoints(1f, 1f).Length, track.GetComponent<MeshFilter>().mesh.vertices.Length);
        Assert.NotEmpty(track.RacingPath.Nodes);

        var pieces = track.GetComponentsInChildren<TrackColliderPiece>();
        Assert.Equal(path.CalculateEvenlySpacedPoints(track.rc.RoadWidth / 2f, 1f).Length, pieces.Length);
        TrackColliderPiece piece = pieces[0];
        for (int i = 0; i < pieces.Length; i++)
        {
            Assert.True(DistanceToPath(path, piece.Position) < 0.5f);
            Assert.Same(piece, piece.Next.Previous);
            piece = piece.Next;
        }
        Assert.Same(pieces[0], piece);

        Assert.True(TrackCheckpoint.Count > 10);
        Assert.All(TrackCheckpoint.Points, c => Assert.True(DistanceToPath(path, c.transform.position) < 0.5f));
        Assert.Equal(Enumerable.Range(0, TrackCheckpoint.Count), TrackCheckpoint.Points.Select(c => c.Number));
    }

    [Fact]
    public void ATrackSavedToItsFileLoadsBackWithTheSamePath()
    {
        LoadTrackScene();
        Generate("Default", 7);
        track.Save();
        FileUtils.WriteTextZipped(CachedResources.CustomTrackSavePath("Mine", "track"), JsonUtility.ToJson(track.Data));

        var data = new TrackData();
        Assert.True(CachedResources.LoadTrackDataUncached("Mine", true, data));
        Assert.True(data.IsValid);
        Assert.Equal(track.Data.Path.FullPoints, data.Path.FullPoints);
        Assert.Equal((true, track.Data.RoadWidth, track.Data.RoadSurface), (data.Path.IsClosed, data.RoadWidth, data.RoadSurface));

        track.Data = data;
        track.Load();
        Assert.Equal(data.Path.FullPoints, track.pc.path.FullPoints);
        Assert.Equal(data.RoadWidth, track.rc.RoadWidth);
        Assert.Equal(data.RoadSurface, track.TrackSurface.SurfaceType);
    }

    [Fact]
    public void ValidationRejectsASelfCrossingPathOrACornerTooSharpToPassAndSaysWhere()
    {
        LoadTrackScene();
        GameObject ui = Root("UI");
        var validator = Add<TrackValidator>("Validator", ui, typeof(CanvasGroup));
        validator.MarkerPrefab = Add<TrackValidationErrorMarker>("Marker", null);
        ui.SetActive(true);
        Host.Frame();

        // A bow tie: the road crosses itself in the middle.
        track.pc.CreatePath(new List<Vector2> { new(-60, -60), new(60, 60), new(60, -60), new(-60, 60) }, 10f, true);
        Msg.Trigger("msg.on_ed_validate_track");
        Assert.False(TrackValidator.IsValidNow);
        Assert.Contains("The road crosses itself", validator.ErrorsText.text);
        var marker = Object.FindObjectsOfType<TrackValidationErrorMarker>().Single(m => m != validator.MarkerPrefab);
        Assert.True(((Vector2)marker.transform.position).magnitude < 1f);

        track.pc.CreatePath(new List<Vector2> { new(-60, -60), new(60, -60), new(60, 60), new(-60, 60) }, 10f, true);
        Msg.Trigger("msg.on_ed_validate_track");
        Assert.True(TrackValidator.IsValidNow);

        // A right angle whose control points sit on its corner: it has no radius at all.
        track.pc.CreatePath(new List<Vector2> { new(0, 0), new(60, 0), new(60, 60) }, 10f, false);
        CurvePath path = track.pc.path;
        path.MovePoint(2, path[3]);
        Assert.True(path.IsValidFast);
        Assert.False(path.IsValid);
        Assert.Equal("A corner is too sharp", path.LastValidationErrors.Single());
        Assert.True(Vector2.Distance(path.LastValidationErrorLocations.Single(), new Vector2(60, 0)) < 2f);
        Assert.True(path.CurvatureScore < -100f);

        Msg.Trigger("msg.on_ed_track_update");
        bool[] passable = { true };
        Coroutines.WaitForCoroutine(track.rc.IsPassable(passable));
        Assert.False(passable[0]);
    }

    [Fact]
    public void EditingThePathKeepsItsAnchors()
    {
        LoadTrackScene();
        var anchors = new List<Vector2> { new(0, 0), new(100, 0), new(100, 100), new(0, 100) };
        track.pc.CreatePath(anchors, 10f, true);
        CurvePath path = track.pc.path;
        Assert.Equal((4, 4, 12), (path.ControlPointCount, path.NumSegments, path.NumPoints));
        Assert.All(anchors.Zip(path.ControlPoints), a => Assert.True(Vector2.Distance(a.First, a.Second) <= 0.02f));

        path.Save();
        path.SplitSegment(new Vector2(50, -20), 0);
        Assert.Equal(new Vector2(50, -20), path.ControlPoint(1));
        path.DeleteSegment(6);
        Assert.Equal(new[] { 0f, 50f, 100f, 0f }, path.ControlPoints.Select(p => (float)System.Math.Round(p.x)));
        path.IsClosed = false;
        Assert.Equal((3, 10), (path.NumSegments, path.NumPoints));
        path.Load();
        Assert.True(path.IsClosed);
        Assert.Equal(4, path.ControlPointCount);

        // The start moves along the loop; the track stays the same.
        float length = path.Length;
        path.Shift(1);
        Assert.True(Vector2.Distance(path.ControlPoint(0), anchors[1]) <= 0.02f);
        Assert.Equal(length, path.Length, 1f);
    }

    [Fact]
    public void QuickRacePreGenerationWritesItsTracksAndAnnouncesThem()
    {
        LoadTrackScene();
        QuickRace.CreateNew();
        var quick = Add<GenerateQuick>("Generate Quick", null, typeof(Camera), typeof(ScreenshotCamera));
        (quick.Track, quick.Gen, quick.ObjEd, quick.ScreenshotCamera) = (track, gen, objects, quick.GetComponent<ScreenshotCamera>());
        quick.ScreenshotCamera.Road = track.rc;
        var heard = new List<string>();
        Msg.Subscribe<string>("msg.on_quick_race_updated", heard.Add);
        Msg.Subscribe("msg.on_menu_demo_start", () => heard.Add("demo"));

        for (int i = 0; i < 2; i++)
        {
            Msg.Trigger("msg.on_generate_quick");
            Assert.True(Host.RunUntil(() => heard.Count == 2 * i + 1, 20000));
            Assert.Equal("GenTracks", heard.Last());
            Assert.True(Host.RunUntil(() => heard.Count == 2 * i + 2, 400));
        }

        foreach (string name in new[] { "CustomRaceRandom_0", "CustomRaceRandom_1" })
        {
            var data = new TrackData();
            Assert.True(CachedResources.LoadTrackDataUncached(name, true, data));
            Assert.True(data.IsValid);
            Assert.False(string.IsNullOrEmpty(data.Title));
            Assert.Equal(data.ObjectTypes.Count, data.ObjectPositions.Count);
        }
        Assert.Equal("Demo", CachedResources.LoadTrackData("Demo").Title);
    }
}
