using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The track's centre line: a 2D path of cubic Bezier segments, closed (a loop) or open (point to
/// point), saved inside TrackData. Anchors sit at every third point, each with its control points
/// beside it; a closed path keeps the two control points of its closing segment at the end.
/// </summary>
[Serializable]
public class CurvePath
{
    /// <summary>
    /// One world unit is 3 m: a car moving one unit per second goes 10.8 km/h (CarPhysics.VelocityToKMH).
    /// </summary>
    private const float MetersPerUnit = 3f;
    /// <summary>
    /// Bezier pieces per segment for the crossing test and the closest-segment search.
    /// </summary>
    private const int CoarseSteps = 10;

    [SerializeField] private List<Vector2> points = new List<Vector2>();
    [SerializeField] private bool isClosed;
    [SerializeField] private bool autoSetControlPoints;
    [SerializeField] private float expectedWidth;

    [NonSerialized] private List<Vector2> saved;
    [NonSerialized] private Dictionary<Vector2, Vector2[]> spacedCache;
    [NonSerialized] private int cacheKey;
    [NonSerialized] private List<Vector2> intersections;
    [NonSerialized] private List<string> errors = new List<string>();
    [NonSerialized] private List<Vector2> errorLocations = new List<Vector2>();

    public CurvePath() : this(Vector2.zero, RoadCreator.DefaultRoadWidth) { }

    /// <summary>
    /// One segment across the centre, its anchors two road widths to either side.
    /// </summary>
    public CurvePath(Vector2 centre, float width, bool closed = true)
    {
        expectedWidth = width;
        Vector2 side = new Vector2(Mathf.Max(width, 1f) * 2f, 0f), up = new Vector2(0f, Mathf.Max(width, 1f));
        points.AddRange(new[] { centre - side, centre - side * 0.5f + up, centre + side * 0.5f - up, centre + side });
        IsClosed = closed;
    }

    public Vector2 this[int i] => points[LoopIndex(i)];
    public int NumPoints => points.Count;
    public int NumSegments => points.Count / 3;
    /// <summary>
    /// Number of anchors (the track points the player places).
    /// </summary>
    public int ControlPointCount => (points.Count + 2) / 3;
    public List<Vector2> ControlPoints
    {
        get
        {
            var res = new List<Vector2>();
            for (int i = 0; i < points.Count; i += 3)
                res.Add(points[i]);
            return res;
        }
    }
    public Vector2 ControlPoint(int anchor) => points[LoopIndex(anchor * 3)];
    public Vector2[] GetPointsInSegment(int i) => new[] { points[i * 3], points[i * 3 + 1], points[i * 3 + 2], points[LoopIndex(i * 3 + 3)] };
    public float ExpectedWidth { get => expectedWidth; set => expectedWidth = value; }

    public bool IsClosed
    {
        get => isClosed;
        set
        {
            if (isClosed == value) return;
            isClosed = value;
            if (isClosed)
            {
                // The closing segment's controls mirror the neighbouring ones across the end anchors.
                points.Add(points[points.Count - 1] * 2 - points[points.Count - 2]);
                points.Add(points[0] * 2 - points[1]);
                if (autoSetControlPoints)
                {
                    AutoSetAnchor(0);
                    AutoSetAnchor(points.Count - 3);
                }
            }
            else
            {
                points.RemoveRange(points.Count - 2, 2);
                if (autoSetControlPoints) AutoSetEnds();
            }
        }
    }

    /// <summary>
    /// While on, control points follow the anchors (smooth curve) and can't be moved by hand.
    /// </summary>
    public bool AutoSetControlPoints
    {
        get => autoSetControlPoints;
        set
        {
            if (autoSetControlPoints == value) return;
            autoSetControlPoints = value;
            if (value) AutoSetAll();
        }
    }

    #region Editing

    public void AddSegment(Vector2 anchorPos)
    {
        if (isClosed)
        {
            SplitSegment(anchorPos, NumSegments - 1);
            return;
        }
        Vector2 out1 = points[points.Count - 1] * 2 - points[points.Count - 2];
        points.AddRange(new[] { out1, (out1 + anchorPos) * 0.5f, anchorPos });
        if (autoSetControlPoints) AutoSetAffected(points.Count - 1);
    }

    /// <summary>
    /// Puts a new anchor into segment i, between its two anchors.
    /// </summary>
    public void SplitSegment(Vector2 anchorPos, int i)
    {
        points.InsertRange(i * 3 + 2, new[] { anchorPos, anchorPos, anchorPos });
        if (autoSetControlPoints) AutoSetAffected(i * 3 + 3);
        else AutoSetAnchor(i * 3 + 3);
    }

