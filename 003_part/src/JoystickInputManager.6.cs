using System.Collections.Generic;

internal partial class JoystickInputManager : Rewired.PlatformInputManager, IInputDeviceManager {
	private partial class InputState {
		/// <summary>
		/// Stores the time, fills Delta field by field as Current minus Previous, then records a
		/// change when any delta is nonzero.
		/// </summary>
		public void CalculateDelta(float time) {
			ElapsedTime = time;
			Delta.value0 = Current.value0 - Previous.value0;
			Delta.value1 = Current.value1 - Previous.value1;
			Delta.value2 = Current.value2 - Previous.value2;
			Delta.value3 = Current.value3 - Previous.value3;
			Delta.value4 = Current.value4 - Previous.value4;
			Delta.value22 = Current.value22 - Previous.value22;
			Delta.value23 = Current.value23 - Previous.value23;
			Delta.value5 = Current.value5 - Previous.value5;
			// Every loop is bounded by the length of the Current array, so the matching Previous
			// and Delta arrays must be at least that long or the index throws.
			for (int i = 0; i < Current.values0.Length; i++) {
				Delta.values0[i] = Current.values0[i] - Previous.values0[i];
			}
			for (int j = 0; j < Current.values1.Length; j++) {
				Delta.values1[j] = Current.values1[j] - Previous.values1[j];
			}
			for (int k = 0; k < Current.values3.Length; k++) {
				Delta.values3[k] = Current.values3[k] - Previous.values3[k];
			}
			for (int l = 0; l < Current.values4.Length; l++) {
				Delta.values4[l] = Current.values4[l] - Previous.values4[l];
			}
			for (int m = 0; m < Current.flags.Length; m++) {
				// Flags have no numeric difference, so their delta is true whenever the flag
				// differs from the recorded one.
				Delta.flags[m] = (Current.flags[m] != Previous.flags[m]);
			}
			Delta.value6 = Current.value6 - Previous.value6;
			Delta.value7 = Current.value7 - Previous.value7;
			Delta.value8 = Current.value8 - Previous.value8;
			for (int n = 0; n < Current.values2.Length; n++) {
				Delta.values2[n] = Current.values2[n] - Previous.values2[n];
			}
			Delta.value12 = Current.value12 - Previous.value12;
			Delta.value13 = Current.value13 - Previous.value13;
			Delta.value14 = Current.value14 - Previous.value14;
			Delta.value15 = Current.value15 - Previous.value15;
			Delta.value16 = Current.value16 - Previous.value16;
			Delta.value17 = Current.value17 - Previous.value17;
			Delta.value9 = Current.value9 - Previous.value9;
			Delta.value10 = Current.value10 - Previous.value10;
			Delta.value11 = Current.value11 - Previous.value11;
			Delta.value18 = Current.value18 - Previous.value18;
			Delta.value19 = Current.value19 - Previous.value19;
			Delta.value20 = Current.value20 - Previous.value20;
			Delta.value21 = Current.value21 - Previous.value21;
			// Previous is overwritten only when something changed, so each delta is measured
			// against the last recorded change rather than the last frame. Small drifts that never
			// count as a change can therefore build up over several frames until they do.
			HasChanges = HasAnyChange();
			if (HasChanges) {
				ChangeTime = time;
				// This must run after HasAnyChange, which reads Delta; copying first would not
				// alter Delta but would hide which reading moved.
				Previous.CopyFrom(Current);
			}
		}

		/// <summary>
		/// Copies ElapsedTime, Previous and Delta only; the other state is left as it was.
		/// </summary>
		public void CopyFrom(JoystickInputManager.InputState other) {
			ElapsedTime = other.ElapsedTime;
			Previous.CopyFrom(other.Previous);
			Delta.CopyFrom(other.Delta);
		}

