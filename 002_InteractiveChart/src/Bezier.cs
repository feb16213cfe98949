/*
 * Evaluates points on quadratic and cubic Bezier curves by repeated linear interpolation. The
 * cubic blends two quadratics over overlapping control-point triples.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

#pragma warning disable

public static class Bezier
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 EvaluateQuadratic(Vector2 a, Vector2 b, Vector2 c, float t)
    {
        Vector2 p0 = Vector2.Lerp(a, b, t);
        Vector2 p1 = Vector2.Lerp(b, c, t);
        // Example: a=(0,0), b=(1,2), c=(2,0), t=0.5 gives p0=(0.5,1), p1=(1.5,1), result (1,1).
        return Vector2.Lerp(p0, p1, t);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 EvaluateCubic(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float t)
    {
        Vector2 p0 = EvaluateQuadratic(a, b, c, t);
        Vector2 p1 = EvaluateQuadratic(b, c, d, t);
        return Vector2.Lerp(p0, p1, t);
    }
}
