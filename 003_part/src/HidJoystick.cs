using System;
using Rewired;
using Rewired.HID;
using Rewired.HID.Drivers;

/// <summary>
/// An HID-based joystick device.
/// </summary>
internal class HidJoystick : HidDeviceBase, IDisposable, IInputDeviceInfo, IHidDeviceSource {

    #region Member Variables

    private int _joystickId; // the Rewired device id for the joystick
    private JoystickSourceType _joystickSourceType; // the source type
    private IntPtr _joystickSourceHandle; // the OS HANDLE or pointer to the device object
    private ButtonLoopSet _buttons; // Buttons polling and state data
    private HidAxisElement[] _axes; // Axes descriptors
    private HidHatElement[] _hats; // Hat descriptors
    private int[] _hatButtonValues; // Button values of hats
    private HIDAccelerometer[] _accelerometers;  // Accelerometers
    private HIDGyroscope[] _gyroscopes;  // Gyroscopes
    private HIDTouchpad[] _touchpads; // Touchpads

    // Counts
    private int _buttonCount;
    private int _axisCount;
    private int _hatCount;
    private int _accelerometerCount;
    private int _gyroscopeCount;
    private int _touchpadCount;

    private HidOutputReportHandler _outputReportHandler;
    private CachedAxisSource _deviceInfo;
    private bool _isDisposed;

    #endregion

    #region Public Properties

    /// <summary>
    /// The joystick id assigned by Rewired.
    /// </summary>
    public int DeviceIndex { get { return _joystickId; } }

    /// <summary>
    /// The source type.
    /// </summary>
    public JoystickSourceType SourceType { get { return _joystickSourceType; } }

    /// <summary>
    /// The OS HANDLE or pointer for the device.
    /// </summary>
    public IntPtr SourceHandle { get { return _joystickSourceHandle; } }

    /// <summary>
    /// The current button values.
    /// </summary>
    public bool[] ButtonStates { get { return _buttons.Current.effectiveValue; } }

    /// <summary>
    /// The current hat button values.
    /// </summary>
    public int[] HatValues { get { return _hatButtonValues; } }

    /// <summary>
    /// The number of buttons on the device.
    /// </summary>
    public int ButtonCount { get { return _buttonCount; } }

    /// <summary>
    /// The number of axes on the device.
    /// </summary>
    public int AxisCount { get { return _axisCount; } }

    /// <summary>
    /// The number of hats on the device.
    /// </summary>
    public int PovCount { get { return _hatCount; } }

    /// <summary>
    /// True if the device has any buttons, axes or hats.
    /// </summary>
    public bool IsAcquired { get { return _buttonCount > 0 || _axisCount > 0 || _hatCount > 0; } }

    /// <summary>
    /// True if the device has a supported vibration mechanism.
    /// </summary>
    public bool SupportsVibration {
        // A device without a driver reports no vibration support instead of throwing.
        get {
            if (_driver == null) return false;
            return _driver.VibrationMotorCount > 0;
        }
    }

    /// <summary>
    /// The number of vibration motors available.
    /// </summary>
    public int VibrationMotorCount {
        // Returns the vibration motor count, zero without a driver.
        get {
            if (_driver == null) return 0;
            return _driver.VibrationMotorCount;
        }
    }

    /// <summary>
    /// Gets the source of this device.
    /// </summary>
    public InputSource Source { get { return InputSource.HID; } }

    /// <summary>
    /// The device info.
    /// </summary>
    public AxisCollector ElementIdentifier { get { return _deviceInfo; } }

    #endregion

    /// <summary>
    /// Constructor.
    /// </summary>
    public HidJoystick(int joystickId, JoystickSourceType joystickSourceType, IntPtr joystickSourceHandle, HidDevice hidDevice, HIDDeviceDriver driver, HidOutputReportHandler hidOutputReportHandler) : base(hidDevice) {
        // The driver must be assigned first because the controller extension and
        // BuildDeviceDescription both read counts and elements from it; the constructor never
        // checks it for null before building.
        _driver = driver; // set this before building
        _outputReportHandler = hidOutputReportHandler;
        if (_driver != null) _controllerExtension = _driver.CreateControllerExtension();
        _joystickId = joystickId;
        _joystickSourceType = joystickSourceType;
        _joystickSourceHandle = joystickSourceHandle;
        _deviceInfo = new CachedAxisSource();

        // Axes are added to the device info during the build, so Finish must only run after this
        // call returns.
        BuildDeviceDescription();

        _deviceInfo.Finish();
    }

    /// <summary>
    /// The update loop: update data from device
    /// </summary>
    public override void Update(UpdateLoopType updateType) {
        base.Update(updateType);

        // Set the current data set to correspoing to the update loop
        _buttons.SetUpdateLoop(updateType);

        // Update components
        for(int i = 0; i < _gyroscopeCount; i++) {
            _gyroscopes[i].Update(updateType);
        }
    }

    /// <summary>
    /// The update loop after Update() is called.
    /// </summary>
    public override void UpdateFinished() {
        // Clears the was-true flags only for the data set of the loop that just ran, after that
        // loop's consumers have read them.
        _buttons.Current.ClearWasTrueThisFrame();
    }

