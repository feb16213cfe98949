/*
 * Two shorts, an int and a native pointer in sequential layout, so the pointer starts at byte 8.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
internal struct ShortPairIntPointer 
{
    public short FirstShort;

    public short SecondShort;

    public int IntValue;

    public IntPtr PointerValue;
}
