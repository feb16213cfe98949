using System.Collections;
using System.Runtime.InteropServices;
using GameInput;
using Rewired;
using Rewired.Config;
using Rewired.Data.Mapping;
using Rewired.HID;
using Rewired.HID.Drivers;
using Rewired.Integration.UnityUI;
using Rewired.Libraries.SharpDX.DirectInput;
using Rewired.Platforms;
using Rewired.UI.ControlMapper;

/// The game's input: driving, menu navigation, map categories and the control mapper, read through Rewired from the
/// default keys and joystick map of the game's input data.
public class InputTests : GameTest
{
    readonly List<string> heard = new List<string>();

    /// A player's car as its prefab holds it, with the input read by the driving code (the rest of the prefab is not
    /// needed for input, so it stays inactive).
    static CarInput PlayerCar(int playerNumber)
    {
        var car = AddTo<Car>(Root("Car"));
        car.PlayerNumber = playerNumber;
        var input = car.gameObject.AddComponent<CarInput>();
        input.Initialize();
        return input;
    }

    static void Press(KeyCode key)
    {
        Host.PressKey(key);
        Host.Frame();
        Host.ReleaseKey(key);
        Host.Frame();
    }

    [Fact]
    public void TwoPlayersDefaultKeysAndAJoysticksElementsDriveTheirCarsWhileTheRaceMapsAreOn()
    {
        Add<RewiredInputHandler>("Input", null);
        CarInput one = PlayerCar(1), two = PlayerCar(2);
        foreach (KeyCode key in new[] { KeyCode.W, KeyCode.A, KeyCode.Space, KeyCode.LeftShift, KeyCode.DownArrow, KeyCode.RightArrow })
            Host.PressKey(key);
        Host.Frame();

        Assert.Equal((1f, 0f, -1f), (one.GetAccelerationAxis(), one.GetBrakeAxis(), one.GetSteeringAxis()));
        Assert.True(one.GetHandbrake() && one.GetNitro());
        Assert.Equal((0f, 1f, 1f), (two.GetAccelerationAxis(), two.GetBrakeAxis(), two.GetSteeringAxis()));
        Assert.False(two.GetHandbrake() || two.GetNitro());

        // A switched off category reads nothing.
        Msg.Trigger("msg.on_input_deactivate_cat", "Race");
        Host.Frame();
        Assert.Equal((0f, false), (one.GetAccelerationAxis(), one.GetNitro()));
        Msg.Trigger("msg.on_input_activate_cat", "Race");
        Host.Frame();
        Assert.Equal(1f, one.GetAccelerationAxis());

        // Player two's joystick: stick, trigger axis and a button, with the larger of key and stick winning.
        Host.PlugJoystick(1);
        Host.SetJoystickElement(1, "Axis 1", -0.6f);
        Host.SetJoystickElement(1, "Axis 3", 0.8f);
        Host.SetJoystickElement(1, "Button 1", 1f);
        Host.ReleaseKey(KeyCode.RightArrow);
        Host.Frame();
        Assert.Equal((0.8f, 1f, -0.6f), (two.GetAccelerationAxis(), two.GetBrakeAxis(), two.GetSteeringAxis()));
        Assert.True(two.GetNitro());
        Assert.Equal(ControllerType.Joystick, ReInput.players.GetPlayer(1).controllers.GetLastActiveController().type);
        Host.PlugJoystick(1, false);
        Host.Frame();
        Assert.Equal((0f, 0f), (two.GetAccelerationAxis(), two.GetSteeringAxis()));

        one.ForceFullThrottle = true;
        one.ForceInverseSteering = true;
        Host.ReleaseKey(KeyCode.W);
        Host.Frame();
        Assert.Equal((1f, 0f, 1f), (one.GetAccelerationAxis(), one.GetBrakeAxis(), one.GetSteeringAxis()));
        Assert.False(one.GetHandbrake());
    }

