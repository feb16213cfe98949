// Stand-in for the DirectInput wrapper that Rewired's Windows back-end uses (the Rewired input library and DirectInput
// are not available here): device enumeration finds no game controllers, and a joystick source opened anyway has no
// axes, buttons or hats and reads nothing. The flag values are DirectInput's.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rewired.Libraries.SharpDX.DirectInput;

public enum DeviceClass { GameController = 4 }

public enum DeviceQueryFlags { AttachedOnly = 1 }

[Flags]
public enum ConnectionFlags { NonExclusive = 2, Background = 8 }

public enum AxisKind { Absolute = 1 }

// Object type flags: axis, absolute axis, button, point-of-view hat, any instance, optional.
[Flags]
public enum AxisFlags : uint
{
    AbsoluteAxis = 0x2,
    IhyaReFSNhirlrmQhJwnDFRjsyvf = 0x3,
    RqhHFOxnCggWJeLYhxpCRGLyAlgE = 0xC,
    fgInBpWAarNLfsykwDlpMfWUEud = 0x10,
    haNexPhuNVlCOzEfjFzyOsEvOud = 0xFFFF00,
    bTpgSSbUPxYnZXKcChTwubnXpsk = 0x80000000
}

public readonly struct AxisRange2
{
    public AxisRange2(int minimum, int maximum)
    {
        this.minimum = minimum;
        this.maximum = maximum;
    }

    public int minimum { get; }
    public int maximum { get; }
}

public sealed class DeviceInfo2
{
    public Guid InstanceGuid;
    public Guid ProductGuid;
    public string InstanceName;
    public string ProductName;
    public int Type;
}

public sealed class DeviceInfo
{
    public Guid hardwareGuid;
    public string InterfacePath = string.Empty;
    public string ProductName = string.Empty;
    public int VendorId;
    public int ProductId;
    public int ExtendedFlags;
    public AxisRange2 AxisRange { get; set; }
    public AxisKind AxisMode { get; set; }
}

public sealed class DeviceCapabilities
{
    public int AxisCount;
    public int ButtonCount;
    public int PovCount;
}

public sealed class DeviceObjectInfo
{
    public DeviceObjectId Identifier;

    public struct DeviceObjectId
    {
        public AxisFlags Flags;
    }
}

public sealed class ControllerInputSource
{
    public ControllerInputSource(DirectInput directInput, Guid instanceGuid)
    {
        Info = new DeviceInfo { hardwareGuid = instanceGuid };
    }

    public DeviceInfo Info { get; }
    public DeviceCapabilities Capabilities { get; } = new DeviceCapabilities();
    public DeviceCapabilities DeviceInfo => Capabilities;

    public IList<DeviceObjectInfo> GetObjects() => new List<DeviceObjectInfo>();
    public void SetCooperativeLevel(IntPtr windowHandle, ConnectionFlags flags) { }
    public void Acquire() { }
    public void Activate() { }
    public void CloseDevice() { }
    public void ReadState(object state) { }
}

namespace Rewired.Libraries.SharpDX.DirectInput
{
    public sealed class DirectInput
    {
        public IList<DeviceInfo2> GetDevices() => new ReadOnlyCollection<DeviceInfo2>(new DeviceInfo2[0]);
        public IList<DeviceInfo2> GetDevices(DeviceClass deviceClass, DeviceQueryFlags flags) => GetDevices();
        public int GetDeviceCount(DeviceClass deviceClass, DeviceQueryFlags flags) => 0;
    }

    // The aspect of a device object: position, velocity, acceleration, force.
    public enum ObjectAttributeFlags
    {
        zLrnnNUSruqVOLgPulWirkSOESV = 0x100,
        alHIgDWbWoyTdPSISgqAsElWeBo = 0x200,
        HrzxOORfbugihAGHESXTLTTzDOz = 0x300,
        EjQQrGsNoaDuTZIRPCJJDpPQeGoO = 0x400
    }

    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class DataFormatAttribute : Attribute
    {
        public DataFormatAttribute(object flags) { Flags = flags; }

        public object Flags { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DataObjectFormatAttribute : Attribute
    {
        public DataObjectFormatAttribute(int arrayCount, AxisFlags typeFlags) : this(null, arrayCount, typeFlags, 0) { }
        public DataObjectFormatAttribute(string guid, AxisFlags typeFlags, ObjectAttributeFlags flags) : this(guid, 0, typeFlags, flags) { }
        public DataObjectFormatAttribute(string guid, int arrayCount, AxisFlags typeFlags) : this(guid, arrayCount, typeFlags, 0) { }

        public DataObjectFormatAttribute(string guid, int arrayCount, AxisFlags typeFlags, ObjectAttributeFlags flags)
        {
            Guid = guid;
            ArrayCount = arrayCount;
            TypeFlags = typeFlags;
            Flags = flags;
        }

        public string Guid { get; }
        public int ArrayCount { get; }
        public AxisFlags TypeFlags { get; }
        public ObjectAttributeFlags Flags { get; }
    }
}
