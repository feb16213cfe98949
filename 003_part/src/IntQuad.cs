/*
 * Four ints, left, top, right and bottom, byte-packed in that order into 16 bytes.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct IntQuad
{
    public int Left;

    public int Top;

    public int Right;

    public int Bottom;
}