    [Fact]
    public void TheDefaultKeysWalkAMenuPressItsButtonGoBackAndPause()
    {
        Obj("Events", null, typeof(EventSystem), typeof(RewiredStandaloneInputModule));
        var canvas = Add<GraphicRaycaster>("Canvas", null);
        canvas.tag = "MainCanvas";
        LoadingScreen.Instance = AddTo<LoadingScreen>(Root("Loading Screen"));
        var buttons = new[] { "Play", "Options", "Quit" }.Select(name => Add<MenuButton>(name, canvas, typeof(Button))).ToArray();
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].transform.localPosition = new Vector3(0f, -100f * i, 0f);
            buttons[i].TriggerMessage = "msg.on_" + buttons[i].name;
        }
        Add<UINavigationCrutch>("Navigation", null);
        Msg.Subscribe("msg.on_menu_back", () => heard.Add("back"));
        Msg.Subscribe("msg.on_show_pause_panel", (string who) => heard.Add("pause " + who));
        Msg.Subscribe("msg.on_Options", () => heard.Add("options"));
        Host.Frame();

        // A first press selects the first button; down moves to the next, return presses it.
        Press(KeyCode.RightArrow);
        Assert.Equal(buttons[0].gameObject, EventSystem.current.currentSelectedGameObject);
        Press(KeyCode.DownArrow);
        Press(KeyCode.DownArrow);
        Press(KeyCode.UpArrow);
        Assert.Equal(buttons[1].gameObject, EventSystem.current.currentSelectedGameObject);
        Press(KeyCode.Return);
        Press(KeyCode.Backspace);
        Press(KeyCode.Escape);
        Assert.Equal(new[] { "options", "back", "pause Player 1" }, heard);
        Assert.Equal("Backspace", UINavigationCrutch.BackButtonName);
    }

    [Fact]
    public void AKeyReboundInTheControlMapperDrivesItsActionAfterARestartAndTheOldKeyNoLonger()
    {
        Obj("Events", null, typeof(EventSystem));
        var canvas = Add<CanvasGroup>("Canvas", null);
        canvas.tag = "MainCanvas";
        // The scene wires the mapper's screen events to the game's messages.
        var mapper = Add<ControlMapper>("Control Mapper", null);
        var utils = mapper.gameObject.AddComponent<ControlMapperUtils>();
        mapper.onScreenOpened.AddListener(() => utils.Trigger("msg.on_input_mapper_visible"));
        mapper.onScreenClosed.AddListener(() => utils.Trigger("msg.on_input_mapper_hidden"));
        Add<RewiredInputHandler>("Input", null);
        Msg.Subscribe("msg.on_input_mapper_hidden", () => heard.Add("hidden"));
        Host.Frame();

        Msg.Trigger("msg.on_input_show_mapper");
        Assert.True(mapper.isOpen);
        Assert.False(canvas.interactable);
        Host.MapElement(0, 1, "I");
        mapper.Close(false);
        Assert.True(canvas.interactable);
        Assert.Equal(new[] { "hidden" }, heard);

        utils.SaveSettings();
        NewProcess();
        CarInput one = PlayerCar(1), two = PlayerCar(2);
        Host.PressKey(KeyCode.W);
        Host.Frame();
        Assert.Equal(0f, one.GetAccelerationAxis());
        Host.PressKey(KeyCode.I);
        Host.PressKey(KeyCode.UpArrow);
        Host.Frame();
        Assert.Equal((1f, 1f), (one.GetAccelerationAxis(), two.GetAccelerationAxis()));
    }
}

/// 003_part: the Windows input sources' own logic (HID parsing, key and mouse state, the joystick id registry).
public class InputSourceTests : GameTest
{
    /// A driver as Rewired's HID drivers are: it parses its device's report (here byte 0 the buttons, 1 the X axis, 2
    /// the hat) into its elements.
    class ReportDriver : HIDDeviceDriver
    {
        public ReportDriver()
        {
            buttons = new[] { new HIDButton(), new HIDButton() };
            axes = new[] { new HIDAxis { hidInfo = new HIDInfo { usagePage = 1, usage = 0x30, bitSize = 8, logicalMin = 0, logicalMax = 255 } } };
            hats = new[] { new HIDHat { hidInfo = new HIDInfo { usagePage = 1, usage = 0x39, bitSize = 4, logicalMin = 0, logicalMax = 7 } } };
        }

        public override void ParseInputReport(IntPtr report, int length, float timestamp)
        {
            byte pressed = Marshal.ReadByte(report, 0);
            for (int i = 0; i < buttons.Length; i++) buttons[i].rawValue = (pressed & (1 << i)) != 0;
            axes[0].rawValue = Marshal.ReadByte(report, 1);
            hats[0].rawValue = Marshal.ReadByte(report, 2);
        }
    }

    static HidDevice Device(HidElement[] buttonCaps = null, HidValueCaps[] valueCaps = null) => new HidDevice("hid#test", buttonCaps, valueCaps);

    static void Send(HidJoystick joystick, params byte[] report)
    {
        IntPtr buffer = Marshal.AllocHGlobal(report.Length);
        Marshal.Copy(report, 0, buffer, report.Length);
        joystick.UpdateValue(buffer, report.Length, 0, 0, 0f);
        Marshal.FreeHGlobal(buffer);
    }

