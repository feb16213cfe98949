using UnityEngine;

/// <summary>
/// Color helpers, callable as extensions.
/// </summary>
public static class ColorExtensions
{
    /// <summary>
    /// The opposite color: each channel becomes 1 minus itself; alpha is kept.
    /// </summary>
    public static Color Negative(this Color c)
    {
        return new Color(1f - c.r, 1f - c.g, 1f - c.b, c.a);
    }
}