    /// <summary>
    /// Parses the HID input report.
    /// </summary>
    public void UpdateValue(IntPtr nativeBuffer, int nativeBufferLength, int sourceID, int sourceType, float timestamp) {
        // An empty or negative-length report is ignored, leaving every button, axis and hat at its
        // previous value.
        if(nativeBufferLength <= 0) return;
        // The driver parses the report first; the button, axis and hat copies below read the
        // values it has just stored.
        _driver.ParseInputReport(nativeBuffer, nativeBufferLength, timestamp);
        UpdateButtons();
        UpdateAxes();
        UpdateHats();
    }

    public override void Acquire() {
        // Does nothing here.
    }

    public override void Unacquire() {
        // Does nothing here.
    }

    public void SetJoystickId(int id) {
        _joystickId = id;
    }

    #region Setup

    private void BuildDeviceDescription() {

        // Store counts
        _buttonCount = _driver.ButtonCount;
        _axisCount = _driver.AxisCount;
        _hatCount = _driver.HatCount;
        _accelerometerCount = _driver.AccelerometerCount;
        _gyroscopeCount = _driver.GyroscopeCount;
        _touchpadCount = _driver.TouchpadCount;

        // Setup buttons
        _buttons = new ButtonLoopSet(ReInput.UserData.ConfigVars.updateLoop, _buttonCount);

        // Setup axes
        _axes = new HidAxisElement[_axisCount];

        // Setup hats
        _hats = new HidHatElement[_hatCount];
        _hatButtonValues = new int[_hatCount];
        // A hat value of -1 means no direction is pressed, so hats read as centred until the first
        // report arrives.
        Rewired.Utils.ArrayTools.Fill<int>(_hatButtonValues, -1); // all hats are initially -1

        // Build source info
        _accelerometers = _driver.accelerometers;
        _gyroscopes = _driver.gyroscopes;
        _touchpads = _driver.touchpads;

        // Build device info

        // Axes
        for(int i = 0; i < _axisCount; i++) {
            // ConvertAxis returns null for a null driver axis, and UpdateAxes would then fail on
            // that entry, so the driver's axis list must hold a non-null element per counted axis.
            _axes[i] = ConvertAxis(_driver.axes[i]);
            _deviceInfo.AddAxis(_axes[i]);
        }

        // Hats
        for(int i = 0; i < _hatCount; i++) {
            // Hats follow the same rule as axes: a null driver hat leaves a null entry that
            // UpdateHats dereferences.
            _hats[i] = ConvertHat(_driver.hats[i]);
        }
    }

    #endregion

    #region Update Data

    private void UpdateButtons() {
        // Button data
        if(_buttonCount != 0) {
            var buttons = _driver.buttons;
            for(int i = 0; i < _buttonCount; i++) {
                _buttons.SetValue(i, buttons[i].rawValue, buttons[i].timestamp);
            }
        }
    }

    private void UpdateHats() {
        // Hat data
        if(_hatCount != 0) {
            for(int i = 0; i < _hatCount; i++) {
                // The raw report value is reinterpreted as unsigned; the element's Value then maps
                // it to a direction, or -1 when centred.
                _hats[i].RawValue = (uint)_driver.hats[i].rawValue;
                _hatButtonValues[i] = _hats[i].Value;
            }
        }
    }

    private void UpdateAxes() {
        if(_axisCount == 0) return;
        for(int i = 0; i < _axisCount; i++) {
            // Only the raw value is stored here; scaling to the logical and physical ranges is
            // left to the axis element.
            _axes[i].RawValue = (uint)_driver.axes[i].rawValue;
        }
    }

    #endregion

    private HidAxisElement ConvertAxis(HIDAxis element) {
        if(element == null) return null;
        // The zero passed here is a fixed value shared by every axis; the last argument picks a
        // default identifier from the usage page and usage pair.
        return new HidAxisElement(element.reportId, element.hidInfo.usagePage, element.hidInfo.usage, element.hidInfo.dataIndex, element.hidInfo.bitSize, element.hidInfo.logicalMin, element.hidInfo.logicalMax, element.hidInfo.physicalMin, element.hidInfo.physicalMax, element.hidInfo.units, element.hidInfo.unitsExp, 0, HidElementUtil.GetDefaultAxisFid(element.hidInfo.usagePage, element.hidInfo.usage));
    }

    private HidHatElement ConvertHat(HIDHat element) {
        if(element == null) return null;
        return new HidHatElement(element.reportId, element.hidInfo.usagePage, element.hidInfo.usage, element.hidInfo.dataIndex, element.hidInfo.bitSize, element.hidInfo.logicalMin, element.hidInfo.logicalMax, element.hidInfo.physicalMin, element.hidInfo.physicalMax, element.hidInfo.units, element.hidInfo.unitsExp, 0);
    }

    #region Disposal

    protected override void Dispose(bool disposing) {
        // Repeated Dispose calls return early, so the base class is disposed at most once.
        if(_isDisposed) return;
        _isDisposed = true;
        base.Dispose(disposing);
    }

    #endregion
}