    [Fact]
    public void AHidReportIsParsedIntoButtonsAxesAndHatsOfTheElementsItsCapsGive()
    {
        var joystick = new HidJoystick(0, JoystickSourceType.RawInput, IntPtr.Zero, Device(), new ReportDriver(), null);
        var axes = (CachedAxisSource)joystick.ElementIdentifier;
        Assert.Equal((2, 1, 1), (joystick.ButtonCount, joystick.AxisCount, joystick.PovCount));
        Assert.Equal(-1, joystick.HatValues[0]);

        Send(joystick, 0b01, 255, 2);
        Assert.Equal(new[] { true, false }, joystick.ButtonStates);
        Assert.Equal(1f, axes.GetAxisValue(0));
        Assert.Equal(9000, joystick.HatValues[0]);

        joystick.UpdateFinished();
        Send(joystick, 0b10, 127, 8);
        Assert.Equal(new[] { false, true }, joystick.ButtonStates);
        Assert.Equal(0f, axes.GetAxisValue(0));
        Assert.Equal(-1, joystick.HatValues[0]);
        Send(joystick, 0, 0, 7);
        Assert.Equal(-1f, axes.GetAxisValue(0));
        Assert.Equal(31500, joystick.HatValues[0]);

        // Signed axes are sign-extended; analog buttons read from zero.
        var signed = new HidAxisElement(0, 1, 0x31, 0, 8, -128, 127, -128, 127, 0, 0, 0, false);
        signed.RawValue = 0x80;
        Assert.Equal(-65535, signed.Value);
        var signedPad = new HidAxisElement(0, 1, 0x30, 0, 2, -1, 1, -1, 1, 0, 0, 0, false);
        signedPad.RawValue = 1;
        Assert.Equal(65535, signedPad.Value);
        var analogButton = new HidAxisElement(0, 9, 1, 0, 8, 0, 255, 0, 255, 0, 0, 0, true);
        Assert.Equal(0, analogButton.Value);
        analogButton.RawValue = 255;
        Assert.Equal(65535, analogButton.Value);

        // HidJoystick2 builds its elements from the device's caps.
        var buttons = new HidElement { UsagePage = 9, IsRange = true, Range = new HidElement.ElementUsageRange { UsageMin = 1, UsageMax = 4 } };
        var x = new HidValueCaps { UsagePage = 1, ReportCount = 1, BitSize = 8, LogicalMax = 255, NotRange = new HidValueCaps.ValueUsage { Usage = 0x30 } };
        var hat = new HidValueCaps { UsagePage = 1, ReportCount = 1, BitSize = 4, LogicalMax = 7, NotRange = new HidValueCaps.ValueUsage { Usage = 0x39, DataIndex = 1 } };
        var wheel = new HidValueCaps { UsagePage = 12, ReportCount = 1, BitSize = 8, LogicalMax = 255, NotRange = new HidValueCaps.ValueUsage { Usage = 0x238 } };
        var joystick2 = new HidJoystick2(0, JoystickSourceType.RawInput, 0, Device(new[] { buttons }, new[] { x, hat, wheel }));
        Assert.Equal((4, 1, 1), (joystick2.ButtonCount, joystick2.AxisCount, joystick2.PovCount));
    }

    static KeyboardInputEvent Key(KeyCode2 key, KeyEventKind state, int makeCode = 0) =>
        new KeyboardInputEvent { Key = key, State = state, MakeCode = makeCode };

    /// On Windows the keyboard reads 003's keyboard source (UpdateInputData) each update.
    [Fact]
    public void KeyEventsOfTheKeyboardSourceReachTheKeyboardAndDriveTheBoundActions()
    {
        var keyboard = new KeyboardSource(UpdateLoopSetting.Update);
        Host.UseKeyboardSource(keyboard);
        Player one = ReInput.players.GetPlayer(0), two = ReInput.players.GetPlayer(1);
        const int Throttle = 1, Nitro = 18;

        keyboard.ApplyKeyEvent(Key(KeyCode2.W, KeyEventKind.Pressed));
        keyboard.ApplyKeyEvent(Key(KeyCode2.Shift, KeyEventKind.Pressed, 54));
        Host.Frame();
        Assert.True(one.GetButton(Throttle) && two.GetButton(Nitro));
        Assert.False(one.GetButton(Nitro));

        // A tap between two updates shows for one update.
        keyboard.ApplyKeyEvent(Key(KeyCode2.W, KeyEventKind.Released));
        keyboard.ApplyKeyEvent(Key(KeyCode2.W, KeyEventKind.Pressed));
        keyboard.ApplyKeyEvent(Key(KeyCode2.W, KeyEventKind.Released));
        Host.Frame();
        Assert.True(one.GetButton(Throttle));
        Host.Frame();
        Assert.False(one.GetButton(Throttle));
        Assert.True(two.GetButton(Nitro));
    }

