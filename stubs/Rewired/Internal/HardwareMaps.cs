// Stand-in for Rewired's hardware controller maps (the Rewired input library is not available here): the definitions
// that tell a platform back-end where each joystick element comes from (axis, button, hat or custom calculation), and
// the game-side map a back-end builds for Rewired, of which the stand-in keeps what names a source's data: the element
// identifiers (id, name) and the elements of each axis and button. The definitions hold what is set in them; none ship here.
using System;
using System.Collections.Generic;
using Rewired.Data.Mapping;
using Rewired.Utils.Classes;
using Rewired.Utils.Classes.Data;

namespace Rewired
{
    public enum AxisRange { Full, Positive, Negative }
    public enum Pole { Positive, Negative }
    public enum AxisDirection { Horizontal, Vertical }
    public enum HatType { Eight, Four }
    public enum HatDirection { Up, UpRight, Right, DownRight, Down, DownLeft, Left, UpLeft }
    public enum HardwareElementSourceTypeWithHat { Axis, Button, Hat, CustomCalculation }
    public enum AxisCalibrationType { Normalized, Raw, Calibrated }
    public enum AxisSensitivityType { Sensitivity }
    public enum AxisCoordinateMode { Absolute, Relative }
    public enum SpecialAxisType { None }
    public enum ControllerElementType { Axis, Button }
    public enum InputPlatform { DirectInput, RawInput }

    public struct HardwareControllerMapIdentifier
    {
        public Guid guid;
    }

    public sealed class ControllerElementIdentifier
    {
        internal readonly string name;

        public ControllerElementIdentifier(int id, string name, string positiveName, string negativeName, ControllerElementType elementType,
            bool isMappableInControllerMapper)
        {
            this.id = id;
            this.name = name;
        }

        public int id { get; }
    }

    public sealed class AxisCalibrationData
    {
        public static AxisCalibrationData Raw => new AxisCalibrationData();
    }

    public sealed class HardwareControllerMap_Game
    {
        internal readonly ControllerElementIdentifier[] elementIdentifiers;
        internal readonly int[] buttonElementIds, axisElementIds;

        public HardwareControllerMap_Game(string controllerName, HardwareControllerMapIdentifier identifier, ControllerElementIdentifier[] elementIdentifiers,
            int[] buttonElementIds, int[] axisElementIds, AxisCalibrationData[] axisCalibrations, AxisRange[] axisRanges,
            HardwareAxisInfo[] axisInfos, HardwareButtonInfo[] buttonInfos, UnknownControllerHat[] unknownControllerHats)
        {
            this.elementIdentifiers = elementIdentifiers;
            this.buttonElementIds = buttonElementIds;
            this.axisElementIds = axisElementIds;
        }
    }

    public sealed class HardwareJoystickMap_InputManager
    {
        public HardwareControllerMapIdentifier hardwareMapIdentifier;
        public string controllerName = "Unknown Controller";
        public int axisCount;
        public int buttonCount;
        public bool isUnknownController;
        public HardwareJoystickMap.Platform map;

        public HardwareControllerMap_Game ToGameHardwareControllerMap() =>
            new HardwareControllerMap_Game(controllerName, hardwareMapIdentifier, new ControllerElementIdentifier[0], new int[0], new int[0],
                new AxisCalibrationData[0], new AxisRange[0], new HardwareAxisInfo[0], new HardwareButtonInfo[0], null);
    }

    // A custom calculation combines source values into one element value; none is defined here, so Process fails.
    public class CustomCalculation : SerializedMethod { }
}

namespace Rewired.Data.Mapping
{
    public sealed class HardwareAxisInfo
    {
        public HardwareAxisInfo(AxisCoordinateMode dataFormat, bool excludeFromPolling, SpecialAxisType specialAxisType) { }
    }

    public sealed class HardwareButtonInfo { }

    public static class HardwareJoystickMap
    {
        public abstract class Platform
        {
            public InputPlatform platform;
        }

        public abstract class Platform_RawOrDirectInput : Platform
        {
            public Axis_Base[] Axes_orig;
            public Button_Base[] Buttons_orig;

            public class Element
            {
                public CustomCalculation customCalculation;
                public CustomCalculationSourceData[] customCalculationSourceData;
            }

            public class Axis_Base : Element
            {
                public HardwareElementSourceTypeWithHat sourceType;
                public int sourceAxis;
                public int sourceButton;
                public Pole buttonAxisContribution;
                public int sourceHat;
                public AxisDirection sourceHatDirection;
                public AxisRange sourceHatRange;
                public bool invert;
            }

            public class Button_Base : Element
            {
                public HardwareElementSourceTypeWithHat sourceType;
                public int sourceButton;
                public bool ignoreIfButtonsActive;
                public int[] ignoreIfButtonsActiveButtons;
                public bool requireMultipleButtons;
                public int[] requiredButtons;
                public int sourceAxis;
                public Pole sourceAxisPole;
                public float axisDeadZone;
                public int sourceHat;
                public HatDirection sourceHatDirection;
                public HatType sourceHatType;
            }

            public class CustomCalculationSourceData
            {
                public int sourceType;
                public int sourceButton;
                public int sourceAxis;
                public AxisRange sourceAxisRange;
                public AxisCalibrationType axisCalibrationType;
                public float axisZero;
                public float axisMin;
                public float axisMax;
                public float axisDeadZone;
                public bool invert;
            }
        }

        public class Platform_DirectInput_Base : Platform_RawOrDirectInput
        {
            public Platform_DirectInput_Base() { platform = InputPlatform.DirectInput; }
        }

        public class Platform_RawInput_Base : Platform_RawOrDirectInput
        {
            public Platform_RawInput_Base() { platform = InputPlatform.RawInput; }
        }
    }
}

namespace Rewired.Utils.Classes
{
    // A serialized method call: values are added, Process runs the method and leaves its Result. Without a method to run
    // (none is defined here), Process consumes the values and fails.
    public class SerializedMethod
    {
        readonly List<float> data = new List<float>();

        public TypeWrapper.DataType ResultType { get; protected set; }
        public TypeWrapper Result { get; protected set; }

        public void AddData(float value) => data.Add(value);

        public bool Process()
        {
            data.Clear();
            return false;
        }
    }
}

namespace Rewired.Utils.Classes.Data
{
    public sealed class TypeWrapper
    {
        readonly float value;

        public enum DataType { None, Float, SingleFloat = Float }

        public TypeWrapper(float value)
        {
            this.value = value;
            type = DataType.Float;
        }

        public DataType type { get; }

        public static explicit operator float(TypeWrapper wrapper) => wrapper.value;
    }
}