    /// <summary>
    /// Removes the anchor at point index anchorIndex with its control points; a path keeps at least
    /// one segment (two on a loop).
    /// </summary>
    public void DeleteSegment(int anchorIndex)
    {
        if (NumSegments <= 2 && (isClosed || NumSegments <= 1)) return;
        if (anchorIndex == 0)
        {
            // On a loop the first anchor's incoming control is the last point; the next anchor's one takes its place.
            if (isClosed) points[points.Count - 1] = points[2];
            points.RemoveRange(0, 3);
        }
        else if (anchorIndex == points.Count - 1 && !isClosed) points.RemoveRange(anchorIndex - 2, 3);
        else points.RemoveRange(anchorIndex - 1, 3);
    }

    /// <summary>
    /// An anchor takes its control points along; a control point keeps the opposite one in line
    /// through their anchor (smooth), and can't be moved while AutoSetControlPoints is on.
    /// </summary>
    public void MovePoint(int i, Vector2 pos)
    {
        if (i % 3 == 0)
        {
            Vector2 delta = pos - points[i];
            points[i] = pos;
            if (autoSetControlPoints)
            {
                AutoSetAffected(i);
                return;
            }
            if (i + 1 < points.Count || isClosed)
                points[LoopIndex(i + 1)] += delta;
            if (i - 1 >= 0 || isClosed)
                points[LoopIndex(i - 1)] += delta;
            return;
        }
        if (autoSetControlPoints) return;
        points[i] = pos;
        int anchor = i % 3 == 1 ? i - 1 : i + 1;
        int other = i % 3 == 1 ? i - 2 : i + 2;
        if (isClosed || (other >= 0 && other < points.Count))
        {
            float dist = (points[LoopIndex(anchor)] - points[LoopIndex(other)]).magnitude;
            points[LoopIndex(other)] = points[LoopIndex(anchor)] + (points[LoopIndex(anchor)] - pos).normalized * dist;
        }
    }

    /// <summary>
    /// Index of the segment whose curve passes nearest to pos, or -1 when none is within maxDistance.
    /// </summary>
    public int FindClosestSegmentTo(Vector2 pos, float maxDistance)
    {
        int best = -1;
        float bestDist = maxDistance;
        for (int s = 0; s < NumSegments; s++)
        {
            var p = GetPointsInSegment(s);
            for (int k = 0; k <= CoarseSteps; k++)
            {
                float d = Vector2.Distance(pos, Bezier.EvaluateCubic(p[0], p[1], p[2], p[3], k / (float)CoarseSteps));
                if (d < bestDist)
                {
                    bestDist = d;
                    best = s;
                }
            }
        }
        return best;
    }

    /// <summary>
    /// Nudges every anchor by a random distance in min..max and smooths all control points.
    /// </summary>
    public void AutoSmooth(float minJitter, float maxJitter)
    {
        for (int i = 0; i < points.Count; i += 3)
            points[i] += UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(minJitter, maxJitter);
        AutoSetAll();
    }

    /// <summary>
    /// Turns the smooth tangent at each anchor whose neighbours are at least minDist away by a random
    /// minAngle..maxAngle degrees either way, so the road bends more at some anchors than others.
    /// </summary>
    public void AutoRandomize(float minDist, float maxAngle, float minAngle)
    {
        int n = ControlPointCount;
        for (int a = isClosed ? 0 : 1; a < (isClosed ? n : n - 1); a++)
        {
            int i = a * 3;
            if (Vector2.Distance(points[i], this[i - 3]) < minDist || Vector2.Distance(points[i], this[i + 3]) < minDist)
                continue;
            AutoSetAnchor(i);
            float angle = UnityEngine.Random.Range(minAngle, maxAngle) * (UnityEngine.Random.value > 0.5f ? 1f : -1f);
            points[LoopIndex(i - 1)] = points[i] + Rotated(points[LoopIndex(i - 1)] - points[i], angle);
            points[i + 1] = points[i] + Rotated(points[i + 1] - points[i], angle);
        }
    }

