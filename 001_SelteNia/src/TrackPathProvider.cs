/*
 * Base for named track generators kept in one static registry. RegisterProvider adds an instance
 * under its Name, and Get looks it up. Callers then call Initialize to hand over generation
 * parameters and the road and path creators before running GeneratePath; the helpers read those
 * fields. Shared helpers insert midpoints between far-apart points, centre a point list, rebuild
 * the path and rescale it until its length fits the configured range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class TrackPathProvider
{
    public abstract string Name { get; }
    

    protected RoadCreator roadCreator;
    protected PathCreator pathCreator;
    protected TrackGenerationParamsSO genParams;
    
    abstract public IEnumerator GeneratePath(int attempt, int seed = 0);
    
    /// <summary>
    /// Logs a warning and returns null for an unknown name.
    /// </summary>
    public static TrackPathProvider Get(string name)
    {
        TrackPathProvider provider = null;
        if (!providers.TryGetValue(name, out provider))
        {
            Debug.LogWarningFormat("Cannot find TrackPathProvider: {0}", name);
        }
        return provider;
    }

    /// <summary>
    /// Static, so every caller of Get for a given name receives the same provider instance.
    /// </summary>
    private static Dictionary<string, TrackPathProvider> providers = new Dictionary<string, TrackPathProvider>();
    
    protected static void RegisterProvider( TrackPathProvider provider )
    {
        // Dictionary.Add throws when a second provider registers an existing Name.
        providers.Add(provider.Name, provider);
    }
    
    public void Initialize(TrackGenerationParamsSO p, RoadCreator rc, PathCreator pc)
    {
        genParams = p;
        roadCreator = rc;
        pathCreator = pc;
    }

    /// <summary>
    /// Midpoint offset by a random vector inside the unit circle, scaled by a factor in plus or
    /// minus 20% of MinDistanceBetweenTrackPoints; with that minimum at 50 the offset is at most 10
    /// units.
    /// </summary>
    Vector2 PointInBetween(Vector2 p1, Vector2 p2)
    {
        var p = (p1 + p2) / 2;
        
        return p + UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(-genParams.MinDistanceBetweenTrackPoints * 0.2f, genParams.MinDistanceBetweenTrackPoints * 0.2f);
    }
    
    /// <summary>
    /// Returns a new list with a jittered midpoint after each point whose next neighbour is farther
    /// than half of MaxDistanceBetweenTrackPoints. With that maximum at 100, points 60 apart gain a
    /// midpoint and points 40 apart do not. The closing gap from last to first is checked only when
    /// the current path is closed, not from genParams.IsOpen. An empty list throws at
    /// points[Count-1].
    /// </summary>
    protected List<UnityEngine.Vector2> AddInBetweenDistant(List<Vector2> points)
    {
        int cnt = 0;
        List<UnityEngine.Vector2> newPoints = new List<UnityEngine.Vector2>();
        for (int i = 0; i < points.Count - 1; i++)
        {
            Vector2 p1 = points[i];
            Vector2 p2 = points[i + 1];

            newPoints.Add(p1);
            
            if (UnityEngine.Vector2.Distance(p1, p2) > genParams.MaxDistanceBetweenTrackPoints * 0.5f)
            {
                newPoints.Add(PointInBetween(p1, p2));
                ++cnt;
            }
        }
        newPoints.Add(points[points.Count-1]);
        if (pathCreator.path.IsClosed && UnityEngine.Vector2.Distance(points[0], points[points.Count-1]) > genParams.MaxDistanceBetweenTrackPoints * 0.5f)
        {
            newPoints.Add(PointInBetween(points[0], points[points.Count-1]));
            ++cnt;
        }
        
        return newPoints;
    }

    protected IEnumerator RecreatePathPoints(List<Vector2> points, string debugMsg)
    {
        // Builds a closed path unless the parameters ask for an open track.
        pathCreator.CreatePath(points, roadCreator.RoadWidth, !genParams.IsOpen);
        
        // Yields a frame only when FrameTimer reports the frame budget is used up.
        if (FrameTimer.HasToYield()) yield return null;
    }

    /// <summary>
    /// Shifts every point in place by the centre of a Bounds grown to enclose all of them.
    /// </summary>
    protected void CenterPoints(List<Vector2> points)
    {
        Bounds xMaxBounds = new Bounds();

        foreach (var p in points)
        {
            xMaxBounds.Encapsulate(p);
        }

        for (int i = 0; i < points.Count; ++i)
        {
            points[i] = points[i] - new Vector2(xMaxBounds.center.x, xMaxBounds.center.y);
        }
    }
    
    /// <summary>
    /// Rebuilds the path and, when both length limits are positive, scales it by 1.1 while too
    /// short or 0.9 while too long, measuring again after each step. The loop is capped at 20 steps
    /// and can end with the length still out of range. The list then receives the resulting control
    /// points.
    /// </summary>
    public IEnumerator AdjustPathSize(List<Vector2> points)
    {
        pathCreator.CreatePath(points, roadCreator.RoadWidth, !genParams.IsOpen);

        if ( genParams.MinTrackLength > 0f && genParams.MaxTrackLength > 0f )
        {
            // One-element array that carries the measured length out of the FastLengthAsync
            // coroutine; the result is an int.
            int[] len = new int[1];
            yield return pathCreator.path.FastLengthAsync(len);
            float length = len[0];
            
            int iters = 20;
            while (iters > 0 && (length < genParams.MinTrackLength || length > genParams.MaxTrackLength))
            {
                if (length < genParams.MinTrackLength)
                {
                    pathCreator.path.ChangeSize(1.1f);
                }
                else if (length > genParams.MaxTrackLength)
                {
                    pathCreator.path.ChangeSize(0.9f);
                }
                --iters;
                
                yield return pathCreator.path.FastLengthAsync(len);
                length = len[0];
                
                if (FrameTimer.HasToYield()) yield return null;
            }
        }

        // The caller's list is replaced in place, so it ends up holding the rescaled control
        // points.
        points.Clear();
        points.AddRange(pathCreator.path.ControlPoints);
    }
    
    protected Vector2 RandomVector(Vector2 offset, float scaleMagnitude = 1)
    {
        // Each axis is uniform within plus or minus half the size scale times scaleMagnitude
        // around the offset; SizeScaleX 200 at scale 1 gives x within offset.x plus or minus 100.
        return new Vector2((UnityEngine.Random.value - 0.5f) * genParams.SizeScaleX * scaleMagnitude, (UnityEngine.Random.value - 0.5f) * genParams.SizeScaleY * scaleMagnitude) + offset;
    }
}
