/*
 * Describes a polled input device. On top of the device info it inherits, it adds its index,
 * source type and native handle. It exposes the current button and hat arrays, with counts of
 * buttons, axes and POVs, and its acquisition and vibration state. UpdateValue is a raw entry
 * point that takes a pointer, three ints and a float.
 */
using System;
using Rewired;

internal interface IHidDeviceSource : IDisposable, IInputDeviceInfo
{
    int DeviceIndex
    {
        get;
    }

    JoystickSourceType SourceType
    {
        get;
    }

    IntPtr SourceHandle
    {
        get;
    }

    bool[] ButtonStates
    {
        get;
    }

    int[] HatValues
    {
        get;
    }

    int ButtonCount
    {
        get;
    }

    int AxisCount
    {
        get;
    }

    int PovCount
    {
        get;
    }

    bool IsAcquired
    {
        get;
    }

    bool SupportsVibration
    {
        get;
    }

    int VibrationMotorCount
    {
        get;
    }

    AxisCollector ElementIdentifier
    {
        get;
    }

    InputSource Source
    {
        get;
    }

    void UpdateValue(IntPtr p0, int p1, int p2, int p3, float p4);

    /// <summary>
    /// The id can be changed after construction, so DeviceIndex is not fixed for the object's
    /// lifetime.
    /// </summary>
    void SetJoystickId(int joystickId);
}