    /// <summary>
    /// Sharpens the corners that turn by minTurn..maxTurn degrees: their control points are pulled in
    /// towards the anchor by a random amount, so the road turns closer to it. Calls onDone at the end.
    /// </summary>
    public IEnumerator AutoRandomizeSharpenAsync(float minTurn, float maxTurn, Action onDone = null)
    {
        int n = ControlPointCount;
        for (int a = isClosed ? 0 : 1; a < (isClosed ? n : n - 1); a++)
        {
            int i = a * 3;
            float turn = 180f - Vectors.AnglesBetween(this[i - 3], points[i], this[i + 3]);
            if (turn >= minTurn && turn <= maxTurn)
            {
                float f = UnityEngine.Random.Range(0.3f, 0.7f);
                points[LoopIndex(i - 1)] = Vector2.Lerp(points[i], points[LoopIndex(i - 1)], f);
                points[i + 1] = Vector2.Lerp(points[i], points[i + 1], f);
            }
            if (FrameTimer.HasToYield()) yield return null;
        }
        onDone?.Invoke();
    }

    /// <summary>
    /// Rotates about the origin, clockwise for positive degrees (as ObjectsEditor.Rotate).
    /// </summary>
    public void Rotate(float degrees)
    {
        for (int i = 0; i < points.Count; i++) points[i] = Rotated(points[i], -degrees);
    }

    /// <summary>
    /// Moves the path so that center becomes the origin.
    /// </summary>
    public void Recenter(Vector2 center)
    {
        for (int i = 0; i < points.Count; i++) points[i] -= center;
    }

    /// <summary>
    /// Scales the path about the centre of its bounds; returns those bounds.
    /// </summary>
    public Bounds ChangeSize(float factor)
    {
        Bounds b = TrackBounds;
        Vector2 c = b.center;
        for (int i = 0; i < points.Count; i++) points[i] = (points[i] - c) * factor + c;
        return b;
    }

    /// <summary>
    /// Makes anchor n the start of a loop (an open path keeps its ends) and returns the room around
    /// the start: the distance to its nearest neighbouring anchor.
    /// </summary>
    public float Shift(int n)
    {
        if (isClosed)
        {
            int k = ((n * 3) % points.Count + points.Count) % points.Count;
            var head = points.GetRange(0, k);
            points.RemoveRange(0, k);
            points.AddRange(head);
        }
        return Mathf.Min(Vector2.Distance(points[0], this[3]), isClosed ? Vector2.Distance(points[0], this[-3]) : float.MaxValue);
    }

    #endregion

    #region Snapshots

    /// <summary>
    /// Keeps a copy of the path that Load puts back.
    /// </summary>
    public void Save() => saved = new List<Vector2>(points);

    public void Load()
    {
        if (saved != null) RestoreFullPoints(saved);
    }

    /// <summary>
    /// All points, anchors and control points; a loop has a multiple of 3 of them.
    /// </summary>
    public List<Vector2> FullPoints => new List<Vector2>(points);

    public void RestoreFullPoints(List<Vector2> full)
    {
        points = new List<Vector2>(full);
        isClosed = full.Count % 3 == 0;
    }

    #endregion

    #region Sampling

    /// <summary>
    /// Points spacing apart along the curve, from the first anchor on; the curve is followed in steps
    /// of a tenth of a unit divided by resolution. Results are cached until the path changes.
    /// </summary>
    public Vector2[] CalculateEvenlySpacedPoints(float spacing, float resolution)
    {
        if (Cache().TryGetValue(new Vector2(spacing, resolution), out var cached)) return cached;
        var res = new List<Vector2>();
        Coroutines.WaitForCoroutine(Sample(spacing, resolution, res));
        return res.ToArray();
    }

    public IEnumerator CalculateEvenlySpacedPointsAsync(float spacing, List<Vector2> outPoints)
    {
        if (Cache().TryGetValue(new Vector2(spacing, 1f), out var cached)) outPoints.AddRange(cached);
        else yield return Sample(spacing, 1f, outPoints);
    }

    public void ExpireEvenlySpacedPointsCache()
    {
        spacedCache = null;
        intersections = null;
    }

    /// <summary>
    /// Fills res; the result is cached only for the points it was sampled from.
    /// </summary>
    private IEnumerator Sample(float spacing, float resolution, List<Vector2> res)
    {
        var cache = Cache();
        var key = new Vector2(spacing, resolution);
        spacing = Mathf.Max(spacing, 0.05f);
        res.Add(points[0]);
        Vector2 prev = points[0];
        float since = 0f;
        for (int s = 0; s < NumSegments; s++)
        {
            var p = GetPointsInSegment(s);
            float estimate = Vector2.Distance(p[0], p[3]) + (Vector2.Distance(p[0], p[1]) + Vector2.Distance(p[1], p[2]) + Vector2.Distance(p[2], p[3])) / 2f;
            int divisions = Mathf.Max(1, Mathf.CeilToInt(estimate * resolution * 10f));
            for (int k = 1; k <= divisions; k++)
            {
                Vector2 q = Bezier.EvaluateCubic(p[0], p[1], p[2], p[3], k / (float)divisions);
                since += Vector2.Distance(prev, q);
                while (since >= spacing)
                {
                    float over = since - spacing;
                    prev = q + (prev - q).normalized * over;
                    res.Add(prev);
                    since = over;
                }
                prev = q;
            }
            if (FrameTimer.HasToYield()) yield return null;
        }
        cache[key] = res.ToArray();
    }

