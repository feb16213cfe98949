/*
 * Builds a drivable road from the curve held by the sibling PathCreator. The curve is sampled into
 * evenly spaced points, and those points drive a two-vertex-per-sample ribbon mesh, a RacingPath
 * of lateral nodes, start and finish markers, numbered checkpoints and linked collider pieces, all
 * parented to this object; race mode also adds weapon zones. Start gives the first build.
 * UpdateRoad and the coroutine UpdateRoadAsync then rebuild on editor messages or generation
 * requests, and the coroutine also scores checkpoint overlaps. UpdatePath must run before anything
 * reads curvePath. The static ColliderPiecesUpdated flag and TrackCheckpoint's static Points and
 * Count are shared results that each rebuild overwrites.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is responsible for the generation and management of track, checkpoints and weapon zones
/// </summary>
[RequireComponent(typeof(PathCreator))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[DisallowMultipleComponent]
public class RoadCreator : MonoBehaviour
{
    /// <summary>
    /// Taken from this GameObject in Awake; CreateRoadMesh clears it and refills its Nodes on every
    /// mesh rebuild, so it always matches the current mesh.
    /// </summary>
    private RacingPath racingPath;
    public bool PreventUpdateOfCheckpoints = false; //for debugging

    /// <summary>
    /// CreateRoadMesh adds a racing node only at sample indices divisible by this value, so 1 gives
    /// a node at every sample except index 0. A value of 0 makes the modulo throw
    /// DivideByZeroException.
    /// </summary>
    [SerializeField]
    private int racingPathDensity = 1;

    /// <summary>
    /// Evaluated at i / numPoints, which runs from 0 to just under 1, and multiplied into RoadWidth
    /// for each mesh cross-section and racing node. Checkpoints, collider pieces and start/finish
    /// use RoadWidth alone and ignore this curve.
    /// </summary>
    public AnimationCurve WidthCurve = AnimationCurve.Constant(0f, 1f, 1f);
    /// <summary>
    /// Drives mesh width, checkpoint spacing (density * RoadWidth / 4), collider piece spacing
    /// (RoadWidth / 2), texture scale and start/finish sizes. Editor actions keep it within 6 to
    /// 16.
    /// </summary>
    public float RoadWidth = 8f;
    /// <summary>
    /// Static, so every instance shares it. Each rebuild sets it false before destroying old
    /// collider pieces, and only CreateColliderPieces sets it true once the new chain is complete.
    /// </summary>
    public static bool ColliderPiecesUpdated;
    /// <summary>
    /// Sample distance for the mesh, racing path and weapon zones; it also scales the too-close
    /// distance threshold in both checkpoint checks.
    /// </summary>
    private const float spacing = 1f;
    /// <summary>
    /// Texture repeat count is tiling * samples * spacing * repeatConst; for example, 200 samples
    /// give 20, and with RoadWidth 8 the V scale becomes 20 * 4 / 8 = 10.
    /// </summary>
    private const float repeatConst = 0.1f;
    public const float DefaultRoadWidth = 8f;
    private const float tiling = 1f;
    private MeshRenderer MeshRend;

    public GameObject StartPlacePrefab;
    public WeaponZone WeaponZonePrefab;
    public TrackCheckpoint CheckpointPrefab;
    public TrackColliderPiece TrackColliderPiecePrefab;

    public GameObject StartPlace;
    public GameObject FinishPlace;

    /// <summary>
    /// Bounds of the Road, will be used in track generation
    /// </summary>
    public Bounds TrackBounds
    {
        get
        {
            // Reads the renderer's bounds, so it fails before Awake has cached MeshRend.
            return MeshRend.bounds;
        }
    }

    /// <summary>
    /// Multiplied by RoadWidth / 4 to give the checkpoint spacing: with the default width of 8,
    /// time attack places checkpoints 6 units apart and other modes 12.
    /// </summary>
    private float RoadCheckpointDensity => RaceMode.IsTimeAttack ? 3f : 6f;

    private CurvePath curvePath;
    /// <summary>
    /// Null until UpdatePath has run; every rebuild refreshes it from the PathCreator first.
    /// </summary>
    public CurvePath CurvePath { get { return this.curvePath; } }

    void Awake()
    {
        racingPath = GetComponent<RacingPath>();
        MeshRend = GetComponent<MeshRenderer>();
        // Sets the sorting layer and order explicitly so the road mesh has a fixed place among the
        // layered renderers.
        MeshRend.sortingLayerName = "Default";
        MeshRend.sortingOrder = 2;

    }

    /// <summary>
    /// Order matters: CreateStartPlace and CreateFinishPlace index curvePath, so UpdatePath must
    /// come first. The mesh itself is not built here; that waits for UpdateRoad or UpdateRoadAsync.
    /// </summary>
    void Start()
    {
        RoadCreator.ColliderPiecesUpdated = false;
        UpdatePath();
        CreateStartPlace();
        CreateFinishPlace();
        UpdateCheckpoints(RoadCheckpointDensity);
    }

    private void UpdatePath()
    {
        // Re-reads the path reference each time so a rebuild always uses the PathCreator's current
        // curve, then broadcasts its length in meters.
        this.curvePath = GetComponent<PathCreator>().path;
        Msg.Trigger("msg.on_track_length", this.curvePath.LengthMeters);
    }

    /// <summary>
    /// Runs only in Race mode with weapons enabled and outside the menu demo. It destroys existing
    /// zones and places new ones along a 1-unit sampling. Because CreateRoadMesh calls it, every
    /// mesh rebuild replaces the zones.
    /// </summary>
    private void CreateWeaponZones()
    {
        if (!GameRuntime.GetBool(Const.WEAPONS)
            || MenuDemoLogic.IsRunning) return;
        if (ConfigurationState.RaceModeType != RaceMode.RaceModeType.Race) return;

        foreach (var z in this.gameObject.GetComponentsInChildren<WeaponZone>())
        {
            GameObject.Destroy(z.gameObject);
        }

        Vector2[] points = this.curvePath.CalculateEvenlySpacedPoints(spacing, 1f);
        var intersections = this.curvePath.GetIntersectionPoints;
        int zoneSpacing = points.Length / 5;
        // Fewer than 55 samples give zoneSpacing 10 or less, and the track gets no zones at all.
        if (zoneSpacing <= 10) return;

        // Zones are placed at 1/5, 2/5 and 3/5 of the track, using fewer of them on shorter
        // tracks. Example: 600 points give zoneSpacing=120, so zones go at 120, 240 and 360.
        if (zoneSpacing > 100)
        {
            this.CreateWeaponZone(points, zoneSpacing, intersections);
            this.CreateWeaponZone(points, zoneSpacing * 2, intersections);
            this.CreateWeaponZone(points, zoneSpacing * 3, intersections);
        }
        else if (zoneSpacing > 50)
        {
            // Example: 300 samples give zoneSpacing 60, so zones go at samples 60 and 180.
            this.CreateWeaponZone(points, zoneSpacing, intersections);
            this.CreateWeaponZone(points, zoneSpacing * 3, intersections);
        }
        else
        {
            // Example: 200 samples give zoneSpacing 40, so a single zone goes at sample 80.
            this.CreateWeaponZone(points, zoneSpacing * 2, intersections);
        }
    }

    private void CreateStartPlace()
    {
        int index = 0;
        // Placed at curve point 0 with no rotation; UpdateStartFinish later moves and turns it to
        // match the sampled road.
        var pos = new Vector3(this.curvePath[index].x, this.curvePath[index].y, 0);
        this.StartPlace = GameObject.Instantiate(StartPlacePrefab, pos, Quaternion.identity);
        this.StartPlace.transform.SetParent(this.transform);
    }

    private void CreateFinishPlace()
    {
        int index = this.curvePath.NumPoints - 1;
        var pos = new Vector3(this.curvePath[index].x, this.curvePath[index].y, 0);
        // Finish uses the same prefab as the start, placed at the curve's last point and flagged
        // as not being the open-track start.
        this.FinishPlace = GameObject.Instantiate(StartPlacePrefab, pos, Quaternion.identity);
        this.FinishPlace.GetComponent<StartFinish>().IsStartForOpenTrack = false;
        this.FinishPlace.transform.SetParent(this.transform);
    }

    /// <summary>
    /// Coroutine that writes its verdict into outPassable[0], so the caller must pass an array of
    /// at least one element. It fails if the curvature score is below -100 or the path is invalid.
    /// Otherwise it builds a dense checkpoint set at density 0.5 (about 1 unit apart at width 8)
    /// and fails on the first pair that HasOverlapWith reports within 10. In Battle mode no
    /// checkpoints are made, so the result is true. The checkpoints it builds stay as children and
    /// replace TrackCheckpoint.Points.
    /// </summary>
    public IEnumerator IsPassable(bool[] outPassable)
    {
        // Check maximum curvature of track
        float[] scoreArr = new float[1];
        yield return this.curvePath.CurvatureScoreAsync(scoreArr);

        if (scoreArr[0] < -100f || !this.curvePath.IsValid)
        {
            outPassable[0] = false;
            yield break;
        }

        List<TrackCheckpoint> outCpoints = new List<TrackCheckpoint>();
        // Checkpoints are built through the async variant so the work can yield across frames
        // while FrameTimer reports the frame budget is spent.
        yield return this.CreateCheckpointsAsync(0.5f, outCpoints);
        var cPoints = outCpoints.ToArray();

        // Check if start is overlapping with any
        for (int i = 0; i < cPoints.Length; i++)
        {
            // Every ordered pair is compared, including a checkpoint with itself, so the cost
            // grows with the square of the checkpoint count.
            for (int j = 0; j < cPoints.Length; j++)
            {
                var c = cPoints[i];
                var e = cPoints[j];

                if (c.HasOverlapWith(e, 10))
                {
                    Debug.LogWarningFormat(c, "Not passable: Overlap one: {0}", c);
                    Debug.LogWarningFormat(e, "Overlap two: {0}", e);
                    Debug.LogFormat("Distance: {0}", c.DistanceTo(e));
                    outPassable[0] = false;
                    // Rebuilds the mesh and start/finish markers on failure, leaving checkpoints
                    // and collider pieces as they are.
                    this.DebugUpdateRoad();
                    yield break;
                }

                if (FrameTimer.HasToYield()) yield return null;
            }
        }

        outPassable[0] = true;
    }

    /// <summary>
    /// Coroutine twin of CreateCheckpoints: the same placement, but it yields whenever FrameTimer
    /// asks and returns its checkpoints by appending them to outPoints. It leaves outPoints empty
    /// in Battle mode or when fewer than 2 samples exist.
    /// </summary>
    private IEnumerator CreateCheckpointsAsync(float density, List<TrackCheckpoint> outPoints)
    {
        //For battle, the checkpoints aren't necessary, and they can be tricky to get right
        if (RaceMode.IsBattle) yield break;
        foreach (var m in this.GetComponentsInChildren<TrackCheckpoint>())
        {
            // Old checkpoints are destroyed with a delay, so they may still exist while the new
            // ones are placed.
            m.DestroyDelayed();
            if (FrameTimer.HasToYield()) yield return null;
        }

        List<Vector2> outCheckPointPoints = new List<Vector2>();
        // Spacing is density * RoadWidth / 4; for example, density 6 at width 8 gives 12 units
        // between checkpoints.
        yield return this.curvePath.CalculateEvenlySpacedPointsAsync((density * (RoadWidth / 4f)), outCheckPointPoints);

        var checkPointPoints = outCheckPointPoints.ToArray();

        int cpLen = checkPointPoints.Length;
        // Each checkpoint needs a neighbour on both sides to orient itself, so fewer than 2
        // samples abort. In that case the static checkpoint arrays are left unchanged.
        if (cpLen < 2)
        {
            Debug.LogWarningFormat("Track is most likely too short and too wide, cannot create proper checkpoints");
            yield break;
        }
        TrackCheckpoint[] cPoints = new TrackCheckpoint[cpLen];

        for (int i = 0; i < cpLen; i++)
        {
            Vector2 point = checkPointPoints[i];
            Vector2 nextPoint = checkPointPoints[(i + 1) % cpLen];

            int previousIndex = i - 1;
            if (previousIndex < 0) previousIndex = cpLen - 1;

            Vector2 previousPoint = checkPointPoints[previousIndex];

            if (!this.curvePath.IsClosed && i == 0)
            {
                // An open path has no real point before the first, so one is mirrored through it:
                // point (10,0) with next (12,0) gives previous (8,0).
                previousPoint = point * 2f - checkPointPoints[i + 1];
            }
            if (!this.curvePath.IsClosed && (i + 1) == cpLen)
            {
                nextPoint = point * 2f - checkPointPoints[i - 1];
            }

            TrackCheckpoint e = GameObject.Instantiate(this.CheckpointPrefab, this.transform);
            cPoints[i] = e;
            e.RepositionAt(point, previousPoint, nextPoint, i, cpLen);
            e.Resize(this.RoadWidth);
            e.Initialize(i);

            if (FrameTimer.HasToYield()) yield return null;
        }

        // Publishes the new set through TrackCheckpoint's statics, which other code reads as the
        // current checkpoint list.
        TrackCheckpoint.Count = cpLen;
        TrackCheckpoint.Points = cPoints;
        TrackCheckpoint.DistanceBetweenPoints = density;
        outPoints.AddRange(cPoints);
    }

    /// <summary>
    /// Destroys old checkpoints, samples the curve at density * RoadWidth / 4, and instantiates one
    /// checkpoint per sample. Each is oriented from its neighbours, which wrap around on loops,
    /// then sized to RoadWidth and numbered in order. It returns an empty array in Battle mode or
    /// when the track yields fewer than 2 samples.
    /// </summary>
    private TrackCheckpoint[] CreateCheckpoints(float density)
    {
        //For battle, the checkpoints aren't necessary, and they can be tricky to get right
        if (RaceMode.IsBattle) return new TrackCheckpoint[0];
        foreach (var m in this.GetComponentsInChildren<TrackCheckpoint>())
        {
            m.DestroyDelayed();
        }

        var checkPointPoints = this.curvePath.CalculateEvenlySpacedPoints((density * (RoadWidth / 4f)), spacing);

        int cpLen = checkPointPoints.Length;
        if (cpLen < 2)
        {
            Debug.LogWarningFormat("Track is most likely too short and too wide, cannot create proper checkpoints");
            return new TrackCheckpoint[0];
        }
        TrackCheckpoint[] cPoints = new TrackCheckpoint[cpLen];

        for (int i = 0; i < cpLen; i++)
        {
            Vector2 point = checkPointPoints[i];
            Vector2 nextPoint = checkPointPoints[(i + 1) % cpLen];

            int previousIndex = i - 1;
            if (previousIndex < 0) previousIndex = cpLen - 1;

            Vector2 previousPoint = checkPointPoints[previousIndex];

            // if the track is not closed (loop), the first and last point will be off. let's fix them
            if (!this.curvePath.IsClosed && i == 0)
            {
                previousPoint = point * 2f - checkPointPoints[i + 1];
            }
            if (!this.curvePath.IsClosed && (i + 1) == cpLen) // last one
            {
                // Mirrors the previous sample through the last point, so the final checkpoint
                // faces along the road's end instead of back toward the start.
                nextPoint = point * 2f - checkPointPoints[i - 1];
            }

            TrackCheckpoint e = GameObject.Instantiate(this.CheckpointPrefab, this.transform);
            cPoints[i] = e;
            e.RepositionAt(point, previousPoint, nextPoint, i, cpLen);
            e.Resize(this.RoadWidth);
            e.Initialize(i);

        }

        TrackCheckpoint.Count = cpLen;
        TrackCheckpoint.Points = cPoints;
        TrackCheckpoint.DistanceBetweenPoints = density;
        return cPoints;
    }

    /// <summary>
    /// Coroutine that rebuilds checkpoints, prunes overlapping ones and writes an overlap score to
    /// overlapContainer[0]. In a test build it returns before touching the container. Otherwise the
    /// container is zeroed first, so an early exit leaves 0. Scores of 1000 or more mark a track
    /// layout as unusable, while small counts come from tolerated overlaps.
    /// </summary>
    private IEnumerator UpdateCheckpointsAsync(float checkpointDensity, int[] overlapContainer)
    {
        if (GameRuntime.GetBool(Const.TESTBUILD))
        {
            yield break;
        }

        overlapContainer[0] = 0;
        // If the checkpoints won't be updated, the old ones will get destroyed, and new ones created instead, which means that every sensor's current checkpoint will be null.
        if (this.PreventUpdateOfCheckpoints) { yield break; }
        int overlaps = 0;

        List<TrackCheckpoint> outCpoints = new List<TrackCheckpoint>();
        yield return this.CreateCheckpointsAsync(checkpointDensity, outCpoints);

        var cPoints = outCpoints.ToArray();
        if (cPoints.Length == 0) { yield break; }

        // Check if start is overlapping with any
        if (this.curvePath.IsClosed)
        {
            var col = Physics.OverlapSphere(cPoints[0].transform.position, RoadWidth * 1.2f, LayerMask.GetMask("Checkpoint"));
            foreach (Collider c in col)
            {
                TrackCheckpoint cp = c.gameObject.GetComponent<TrackCheckpoint>();
                if (cp == null) { continue; }

                if (!this.curvePath.IsClosed && cp.Number > 2)
                {
                    overlaps += 1000;
                }
                if ((this.curvePath.IsClosed && cp.Number > 2) && (cp.Number < cPoints.Length - 2))
                {
                    overlaps += 1000;
                }
                if (FrameTimer.HasToYield()) yield return null;
            }
        }
        else
        {
            // On an open path the last checkpoint is probed instead. Any checkpoint numbered below
            // Length - 2 adds 1000; for example, with 50 checkpoints, numbers 0 to 47 count.
            var col = Physics.OverlapSphere(cPoints[cPoints.Length - 1].transform.position, RoadWidth * 1.2f, LayerMask.GetMask("Checkpoint"));
            foreach (Collider c in col)
            {
                TrackCheckpoint cp = c.gameObject.GetComponent<TrackCheckpoint>();
                if (cp == null) { continue; }

                if (cp.Number < cPoints.Length - 2)
                {
                    overlaps += 1000;
                }
                if (FrameTimer.HasToYield()) yield return null;
            }
        }

        // Check if any of the Colliders are overlapping; if they are, disable one of them
        int tooClose = 0;
        // Every ordered pair is visited, so each unordered overlap is scored twice.
        for (int i = 0; i < cPoints.Length; i++)
        {
            for (int j = 0; j < cPoints.Length; j++)
            {
                var c = cPoints[i];
                var e = cPoints[j];

                if (c.FixOverlapWith(e))
                {
                    // Any overlap involving the first checkpoint adds 1000 and skips the rest of
                    // the pair's handling; the j bound is always true, so the test reduces to i ==
                    // 0 or j == 0.
                    if (i == 0 && j <= cPoints.Length - 1 || (j == 0 && i <= cPoints.Length - 1))
                    {
                        overlaps += 1000;
                        continue;
                    }
                    overlaps += 1;
                    // The index gap here is not wrapped, so checkpoints on either side of a loop's
                    // seam count as far apart.
                    if (Mathf.Abs(i - j) > 0 && Mathf.Abs(i - j) < 20)
                    {
                        // Nearby check point overlapping, lots of trouble ahead make this a match breaker
                        overlaps += 100;
                    }
                    // Far-apart checkpoints that overlap, such as two road sections crossing, have
                    // the neighbours on both sides turned off through DisableIfPossible to open a
                    // gap. Disabled checkpoints are removed in the pass below.
                    if (Mathf.Abs(i - j) >= 20)
                    {
                        TrackCheckpoint cBefore = (i - 1) >= 0 ? cPoints[i - 1] : cPoints[cPoints.Length - 1];
                        TrackCheckpoint cAfter = cPoints[(i + 1) % cPoints.Length];
                        TrackCheckpoint eBefore = (j - 1) >= 0 ? cPoints[j - 1] : cPoints[cPoints.Length - 1];
                        TrackCheckpoint eAfter = cPoints[(j + 1) % cPoints.Length];

                        //We disable a couple extra Checkpoints here to create a larger gap
                        cBefore.DisableIfPossible(true);
                        cAfter.DisableIfPossible(true);
                        eBefore.DisableIfPossible(true);
                        eAfter.DisableIfPossible(true);
                    }
                }

                // Check Distance; if distance is smaller than required checkpoint density, overlaps
                if (Vector2.Distance(c.transform.position, e.transform.position) < (checkpointDensity * spacing))
                {
                    // Min offset between the 2, however it also may need to offset between first-last
                    int mi = Mathf.Min(i, j);
                    int ma = Mathf.Max(i, j);
                    int offset = ma - mi;
                    if (offset > cPoints.Length / 2)
                    {
                        // Wrap around offset instead
                        offset = (mi + cPoints.Length - 1) - ma;
                    }
                    if (offset > 3)
                    {
                        tooClose++;
                    }
                }

                if (FrameTimer.HasToYield()) yield return null;
            }
        }

        // Keeps only checkpoints whose collider is still enabled, renumbers them without gaps,
        // destroys the rest and republishes the statics. DistanceBetweenPoints keeps the density
        // value set when they were created.
        int cpCount = 0;
        List<TrackCheckpoint> nonOverlapping = new List<TrackCheckpoint>();
        foreach (var m in cPoints)
        {
            if (m.Col.enabled)
            {
                m.Initialize(cpCount++);
                nonOverlapping.Add(m);
            }
            else
            {
                m.DestroyDelayed();
            }

            if (FrameTimer.HasToYield()) yield return null;
        }
        TrackCheckpoint.Points = nonOverlapping.ToArray();
        TrackCheckpoint.Count = nonOverlapping.Count;
        // Only more than 8 too-close hits add the 1000 penalty; because pairs are visited twice,
        // this means about five distinct pairs.
        if (tooClose > 8)
        {
            overlaps += 1000;
        }
        overlapContainer[0] = overlaps;
    }

    /// <summary>
    /// Synchronous version of the checkpoint rebuild and scoring, returning the score instead of
    /// writing it to a container. Unlike the coroutine, it always probes the start sphere and also
    /// probes the end sphere on open paths. Its too-close threshold is the actual checkpoint
    /// spacing, density * spacing * RoadWidth / 4. It returns 0 when updates are prevented or no
    /// checkpoints could be made.
    /// </summary>
    private int UpdateCheckpoints(float checkpointDensity)
    {
        if (this.PreventUpdateOfCheckpoints) { return 0; }
        int overlaps = 0;
        var cPoints = this.CreateCheckpoints(checkpointDensity);
        if (cPoints.Length == 0) { return 0; }

        // Check if start is overlapping with any
        var col = Physics.OverlapSphere(cPoints[0].transform.position, RoadWidth * 1.2f, LayerMask.GetMask("Checkpoint"));
        foreach (Collider c in col)
        {
            TrackCheckpoint cp = c.gameObject.GetComponent<TrackCheckpoint>();
            if (cp == null) { continue; }

            // On an open path, anything numbered above 2 inside the start sphere is another part
            // of the road and adds 1000.
            if (!this.curvePath.IsClosed && cp.Number > 2)
            {
                Debug.Log("Start point colliding with track point: " + cp.Number + " not allowing this." + cPoints.Length, this.gameObject);
                overlaps += 1000;
            }
            if ((this.curvePath.IsClosed && cp.Number > 2) && (cp.Number < cPoints.Length - 2))
            {
                Debug.Log("Start point colliding with track point: " + cp.Number + " not allowing this." + cPoints.Length, this.gameObject);
                overlaps += 1000;
            }
        }
        if (!this.curvePath.IsClosed)
        {
            col = Physics.OverlapSphere(cPoints[cPoints.Length - 1].transform.position, RoadWidth * 1.2f, LayerMask.GetMask("Checkpoint"));
            foreach (Collider c in col)
            {
                TrackCheckpoint cp = c.gameObject.GetComponent<TrackCheckpoint>();
                if (cp == null) { continue; }

                if (cp.Number < cPoints.Length - 2)
                {
                    overlaps += 1000;
                }
            }
        }

        // Check if any of the Colliders are overlapping; if they are, disable one of them
        int tooClose = 0;
        for (int i = 0; i < cPoints.Length; i++)
        {
            for (int j = 0; j < cPoints.Length; j++)
            {
                var c = cPoints[i];
                var e = cPoints[j];

                if (c.FixOverlapWith(e))
                {
                    if (i == 0 && j <= cPoints.Length - 1 || (j == 0 && i <= cPoints.Length - 1))
                    {
                        overlaps += 1000;
                        continue;
                    }
                    overlaps++;
                    if (Mathf.Abs(i - j) > 0 && Mathf.Abs(i - j) < 20)
                    {
                        // Nearby check point overlapping, lots of trouble ahead make this a match breaker
                        overlaps += 100;
                    }
                    if (Mathf.Abs(i - j) >= 20)
                    {
                        TrackCheckpoint cBefore = (i - 1) >= 0 ? cPoints[i - 1] : cPoints[cPoints.Length - 1];
                        TrackCheckpoint cAfter = cPoints[(i + 1) % cPoints.Length];
                        TrackCheckpoint eBefore = (j - 1) >= 0 ? cPoints[j - 1] : cPoints[cPoints.Length - 1];
                        TrackCheckpoint eAfter = cPoints[(j + 1) % cPoints.Length];

                        //We disable a couple extra Checkpoints here to create a larger gap
                        cBefore.DisableIfPossible(true);
                        cAfter.DisableIfPossible(true);
                        eBefore.DisableIfPossible(true);
                        eAfter.DisableIfPossible(true);
                    }
                }

                // Check Distance; if distance is smaller than required checkpoint density, overlaps
                if (Vector2.Distance(c.transform.position, e.transform.position) < (checkpointDensity * spacing * .25f * RoadWidth))
                {
                    // Min offset between the 2, however it also may need to offset between first-last
                    int mi = Mathf.Min(i, j);
                    int ma = Mathf.Max(i, j);
                    int offset = ma - mi;
                    if (offset > cPoints.Length / 2)
                    {
                        // Wrap around offset instead
                        offset = (mi + cPoints.Length - 1) - ma;
                    }
                    if (offset > 3)
                    {
                        tooClose++;
                    }
                }
            }
        }
        int cpCount = 0;
        List<TrackCheckpoint> nonOverlapping = new List<TrackCheckpoint>();
        foreach (var m in cPoints)
        {
            if (m.Col.enabled)
            {
                m.Initialize(cpCount++);
                nonOverlapping.Add(m);
            }
            else
            {
                m.DestroyDelayed();
            }
        }
        TrackCheckpoint.Points = nonOverlapping.ToArray();
        TrackCheckpoint.Count = nonOverlapping.Count;
        if (tooClose > 8)
        {
            Debug.Log("Too close: " + tooClose + " Overlaps: " + overlaps, this.gameObject);
            overlaps += 1000;
        }
        return overlaps;
    }

    /// <summary>
    /// Coroutine that replaces the collider pieces. It clears ColliderPiecesUpdated, destroys the
    /// old pieces while yielding as the frame budget requires, samples the curve every RoadWidth /
    /// 2 units and builds the new chain. In a test build it exits before changing the flag.
    /// </summary>
    private IEnumerator UpdateColliderPiecesAsync()
    {
        if (GameRuntime.GetBool(Const.TESTBUILD))
        {
            yield break;
        }

        RoadCreator.ColliderPiecesUpdated = false;
        foreach (var m in this.GetComponentsInChildren<TrackColliderPiece>())
        {
            GameObject.Destroy(m.gameObject);
            if (FrameTimer.HasToYield()) yield return null;
        }

        var pointList = new List<Vector2>();
        yield return this.curvePath.CalculateEvenlySpacedPointsAsync(RoadWidth / 2f, pointList);
        var points = pointList.ToArray();

        CreateColliderPieces(points);
    }

    /// <summary>
    /// Builds one piece per sample, each facing the next sample and sized to RoadWidth. Previous
    /// and Next links form a chain, and on a closed path first and last are joined into a ring. The
    /// flag is raised only after the whole chain is built.
    /// </summary>
    private void CreateColliderPieces(Vector2[] tcpoints)
    {

        int numEdges = tcpoints.Length;
        TrackColliderPiece previous = null;
        TrackColliderPiece first = null;
        TrackColliderPiece last = null;
        // Matches the RoadWidth / 2 sampling used by both callers, so each piece knows the gap to
        // its successor.
        float distanceToNext = RoadWidth / 2f;
        for (int i = 0; i < numEdges; i++)
        {
            Vector2 point = tcpoints[i];
            Vector2 nextPoint = tcpoints[(i + 1) % numEdges];

            if (!this.curvePath.IsClosed && (i + 1) == numEdges)
            {
                // The last piece of an open path has no successor, so its direction is
                // extrapolated by mirroring the previous sample through it.
                nextPoint = point * 2f - tcpoints[i - 1];
            }

            TrackColliderPiece p = GameObject.Instantiate(this.TrackColliderPiecePrefab, this.transform);
            p.DistanceToNext = distanceToNext;
            p.Previous = previous;
            if (previous != null)
            {
                previous.Next = p;
            }
            previous = p;
            if (i == 0)
            {
                first = p;
            }
            if (i == numEdges - 1)
            {
                last = p;
            }

            p.Initialize(i);
            p.RepositionAt(point, nextPoint);
            p.Resize(this.RoadWidth);
        }
        if (this.CurvePath.IsClosed)
        {
            first.Previous = last;
            last.Next = first;
        }

        RoadCreator.ColliderPiecesUpdated = true;
    }

    private void UpdateColliderPieces()
    {
        RoadCreator.ColliderPiecesUpdated = false;
        foreach (var m in this.GetComponentsInChildren<TrackColliderPiece>())
        {
            // Destroy takes effect at the end of the frame, so the old pieces still exist while
            // the new ones are instantiated.
            GameObject.Destroy(m.gameObject);
        }

        var points = this.curvePath.CalculateEvenlySpacedPoints(RoadWidth / 2f, 1f);

        this.CreateColliderPieces(points);
    }

    /// <summary>
    /// Places one weapon zone at sample index, rotated to face the next sample and sized to
    /// RoadWidth. If the point lies within 10 units of any path intersection, the zone jumps ahead
    /// by 20% of the samples, only once; for example, with 600 samples, index 120 becomes 240.
    /// </summary>
    private void CreateWeaponZone(Vector2[] points, int index, List<Vector2> intersections)
    {
        
        var point = points[index];
        foreach (var int_point in intersections)
        {
            // update point placement to a greater distance on intersection, as the x2 hud indicator will go off screen otherwise
            if (Vector2.Distance(point, int_point) < 10f)
            {
                index += Mathf.RoundToInt(points.Length * 0.2f);
                point = points[index];
                break;
            }
        }

        var nextPoint = points[index + 1] - point;

        // Atan2(x, y) measures the heading from +Y toward +X, and turning by it about -Z aims the
        // prefab's up axis along the road. For example, heading (1,0) gives 90°, which turns up to
        // point along +X.
        var w = GameObject.Instantiate(this.WeaponZonePrefab, 
                              point, 
                              Quaternion.AngleAxis(Mathf.Atan2(nextPoint.x, nextPoint.y) * Mathf.Rad2Deg, -Vector3.forward),
                              this.transform);
        w.Resize(this.RoadWidth);
    }

    /// <summary>
    /// Moves, turns and sizes the start marker and, on open paths, the finish marker from the
    /// sampled points; points needs at least 2 entries. On a loop the finish is hidden and the
    /// start's collider grows to cover the crossing. Open paths with more than 100 samples put the
    /// start at sample 20 and the finish at Length - 20, keeping both off the exact ends.
    /// </summary>
    private void UpdateStartFinish(Vector2[] points)
    {

        bool isFinished = !this.curvePath.IsClosed;
        int len = points.Length;
        int index = 0;

        if (isFinished && len > 100)
        {
            index = 20;
        }

        // Start
        var point = points[index];
        StartPlace.transform.position = point;
        StartPlace.GetComponentInChildren<SpriteRenderer>().size = new Vector2(RoadWidth, 2f);
        // The box collider is 2 units wider than the road, for example 10 wide at width 8, so it
        // spans the full drivable surface.
        StartPlace.GetComponentInChildren<BoxCollider>().size = new Vector3(RoadWidth + 2, 2, 20f);
        Vector2 startNext = points[index + 1] - points[index];
        float startRot = Mathf.Atan2(startNext.x, startNext.y) * Mathf.Rad2Deg;
        StartPlace.transform.rotation = Quaternion.AngleAxis(startRot, -Vector3.forward);
        StartPlace.GetComponent<StartFinish>().IsStartForOpenTrack = !this.curvePath.IsClosed;
        StartPlace.GetComponent<StartFinish>().AdjustSprite();

        // finish
        if (!isFinished)
        {
            this.FinishPlace.SetActive(false);
            // On a loop the start also serves as the finish, so its trigger becomes RoadWidth + 6
            // wide and 10 deep, offset 4.5 along its up axis.
            StartPlace.GetComponentInChildren<BoxCollider>().size = new Vector3(RoadWidth + 6, 10, 20f);
            StartPlace.GetComponentInChildren<BoxCollider>().center = new Vector3(0, 4.5f, 0);
            return;
        }

        this.FinishPlace.SetActive(true);
        if (len > 100)
        {
            int finishIndex = len - 20;
            Vector2 finishPlace = points[finishIndex];
            this.FinishPlace.transform.position = finishPlace;
            Vector2 newNext = points[finishIndex + 1] - points[finishIndex];
            float finishRot = Mathf.Atan2(newNext.x, newNext.y) * Mathf.Rad2Deg;
            this.FinishPlace.transform.rotation = Quaternion.AngleAxis(finishRot, -Vector3.forward);
        }
        else
        {
            // Short open paths place the finish on the curve's last point but take its heading
            // from the last two samples.
            int finishIndex = this.curvePath.NumPoints - 1;
            Vector2 finishPlace = this.curvePath[finishIndex];
            this.FinishPlace.transform.position = finishPlace;
            Vector2 newNext = points[points.Length - 1] - points[points.Length - 2];
            float finishRot = Mathf.Atan2(newNext.x, newNext.y) * Mathf.Rad2Deg;
            this.FinishPlace.transform.rotation = Quaternion.AngleAxis(finishRot, -Vector3.forward);
        }

        this.FinishPlace.GetComponentInChildren<SpriteRenderer>().size = new Vector2(RoadWidth, 2f);
        this.FinishPlace.GetComponentInChildren<BoxCollider>().size = new Vector3(RoadWidth + 2, 2, 20f);
        this.FinishPlace.GetComponent<StartFinish>().IsFinishForOpenTrack = true;
        this.FinishPlace.GetComponent<StartFinish>().AdjustSprite();
        // This second size assignment replaces the one a few lines above, so the finish ends up
        // with the same enlarged, offset trigger as a loop's start.
        this.FinishPlace.GetComponentInChildren<BoxCollider>().size = new Vector3(RoadWidth + 6, 10, 20f);
        this.FinishPlace.GetComponentInChildren<BoxCollider>().center = new Vector3(0, 4.5f, 0);
    }

    /// <summary>
    /// Puts the start marker at point and turns its up axis toward point2; the 2D difference
    /// becomes a 3D vector with z of 0.
    /// </summary>
    public void RepositionStartPlace(Vector2 point, Vector2 point2)
    {
        this.StartPlace.transform.position = point;

        this.StartPlace.transform.rotation = Quaternion.FromToRotation(Vector3.up, point2 - point);
    }

    /// <summary>
    /// Updates the road with the default checkpoint density
    /// </summary>
    public void UpdateRoad()
    {
        // Updates the path's expected width and clears the collider flag before the rebuild; the
        // overlap count it produces is discarded. This is the handler for msg.on_ed_track_update.
        curvePath.ExpectedWidth = RoadWidth;
        ColliderPiecesUpdated = false;
        UpdateRoadWithDensity(RoadCheckpointDensity);
    }

    /// <summary>
    /// Coroutine entry for generation: it sets the expected width, clears the collider flag,
    /// reports progress and runs the full rebuild with the mode's checkpoint density. The overlap
    /// score is written into a fresh array that is not kept.
    /// </summary>
    public IEnumerator UpdateRoadAsync(GameObject context)
    {
        this.curvePath.ExpectedWidth = RoadWidth;
        RoadCreator.ColliderPiecesUpdated = false;
        Msg.Trigger("msg.on_campaign_gen_detail", "Analyzing Road Curvature");

        yield return this.UpdateRoadWithDensityAsync(RoadCheckpointDensity, new int[1], context);
    }

    /// <summary>
    /// Full rebuild across frames, in this order: refresh the path, pin the transform, sample at 1
    /// unit, and build the mesh, which also refills the racing path and weapon zones. It then sets
    /// the texture scale, moves start/finish, rebuilds and scores checkpoints into
    /// overlapsContainer, and rebuilds collider pieces. The start and finish objects from Start
    /// must already exist.
    /// </summary>
    public IEnumerator UpdateRoadWithDensityAsync(float checkpointDensity, int[] overlapsContainer, GameObject context)
    {
        this.UpdatePath();

        // The mesh, checkpoints and pieces are built in local space from curve coordinates, so the
        // road must sit unscaled at its parent's origin to line up with the path.
        if (this.transform.localPosition != Vector3.zero || this.transform.localScale != Vector3.one)
        {
            this.transform.localPosition = Vector3.zero;
            this.transform.localScale = Vector3.one;
        }

        var path = this.curvePath;

        List<Vector2> outPoints = new List<Vector2>();
        Msg.Trigger("msg.on_campaign_gen_detail", "Calculating Racing Lines");

        yield return path.CalculateEvenlySpacedPointsAsync(spacing, outPoints);

        var points = outPoints.ToArray();

        GetComponent<MeshFilter>().mesh = CreateRoadMesh(points, path.IsClosed);

        Texture mainTex = MeshRend.sharedMaterial.mainTexture;

        float textureRepeat = (tiling * points.Length * spacing) * repeatConst; //result is equal to a number of textures wide
        // This writes to sharedMaterial, so every renderer using the same material sees the new
        // scale.
        this.MeshRend.sharedMaterial.mainTextureScale = new Vector2(1f, textureRepeat * (4f / RoadWidth));

        UpdateStartFinish(points);
        float densityAdjust = 1f;
        Msg.Trigger("msg.on_campaign_gen_detail", "Arming Track Checkpoint Sensors");

        yield return UpdateCheckpointsAsync(checkpointDensity * densityAdjust, overlapsContainer);
        Msg.Trigger("msg.on_campaign_gen_detail", "Placing Booby Traps");
        yield return UpdateColliderPiecesAsync();
    }

    /// <summary>
    /// Lightweight rebuild of the mesh, texture scale and start/finish only; checkpoints and
    /// collider pieces are left untouched.
    /// </summary>
    public void DebugUpdateRoad()
    {
        UpdatePath();

        var path = this.curvePath;
        
        Vector2[] points = path.CalculateEvenlySpacedPoints(spacing, 1f);
        GetComponent<MeshFilter>().mesh = CreateRoadMesh(points, path.IsClosed);

        Texture mainTex = MeshRend.sharedMaterial.mainTexture;

        float textureRepeat = (tiling * points.Length * spacing) * repeatConst; //result is equal to a number of textures wide
        this.MeshRend.sharedMaterial.mainTextureScale = new Vector2(1f, textureRepeat * (4f / RoadWidth));

        UpdateStartFinish(points);
    }

    /// <summary>
    /// Synchronous rebuild of the mesh, texture scale, start/finish and collider pieces;
    /// checkpoints are not rebuilt here, and the return value is 0 on every path. During a
    /// quick-drag edit it stops before the collider pieces, so ColliderPiecesUpdated stays false
    /// until a later full update.
    /// </summary>
    public int UpdateRoadWithDensity(float checkpointDensity)
    {
        UpdatePath();

        if (this.transform.localPosition != Vector3.zero || this.transform.localScale != Vector3.one)
        {
            Debug.Log("Don't move the road!");
            this.transform.localPosition = Vector3.zero;
            this.transform.localScale = Vector3.one;
        }

        var path = this.curvePath;

        Vector2[] points = path.CalculateEvenlySpacedPoints(spacing, 1f);
        GetComponent<MeshFilter>().mesh = CreateRoadMesh(points, path.IsClosed);

        // The mesh has already been assigned at this point; the check guards only the texture
        // scaling and start/finish placement, which need the renderer and its material.
        if (MeshRend == null || MeshRend.sharedMaterial == null)
        {
            Debug.LogError("Trying to update road with density too early! Skipping");
            return 0;
        }

        Texture mainTex = MeshRend.sharedMaterial.mainTexture;

        float textureRepeat = (tiling * points.Length * spacing) * repeatConst; //result is equal to a number of textures wide
        this.MeshRend.sharedMaterial.mainTextureScale = new Vector2(1f, textureRepeat * (4f / RoadWidth));

        UpdateStartFinish(points);
        if (GameRuntime.GetBool(Const.EDITOR_QUICK_DRAG, false) && ControlHandle.IsDragging)
        {
            return 0;
        }

        int overlaps = 0;
        UpdateColliderPieces();
        return overlaps;
    }

    /// <summary>
    /// Builds a strip mesh with a left and right vertex at each sample, offset by half the local
    /// width along the normal of the averaged tangent. Triangle count is 2 * (n - 1), plus 2 for a
    /// loop's closing quad; for example, 100 samples give 594 indices open or 600 closed. It also
    /// refills the racing path and triggers weapon zone placement.
    /// </summary>
    private Mesh CreateRoadMesh(Vector2[] points, bool isClosed)
    {
        racingPath.Clear();

        int numPoints = points.Length;
        Vector3[] verts = new Vector3[numPoints * 2];
        Vector2[] uvs = new Vector2[verts.Length];
        int[] tris = new int[(2 * (numPoints - 1) + ((isClosed) ? 2 : 0)) * 3];

        int vertIndex = 0;
        int triIndex = 0;

        for (int i = 0; i < numPoints; i++)
        {
            Vector2 forward = Vector2.zero;
            // The tangent sums the incoming and outgoing segments; the ends of an open path use
            // only their single segment.
            if (i < numPoints - 1 || isClosed)
            {
                forward += points[(i + 1) % numPoints] - points[i];
            }
            if (i > 0 || isClosed)
            {
                forward += points[i] - points[(i - 1 + numPoints) % numPoints];
            }

            forward.Normalize();
            // Rotates forward 90° counter-clockwise, so for forward (0,1), left is (-1,0).
            Vector2 left = new Vector2(-forward.y, forward.x);

            float currentRoadWidth = this.RoadWidth;
            currentRoadWidth *= this.WidthCurve.Evaluate((float)i / numPoints);

            verts[vertIndex] = points[i] + left * currentRoadWidth * .5f;
            verts[vertIndex + 1] = points[i] - left * currentRoadWidth * .5f;

            // On a loop the last cross-section reuses the first pair's positions so the two ends
            // meet without a seam.
            if (isClosed && i == numPoints - 1)
            {
                verts[vertIndex] = verts[0];
                verts[vertIndex + 1] = verts[1];
            }

            if (i > 0 && i < numPoints && (i % racingPathDensity) == 0)
            {
                // Each node holds 5 lanes spread across the middle 70% of the road: at width 8 the
                // ends sit 2.8 units either side of centre, and the lanes fall at sixths of that
                // 5.6-unit span.
                Vector2[] racingPoints = new Vector2[5];

                Vector2 rp = points[i] + (left * currentRoadWidth * .35f);
                Vector2 lp = points[i] - (left * currentRoadWidth * .35f);

                for (int np = 1; np < 6; np++)
                {
                    racingPoints[np - 1] = Vector2.Lerp(rp, lp, (float)np / 6f);
                }

                var node = new RacingPath.Node
                {
                    Points = racingPoints,
                    Num = i
                };

                racingPath.Nodes.Add(node);

            }

            // V runs from 0 at the first sample to 1 at the last, and the material's V scale then
            // repeats the texture along the road.
            float percent = Mathf.Lerp(0, 1f, (float)i / (points.Length - 1));
            uvs[vertIndex] = new Vector2(0f, percent);
            uvs[vertIndex + 1] = new Vector2(1f, percent);

            if (i < numPoints - 1 || isClosed)
            {
                tris[triIndex] = vertIndex;
                // The modulo makes a loop's final quad use vertices 0 and 1; an open path skips
                // the quad for its last sample.
                tris[triIndex + 1] = (vertIndex + 2) % verts.Length;
                tris[triIndex + 2] = vertIndex + 1;

                tris[triIndex + 3] = vertIndex + 1;
                tris[triIndex + 4] = (vertIndex + 2) % verts.Length;
                tris[triIndex + 5] = (vertIndex + 3) % verts.Length;
            }

            vertIndex += 2;
            triIndex += 6;
        }

        float curZ = 0;
        for (int i = 0; i < verts.Length; i++)
        {
            // Each vertex gets a z 0.00001 lower than the one before, so 200 vertices end at
            // -0.002 and no two vertices share an exact depth.
            curZ -= 1e-05f;
            verts[i] = new Vector3(verts[i].x, verts[i].y, curZ);
        }

        var mesh = new Mesh
        {
            vertices = verts,
            triangles = tris,
            uv = uvs
        };

        this.CreateWeaponZones();

        mesh.RecalculateNormals();
        mesh.Optimize();
        mesh.OptimizeIndexBuffers();
        mesh.OptimizeReorderVertexBuffer();
        return mesh;
    }


    /// <summary>
    /// Handles only EditorAction messages. Width steps by 0.5 and is clamped to 6 to 16; for
    /// example, 15.8 becomes 16. The follow-up track update reaches UpdateRoad through this
    /// component's own subscription.
    /// </summary>
    private void OnEditorAction(MsgObject mso)
    {
        if (mso.ObjectType != "EditorAction")
        {
            return;
        }

        EditorAction ea = (EditorAction)mso;

        if (ea.ActionName == "WiderTrackPath")
        {
            this.RoadWidth += 0.5f;
            this.RoadWidth = Mathf.Clamp(this.RoadWidth, 6f, 16f);
            Msg.Trigger("msg.on_ed_track_update");
            Msg.Trigger("msg.on_ed_save_state");
        }
        if (ea.ActionName == "NarrowerTrackPath")
        {
            this.RoadWidth -= 0.5f;
            this.RoadWidth = Mathf.Clamp(this.RoadWidth, 6f, 16f);
            Msg.Trigger("msg.on_ed_track_update");
            Msg.Trigger("msg.on_ed_save_state");
        }
    }

    /// <summary>
    /// Runs for both entering and leaving play mode. Unless the skip flag is set, it rebuilds
    /// checkpoints and collider pieces, which the editor's quick rebuilds may have left stale; the
    /// overlap score is ignored.
    /// </summary>
    private void OnPlayMode(bool isPlayMode)
    {
        if (!GameRuntime.GetBool(Const.EDITOR_SKIP_PLAY_REBUILD, false))
        {
            ColliderPiecesUpdated = false;
            this.UpdateCheckpoints(RoadCheckpointDensity);
            this.UpdateColliderPieces();
        }
    }

    /// <summary>
    /// Subscriptions use the same method groups that OnDisable removes, so each enable is paired
    /// with one disable.
    /// </summary>
    void OnEnable()
    {
        Msg.Subscribe("msg.on_ed_track_update", this.UpdateRoad);
        Msg.Subscribe<MsgObject>("msg.on_ed_action", this.OnEditorAction);
        Msg.SubscribeBool("msg.on_play_mode", this.OnPlayMode);
    }

    void OnDisable()
    {
        // Stopping coroutines can cut an async rebuild short, leaving ColliderPiecesUpdated false
        // and the checkpoint set partly built.
        CancelInvoke();
        StopAllCoroutines();
        Msg.Unsubscribe("msg.on_ed_track_update", this.UpdateRoad);
        Msg.Unsubscribe<MsgObject>("msg.on_ed_action", this.OnEditorAction);
        Msg.UnsubscribeBool("msg.on_play_mode", this.OnPlayMode);
    }
}
