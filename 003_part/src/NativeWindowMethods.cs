using System;
using System.Runtime.InteropServices;
using Rewired.Utils;
using RectType = IntQuad;

/// <summary>
/// Thin wrappers over user32 functions for the active window, cursor, window bounds, raw input
/// devices, system settings and key mapping.
/// </summary>
internal static class NativeWindowMethods {

    public static IntPtr GetActiveWindowHandle() {
        // In the editor the window can change between calls, so the handle is queried every time
        // and the cache is refreshed.
        if(UnityTools.isEditor) {
            return _activeWindow = GetActiveWindowOriginal();
        } else {
            // In a player build the first non-zero handle is reused for the rest of the session; a
            // zero result is not cached, so the query repeats until a window is found.
            if(_activeWindow != IntPtr.Zero) return _activeWindow;
            return _activeWindow = GetActiveWindowOriginal();
        }
    }
    private static IntPtr GetActiveWindowOriginal() { return OnWindows ? GetActiveWindowNative() : IntPtr.Zero; }
    [DllImport("user32.dll", EntryPoint="GetActiveWindow", CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr GetActiveWindowNative();

    public static IntPtr GetForegroundWindow() { return OnWindows ? GetForegroundWindowNative() : IntPtr.Zero; }
    [DllImport("user32.dll", EntryPoint = "GetForegroundWindow", ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr GetForegroundWindowNative();

    /// <summary>
    /// The 32 bit and 64 bit entry points differ in name, so the choice follows IntPtr.Size at run
    /// time; both take and return IntPtr so callers see one signature.
    /// </summary>
    public static IntPtr GetWindowLong(IntPtr hWnd, int nIndex)
    {
        return IntPtr.Size == 4 ? GetWindowLong32(hWnd, nIndex) : GetWindowLongPtr64(hWnd, nIndex);
    }

    public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
    {
        return IntPtr.Size == 4 ? SetWindowLong32 (hWnd, nIndex, dwNewLong) : SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
    }

    // 32 bit
    [DllImport("user32.dll", EntryPoint = "GetWindowLongW", CharSet = CharSet.Unicode)]
    private static extern IntPtr GetWindowLong32(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongW", CharSet = CharSet.Unicode)]
    private static extern IntPtr SetWindowLong32(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
    
    // 64 bit
    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW", CharSet = CharSet.Unicode)]
    private static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW", CharSet = CharSet.Unicode)]
    private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

    /// <summary>
    /// puiNumDevices is passed by ref so the native call can report a device count back to the
    /// caller.
    /// </summary>
    [DllImport("User32.dll")]
    public static extern uint GetRegisteredRawInputDevices(
        IntPtr pRawInputDevice,
        ref uint puiNumDevices,
        uint cbSize);

    [DllImport("User32.dll")]
    public static extern bool SystemParametersInfo(
        uint uiAction,
        uint uiParam,
        ref int pvParam,
        uint fWinIni);

    public static int GetSystemMetrics(int nIndex) { return OnWindows ? GetSystemMetricsNative(nIndex) : 0; }
    [DllImport("User32.dll", EntryPoint = "GetSystemMetrics")]
    private static extern int GetSystemMetricsNative(int nIndex);
    [DllImport("user32.dll", ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
    public static extern bool GetCursorPos(out ClientPoint point);

    public static IntPtr OpenInputDesktop(uint dwFlags, bool fInherit, uint dwDesiredAccess) { return OnWindows ? OpenInputDesktopNative(dwFlags, fInherit, dwDesiredAccess) : IntPtr.Zero; }
    [DllImport("user32.dll", EntryPoint = "OpenInputDesktop", ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr OpenInputDesktopNative(
        uint dwFlags,
        bool fInherit,
        uint dwDesiredAccess);

    [DllImport("user32.dll", ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
    public static extern bool ClientToScreen(IntPtr hWnd, out ClientPoint point);

    [DllImport("user32.dll", ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
    public static extern bool GetClientRect(IntPtr hWnd, out RectType rect);

    [DllImport("user32.dll", ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
    public static extern bool GetWindowRect(IntPtr hWnd, out RectType rect);

    public static uint MapVirtualKeyW(uint uCode, uint uMapType) { return OnWindows ? MapVirtualKeyNative(uCode, uMapType) : 0u; }
    [DllImport("user32.dll", EntryPoint = "MapVirtualKeyW", CallingConvention = CallingConvention.StdCall)]
    private static extern uint MapVirtualKeyNative(
        uint uCode,
        uint uMapType);

    /// <summary>
    /// Cache for GetActiveWindowHandle; IntPtr.Zero means nothing cached yet.
    /// </summary>
    private static IntPtr _activeWindow = IntPtr.Zero;

    /// <summary>
    /// Off Windows there is no user32: the calls above that the sources make answer as Windows
    /// does with no window and nothing swapped (no handle, 0, no character).
    /// </summary>
    private static readonly bool OnWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

}
