// Stand-in for Rewired's Windows platform helpers (the Rewired input library and the Windows API are not available
// here): raw-input event data, window and hook helpers, device-name and special-device lookups and native state reads.
// No window, hook or device notification exists here: windows get no handle, lookups find nothing, reads return 0.
using System;
using System.Runtime.InteropServices;
using Rewired;
using Rewired.Platforms;
using Rewired.Utils.Classes.Data;
using Rewired.Utils.Interfaces;

// Raw-input mouse button flags (down/up pairs per button; wheel).
[Flags]
public enum HidDeviceInfo { LeftButtonDown = 0x1, RightButtonDown = 0x4, Wheel = 0x400 }

public enum HidReportType { Absolute = 1 }

[Flags]
public enum ScanCodeFlags { }

public enum KeyEventKind { Released, Pressed, Held }

// Windows virtual-key codes.
public enum KeyCode2
{
    None = 0, Back = 8, Tab = 9, Clear = 12, Return = 13, Shift = 16, Control = 17, Menu = 18, Pause = 19, Capital = 20, Escape = 27,
    Space = 32, Prior = 33, Next = 34, End = 35, Home = 36, Left = 37, Up = 38, Right = 39, Down = 40, Snapshot = 44, Insert = 45,
    Delete = 46, Help = 47, D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
    A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, LWin = 91, RWin = 92, Apps = 93,
    NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
    Multiply = 106, Add = 107, Subtract = 109, Decimal = 110, Divide = 111,
    F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, NumLock = 144, Scroll = 145,
    LShiftKey = 160, RShiftKey = 161, LControlKey = 162, RControlKey = 163, LMenu = 164, RMenu = 165,
    Oem1 = 186, OemPlus = 187, OemComma = 188, OemMinus = 189, OemPeriod = 190, Oem2 = 191, Oem3 = 192,
    Oem4 = 219, Oem5 = 220, Oem6 = 221, Oem7 = 222, Oem8 = 223
}

public struct RawHidReport
{
    public IntPtr Handle;
    public HidDeviceInfo Device;
    public uint Usage;
    public uint RawData;
    public HidReportType ReportType;
    public int UsagePage;
    public int Value;
    public int Flags;
}

public struct RawKeyboardData
{
    public IntPtr Handle;
    public int ExtraInformation;
    public KeyCode2 Key;
    public int MakeCode;
    public ScanCodeFlags ScanCodeFlags;
    public KeyEventKind State;
}

public static class NativeStateReader
{
    public static HidDevice FromJsonString(string json) => null;
    public static int ElLZoHuBxxsiVTrldSQYwJwRnAR(ref DeviceInterop.NativeDataFormat format, NativeBuffer buffer) => 0;
}

namespace Rewired
{
    public static class ControllerNameFormatter
    {
        public static string GetExtendedDataAsJsonString(Guid hardwareGuid) => null;
        public static DeviceEventKind IzvXuIvaBEMiRzvxAqooelJmRUA(uint message) => (DeviceEventKind)message;
    }

    public static class DeviceLoader
    {
        public static string GetJsonIfXInputDeviceWithoutEnumeration(HidDevice device, Guid productGuid, string defaultName, string productName) => string.Empty;
    }

    public static class DeviceNameMatcher
    {
        // XInput devices carry "IG_" in their device interface path.
        public static bool IsXInputDevice(string devicePath, string productName, string manufacturer, Guid productGuid) =>
            !string.IsNullOrEmpty(devicePath) && devicePath.IndexOf("IG_", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public static class SpecialDevices
    {
        public static bool RequiresRelativeToAbsoluteAxisConversion(ushort vendorId, ushort productId, string productName) => false;

        public static bool GetRelativeAxisRanges(ushort vendorId, ushort productId, string productName, out int range, out int tolerance, out int timestampRange)
        {
            range = tolerance = timestampRange = 0;
            return false;
        }

        public static float GetRelativeToAbsoluteAxisEventTimeout(ushort vendorId, ushort productId, string productName) => 0f;
    }
}

namespace Rewired.Platforms
{
    public enum Platform { Windows, OSX, Linux }

    public enum EditorPlatform { None }

    // Window message codes (focus gained 7, lost 8).
    public enum DeviceEventKind { }

    public enum DirectInputAxis
    {
        X = 1, Y, Z, ROTATION_X, ROTATION_Y, ROTATION_Z, SLIDER_1, SLIDER_2,
        VELOCITY_X, VELOCITY_Y, VELOCITY_Z, ANGULAR_VELOCITY_X, ANGULAR_VELOCITY_Y, ANGULAR_VELOCITY_Z, VELOCITY_SLIDER_1, VELOCITY_SLIDER_2,
        ACCEL_X, ACCEL_Y, ACCEL_Z, ANGULAR_ACCEL_X, ANGULAR_ACCEL_Y, ANGULAR_ACCEL_Z, ACCEL_SLIDER_1, ACCEL_SLIDER_2,
        FORCE_X, FORCE_Y, FORCE_Z, TORQUE_X, TORQUE_Y, TORQUE_Z, FORCE_SLIDER_1, FORCE_SLIDER_2
    }

    public enum RawInputAxis { X, Y, Z, XRot, YRot, ZRot, Slider0, Slider1, Brake, Gas, Steering, Other }

    public readonly struct NativePointer
    {
        readonly IntPtr value;

        NativePointer(IntPtr value) { this.value = value; }

        public static explicit operator NativePointer(IntPtr value) => new NativePointer(value);

        public int AsInt32() => unchecked((int)value.ToInt64());
    }

    public sealed class MessageWindow : IDisposable
    {
        WindowProcDelegate windowProc;

        public delegate IntPtr WindowProcDelegate(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public MessageWindow(string className, bool messageOnly, WindowProcDelegate windowProc) { this.windowProc = windowProc; }

        public IntPtr NekyQKjDLibNvibYpfyatkHsNYS => IntPtr.Zero;

        public void CkwlHiMxJtCYjlGoxPFFdRIXvtd(WindowProcDelegate windowProc) => this.windowProc = windowProc;

        public void Dispose() => windowProc = null;
    }

    public sealed class WindowsHook : IDisposable
    {
        public void InstallHook(Delegate handler, bool messagesToAllWindows) { }
        public void Dispose() { }
    }
}

namespace Rewired.Utils.Interfaces
{
    public static class DeviceInterop
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct NativeDataFormat
        {
            public uint PmiiNIxWMtFPbNgcMcMWrTdqqII;
            public bool TwumaUTdbGcxkiGtzwhHIWQzsnzB;
            public bool CJxaAeHxXqEMlgbUhRkoBcLEhic;
            public bool ywdbqVTXTxeaafYFaJdKTYyPpwlK;
            public bool FEzcRGXTjSwjUWnOIePRQvaqtvf;
            public IntPtr pNXFKUcGdeYkFNfvmqMjRnnNJXKA;
        }

        // The first field holds the structure's own size.
        [StructLayout(LayoutKind.Sequential)]
        public struct NativeDataFormatFactory
        {
            public uint PmiiNIxWMtFPbNgcMcMWrTdqqII;

            public static NativeDataFormatFactory NLTJdQmiqJUWRQHDdvpXYYaUoUG() =>
                new NativeDataFormatFactory { PmiiNIxWMtFPbNgcMcMWrTdqqII = (uint)Marshal.SizeOf<NativeDataFormatFactory>() };
        }
    }
}
