using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Poisson-disc sampling (Bridson's algorithm): evenly scattered random points, no two closer
/// than a radius, e.g. trees of a forest, flowers, spawn spots. Uses UnityEngine.Random, so the
/// points follow its seed.
/// </summary>
public static class PoissonDiscSampling {
    /// <summary>
    /// Points inside the rectangle from (0, 0) to sampleRegionSize, at least radius apart. Each
    /// active point tries numSamplesBeforeRejection candidates in the ring radius..2*radius around
    /// it before it is retired; sampling ends when no active point is left.
    /// </summary>
    public static List<Vector2> GeneratePoints(float radius, Vector2 sampleRegionSize, int numSamplesBeforeRejection = 30) {
        var points = new List<Vector2>();
        if (radius <= 0f || sampleRegionSize.x <= 0f || sampleRegionSize.y <= 0f) {
            return points;
        }

        // A cell of side radius/sqrt(2) holds at most one point.
        float cellSize = radius / Mathf.Sqrt(2f);
        var grid = new int[Mathf.CeilToInt(sampleRegionSize.x / cellSize), Mathf.CeilToInt(sampleRegionSize.y / cellSize)];
        var active = new List<Vector2>();

        var first = new Vector2(Random.value * sampleRegionSize.x, Random.value * sampleRegionSize.y);
        if (IsValid(first, sampleRegionSize, cellSize, radius, points, grid)) {
            Add(first, cellSize, points, grid);
            active.Add(first);
        }

        while (active.Count > 0) {
            int activeIndex = Random.Range(0, active.Count);
            var centre = active[activeIndex];
            bool accepted = false;

            for (int i = 0; i < numSamplesBeforeRejection; i++) {
                float angle = Random.value * Mathf.PI * 2f;
                var dir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
                var candidate = centre + dir * Random.Range(radius, 2f * radius);
                if (IsValid(candidate, sampleRegionSize, cellSize, radius, points, grid)) {
                    Add(candidate, cellSize, points, grid);
                    active.Add(candidate);
                    accepted = true;
                    break;
                }
            }

            if (!accepted) {
                active.RemoveAt(activeIndex);
            }
        }

        return points;
    }

    static void Add(Vector2 point, float cellSize, List<Vector2> points, int[,] grid) {
        points.Add(point);
        // The grid stores index + 1, so 0 means an empty cell.
        grid[Cell(point.x, cellSize, grid.GetLength(0)), Cell(point.y, cellSize, grid.GetLength(1))] = points.Count;
    }

    // The cell of a coordinate inside the region; the clamp guards float rounding at the far edge.
    static int Cell(float coordinate, float cellSize, int cells) {
        return Mathf.Min((int)(coordinate / cellSize), cells - 1);
    }

    static bool IsValid(Vector2 candidate, Vector2 regionSize, float cellSize, float radius, List<Vector2> points, int[,] grid) {
        if (candidate.x < 0f || candidate.x >= regionSize.x || candidate.y < 0f || candidate.y >= regionSize.y) {
            return false;
        }

        int cellX = Cell(candidate.x, cellSize, grid.GetLength(0));
        int cellY = Cell(candidate.y, cellSize, grid.GetLength(1));
        // A point closer than radius can only sit within two cells of the candidate's cell.
        int startX = Mathf.Max(0, cellX - 2);
        int endX = Mathf.Min(cellX + 2, grid.GetLength(0) - 1);
        int startY = Mathf.Max(0, cellY - 2);
        int endY = Mathf.Min(cellY + 2, grid.GetLength(1) - 1);
        float sqrRadius = radius * radius;

        for (int x = startX; x <= endX; x++) {
            for (int y = startY; y <= endY; y++) {
                int index = grid[x, y] - 1;
                if (index >= 0 && (candidate - points[index]).sqrMagnitude < sqrRadius) {
                    return false;
                }
            }
        }
        return true;
    }
}