    /// <summary>
    /// A random point beside the road, 0.75 to 1.5 road widths off the centre line.
    /// </summary>
    public Vector2 RandomRoadsidePoint
    {
        get
        {
            var pts = CalculateEvenlySpacedPoints(5f, 1f);
            int i = UnityEngine.Random.Range(0, pts.Length - 1);
            Vector2 side = Vector2.Perpendicular(pts[i + 1] - pts[i]).normalized * (UnityEngine.Random.value > 0.5f ? 1f : -1f);
            return pts[i] + side * expectedWidth * UnityEngine.Random.Range(0.75f, 1.5f);
        }
    }

    #endregion

    #region Measures

    /// <summary>
    /// Length along the curve in world units.
    /// </summary>
    public int Length => CalculateEvenlySpacedPoints(1f, 1f).Length;
    public int LengthMeters => Mathf.RoundToInt(Length * MetersPerUnit);

    /// <summary>
    /// Quick length estimate from the control points, without following the curve.
    /// </summary>
    public float FastLength
    {
        get
        {
            float len = 0f;
            for (int s = 0; s < NumSegments; s++)
            {
                var p = GetPointsInSegment(s);
                len += (Vector2.Distance(p[0], p[3]) + Vector2.Distance(p[0], p[1]) + Vector2.Distance(p[1], p[2]) + Vector2.Distance(p[2], p[3])) / 2f;
            }
            return len;
        }
    }

    public IEnumerator FastLengthAsync(int[] length)
    {
        length[0] = (int)FastLength;
        yield break;
    }

    public Bounds TrackBounds
    {
        get
        {
            var b = new Bounds(points[0], Vector3.zero);
            foreach (var p in points) b.Encapsulate(p);
            return b;
        }
    }

    /// <summary>
    /// How much the road winds: the total turning along it in tenths of a full turn (a plain loop
    /// scores 10), minus 100 for every unit of road bent tighter than half the road width, which no
    /// car can drive; below -100 the track is impassable.
    /// </summary>
    public float CurvatureScore
    {
        get
        {
            var pts = CalculateEvenlySpacedPoints(1f, 1f);
            float turned = 0f;
            for (int i = 1; i < pts.Length - 1; i++) turned += Vector2.Angle(pts[i] - pts[i - 1], pts[i + 1] - pts[i]);
            return turned / 36f - 100f * SharpCorners(pts, null);
        }
    }

    public IEnumerator CurvatureScoreAsync(float[] score)
    {
        if (!Cache().ContainsKey(Vector2.one)) yield return Sample(1f, 1f, new List<Vector2>());
        score[0] = CurvatureScore;
    }

    #endregion

    #region Validation

    /// <summary>
    /// Where the centre line crosses itself.
    /// </summary>
    public List<Vector2> GetIntersectionPoints
    {
        get
        {
            Cache();
            if (intersections != null) return intersections;
            intersections = new List<Vector2>();
            var line = new List<Vector2>();
            for (int s = 0; s < NumSegments; s++)
            {
                var p = GetPointsInSegment(s);
                for (int k = 0; k < CoarseSteps; k++) line.Add(Bezier.EvaluateCubic(p[0], p[1], p[2], p[3], k / (float)CoarseSteps));
            }
            if (!isClosed) line.Add(points[points.Count - 1]);
            int edges = isClosed ? line.Count : line.Count - 1;
            for (int i = 0; i < edges; i++)
                for (int j = i + 2; j < edges; j++)
                {
                    if (isClosed && i == 0 && j == edges - 1) continue;
                    if (SegmentsCross(line[i], line[(i + 1) % line.Count], line[j], line[(j + 1) % line.Count], out Vector2 x)) intersections.Add(x);
                }
            return intersections;
        }
    }

    /// <summary>
    /// No self-crossing; the reasons of a failure are left in LastValidationErrors.
    /// </summary>
    public bool IsValidFast => Validate(false);

    /// <summary>
    /// No self-crossing and no corner tighter than half the road width.
    /// </summary>
    public bool IsValid => Validate(true);

    public List<string> LastValidationErrors => errors;
    public List<Vector2> LastValidationErrorLocations => errorLocations;

