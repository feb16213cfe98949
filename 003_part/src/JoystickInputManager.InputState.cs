/*
 * Computes per-field input changes between a joystick's previous and current snapshots, and keeps
 * a list of device id records for bridged joysticks. InputState.CalculateDelta fills Delta from
 * Current minus Previous and asks HasAnyChange whether any field moved. Only when something moved
 * does it stamp ChangeTime and advance Previous to Current, so Previous holds the last state that
 * differed. DeviceRegistry.AddOrUpdate writes a joystick's ids and hardware counts into a matching
 * record or a new one, then passes that record's index to RemoveRecords.
 */
using System.Collections.Generic;

internal partial class JoystickInputManager : Rewired.PlatformInputManager, IInputDeviceManager {
	private partial class InputState {
		/// <summary>
		/// Each loop runs over Current's array lengths and indexes Delta and Previous the same way,
		/// so their arrays must be at least as long or the call throws. Example: Previous.axisX
		/// 0.25 and Current.axisX 0.75 give Delta.axisX 0.5, HasChanges true, ChangeTime set to
		/// time and Previous.axisX 0.75. A second call with the same Current gives 0 and, if
		/// nothing else moved, leaves ChangeTime as it was.
		/// </summary>
		public void CalculateDelta(float time) {
			// ElapsedTime is set on every call, unlike ChangeTime.
			ElapsedTime = time;
			Delta.axisX = Current.axisX - Previous.axisX;
			Delta.axisY = Current.axisY - Previous.axisY;
			Delta.axisZ = Current.axisZ - Previous.axisZ;
			Delta.rotationX = Current.rotationX - Previous.rotationX;
			Delta.rotationY = Current.rotationY - Previous.rotationY;
			Delta.torqueY = Current.torqueY - Previous.torqueY;
			Delta.torqueZ = Current.torqueZ - Previous.torqueZ;
			Delta.rotationZ = Current.rotationZ - Previous.rotationZ;
			for (int i = 0; i < Current.sliders.Length; i++) {
				Delta.sliders[i] = Current.sliders[i] - Previous.sliders[i];
			}
			for (int j = 0; j < Current.velocitySliders.Length; j++) {
				Delta.velocitySliders[j] = Current.velocitySliders[j] - Previous.velocitySliders[j];
			}
			for (int k = 0; k < Current.accelerationSliders.Length; k++) {
				Delta.accelerationSliders[k] = Current.accelerationSliders[k] - Previous.accelerationSliders[k];
			}
			for (int l = 0; l < Current.forceSliders.Length; l++) {
				Delta.forceSliders[l] = Current.forceSliders[l] - Previous.forceSliders[l];
			}
			for (int m = 0; m < Current.buttons.Length; m++) {
				// Buttons record only that the state flipped, not which way, so a press and a
				// release both give true.
				Delta.buttons[m] = (Current.buttons[m] != Previous.buttons[m]);
			}
			Delta.velocityX = Current.velocityX - Previous.velocityX;
			Delta.velocityY = Current.velocityY - Previous.velocityY;
			Delta.velocityZ = Current.velocityZ - Previous.velocityZ;
			for (int n = 0; n < Current.povs.Length; n++) {
				Delta.povs[n] = Current.povs[n] - Previous.povs[n];
			}
			Delta.accelerationX = Current.accelerationX - Previous.accelerationX;
			Delta.accelerationY = Current.accelerationY - Previous.accelerationY;
			Delta.accelerationZ = Current.accelerationZ - Previous.accelerationZ;
			Delta.angularAccelerationX = Current.angularAccelerationX - Previous.angularAccelerationX;
			Delta.angularAccelerationY = Current.angularAccelerationY - Previous.angularAccelerationY;
			Delta.angularAccelerationZ = Current.angularAccelerationZ - Previous.angularAccelerationZ;
			Delta.angularVelocityX = Current.angularVelocityX - Previous.angularVelocityX;
			Delta.angularVelocityY = Current.angularVelocityY - Previous.angularVelocityY;
			Delta.angularVelocityZ = Current.angularVelocityZ - Previous.angularVelocityZ;
			Delta.forceX = Current.forceX - Previous.forceX;
			Delta.forceY = Current.forceY - Previous.forceY;
			Delta.forceZ = Current.forceZ - Previous.forceZ;
			Delta.torqueX = Current.torqueX - Previous.torqueX;
			// HasAnyChange reads Delta, so it must run after every delta above is computed.
			HasChanges = HasAnyChange();
			if (HasChanges) {
				ChangeTime = time;
				// Skipping the copy when nothing changed loses nothing for the compared fields,
				// since a zero delta means Previous already equals Current there.
				Previous.CopyFrom(Current);
			}
		}

		/// <summary>
		/// Copies ElapsedTime and the other state's Previous and Delta through their own CopyFrom,
		/// while Current, HasChanges and ChangeTime are left as they are.
		/// </summary>
		public void CopyFrom(InputState other) {
			ElapsedTime = other.ElapsedTime;
			Previous.CopyFrom(other.Previous);
			Delta.CopyFrom(other.Delta);
		}

