// Stand-in for Rewired's HID device layer (the Rewired input library is not available here): the device, its button and
// value capabilities, the driver with its parsed elements, and the hid.dll calls. On Windows a device opens its device
// file (kernel32 CreateFile) and the native calls go to hid.dll; device files and hid.dll are Windows-only, so elsewhere a
// device never opens and the native calls fail. The reader receives no reports; what is set in these objects is kept.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Rewired.HID;
using Rewired.HID.Drivers;
using Rewired.Windows.RawInput;

namespace Rewired
{
    public enum JoystickSourceType { RawInput, HidReader }

    public class HidDevice : IDisposable
    {
        const uint GenericRead = 0x80000000, GenericWrite = 0x40000000, FileShareRead = 1, FileShareWrite = 2, OpenExisting = 3;
        SafeFileHandle handle;

        public HidDevice(string devicePath, HidElement[] buttonCaps, HidValueCaps[] valueCaps)
        {
            DevicePath = devicePath;
            ButtonCaps = buttonCaps;
            ValueCaps = valueCaps;
        }

        public string DevicePath { get; }
        public HidElement[] ButtonCaps { get; }
        public HidValueCaps[] ValueCaps { get; }
        public HidCapabilities Capabilities { get; set; }
        public string ProductName { get; set; }
        public bool UseAlternateName { get; set; }
        public IntPtr Handle => IsOpen ? handle.DangerousGetHandle() : IntPtr.Zero;
        public bool IsOpen => handle != null && !handle.IsInvalid && !handle.IsClosed;

        public void OpenDevice()
        {
            if (IsOpen || !OperatingSystem.IsWindows()) return;
            handle = CreateFile(DevicePath, GenericRead | GenericWrite, FileShareRead | FileShareWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
        }

        public void CloseDevice()
        {
            handle?.Dispose();
            handle = null;
        }

        public void Dispose() => CloseDevice();

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern SafeFileHandle CreateFile(string fileName, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

        public struct HidCapabilities
        {
            public ushort InputReportByteLength;
        }
    }

    public abstract class HidDeviceBase : IDisposable
    {
        protected HIDDeviceDriver _driver;
        protected Controller.Extension _controllerExtension;

        protected HidDeviceBase(HidDevice device) { Device = device; }

        public HidDevice Device { get; }
        public HidDevice Capabilities => Device;
        public string DeviceName => Device.ProductName;
        public int VendorId => 0;
        public int ProductId => 0;
        public Guid InterfaceGuid => Guid.Empty;
        public Guid ClassGuid => Guid.Empty;
        public DeviceType RawDeviceType => DeviceType.HID;
        public bool IsXInputDevice => false;
        public string InterfacePath => Device.DevicePath;
        public string ManufacturerName => string.Empty;
        public HIDDeviceDriver HidDriver => _driver;
        public Controller.Extension ControllerExtension => _controllerExtension;
        public bool IsConnected => Device.IsOpen;

        public virtual void Update(UpdateLoopType updateLoop) { }
        public virtual void UpdateFinished() { }
        public virtual void Acquire() { }
        public virtual void Unacquire() { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) Device.CloseDevice();
        }
    }

    public struct HidElement
    {
        public byte ReportId;
        public ushort UsagePage;
        public ushort LinkCollection;
        public bool IsRange;
        public ElementUsageRange Range;
        public ElementUsage NotRange;

        public struct ElementUsageRange
        {
            public ushort UsageMin, UsageMax;
        }

        public struct ElementUsage
        {
            public ushort Usage;
        }
    }

    public struct HidValueCaps
    {
        public byte ReportId;
        public ushort UsagePage;
        public ushort LinkCollection;
        public bool IsRange;
        public ushort ReportCount;
        public ushort BitSize;
        public int LogicalMin, LogicalMax, PhysicalMin, PhysicalMax;
        public uint Units, UnitsExp;
        public ValueRange Range;
        public ValueUsage NotRange;

        public struct ValueRange
        {
            public ushort UsageMin, UsageMax, DataIndexMin, DataIndexMax;
        }

        public struct ValueUsage
        {
            public ushort Usage, DataIndex;
        }
    }

    public sealed class HidInputReader : IDisposable
    {
        public HidInputReader(string devicePath, int reportLength, string deviceName, Action<IntPtr, int, int, float> onReport) { }

        public void ProcessReports() { }
        public void Dispose() { }
    }

    public static class HidNativeMethods
    {
        const int Failed = 0;
        static readonly bool windows = OperatingSystem.IsWindows();

        public struct HidUsageEntry
        {
            public ushort DataIndex;
            public ushort Reserved;
            public uint RawValue;
        }

