/*
 * Tracks attached DirectInput game controllers and keeps their ids stable when the controllers are
 * enumerated again. A background enumeration result is compared with the live devices list by
 * instance guid. When the two differ, the list is rebuilt. SortAndAssignIds then gives each
 * unassigned device an input manager id and a rewired id, trying cached devices first, then
 * registry records, then fresh ids. Connect and disconnect events come from diffing two device
 * lists by instance guid. Methods that read the shared devices list take joystickLock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Rewired;

internal partial class JoystickInputManager : PlatformInputManager, IInputDeviceManager {

    /// <summary>
    /// Copies the alternate-name flag and product name from the extended hardware data onto the
    /// device, and returns any XInput JSON through the out parameter. xinputJSON stays empty if
    /// either argument is null, no data is found, parsing returns null, or anything throws.
    /// </summary>
    private void LoadDeviceInfo(BridgedJoystick device, DeviceInfo deviceInfo, out string xinputJSON) {
        xinputJSON = string.Empty;

        if(device == null || deviceInfo == null) return;

        string json = ControllerNameFormatter.GetExtendedDataAsJsonString(deviceInfo.hardwareGuid);
        if(string.IsNullOrEmpty(json)) {
            return;
        }
        try {

            // The JSON is lower-cased with the invariant culture, so the text being parsed does
            // not depend on the current culture's casing rules.
            HidDevice extData = NativeStateReader.FromJsonString(json.ToLower(CultureInfo.InvariantCulture));
            if(extData == null) {
                return;
            }

            device.useAlternateName = extData.UseAlternateName;
            device.productName = extData.ProductName;

            xinputJSON = DeviceLoader.GetJsonIfXInputDeviceWithoutEnumeration(extData, device.productGuid, device.defaultName, device.productName);

            extData.Dispose();
        } catch(Exception) { }
    }

    /// <summary>
    /// Under joystickLock, updates each slot up to deviceSlotCount. It skips null slots, devices
    /// whose TryActivate fails, and XInput devices while useXInput is set. An exception in one slot
    /// is swallowed, so the remaining slots are still updated.
    /// </summary>
    private void UpdateDevices() {
        lock(joystickLock) {
            for(int i = 0; i < deviceSlotCount; i++) {
                try {
                    var d = devices[i];
                    if(d == null || !d.TryActivate()) {
                        continue;
                    }
                    if(useXInput && d.isXInputDevice) {
                        continue;
                    }
                    d.Update();
                } catch { }
            }
        }
    }

    /// <summary>
    /// Gets the list of attached DirectInput game controllers.
    /// </summary>
    private IList<DeviceInfo2> GetDirectInputDevices() {
        // Stores the count in lastDeviceCount, which HasDeviceCountChanged compares later. On
        // failure it logs, sets the count to zero and returns a shared empty read-only list
        // instead of null.
        try {
            var devices = directInput.GetDevices(DeviceClass.GameController, DeviceQueryFlags.AttachedOnly);
            lastDeviceCount = devices != null ? devices.Count : 0;
            return devices;
        } catch {
            Logger.LogError("Error getting devices from Direct Input!");
            lastDeviceCount = 0;
            return Rewired.Utils.EmptyObjects<DeviceInfo2>.EmptyReadOnlyIListT;
        }
    }

    private void RefreshDeviceList() {
        directInput.GetDevices();
    }

    /// <summary>
    /// Sorting by secondary index fixes the order in which devices claim matches. Ids are reused
    /// first from cached devices (instance-guid pass, then type-guid pass), then from registry
    /// records, and only then allocated fresh. Every step skips devices whose inputManagerId is
    /// already 0 or more, so an earlier, more specific match always wins.
    /// </summary>
    private void SortAndAssignIds(int cachedCount, int deviceCount, List<BridgedJoystick> cachedDevices, List<BridgedJoystick> deviceList) {

        if(deviceCount > 0) {
            deviceList.Sort(BridgedJoystick.CompareBySecondaryIndex);
        }

        if(cachedCount > 0 && deviceCount > 0) {
            MatchNewDevices(deviceCount, deviceList, cachedCount, cachedDevices, DeviceRegistry.ChangeKind.ByInstanceGuid);
            MatchNewDevices(deviceCount, deviceList, cachedCount, cachedDevices, DeviceRegistry.ChangeKind.ByTypeGuid);
        }

        ResolveDeviceIds(deviceCount, deviceList, DeviceRegistry.ChangeKind.ByInstanceGuid);
        ResolveDeviceIds(deviceCount, deviceList, DeviceRegistry.ChangeKind.ByTypeGuid);

        // Any device still unassigned gets the lowest free input manager id and a brand-new
        // rewired id, and is recorded in the registry.
        for(int d = 0; d < deviceCount; d++) {
            var device = deviceList[d];
            if(device == null || device.inputManagerId >= 0) continue;
            device.inputManagerId = GetNextInputManagerId(deviceList);
            device.rewiredId = newJoystickIdProvider();
            controllerRegistry.AddOrUpdate(device);
        }

        // The list ends up sorted by primary index, whatever order was used for matching.
        deviceList.Sort(BridgedJoystick.CompareByPrimaryIndex);
    }

    private bool IsInputManagerIdFree(List<BridgedJoystick> deviceListToSearch, int inputManagerId) {
        int count = deviceListToSearch.Count;
        for(int i = 0; i < count; i++) {
            if(deviceListToSearch[i] != null && deviceListToSearch[i].inputManagerId == inputManagerId) return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the lowest Input Manager id that is not used on the device list that was passed.
    /// </summary>
    private int GetNextInputManagerId(List<BridgedJoystick> deviceListToSearch) {
        // Tries candidates from 0 up to Count inclusive. A list of Count devices can hold at most
        // Count distinct ids, so one of these Count + 1 candidates is free. Example: ids {0, 1, 3}
        // give 2; ids {0, 1, 2} in a three-item list give 3.
        bool alreadyExists;
        for(int nativeInputDeviceIndex = 0; nativeInputDeviceIndex <= deviceListToSearch.Count; nativeInputDeviceIndex++) {
            alreadyExists = false;

            if(deviceListToSearch != null) {
                for(int j = 0; j < deviceListToSearch.Count; j++) {
                    var device = deviceListToSearch[j];
                    if(device != null) {
                        if(device.inputManagerId == nativeInputDeviceIndex) {
                            alreadyExists = true;
                            break;
                        }
                    }
                }
            }

            if(!alreadyExists) {
                return nativeInputDeviceIndex;
            }
        }

        // We should never get here...
        return 0;
    }

    private bool ContainsRewiredId(List<BridgedJoystick> deviceListToSearch, int rewiredId) {
        if(deviceListToSearch == null) return false;
        for(int i = 0; i < deviceListToSearch.Count; i++) {
            if(deviceListToSearch[i] != null && deviceListToSearch[i].rewiredId == rewiredId) return true;
        }
        return false;
    }

    private void MatchNewDevices(int deviceCount, List<BridgedJoystick> deviceList, int cachedCount, List<BridgedJoystick> cachedDevices, DeviceRegistry.ChangeKind kind) {
        // If kind equals the enum's default value, a cached device must reach match level 2. Any
        // other kind accepts level 1.
        int minScore = kind == default(DeviceRegistry.ChangeKind) ? 2 : 1;
        for(int i = 0; i < deviceCount; i++) {
            var device = deviceList[i];
            if(device == null || device.inputManagerId >= 0) continue;
            for(int j = 0; j < cachedCount; j++) {
                var cached = cachedDevices[j];
                if(cached == null) continue;
                // A cached device is passed over when its rewired id is already held by a device
                // in the list, so two live devices never share one rewired id. The first
                // acceptable cached entry is copied and the search stops.
                if(ContainsRewiredId(deviceList, cached.rewiredId) || device.GetMatchLevel(cached) < minScore) continue;
                device.CopyFrom(cached);
                controllerRegistry.AddOrUpdate(device);
                break;
            }
        }
    }

    /// <summary>
    /// Restores ids from registry records. A device is skipped when it has no record, when the
    /// record's rewired id is already in use, or when the stored LastInputManagerId is negative. If
    /// the stored id is taken, the next free id is used and written back into the record.
    /// </summary>
    private void ResolveDeviceIds(int deviceCount, List<BridgedJoystick> deviceList, DeviceRegistry.ChangeKind kind) {
        for(int i = 0; i < deviceCount; i++) {
            var device = deviceList[i];
            if(device == null || device.inputManagerId >= 0) continue;

            var state = controllerRegistry.FindRecord(device, kind);
            if(state == null || ContainsRewiredId(deviceList, state.RewiredId)) continue;

            int inputManagerId = state.LastInputManagerId;
            if(inputManagerId < 0) continue;

            if(!IsInputManagerIdFree(deviceList, inputManagerId)) {
                inputManagerId = GetNextInputManagerId(deviceList);
                state.LastInputManagerId = inputManagerId;
            }

            device.inputManagerId = inputManagerId;
            device.rewiredId = state.RewiredId;
            controllerRegistry.AddOrUpdate(device);
        }
    }

    /// <summary>
    /// A flagged change clears the flag and starts deviceBuffer unless it is already running. A
    /// finished buffer's result is then synced.
    /// </summary>
    private void ProcessDeviceChanges() {
        if(deviceChangePending) {
            ResetPendingRefresh();
        }
        if(deviceBuffer.IsRunning && deviceBuffer.IsComplete()) {
            SyncDeviceBuffer(deviceBuffer.Result);
        }
    }

    private void ResetPendingRefresh() {
        deviceChangePending = false;
        if(!deviceBuffer.IsRunning) {
            deviceBuffer.Start();
        }
    }

    private void SyncDeviceBuffer(List<DeviceRecord> records) {
        if(HasDeviceChanges(DeviceRecord.GetDeviceInstances(records))) {
            ApplyJoystickList(records);
        }
    }

    /// <summary>
    /// Returns true if any enumerated device has no live counterpart, or any live device is missing
    /// from the enumeration. Only instance guids are compared, so the same set in another order
    /// returns false. Example: live {A, B} with enumerated {B, A} gives false; enumerated {A} gives
    /// true.
    /// </summary>
    private bool HasDeviceChanges(IList<DeviceInfo2> deviceInfos) {
        lock(joystickLock) {
            int count = deviceInfos.Count;
            for(int i = 0; i < count; i++) {
                if(deviceInfos[i] != null && !HasActiveDevice(deviceInfos[i].InstanceGuid)) return true;
            }
            int deviceCount = devices.Count;
            for(int i = 0; i < deviceCount; i++) {
                if(devices[i] != null && !ContainsDeviceGuid(deviceInfos, devices[i].instanceGuid)) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// This lock is re-entered when called from HasDeviceChanges. C# locks are re-entrant on the
    /// same thread, so this does not deadlock.
    /// </summary>
    private bool HasActiveDevice(Guid instanceGuid) {
        lock(joystickLock) {
            int count = devices.Count;
            for(int i = 0; i < count; i++) {
                if(devices[i] != null && devices[i].instanceGuid == instanceGuid) return true;
            }
        }
        return false;
    }

    private bool ContainsDeviceGuid(IList<DeviceInfo2> deviceInfos, Guid instanceGuid) {
        int count = deviceInfos.Count;
        for(int i = 0; i < count; i++) {
            if(deviceInfos[i] != null && deviceInfos[i].InstanceGuid == instanceGuid) return true;
        }
        return false;
    }

    /// <summary>
    /// Raises one event for each non-null entry of currentList whose instance guid matches no
    /// non-null entry in prevList. If prevList is null, every non-null entry raises an event.
    /// </summary>
    private void UpdateConnectionState(List<BridgedJoystick> currentList, List<BridgedJoystick> prevList, bool connected) {
        if(currentList == null) return;
        int len = currentList.Count;
        int lenPrev = prevList != null ? prevList.Count : 0;

        for(int i = 0; i < len; i++) {

            var currentEntry = currentList[i];
            if(currentEntry == null) continue;
            bool isAdded = false;

            for(int j = 0; j < lenPrev; j++) {
                var prevEntry = prevList[j];
                if(prevEntry == null) continue;
                if(currentEntry.instanceGuid == prevEntry.instanceGuid) {
                    isAdded = true;
                    break;
                }
            }

            if(isAdded) continue;

            RaiseDeviceEvent(currentList[i], connected);
        }
    }

    /// <summary>
    /// An event is raised only when it has subscribers. A connect passes the bridged controller,
    /// and a disconnect passes disconnection event args built from the device.
    /// </summary>
    private void RaiseDeviceEvent(BridgedJoystick d, bool connected) {
        if(connected) {
            if(_DeviceConnectedEvent != null) {
                _DeviceConnectedEvent(d.ToBridgedController());
            }
        } else {
            if(_DeviceDisconnectedEvent != null) {
                _DeviceDisconnectedEvent(d.ToControllerDisconnectedEventArgs());
            }
        }
    }

    /// <summary>
    /// When the attached count differs, lastDeviceCount is updated, so a repeat call with the same
    /// count returns false. With an unchanged count, hotplugMonitor is consulted only while
    /// connectedCount is above zero.
    /// </summary>
    private bool HasDeviceCountChanged() {
        int newCount = directInput.GetDeviceCount(DeviceClass.GameController, DeviceQueryFlags.AttachedOnly);
        if(lastDeviceCount != newCount) {
            lastDeviceCount = newCount;
            return true;
        }
        return connectedCount > 0 && hotplugMonitor.HasChanged();
    }

    /// <summary>
    /// Releases resources of each cached device that is no longer in deviceList, found through
    /// List.Contains. A null deviceList releases every cached device.
    /// </summary>
    private void DisposeRemovedDevices(List<BridgedJoystick> deviceList, List<BridgedJoystick> cachedDevices) {
        if(cachedDevices == null) return;
        for(int i = 0; i < cachedDevices.Count; i++) {
            if(cachedDevices[i] == null) continue;
            if(deviceList == null || !deviceList.Contains(cachedDevices[i])) {
                cachedDevices[i].ReleaseResources();
            }
        }
    }

    private List<DeviceRecord> GetDeviceList() {
        return EnumerateJoysticks();
    }
}