		/// <summary>
		/// Returns true at the first nonzero delta or flipped button, and false only when every
		/// compared field is unchanged; the order of checks does not affect the result.
		/// </summary>
		private bool HasAnyChange() {
			if (Delta.axisX != 0) {
				return true;
			}
			if (Delta.axisY != 0) {
				return true;
			}
			if (Delta.axisZ != 0) {
				return true;
			}
			if (Delta.rotationX != 0) {
				return true;
			}
			if (Delta.rotationY != 0) {
				return true;
			}
			if (Delta.rotationZ != 0) {
				return true;
			}
			for (int i = 0; i < Current.sliders.Length; i++) {
				if (Delta.sliders[i] != 0) {
					return true;
				}
			}
			for (int j = 0; j < Current.velocitySliders.Length; j++) {
				if (Delta.velocitySliders[j] != 0) {
					return true;
				}
			}
			for (int k = 0; k < Current.accelerationSliders.Length; k++) {
				if (Delta.accelerationSliders[k] != 0) {
					return true;
				}
			}
			for (int l = 0; l < Current.forceSliders.Length; l++) {
				if (Delta.forceSliders[l] != 0) {
					return true;
				}
			}
			for (int m = 0; m < Current.buttons.Length; m++) {
				if (Delta.buttons[m]) {
					return true;
				}
			}
			if (Delta.velocityX != 0) {
				return true;
			}
			if (Delta.velocityY != 0) {
				return true;
			}
			if (Delta.velocityZ != 0) {
				return true;
			}
			for (int n = 0; n < Current.povs.Length; n++) {
				if (Delta.povs[n] != 0) {
					return true;
				}
			}
			if (Delta.accelerationX != 0) {
				return true;
			}
			if (Delta.accelerationY != 0) {
				return true;
			}
			if (Delta.accelerationZ != 0) {
				return true;
			}
			if (Delta.angularAccelerationX != 0) {
				return true;
			}
			if (Delta.angularAccelerationY != 0) {
				return true;
			}
			if (Delta.angularAccelerationZ != 0) {
				return true;
			}
			if (Delta.angularVelocityX != 0) {
				return true;
			}
			if (Delta.angularVelocityY != 0) {
				return true;
			}
			if (Delta.angularVelocityZ != 0) {
				return true;
			}
			if (Delta.forceX != 0) {
				return true;
			}
			if (Delta.forceY != 0) {
				return true;
			}
			if (Delta.forceZ != 0) {
				return true;
			}
			if (Delta.torqueX != 0) {
				return true;
			}
			if (Delta.torqueY != 0) {
				return true;
			}
			if (Delta.torqueZ != 0) {
				return true;
			}
			return false;
		}
	}

	private partial class DeviceRegistry {

		private List<DeviceIdState> records;

		public DeviceRegistry() {
			records = new List<DeviceIdState>();
		}

		public void AddOrUpdate(BridgedJoystick joystick) {
			// A null joystick is ignored.
			if (joystick != null) {
				int count = records.Count;
				int i = 0;
				while (i < count) {
					// Only the first record that Matches accepts under ChangeKind.ByInstanceGuid
					// is rewritten, and the scan stops there.
					if (records[i].Matches(joystick, ChangeKind.ByInstanceGuid)) {
						records[i].RewiredId = joystick.rewiredId;
						records[i].InstanceGuid = joystick.instanceGuid;
						records[i].TypeIdentifierGuid = joystick.signatureGuid;
						records[i].LastInputManagerId = joystick.inputManagerId;
						records[i].HardwareAxisCount = joystick.hardwareAxisCount;
						records[i].HardwareButtonCount = joystick.buttonCount;
						records[i].HardwareHatCount = joystick.hatCount;
						// RemoveRecords gets the joystick's Rewired id, its instance guid and the
						// index of the record just written. The list is not changed during the
						// scan, which is why count can be read once before it.
						RemoveRecords(joystick.rewiredId, joystick.instanceGuid, i);
						return;
					} else {
						i++;
					}
				}
				// No record matched, so a new one is built from the same fields and appended at
				// index records.Count - 1.
				DeviceIdState record = new DeviceIdState();
				record.RewiredId = joystick.rewiredId;
				record.InstanceGuid = joystick.instanceGuid;
				record.TypeIdentifierGuid = joystick.signatureGuid;
				record.LastInputManagerId = joystick.inputManagerId;
				record.HardwareAxisCount = joystick.hardwareAxisCount;
				record.HardwareButtonCount = joystick.buttonCount;
				record.HardwareHatCount = joystick.hatCount;
				records.Add(record);
				RemoveRecords(joystick.rewiredId, joystick.instanceGuid, records.Count - 1);
			}
		}

	}
}
