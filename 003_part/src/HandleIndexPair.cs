/*
 * Pairs a native handle with an int index in sequential layout for interop.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
internal struct HandleIndexPair
{
    public IntPtr Handle;

    public int Index;
}
