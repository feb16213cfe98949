// Stand-in for Rewired's platform input manager base and the data it hands to Rewired (the Rewired input library is not
// available here): a platform back-end (003_part's JoystickInputManager) derives from PlatformInputManager and raises
// its device events; on Windows, WindowsPlatform creates and drives one.
using System;
using Rewired.Data;
using Rewired.Interfaces;

public interface IInputDeviceManager { }

namespace Rewired.Interfaces
{
    public interface IInputSource { }
    public interface IInputManagerJoystickPublic
    {
        int rewiredId { get; }
        long? systemId { get; }
    }
    public interface IUnifiedKeyboardSource
    {
        HardwareControllerMap_Game ControllerMap { get; }
        void UpdateInputData(ControllerDataUpdater dataUpdater);
    }
    public interface IUnifiedMouseSource
    {
        HardwareControllerMap_Game ControllerMap { get; }
        void UpdateInputData(ControllerDataUpdater dataUpdater);
    }
}

namespace Rewired
{
    public enum InputSource { RawInput, DirectInput, HID }

    public enum ControlDeviceType { Other, Keyboard, Mouse, Joystick, Custom, Touch, Pen }

    public abstract class PlatformInputManager
    {
        protected Action<BridgedController> _DeviceConnectedEvent;
        protected Action<ControllerDisconnectedEventArgs> _DeviceDisconnectedEvent;
        protected Action<UpdateControllerInfoEventArgs> _UpdateControllerInfoEvent;
        protected Action _SystemDeviceConnectedEvent;
        protected Action _SystemDeviceDisconnectedEvent;

        public abstract PlatformInputManager primaryInputManager { get; }
        public abstract IInputSource inputSource { get; }
        public abstract InputSource inputSourceType { get; }

        public abstract void Initialize();
        public abstract void Update(UpdateLoopType updateLoop);
        public abstract void OnDestroy();
        public abstract Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate();
        public abstract void UpdateControllerData(int inputManagerId, ControllerDataUpdater data);
        public abstract void SystemDeviceConnected();
        public abstract void SystemDeviceDisconnected();
        public abstract void SetUnityJoystickId(int joystickId, int unityJoystickId);
        public abstract IUnifiedMouseSource GetUnifiedMouseSource();
        public abstract IUnifiedKeyboardSource GetUnifiedKeyboardSource();

        // Rewired's own subscription to the back-end's device events.
        internal void HandDeviceEventsTo(Action<BridgedController> connected, Action<ControllerDisconnectedEventArgs> disconnected)
        {
            _DeviceConnectedEvent += connected;
            _DeviceDisconnectedEvent += disconnected;
        }
    }

    public sealed class InputSourceWrapper<T> : IInputSource
    {
        internal readonly T source;

        public InputSourceWrapper(T source) { this.source = source; }
    }

    public sealed class ControllerDataUpdater
    {
        public ControllerDataUpdater(int axisCount, int buttonCount)
        {
            axisValues = new float[axisCount];
            buttonValues = new bool[buttonCount];
        }

        public int axisCount => axisValues.Length;
        public int buttonCount => buttonValues.Length;
        public float[] axisValues { get; }
        public bool[] buttonValues { get; }
        public bool hasReceivedInput { get; set; }
    }

    public class BridgedControllerHWInfo
    {
        public InputSource inputManagerSource;
        public InputSource inputSource;
        public ControlDeviceType deviceType;
        public string hw_productName;
        public Guid hw_deviceGuid;
        public int hw_productId;
        public PidVid hw_pidVid;
        public bool hw_isBluetoothDevice;
        public string hw_bluetoothDeviceName;
        public string hardwareIdentifier;
        public int hardwareHatCount;
        public int hardwareAxisCount;
        public int hardwareButtonCount;
        public string definitionMatchTag;
    }

    public sealed class BridgedController : BridgedControllerHWInfo
    {
        public IInputManagerJoystickPublic sourceJoystick;
        public HardwareControllerMap_Game gameHardwareMap;
        public string instanceName;
        public string productName;
        public bool isXInputDevice;
        public int axisCount;
        public int buttonCount;
        public UnknownControllerHat[] unknownControllerHats;
        public Guid controllerTypeGuid;
        public Controller.Extension controllerExtension;
    }

    public sealed class ControllerDisconnectedEventArgs : EventArgs
    {
        public ControllerDisconnectedEventArgs(int joystickId) { this.joystickId = joystickId; }

        public int joystickId { get; }
    }

    public sealed class UpdateControllerInfoEventArgs : EventArgs
    {
        public UpdateControllerInfoEventArgs(IInputManagerJoystickPublic joystick) { this.joystick = joystick; }

        public IInputManagerJoystickPublic joystick { get; }
    }

    public sealed class UnknownControllerHat
    {
        public UnknownControllerHat(HatButtons buttons) { this.buttons = buttons; }

        public HatButtons buttons { get; }

        public sealed class HatButtons
        {
            public HatButtons(int[] buttonIndices) { this.buttonIndices = buttonIndices; }

            public int[] buttonIndices { get; }
        }
    }
}

namespace Rewired.Data
{
    // A DirectInput product guid starts with the product id (high word) and vendor id (low word).
    public readonly struct PidVid
    {
        public PidVid(Guid productGuid)
        {
            byte[] bytes = productGuid.ToByteArray();
            vendorId = BitConverter.ToUInt16(bytes, 0);
            productId = BitConverter.ToUInt16(bytes, 2);
        }

        public ushort vendorId { get; }
        public ushort productId { get; }
    }
}
