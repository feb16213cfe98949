using UnityEngine;

/// <summary>
/// Rotation helpers for the 2D game plane, where things turn about z and face their local up.
/// </summary>
public static class Quaternions {
    /// <summary>
    /// Signed angle in degrees (-180..180) from the heading of from to the heading of to, a heading
    /// being the local direction (e.g. Vector3.up, a car's nose) turned by the rotation. Positive
    /// when to's heading is clockwise (to the right) of from's, as a steering input is.
    /// </summary>
    public static float SignedAngle(Quaternion from, Quaternion to, Vector3 direction) {
        Vector2 fromHeading = from * direction;
        Vector2 toHeading = to * direction;
        return Vector2.SignedAngle(toHeading, fromHeading);
    }

    /// <summary>
    /// A rotation about z whose up points along direction (e.g. a velocity). When direction is
    /// (almost) zero there is no heading to take, and current is kept.
    /// </summary>
    public static Quaternion AngleTowardsDirection(Vector2 direction, Quaternion current) {
        if (direction.sqrMagnitude < 0.0001f) {
            return current;
        }
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
        return Quaternion.Euler(0f, 0f, angle);
    }
}
