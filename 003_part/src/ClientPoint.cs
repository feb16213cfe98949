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