        public static bool GetPreparsedData(IntPtr deviceHandle, ref IntPtr preparsedData) => windows && HidD_GetPreparsedData(deviceHandle, ref preparsedData);
        public static bool FreePreparsedData(IntPtr preparsedData) => windows && HidD_FreePreparsedData(preparsedData);
        public static int MaxDataListLength(int reportType, IntPtr preparsedData) => windows ? (int)HidP_MaxDataListLength(reportType, preparsedData) : 0;

        public static int GetData(int reportType, IntPtr dataList, ref uint dataLength, IntPtr preparsedData, IntPtr report, uint reportLength)
        {
            if (windows) return HidP_GetData(reportType, dataList, ref dataLength, preparsedData, report, reportLength);
            dataLength = 0;
            return Failed;
        }

        public static int GetUsages(int reportType, ushort usagePage, ushort linkCollection, IntPtr usageList, ref uint usageLength,
            IntPtr preparsedData, IntPtr report, uint reportLength)
        {
            if (windows) return HidP_GetUsages(reportType, usagePage, linkCollection, usageList, ref usageLength, preparsedData, report, reportLength);
            usageLength = 0;
            return Failed;
        }

        public static int GetUsageValueArray(int reportType, ushort usagePage, ushort linkCollection, ushort usage, IntPtr usageValue,
            ushort usageValueByteLength, IntPtr preparsedData, IntPtr report, uint reportLength) =>
            windows ? HidP_GetUsageValueArray(reportType, usagePage, linkCollection, usage, usageValue, usageValueByteLength, preparsedData, report, reportLength) : Failed;

        [DllImport("hid.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool HidD_GetPreparsedData(IntPtr deviceHandle, ref IntPtr preparsedData);

        [DllImport("hid.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool HidD_FreePreparsedData(IntPtr preparsedData);

        [DllImport("hid.dll")]
        static extern uint HidP_MaxDataListLength(int reportType, IntPtr preparsedData);

        [DllImport("hid.dll")]
        static extern int HidP_GetData(int reportType, IntPtr dataList, ref uint dataLength, IntPtr preparsedData, IntPtr report, uint reportLength);

        [DllImport("hid.dll")]
        static extern int HidP_GetUsages(int reportType, ushort usagePage, ushort linkCollection, IntPtr usageList, ref uint usageLength,
            IntPtr preparsedData, IntPtr report, uint reportLength);

        [DllImport("hid.dll")]
        static extern int HidP_GetUsageValueArray(int reportType, ushort usagePage, ushort linkCollection, ushort usage, IntPtr usageValue,
            ushort usageValueByteLength, IntPtr preparsedData, IntPtr report, uint reportLength);
    }
}

namespace Rewired.HID
{
    public struct HIDInfo
    {
        public ushort usagePage, usage;
        public int dataIndex, bitSize;
        public int logicalMin, logicalMax, physicalMin, physicalMax;
        public uint units, unitsExp;
    }

    public abstract class HIDValueElement
    {
        public byte reportId;
        public HIDInfo hidInfo;
        public int rawValue;
    }

    public sealed class HIDAxis : HIDValueElement { }
    public sealed class HIDHat : HIDValueElement { }

    public sealed class HIDButton
    {
        public bool rawValue;
        public float timestamp;
    }

    public sealed class HIDAccelerometer { }
    public sealed class HIDTouchpad { }

    public sealed class HIDGyroscope
    {
        public void Update(UpdateLoopType updateLoop) { }
    }

    public sealed class HidOutputReportHandler { }
}

namespace Rewired.HID.Drivers
{
    // A driver parses a device's input reports into its elements; the plain driver has none and parses nothing.
    public class HIDDeviceDriver
    {
        public HIDAxis[] axes = new HIDAxis[0];
        public HIDHat[] hats = new HIDHat[0];
        public HIDButton[] buttons = new HIDButton[0];
        public HIDAccelerometer[] accelerometers = new HIDAccelerometer[0];
        public HIDGyroscope[] gyroscopes = new HIDGyroscope[0];
        public HIDTouchpad[] touchpads = new HIDTouchpad[0];

        public int AxisCount => axes.Length;
        public int HatCount => hats.Length;
        public int ButtonCount => buttons.Length;
        public int AccelerometerCount => accelerometers.Length;
        public int GyroscopeCount => gyroscopes.Length;
        public int TouchpadCount => touchpads.Length;
        public virtual int VibrationMotorCount => 0;

        public virtual Controller.Extension CreateControllerExtension() => null;
        public virtual void ParseInputReport(IntPtr report, int length, float timestamp) { }
    }
}

namespace Rewired.Windows.RawInput
{
    public enum DeviceType { Mouse, Keyboard, HID }
}
