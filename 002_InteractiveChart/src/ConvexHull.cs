/*
 * Computes the convex hull of a point set by gift wrapping. It starts at the point with the
 * smallest x, then repeatedly takes as the next vertex the point with no other point to its
 * turning side, until it returns to the start. Collinear points on each edge are kept too. A
 * HashSet drops repeats, and its enumeration order is not guaranteed, so the list need not follow
 * the hull.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ConvexHull
{
    public static List<Vector2> Calculate(Vector2[] points)
    {
        if (points.Length < 2)
        {
            Debug.LogWarning("Convex hull cannot run on less than 3 points!");
            return new List<Vector2>();
        }

        HashSet<Vector2> hullPoints = new HashSet<Vector2>();

        // Stage 1, find the leftmost point
        int StartIndex = 0;
        for (int i = 1; i < points.Length; i++)
        {
            if (points[StartIndex].x > points[i].x)
            {
                StartIndex = i;
            }
        }

        hullPoints.Add(points[StartIndex]);

        // Stage 2, loop every possible angle to find next leftist point and add points in between
        List<Vector2> stepPoints = new List<Vector2>();
        Vector2 currentPoint = points[StartIndex];

        while (true)
        {
            Vector2 nextPoint = points[0];
            for (int i = 1; i < points.Length; i++)
            {
                if (points[i] == currentPoint)
                {
                    continue;
                }

                float a = currentPoint.x - nextPoint.x;
                float b = currentPoint.x - points[i].x;
                float c = currentPoint.y - nextPoint.y;
                // Cross product of (next - current) and (candidate - current); positive means the
                // candidate turns further than next, e.g. current (0,0), next (1,0), candidate
                // (1,1) gives 1.
                float result = (currentPoint.y - points[i].y) * a - c * b;
                if (result > 0)
                {
                    nextPoint = points[i];
                    // Collinear points gathered for the replaced candidate are not on the new
                    // edge, so they are discarded.
                    stepPoints = new List<Vector2>();
                }
                else if (result == 0)
                {
                    // On a tie in direction the farther point becomes the edge end and the nearer
                    // one is kept as an in-between point.
                    if (Vector2.Distance(currentPoint, nextPoint) < Vector2.Distance(currentPoint, points[i]))
                    {
                        stepPoints.Add(nextPoint);
                        nextPoint = points[i];
                    }
                    else
                    {
                        stepPoints.Add(points[i]);
                    }
                }
            }

            foreach (Vector2 point in stepPoints)
            {
                hullPoints.Add(point);
            }

            // Reaching the starting point again closes the hull.
            if (nextPoint == points[StartIndex])
            {
                break;
            }
            else
            {
                hullPoints.Add(nextPoint);
                currentPoint = nextPoint;
            }
        }

        return new List<Vector2>(hullPoints);
    }
}
