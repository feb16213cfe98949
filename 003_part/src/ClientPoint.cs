// A window rectangle from user32 (left, top, right, bottom) is four ints: IntQuad.
global using RectType = IntQuad;
global using WindowRect = IntQuad;
using System.Runtime.InteropServices;

/// <summary>
/// A screen or client point from user32: x, then y.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ClientPoint
{
    public int X;

    public int Y;
}