    [Fact]
    public void MouseEventsGiveButtonsDeltasAndWheel()
    {
        var mouse = new MouseInputSource(UpdateLoopSetting.Update);
        var data = new ControllerDataUpdater(3, 5);
        Host.Frame();
        mouse.DispatchEvent(new HidInputEvent { Device = HidDeviceInfo.LeftButtonDown, Value = 4, Flags = 6 });
        mouse.DispatchEvent(new HidInputEvent { Value = 6 });
        mouse.DispatchEvent(new HidInputEvent { Device = HidDeviceInfo.Wheel, UsagePage = -240 });
        mouse.UpdateInputData(data);
        Assert.Equal(new[] { 5f, -3f, -2f }, data.axisValues);
        Assert.Equal(new[] { true, false, false, false, false }, data.buttonValues);

        Host.Frame();
        mouse.DispatchEvent(new HidInputEvent { Device = HidDeviceInfo.Wheel, UsagePage = 30 });
        mouse.UpdateInputData(data);
        Assert.Equal(new[] { 0f, 0f, 1f }, data.axisValues);
        Assert.True(data.buttonValues[0]);

        mouse.DispatchEvent(new HidInputEvent { Device = (HidDeviceInfo)2 });
        Host.Frame();
        mouse.UpdateInputData(data);
        Assert.False(data.buttonValues[0]);
    }

    [Fact]
    public void TheRegistryGivesARepluggedJoystickItsIds()
    {
        int nextId = 0;
        var manager = new JoystickInputManager(UpdateLoopSetting.Update, false, IntPtr.Zero, UnknownMap, () => nextId++);
        manager.Initialize();
        Guid padA = Guid.NewGuid(), padB = Guid.NewGuid();

        object a = Plug(manager, (padA, "Pad A"))[0];
        Plug(manager, (padA, "Pad A"), (padB, "Pad B"));
        object b = Plug(manager, (padB, "Pad B"))[0];
        object[] again = Plug(manager, (padA, "Pad A"), (padB, "Pad B"));

        Assert.Equal((0, 1), (Id(a), Id(b)));
        Assert.Equal(new[] { 0, 1 }, Array.ConvertAll(again, Id));
        object c = Plug(manager, (Guid.NewGuid(), "Pad C"), (padA, "Pad A"))[1];
        Assert.Equal(2, Id(c));
    }

    [Fact]
    public void ARelativeAxisThatMovesAlongXAloneReachesTheJoysticksState()
    {
        const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        Type state = typeof(JoystickInputManager).GetNestedType("JoystickButtonState", any);
        object joystick = Activator.CreateInstance(state, new ControllerInputSource(new DirectInput(), Guid.NewGuid()), UpdateLoopSetting.Update);
        var read = (ButtonReportData)state.GetProperty("CurrentData").GetValue(joystick);
        // A device whose axes report movement, as the manager sets one up: range -100..100.
        state.GetMethod("BeginFrame").Invoke(joystick, new object[] { -100, 100, 0, 1f });
        read.axisX = 50;
        state.GetMethod("PollButtons").Invoke(joystick, null);
        Assert.True(((ButtonReportData)state.GetProperty("CurrentData").GetValue(joystick)).axisX > 0);
    }

    static HardwareJoystickMap_InputManager UnknownMap(BridgedControllerHWInfo info) =>
        new HardwareJoystickMap_InputManager { isUnknownController = true, map = new HardwareJoystickMap.Platform_DirectInput_Base() };

    static int Id(object joystick) => (int)joystick.GetType().GetProperty("rewiredId").GetValue(joystick);

    /// The devices the DirectInput enumeration would find after a plug or unplug, handed to the manager as its
    /// enumeration does (DirectInput itself finds none here); returns the manager's joysticks in order.
    static object[] Plug(JoystickInputManager manager, params (Guid guid, string name)[] devices)
    {
        const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        Type record = typeof(JoystickInputManager).GetNestedType("DeviceRecord", any);
        Type bridged = typeof(JoystickInputManager).GetNestedType("BridgedJoystick", any);
        Type state = typeof(JoystickInputManager).GetNestedType("JoystickButtonState", any);
        var records = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(record));
        foreach ((Guid guid, string name) in devices)
        {
            var source = new ControllerInputSource(new DirectInput(), guid);
            var info = new DeviceInfo2 { InstanceGuid = guid, ProductName = name };
            object joystick = Activator.CreateInstance(bridged, Activator.CreateInstance(state, source, UpdateLoopSetting.Update),
                (Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager>)UnknownMap);
            bridged.GetField("instanceGuidValue").SetValue(joystick, guid);
            bridged.GetField("defaultName").SetValue(joystick, name);
            records.Add(Activator.CreateInstance(record, joystick, info));
        }
        typeof(JoystickInputManager).GetMethod("ApplyJoystickList", any).Invoke(manager, new object[] { records });
        var list = (IList)typeof(JoystickInputManager).GetField("devices", any).GetValue(manager);
        var result = new object[list.Count];
        list.CopyTo(result, 0);
        return result;
    }
}
