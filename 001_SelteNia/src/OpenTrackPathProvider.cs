/*
 * Builds a random track path as a coroutine, working through pathCreator and genParams.
 * GeneratePath first tunes parameters for the attempt number, then RandomPathPoints lays out four
 * seed points from a start corner to an end corner and splits segments that are too long. It then
 * rescales, pushes close points apart, drops near-duplicates, rotates and randomizes the curve.
 * Risky changes are wrapped in path.Save() before and path.Load() when validation fails, so that
 * pairing must stay around each mutation. FrameTimer.HasToYield checks spread the heavy loops over
 * several frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class OpenTrackPathProvider : TrackPathProvider {
    /// <summary>
    /// Tuning state set by AdjustParamsFor; later attempts only shrink these from whatever the
    /// previous attempt left.
    /// </summary>
    private int trackBumps;
    private int trackCurves;
    private int numPoints;

    public override string Name => "Open";

    /// <summary>
    /// Adds a new instance to TrackPathProvider's provider registry.
    /// </summary>
    public static void Register() {
        TrackPathProvider.RegisterProvider(new OpenTrackPathProvider());
    }

    /// <summary>
    /// Yielding the nested IEnumerator lets the caller's coroutine run RandomPathPoints to
    /// completion before GeneratePath finishes.
    /// </summary>
    public override IEnumerator GeneratePath(int attempt, int seed = 0) {
        this.AdjustParamsFor(attempt);
        yield return this.RandomPathPoints();
    }

    
    private float minAngle = 20f;
    private float maxAngle = 30f;
    /// <summary>
    /// Attempt 0 picks fresh values: int Random.Range has an exclusive max, so bumps and curves are
    /// 1 to 3, and the angles reset to 20 and 60. Each later attempt applies independent coin flips
    /// that can only lower bumps and curves (not below 0) and numPoints (not below 6), e.g.
    /// numPoints 8 may become 7. minAngle grows by 5 only once above 30, and maxAngle shrinks by 15
    /// only once above 90.
    /// </summary>
    private void AdjustParamsFor(int attempt) {
        if (attempt == 0) {
            trackBumps = UnityEngine.Random.Range(1, 4);
            trackCurves = UnityEngine.Random.Range(1, 4);
            numPoints = genParams.NumInitPoints;
            minAngle = 20f;
            maxAngle = 60f;
        } else {
            if (UnityEngine.Random.value > 0.5f)
                trackBumps = UnityEngine.Mathf.Max(0, --trackBumps);
            if (UnityEngine.Random.value > 0.5f)
                trackCurves = UnityEngine.Mathf.Max(0, --trackCurves);
            if (UnityEngine.Random.value > 0.5f && minAngle > 30f)
                minAngle += 5f;
            if (UnityEngine.Random.value > 0.5f && maxAngle > 90f)
                maxAngle -= 15f;
            if (UnityEngine.Random.value > 0.5f && trackBumps > 0)
                --trackBumps;
            if (UnityEngine.Random.value > 0.5f && trackCurves > 0)
                --trackCurves;
            if (UnityEngine.Random.value > 0.5f)
                numPoints = UnityEngine.Mathf.Max(6, --numPoints);
        }
    }

    /// <summary>
    /// Returns four points: start, one point at radius 300 to 499 and one at radius 100 to 199 in
    /// random directions around the origin, then end, all scaled by islandScale.
    /// insideUnitCircle.normalized turns a random point in the circle into a unit direction.
    /// </summary>
    private List<Vector2> CreateInitialPoints() {
        var out_points = new List<Vector2>();
        var num = Random.Range(genParams.IslandsMin, genParams.IslandsMax + 1);
        var points = new List<Vector2>();

        var start = startPoint;
        var end = endPoint;

        var list = new List<Vector2>();
        list.Add(start);
        list.Add(UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(300, 500) * islandScale);
        list.Add(UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(100, 200) * islandScale);
        list.Add(end);
        return list;
    }

    /// <summary>
    /// Each read of these properties rolls new random coordinates, so CreateInitialPoints reads
    /// each once into a local; startPoint's x and y run from -700 up to but not including -300.
    /// </summary>
    private Vector2 startPoint => new Vector2(UnityEngine.Random.Range(-700, -300), UnityEngine.Random.Range(-700, -300)) * islandScale;
    private Vector2 endPoint => new Vector2(UnityEngine.Random.Range(700, 300), UnityEngine.Random.Range(700, 300)) * islandScale;
    
    private float islandScale => genParams.IslandScale;

    /// <summary>
    /// Later stages work on the control point list and hand it back to RecreatePathPoints after
    /// each step, so the path reflects every stage.
    /// </summary>
    private IEnumerator RandomPathPoints() {
        List<Vector2> points = CreateInitialPoints();
        // Save right after the first rebuild keeps the seed layout as the fallback state.
        yield return RecreatePathPoints(points, "Initial points");
        pathCreator.path.Save();

        // The threshold is squared to match QuickSqrMagnitude, e.g. a max distance of 100 gives
        // 10000.
        float sqrDistBetweenPoints = genParams.MaxDistanceBetweenTrackPoints * genParams.MaxDistanceBetweenTrackPoints;

        // Create additional points in between points if necessary
        for (int i = 0; i < UnityEngine.Random.Range(10, 30); i++) {
            // A random segment is checked on each pass; the loop bound re-rolls Range(10, 30) on
            // every test.
            int segmentIndex = UnityEngine.Random.Range(0, pathCreator.path.NumSegments);
            Vector2 fromPoint = pathCreator.path.ControlPoint(segmentIndex);
            Vector2 toPoint = pathCreator.path.ControlPoint(segmentIndex + 1);
            if (Vectors.QuickSqrMagnitude(fromPoint, toPoint) > sqrDistBetweenPoints) {
                // About one long segment in ten is split at a far point in the (+x, -y) or (-x,
                // +y) region scaled by islandScale. The rest split near their midpoint, pushed 20
                // to 49 units in a random direction.
                if (UnityEngine.Random.value > 0.9f) {
                    if (UnityEngine.Random.value > 0.5f) {
                        Vector2 splitPoint = new Vector2(Random.Range(300, 700), Random.Range(-300, -700)) * islandScale;
                        pathCreator.path.SplitSegment(splitPoint, segmentIndex);
                    }
                    else {
                        Vector2 splitPoint = new Vector2(Random.Range(-300, -700), Random.Range(300, 700)) * islandScale;
                        pathCreator.path.SplitSegment(splitPoint, segmentIndex);
                    }
                }
                else {
                    var fromTo = (toPoint + fromPoint) * 0.5f;
                    Vector2 splitPoint2 = fromTo + UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(20, 50);
                    pathCreator.path.SplitSegment(splitPoint2, segmentIndex);
                }
                if (FrameTimer.HasToYield()) { yield return null; }
            }
            // Yields when the frame budget is used up, keeping generation from stalling a single
            // frame.
            if (FrameTimer.HasToYield()) {
                yield return null;
            }
        }

        // Second pass with a doubled threshold: max distance 100 gives 200, squared to 40000. Each
        // round splits the first too-long segment found from lastSeg on, offset 50 to 99 units
        // from its midpoint, then rescans from after it, capped at 500 rounds.
        bool hasTooLongSegments = true;
        int iter = 0;
        int lastSeg = 0;
        sqrDistBetweenPoints = genParams.MaxDistanceBetweenTrackPoints * 2.0f;
        sqrDistBetweenPoints *= sqrDistBetweenPoints;
        while (hasTooLongSegments && iter++ < 500) {
            hasTooLongSegments = false;
            for (int i = lastSeg; i < pathCreator.path.NumSegments - 1; i++) {
                Vector2 fromPoint = pathCreator.path.ControlPoint(i);
                Vector2 toPoint = pathCreator.path.ControlPoint(i + 1);
                if (Vectors.QuickSqrMagnitude(fromPoint, toPoint) > sqrDistBetweenPoints) {
                    lastSeg = i + 1;
                    // Saving before each split lets Load undo a split that fails IsValidFast;
                    // lastSeg has already moved past that segment, so it is not retried.
                    pathCreator.path.Save();
                    pathCreator.path.SplitSegment((fromPoint + toPoint) * 0.5f + UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(50, 100), i);
                    if (!pathCreator.path.IsValidFast) {
                        pathCreator.path.Load();
                    }
                    hasTooLongSegments = true;
                    break;
                }
                if (FrameTimer.HasToYield()) { yield return null; }
            }
        }

        List<Vector2> pts = pathCreator.path.ControlPoints;

        CenterPoints(pts);
        yield return AdjustPathSize(pts);
        yield return RecreatePathPoints(pts, "After adjust size");

        pts = AddInBetweenDistant(pts);
        yield return RecreatePathPoints(pts, "After add in between distant");

        pathCreator.path.Save();
        // PushApartSync moves points inside pts in place; they reach the path only when the
        // deduplicated list is passed to RecreatePathPoints.
        PushApartSync(pts, genParams.PushApartIterations);

        {
            var outPts = new List<Vector2>();
            // The coroutine version is used above 100 points because every ordered pair is
            // compared, e.g. 150 points means 22,350 distance checks.
            if (pts.Count > 100)
                yield return RemoveDuplicatePoints(pts, outPts);
            else
                RemoveDuplicatePointsSync(pts, outPts);
            pts = outPts;
        }
        yield return RecreatePathPoints(pts, "After removing dupes");

        // Rotates the path by a whole number of degrees from 0 to 359.
        pathCreator.path.Rotate(UnityEngine.Random.Range(0, 360));
        {
            var outPts = new List<Vector2>();
            if (pts.Count > 100)
                yield return RemoveDuplicatePoints(pts, outPts);
            else
                RemoveDuplicatePointsSync(pts, outPts);
            pts = outPts;
        }
        yield return RecreatePathPoints(pts, "After removing dupes");

        pathCreator.path.Save();
        // The randomized shape is kept only if the path stays valid; otherwise Load restores the
        // snapshot saved just before.
        pathCreator.path.AutoRandomize(20f, 30f, 10f);
        if (FrameTimer.HasToYield()) { yield return null; }
        if (!pathCreator.path.IsValid) {
            pathCreator.path.Load();
            if (FrameTimer.HasToYield()) { yield return null; }
        }

        pathCreator.path.Save();
        // About one run in five also sharpens corners, under the same save, validate and roll-back
        // guard.
        if (UnityEngine.Random.value > 0.8) {
            yield return pathCreator.path.AutoRandomizeSharpenAsync(15f, 60f);
            if (FrameTimer.HasToYield()) { yield return null; }
            if (!pathCreator.path.IsValid) {
                pathCreator.path.Load();
                if (FrameTimer.HasToYield()) { yield return null; }
            }
        }
    }

    /// <summary>
    /// Coroutine twin of RemoveDuplicatePointsSync that yields inside the pair loop; results go
    /// into outPoints because an iterator method cannot take out parameters. Lists under 6 points
    /// are copied unchanged.
    /// </summary>
    private IEnumerator RemoveDuplicatePoints(List<Vector2> points, List<Vector2> outPoints) {
        if (points.Count < 6) {
            outPoints.AddRange(points);
            yield break;
        }

        // For each pair closer than MinDistanceBetweenTrackPoints, one point is kept and the other
        // marked for removal. For points A and B 1 unit apart, (A,B) marks B and keeps A, and
        // (B,A) finds A kept and marks B again. Matching is by value, so equal coordinates act as
        // one point.
        HashSet<Vector2> toRemove = new HashSet<Vector2>();
        List<Vector2> toKeep = new List<Vector2>();
        for (int i = 0; i < points.Count; i++) {
            for (int j = 0; j < points.Count; j++) {
                if (i == j)
                    continue;
                if (Vector2.Distance(points[i], points[j]) < genParams.MinDistanceBetweenTrackPoints) {
                    if (toKeep.Contains(points[j])) {
                        toRemove.Add(points[i]);
                    }
                    else {
                        toRemove.Add(points[j]);
                        toKeep.Add(points[i]);
                    }
                }
                if (FrameTimer.HasToYield()) { yield return null; }
            }
        }
        // If removal would leave fewer than 4 points, nothing is removed, e.g. 6 points with 3
        // marked stay as they are.
        if (toRemove.Count > 0 && points.Count - toRemove.Count < 4) {
            outPoints.AddRange(points);
            yield break;
        }
        var npts = new List<Vector2>();
     
        foreach (var item in points) {
            if (!toRemove.Contains(item))
                npts.Add(item);
        }
        outPoints.AddRange(npts);
    }

    /// <summary>
    /// Same rules as RemoveDuplicatePoints without yielding; it also logs a warning when it refuses
    /// to remove points.
    /// </summary>
    private void RemoveDuplicatePointsSync(List<Vector2> points, List<Vector2> outPoints) {
        if (points.Count < 6) {
            outPoints.AddRange(points);
            return;
        }

        HashSet<Vector2> toRemove = new HashSet<Vector2>();
        List<Vector2> toKeep = new List<Vector2>();
        for (int i = 0; i < points.Count; i++) {
            for (int j = 0; j < points.Count; j++) {
                if (i == j)
                    continue;
                if (Vector2.Distance(points[i], points[j]) < genParams.MinDistanceBetweenTrackPoints) {
                    if (toKeep.Contains(points[j])) {
                        toRemove.Add(points[i]);
                    }
                    else {
                        toRemove.Add(points[j]);
                        toKeep.Add(points[i]);
                    }
                }
            }
        }
        if (toRemove.Count > 0 && points.Count - toRemove.Count < 4) {
            outPoints.AddRange(points);
            Debug.LogWarningFormat("Will not remove {0} points as ther would be too few ({1}) left!", toRemove.Count, points.Count - toRemove.Count);
            return;
        }

        var npts = new List<Vector2>();

        foreach (var item in points) {
            if (!toRemove.Contains(item))
                npts.Add(item);
        }
        outPoints.AddRange(npts);
    }

    /// <summary>
    /// Each pair closer than PushApartMinDist is moved away from c, the mean of the two points and
    /// the bounds centre, by scaling each offset from c by a random 1.5 to 2.5. Points change in
    /// place, so later pairs see moved values. Each extra iteration recurses once.
    /// </summary>
    private void PushApartSync(List<Vector2> points, int iterations = 1) {
        if (iterations <= 0)
            return;

        // A default Bounds is a zero-size box at the origin, so the origin always lies inside the
        // bounds used for the centre.
        var bounds = new Bounds();
        foreach (var item in points) {
            bounds.Encapsulate(item);
        }

        var minDist = genParams.PushApartMinDist;
        for (int i = 0; i < points.Count; i++) {
            for (int j = i + 1; j < points.Count; j++) {
                if (Vector2.Distance(points[i], points[j]) < minDist) {
                    var c = (points[i] + points[j] + (Vector2)bounds.center) / 3.0f;
                    var ni = c + Random.Range(1.5f, 2.5f) * (points[i] - c);
                    var nj = c + Random.Range(1.5f, 2.5f) * (points[j] - c);

                    points[i] = ni;
                    points[j] = nj;
                }
            }
        }

        if (iterations > 1)
            PushApartSync(points, iterations - 1);
    }
}