    private bool Validate(bool full)
    {
        errors.Clear();
        errorLocations.Clear();
        foreach (var x in GetIntersectionPoints)
        {
            errors.Add("The road crosses itself");
            errorLocations.Add(x);
        }
        if (full && SharpCorners(CalculateEvenlySpacedPoints(1f, 1f), errorLocations) > 0)
            while (errors.Count < errorLocations.Count) errors.Add("A corner is too sharp");
        return errors.Count == 0;
    }

    /// <summary>
    /// Counts the points (one a unit) where the road bends on a radius below half the road width;
    /// adds the sharpest point of each such corner to locations.
    /// </summary>
    private int SharpCorners(Vector2[] pts, List<Vector2> locations)
    {
        const int k = 2;
        int count = 0, n = pts.Length;
        float limit = 2f * k / Mathf.Max(expectedWidth, 0.01f), worst = 0f;
        int worstAt = -1;
        for (int i = isClosed ? 0 : k; i < (isClosed ? n : n - k); i++)
        {
            // Chords of k units bend by k / radius radians on a circle.
            float bend = Vector2.Angle(pts[i] - pts[(i - k + n) % n], pts[(i + k) % n] - pts[i]) * Mathf.Deg2Rad;
            if (bend > limit)
            {
                count++;
                if (bend > worst)
                {
                    worst = bend;
                    worstAt = i;
                }
            }
            else if (worstAt >= 0)
            {
                locations?.Add(pts[worstAt]);
                worst = 0f;
                worstAt = -1;
            }
        }
        if (worstAt >= 0) locations?.Add(pts[worstAt]);
        return count;
    }

    private static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2 at)
    {
        at = Vector2.zero;
        Vector2 r = b - a, s = d - c;
        float den = r.x * s.y - r.y * s.x;
        if (Mathf.Abs(den) < 1e-9f) return false;
        float t = ((c.x - a.x) * s.y - (c.y - a.y) * s.x) / den;
        float u = ((c.x - a.x) * r.y - (c.y - a.y) * r.x) / den;
        if (t < 0f || t >= 1f || u < 0f || u >= 1f) return false;
        at = a + r * t;
        return true;
    }

    #endregion

    #region Control points

    private int LoopIndex(int i) => (i % points.Count + points.Count) % points.Count;

    private static Vector2 Rotated(Vector2 v, float degrees)
    {
        float r = degrees * Mathf.Deg2Rad;
        float c = Mathf.Cos(r);
        float s = Mathf.Sin(r);
        return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
    }

    /// <summary>
    /// Cache of sampled points, emptied whenever the points differ from those it was made from.
    /// </summary>
    private Dictionary<Vector2, Vector2[]> Cache()
    {
        int key = isClosed ? 1 : 0;
        foreach (var p in points) key = key * 31 + p.GetHashCode();
        if (spacedCache == null || key != cacheKey)
        {
            spacedCache = new Dictionary<Vector2, Vector2[]>();
            intersections = null;
            cacheKey = key;
        }
        return spacedCache;
    }

    /// <summary>
    /// Smooth control points for the anchor at point index i: along the line between its neighbours,
    /// half the distance to each.
    /// </summary>
    private void AutoSetAnchor(int i)
    {
        bool hasPrev = i > 0 || isClosed, hasNext = i + 3 < points.Count || isClosed;
        Vector2 a = points[i], dir = Vector2.zero;
        if (hasPrev) dir -= (this[i - 3] - a).normalized;
        if (hasNext) dir += (this[i + 3] - a).normalized;
        dir.Normalize();
        if (hasPrev) points[LoopIndex(i - 1)] = a - dir * Vector2.Distance(a, this[i - 3]) * 0.5f;
        if (hasNext) points[LoopIndex(i + 1)] = a + dir * Vector2.Distance(a, this[i + 3]) * 0.5f;
    }

    private void AutoSetEnds()
    {
        if (isClosed) return;
        points[1] = (points[0] + points[2]) * 0.5f;
        points[points.Count - 2] = (points[points.Count - 1] + points[points.Count - 3]) * 0.5f;
    }

    private void AutoSetAffected(int i)
    {
        for (int a = i - 3; a <= i + 3; a += 3)
            if (isClosed || (a >= 0 && a < points.Count)) AutoSetAnchor(LoopIndex(a));
        AutoSetEnds();
    }

    private void AutoSetAll()
    {
        for (int i = 0; i < points.Count; i += 3) AutoSetAnchor(i);
        AutoSetEnds();
    }

    #endregion
}
