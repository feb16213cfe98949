/*
 * Keeps a list of DirectInput joysticks current and serves their input data. The constructor and
 * Initialize enumerate devices; each device is wrapped in a BridgedJoystick, and ApplyJoystickList
 * swaps the new list in under joystickLock. Update runs RefreshDeviceState, which uses a
 * one-second real-time timer and a deferred count check (pollGate) to decide when a device change
 * is pending. Hotplug callbacks set that flag directly and restart the timer. Initialize must run
 * before Update or the hotplug callbacks, because it creates refreshTimer.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.HID;
using Rewired.Interfaces;
using Rewired.Utils;

internal partial class JoystickInputManager : PlatformInputManager, IInputDeviceManager {
  /// <summary>
  /// Passed to SetCooperativeLevel when each newly found device is acquired.
  /// </summary>
  private IntPtr WindowHandle;
  private Rewired.Libraries.SharpDX.DirectInput.DirectInput directInput;
  private List<BridgedJoystick> devices;
  /// <summary>
  /// Number of entries in devices that UpdateControllerData searches; it is set together with
  /// devices inside joystickLock.
  /// </summary>
  private int deviceSlotCount;
  private DeviceRegistry controllerRegistry;
  private bool deviceChangePending;
  private bool useXInput;
  private Rewired.Config.UpdateLoopSetting updateLoopSetting;
  private Action<int, ControllerDataUpdater> updateDelegate;
  private PlatformInputManager selfManager;
  private Rewired.Utils.Classes.Utility.TimerRealTime refreshTimer;
  /// <summary>
  /// Deferred device-count check; a true Value marks a pending device change.
  /// </summary>
  private DeferredValue<bool> pollGate;
  private int connectedCount;
  private int lastDeviceCount;
  private DeferredValue<List<DeviceRecord>> deviceBuffer;
  private ChangeDetector hotplugMonitor;
  /// <summary>
  /// Guards devices and deviceSlotCount across enumeration, data filling, list replacement and
  /// shutdown.
  /// </summary>
  private readonly object joystickLock;
  private Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> joystickMapFactory;
  private Func<int> newJoystickIdProvider;

  public JoystickInputManager(Rewired.Config.UpdateLoopSetting updateLoopSetting, bool useXInput, IntPtr windowHandle, Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager, Func<int> getNewJoystickId) {
    // Created before the try so that OnDestroy, called from the catch, can lock on it.
    joystickLock = new object();
    try {
      this.updateLoopSetting = updateLoopSetting;
      this.useXInput = useXInput;
      WindowHandle = windowHandle;
      joystickMapFactory = getHardwareJoystickMap_InputManager;
      newJoystickIdProvider = getNewJoystickId;
      selfManager = this;
      directInput = new Rewired.Libraries.SharpDX.DirectInput.DirectInput();
      updateDelegate = new Action<int, ControllerDataUpdater>(UpdateControllerData);
      hotplugMonitor = new ChangeDetector();
      pollGate = new DeferredValue<bool>(true, HasDeviceCountChanged);
      deviceBuffer = new DeferredValue<List<DeviceRecord>>(true, GetDeviceList);
      RefreshDeviceList();
    } catch (Exception e) { OnDestroy(); throw e; }
  }
  public override PlatformInputManager primaryInputManager { get { return selfManager; } }
  public override IInputSource inputSource { get { return new InputSourceWrapper<Rewired.Libraries.SharpDX.DirectInput.DirectInput>(directInput); } }
  public override Rewired.InputSource inputSourceType { get { return Rewired.InputSource.DirectInput; } }
  public override void Initialize() {
    #region Init
    this.controllerRegistry = new DeviceRegistry();
    // One-second interval between device-count polls.
    this.refreshTimer = new Rewired.Utils.Classes.Utility.TimerRealTime(1f);
    this.refreshTimer.Start();
    RegisterJoysticks();
    #endregion
  }
  public override void Update(Rewired.UpdateLoopType updateLoop) {
    #region Update
    RefreshDeviceState();
    ProcessDeviceChanges();
    UpdateDevices();
    #endregion
  }
  public override void OnDestroy() {
    if(this.deviceBuffer != null) this.deviceBuffer.ReleaseResources();
    if(this.pollGate != null) this.pollGate.ReleaseResources();
    #region OnDestroy
    if(this.devices != null) {
      lock(this.joystickLock) {
        for(int i = 0; i < this.devices.Count; i++) {
          if(this.devices[i] == null) continue;
          this.devices[i].CloseDevice();
          this.devices[i].ReleaseResources();
        }
      }
    }
    #endregion
  }
  public override Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate() { return updateDelegate; }
  /// <summary>
  /// Searches the first deviceSlotCount entries for a matching inputManagerId, fills data from the
  /// first match and returns. If nothing matches, control reaches the error log.
  /// </summary>
  public override void UpdateControllerData(int inputManagerId, ControllerDataUpdater data) {
    #region UpdateControllerData
    lock(this.joystickLock) {
      for(int i = 0; i < this.deviceSlotCount; i++) {
        if(this.devices[i].inputManagerId == inputManagerId) {
          this.devices[i].FillData(data);
          return;
        }
      }
    }
    Logger.LogError("Invalid joystick Id " + inputManagerId + "!");
    #endregion
  }
  public override void SystemDeviceConnected() {
    #region SystemDeviceConnected
    this.deviceChangePending = true;
    // Restarting the timer makes the next poll wait a full interval after the hotplug event.
    this.refreshTimer.Start();
    if(_SystemDeviceConnectedEvent != null) _SystemDeviceConnectedEvent.Invoke();
    #endregion
  }
  public override void SystemDeviceDisconnected() {
    #region SystemDeviceDisconnected
    this.deviceChangePending = true;
    this.refreshTimer.Start();
    if(_SystemDeviceDisconnectedEvent != null) _SystemDeviceDisconnectedEvent.Invoke();
    #endregion
  }
  public override void SetUnityJoystickId(int joystickId, int unityJoystickId) { }
  public override IUnifiedMouseSource GetUnifiedMouseSource() { return null; }
  public override IUnifiedKeyboardSource GetUnifiedKeyboardSource() { return null; }
  public bool UseXInput { set { this.useXInput = value; } }
  private void RefreshDeviceState() {
    #region CheckStatus
    // A poll is in flight. It acts only once the poll has completed and neither the timer nor an
    // enumeration is running. A true result sets the pending flag and the timer restarts; until
    // then the method returns.
    if(this.pollGate.IsRunning) {
    	if(this.pollGate.IsComplete()) {
    		if(refreshTimer.running) return;
    		if(deviceBuffer.IsRunning) return;
    		if(this.pollGate.Value) this.deviceChangePending = true;
    		refreshTimer.Start();
    	}
    	return;
    } else {
    	// No poll is in flight. A stopped timer is started, and a poll begins only on the frame
    	// where Update reports that the interval has elapsed.
    	if(!refreshTimer.running) {
    		refreshTimer.Start();
    		return;
    	}
    	if(!refreshTimer.Update()) return;
    	pollGate.Start();
    }
    #endregion
  }
  /// <summary>
  /// Builds one DeviceRecord for each DirectInput device that is not skipped. Exceptions are
  /// swallowed per device, so one failing device drops only itself from the result.
  /// </summary>
  private List<DeviceRecord> EnumerateJoysticks() {
    #region GetDevices
    var infos = GetDirectInputDevices();
    int infoCount = infos.Count;
    var ret = new List<DeviceRecord>();
    for(int i = 0; i < infoCount; i++) {
    	if(infos[i] == null) continue;
    	try {
    		DeviceInfo2 info = infos[i];
    		Guid identifier = info.InstanceGuid;
    		var device = new ControllerInputSource(directInput, identifier);
    		var deviceInfo = device.Info;
    		bool isXInputDevice = false;
    		if(useXInput) {
    			isXInputDevice = DeviceNameMatcher.IsXInputDevice(deviceInfo.InterfacePath, StringTools.SanitizeDeviceString(info.ProductName), string.Empty, info.ProductGuid);
    			// When XInput is enabled, devices that match XInput are left out of the returned
    			// list.
    			if(isXInputDevice) continue;
    		}
    		// Uses a SHA-256 based guid of the interface path when there is one, otherwise the
    		// instance guid, so the same device compares equal across enumerations.
    		var guid = String.IsNullOrEmpty(deviceInfo.InterfacePath) ? info.InstanceGuid : MiscTools.CreateGuidHashSHA256(deviceInfo.InterfacePath);
    		bool alreadyAdded = false;
    		lock(this.joystickLock) {
    			if(this.devices != null) {
    				for(int j = 0; j < this.devices.Count; j++) {
    					if(this.devices[j] == null) continue;
    					if(this.devices[j].instanceGuidValue != guid) continue;
    					// A device already in the list reuses its open source rather than the one
    					// created above, and alreadyAdded skips the setup and acquisition further
    					// down.
    					device = this.devices[j].owner.Source;
    					alreadyAdded = true;
    					break;
    				}
    			}
    		}
    		var hwInfo = new BridgedJoystick(new JoystickButtonState(device, this.updateLoopSetting), this.joystickMapFactory);
    		hwInfo.joystickInfo = info;
    		hwInfo.instanceName = info.InstanceName;
    		hwInfo.instanceGuidValue = guid;
    		hwInfo.defaultName = StringTools.SanitizeDeviceString(info.ProductName);
    		hwInfo.productGuid = info.ProductGuid;
    		hwInfo.deviceKind = (DeviceKind)info.Type;
    		var descriptor = device.Capabilities;
    		hwInfo.productId = deviceInfo.ProductId;
    		hwInfo.isXInputDevice = isXInputDevice;
    		// If reading ExtendedFlags throws, the value falls back to 0 and the device is still
    		// added.
    		try { hwInfo.extraFlags = deviceInfo.ExtendedFlags; } catch(Exception) { hwInfo.extraFlags = 0; }
    		hwInfo.hardwareAxisCount = descriptor.AxisCount;
    		hwInfo.buttonCount = descriptor.ButtonCount;
    		hwInfo.hatCount = descriptor.PovCount;
    		LoadDeviceInfo(hwInfo, deviceInfo, out hwInfo.devicePath);
    		#region Define as Relative Axes
    		try {
    		    string product;
    			try {
    				product = deviceInfo.ProductName;
    			} catch {
    				product = hwInfo.defaultName;
    			}
    			// Devices listed as needing conversion get their relative-axis ranges and timeout
    			// applied. Any exception here is ignored, so the device is kept without
    			// conversion.
    			if(SpecialDevices.RequiresRelativeToAbsoluteAxisConversion((ushort)deviceInfo.VendorId, (ushort)deviceInfo.ProductId, product)) {
    				int range, tolerance, timestampRange;
    				if(SpecialDevices.GetRelativeAxisRanges((ushort)deviceInfo.VendorId, (ushort)deviceInfo.ProductId, product, out range, out tolerance, out timestampRange)) {
    					hwInfo.owner.BeginFrame(range, tolerance, timestampRange, SpecialDevices.GetRelativeToAbsoluteAxisEventTimeout((ushort)deviceInfo.VendorId, (ushort)deviceInfo.ProductId, product));
    				}
    			}
    		} catch(Exception) {}
    		#endregion
    		// Only devices not already in the list are configured and acquired.
    		if(!alreadyAdded) {
    			var mapping = device.GetObjects();
    			if(mapping != null) {
    				for(int j = 0; j < mapping.Count; j++) {
    					// Each absolute axis found sets the device axis range to -65535..+65535.
    					if((mapping[j].Identifier.Flags & AxisFlags.AbsoluteAxis) == 0) continue;
    					device.Info.AxisRange = new AxisRange2(-65535, +65535);
    				}
    			}
    			device.Info.AxisMode = AxisKind.Absolute;
    			// Background with NonExclusive lets input be read while the window lacks focus,
    			// without locking other applications out of the device.
    			device.SetCooperativeLevel(this.WindowHandle, ConnectionFlags.Background | ConnectionFlags.NonExclusive);
    			device.Acquire();
    		}
    		ret.Add(new DeviceRecord(hwInfo, info));
    	} catch(Exception) {}
    }
    return ret;
    #endregion
  }
  private void RegisterJoysticks() {
    #region IdTemp
    ApplyJoystickList(EnumerateJoysticks());
    #endregion
  }
  /// <summary>
  /// Initializes every valid record and replaces the device list under the lock. An exception from
  /// one joystick drops only that joystick.
  /// </summary>
  private void ApplyJoystickList(List<DeviceRecord> devices) {
    #region Update
    var newJoysticks = new List<BridgedJoystick>();
    this.connectedCount = 0;
    int deviceCount = devices != null ? devices.Count : 0;
    for(int i = 0; i < deviceCount; i++) {
    	if(devices[i] == null) continue;
    	if(!devices[i].IsValid) continue;
    	try {
    		var hwInfo = devices[i].Joystick;
    		hwInfo.Initialize();
    		// connectedCount counts only joysticks whose useAlternateName is set, not every
    		// joystick added.
    		if(hwInfo.useAlternateName) this.connectedCount++;
    		newJoysticks.Add(hwInfo);
    	} catch(Exception) {}
    }
    // When that count is zero, the poll gate is reset. The count is then recorded as
    // hotplugMonitor's baseline.
    if(connectedCount == 0) pollGate.ResetState();
    hotplugMonitor.SetLastState(connectedCount);
    lock(joystickLock) {
    	var oldDevices = this.devices;
    	int oldDevicesCount = deviceSlotCount;
    	int newDevicesCount = newJoysticks.Count;
    	// Receives the old list and slot count alongside the new list, before the info events fire
    	// and before the lists are compared.
    	SortAndAssignIds(oldDevicesCount, newDevicesCount, oldDevices, newJoysticks);
    	for(int i = 0; i < newDevicesCount; i++) {
    		if(_UpdateControllerInfoEvent != null) _UpdateControllerInfoEvent.Invoke(new UpdateControllerInfoEventArgs(newJoysticks[i]));
    	}
    	// Compares old devices against the new list with false, then new devices against the old
    	// list with true.
    	UpdateConnectionState(oldDevices, newJoysticks, false);
    	UpdateConnectionState(newJoysticks, oldDevices, true);
    	// Removed devices are disposed inside the lock, before the list reference changes.
    	DisposeRemovedDevices(newJoysticks, oldDevices);
    	this.devices = newJoysticks;
    	// The slot count changes in the same lock as the list, so UpdateControllerData never
    	// searches past the list it sees.
    	deviceSlotCount = newJoysticks.Count;
    }
    #endregion
  }
}
