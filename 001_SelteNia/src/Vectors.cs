using UnityEngine;

/// <summary>
/// Vector helpers for the 2D (x, y) game plane. Vector3 arguments convert to Vector2 and lose z.
/// </summary>
public static class Vectors {
    /// <summary>
    /// Squared distance between a and b; no square root, for cheap distance comparisons.
    /// </summary>
    public static float QuickSqrMagnitude(Vector2 a, Vector2 b) {
        float dx = a.x - b.x;
        float dy = a.y - b.y;
        return dx * dx + dy * dy;
    }

    /// <summary>
    /// Angle in degrees (0..180) at the corner b between the lines to a and to c:
    /// 180 for three points on a straight line, small for a sharp hairpin.
    /// </summary>
    public static float AnglesBetween(Vector2 a, Vector2 b, Vector2 c) {
        return Vector2.Angle(a - b, c - b);
    }

    /// <summary>
    /// Like AnglesBetween, signed (-180..180): positive when c lies counter-clockwise of a as seen from b.
    /// </summary>
    public static float SignedAnglesBetween(Vector2 a, Vector2 b, Vector2 c) {
        return Vector2.SignedAngle(a - b, c - b);
    }
}
