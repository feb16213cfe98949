/*
 * Describes an input device's identity and driver: its name, vendor and product ids, interface and
 * class GUIDs, raw device type, path, manufacturer, HID capabilities and driver, and whether it is
 * XInput or connected. It also declares Update for a given UpdateLoopType, UpdateFinished, Acquire
 * and Unacquire, and is disposable.
 */
using System;
using Rewired;
using Rewired.HID.Drivers;
using Rewired.Windows.RawInput;

internal interface IInputDeviceInfo : IDisposable
{
    HidDevice Capabilities
    {
        get;
    }

    string DeviceName
    {
        get;
    }

    int VendorId
    {
        get;
    }

    int ProductId
    {
        get;
    }

    Guid InterfaceGuid
    {
        get;
    }

    Guid ClassGuid
    {
        get;
    }

    DeviceType RawDeviceType
    {
        get;
    }

    bool IsXInputDevice
    {
        get;
    }

    string InterfacePath
    {
        get;
    }

    string ManufacturerName
    {
        get;
    }

    HIDDeviceDriver HidDriver
    {
        get;
    }

    Controller.Extension ControllerExtension
    {
        get;
    }

    bool IsConnected
    {
        get;
    }

    void Update(UpdateLoopType updateLoop);

    void UpdateFinished();

    void Acquire();

    void Unacquire();
}