		/// <summary>
		/// Comparisons are exact, so any nonzero float difference, however tiny, counts as a
		/// change. The scan stops at the first one found.
		/// </summary>
		private bool HasAnyChange() {
			if (Delta.value1 != 0) {
				return true;
			}
			if (Delta.value2 != 0) {
				return true;
			}
			if (Delta.value3 != 0) {
				return true;
			}
			if (Delta.value4 != 0) {
				return true;
			}
			if (Delta.value5 != 0) {
				return true;
			}
			for (int i = 0; i < Current.values0.Length; i++) {
				if (Delta.values0[i] != 0) {
					return true;
				}
			}
			for (int j = 0; j < Current.values1.Length; j++) {
				if (Delta.values1[j] != 0) {
					return true;
				}
			}
			for (int k = 0; k < Current.values3.Length; k++) {
				if (Delta.values3[k] != 0) {
					return true;
				}
			}
			for (int l = 0; l < Current.values4.Length; l++) {
				if (Delta.values4[l] != 0) {
					return true;
				}
			}
			for (int m = 0; m < Current.flags.Length; m++) {
				if (Delta.flags[m]) {
					return true;
				}
			}
			if (Delta.value6 != 0) {
				return true;
			}
			if (Delta.value7 != 0) {
				return true;
			}
			if (Delta.value8 != 0) {
				return true;
			}
			for (int n = 0; n < Current.values2.Length; n++) {
				if (Delta.values2[n] != 0) {
					return true;
				}
			}
			if (Delta.value12 != 0) {
				return true;
			}
			if (Delta.value13 != 0) {
				return true;
			}
			if (Delta.value14 != 0) {
				return true;
			}
			if (Delta.value15 != 0) {
				return true;
			}
			if (Delta.value16 != 0) {
				return true;
			}
			if (Delta.value17 != 0) {
				return true;
			}
			if (Delta.value9 != 0) {
				return true;
			}
			if (Delta.value10 != 0) {
				return true;
			}
			if (Delta.value11 != 0) {
				return true;
			}
			if (Delta.value18 != 0) {
				return true;
			}
			if (Delta.value19 != 0) {
				return true;
			}
			if (Delta.value20 != 0) {
				return true;
			}
			if (Delta.value21 != 0) {
				return true;
			}
			if (Delta.value22 != 0) {
				return true;
			}
			if (Delta.value23 != 0) {
				return true;
			}
			return false;
		}
	}

	private partial class DeviceRegistry {

		private System.Collections.Generic.List<JoystickInputManager.DeviceRegistry.DeviceIdState> records;

		public DeviceRegistry() {
			records = new
                System.Collections.Generic.List<
                    JoystickInputManager.DeviceRegistry.DeviceIdState>();
		}

		/// <summary>
		/// A null joystick is ignored. Only the first record matching by instance GUID is updated;
		/// otherwise a new record is appended.
		/// </summary>
		public void AddOrUpdate(JoystickInputManager.BridgedJoystick joystick) {
			if (joystick != null) {
				int count = records.Count;
				int i = 0;
				while (i < count) {
					if (records[i].Matches
                        (joystick,
                            JoystickInputManager.DeviceRegistry.ChangeKind.ByInstanceGuid)) {
						records[i].RewiredId = joystick.rewiredId;
						records[i].InstanceGuid = joystick.instanceGuid;
						records[i].TypeIdentifierGuid = joystick.signatureGuid;
						records[i].LastInputManagerId = joystick.inputManagerId;
						records[i].HardwareAxisCount = joystick.vendorId;
						records[i].HardwareButtonCount = joystick.buttonCount;
						records[i].HardwareHatCount = joystick.hatCount;
						// Passes the index of the record just updated so that it can be told apart
						// from other records holding the same ids.
						RemoveRecords(joystick.rewiredId, joystick.instanceGuid, i);
						return;
					} else {
						i++;
					}
				}
				System.Collections.Generic.List<JoystickInputManager.DeviceRegistry.DeviceIdState> list = this.records;
				JoystickInputManager.DeviceRegistry.DeviceIdState record = new JoystickInputManager.DeviceRegistry.DeviceIdState();
				record.RewiredId = joystick.rewiredId;
				record.InstanceGuid = joystick.instanceGuid;
				record.TypeIdentifierGuid = joystick.signatureGuid;
				record.LastInputManagerId = joystick.inputManagerId;
				record.HardwareAxisCount = joystick.vendorId;
				record.HardwareButtonCount = joystick.buttonCount;
				record.HardwareHatCount = joystick.hatCount;
				list.Add(record);
				// The new record is the last entry, so its index is Count minus one.
				RemoveRecords(joystick.rewiredId, joystick.instanceGuid, records.Count - 1);
			}
		}

	}
}
