/*
 * Keeps joystick identity records and device pairings for the input manager. DeviceRegistry holds
 * a list of DeviceIdState entries, finds the first one that matches a BridgedJoystick, and drops
 * entries that share its Rewired id or instance GUID. DeviceRecord pairs a BridgedJoystick with
 * its DeviceInfo2, and can collect the device instances of the complete pairs. ChangeDetector
 * polls a native state value and reports when it differs from the last value it stored.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Rewired.Utils.Interfaces;
using Rewired.Utils.Classes.Data;

internal partial class JoystickInputManager : Rewired.PlatformInputManager, IInputDeviceManager {

    // Types
    private partial class DeviceRegistry {

        /// <summary>
        /// Scans in list order and returns the first match, so earlier records win when several
        /// match. Returns null for an empty list or when nothing matches.
        /// </summary>
        public DeviceIdState FindRecord(BridgedJoystick joystick, ChangeKind kind) {
            int count = records.Count;
            for (int i = 0; i < count; i++) {
                if (records[i].Matches(joystick, kind)) {
                    return records[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Walks backwards, so RemoveAt only shifts entries that were already visited and skipIndex
        /// still points at the same record. An out-of-range skipIndex, such as -1, removes every
        /// entry whose id or instance GUID matches.
        /// </summary>
        private void RemoveRecords(int rewiredId, Guid instanceGuid, int skipIndex) {
            for (int i = records.Count - 1; i >= 0; i--) {
                if (i == skipIndex) continue;
                if (records[i].RewiredId == rewiredId || records[i].InstanceGuid == instanceGuid) {
                    records.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Stores the identity and control counts of a joystick, used to recognise that joystick
        /// again.
        /// </summary>
        public class DeviceIdState {
            public int RewiredId;
            public Guid InstanceGuid;
            public Guid TypeIdentifierGuid;
            public int LastInputManagerId; // last input manager id
            public int HardwareAxisCount; // axis count
            public int HardwareButtonCount; // button count
            public int HardwareHatCount; // hat count

            /// <summary>
            /// A matching Rewired id wins at once, whatever the counts. Otherwise the axis, button
            /// and hat counts must all agree before kind picks which GUID to compare. Example: a
            /// record with 6 axes fails against a joystick with 4 axes and a different id, before
            /// any GUID is checked. Any other kind value throws.
            /// </summary>
            public bool Matches(BridgedJoystick joystick, ChangeKind kind) {
                if (joystick.rewiredId == RewiredId) return true;
                if (HardwareAxisCount != joystick.hardwareAxisCount) return false;
                if (HardwareButtonCount != joystick.buttonCount) return false;
                if (HardwareHatCount != joystick.hatCount) return false;
                if (kind == ChangeKind.ByInstanceGuid) return InstanceGuid == joystick.instanceGuid;
                if (kind == ChangeKind.ByTypeGuid) return TypeIdentifierGuid == joystick.signatureGuid;
                throw new ArgumentOutOfRangeException("kind");
            }
            public override string ToString() {
                string str = "";
                str += "rewiredId = " + RewiredId + "\n" +
                    "instanceGuid = " + InstanceGuid + "\n" +
                    "typeIdentifierGuid = " + TypeIdentifierGuid + "\n" +
                    "lastInputManagerId = " + LastInputManagerId + "\n" +
                    "hardwareAxisCount = " + HardwareAxisCount + "\n" +
                    "hardwareButtonCount = " + HardwareButtonCount + "\n" +
                    "hardwareHatCount = " + HardwareHatCount + "\n";
                return str;
            }
        }

        public enum ChangeKind {
            ByInstanceGuid,
            ByTypeGuid
        }

        /// <summary>
        /// Builds a multi-line dump with each record's index and fields.
        /// </summary>
        public override string ToString() {
            string str = "Joystick records: " + records.Count + "\n";
            for (int i = 0; i < records.Count; i++) {
                str += "Record " + i + ":\n" + records[i].ToString() + "\n\n";
            }
            return str;
        }
    }

    private class DeviceRecord {
        public BridgedJoystick Joystick;
        public DeviceInfo2 DeviceInstance;

        /// <summary>
        /// True only when both halves of the pair are set.
        /// </summary>
        public bool IsValid {
            get {
                return Joystick != null && DeviceInstance != null;
            }
        }

        public DeviceRecord(BridgedJoystick joystick, DeviceInfo2 deviceInstance) {
            this.Joystick = joystick;
            this.DeviceInstance = deviceInstance;
        }

        /// <summary>
        /// A null list gives an empty list. Incomplete pairs are skipped, and the rest keep their
        /// order.
        /// </summary>
        public static List<DeviceInfo2> GetDeviceInstances(List<DeviceRecord> records) {
            if (records == null) return new List<DeviceInfo2>();
            var result = new List<DeviceInfo2>();
            for (int i = 0; i < records.Count; i++) {
                if (records[i].IsValid) result.Add(records[i].DeviceInstance);
            }
            return result;
        }
    }

    private class ChangeDetector {
        private DeviceInterop.NativeDataFormat dataFormat;
        private DeviceInterop.NativeDataFormatFactory formatDescriptor;
        private NativeBuffer stateBuffer;
        private int lastState;

        /// <summary>
        /// Sets the format's size field to its own marshaled size. It then sizes the state buffer
        /// from the factory descriptor and writes that size at offset 0 of the buffer.
        /// </summary>
        public ChangeDetector() {
            dataFormat = new DeviceInterop.NativeDataFormat() {
                PmiiNIxWMtFPbNgcMcMWrTdqqII = (uint)Marshal.SizeOf(typeof(DeviceInterop.NativeDataFormat)),
                TwumaUTdbGcxkiGtzwhHIWQzsnzB = true,
                CJxaAeHxXqEMlgbUhRkoBcLEhic = true,
                ywdbqVTXTxeaafYFaJdKTYyPpwlK = false,
                FEzcRGXTjSwjUWnOIePRQvaqtvf = true,
                pNXFKUcGdeYkFNfvmqMjRnnNJXKA = IntPtr.Zero
            };
            formatDescriptor = DeviceInterop.NativeDataFormatFactory.NLTJdQmiqJUWRQHDdvpXYYaUoUG();
            stateBuffer = new NativeBuffer((int)formatDescriptor.PmiiNIxWMtFPbNgcMcMWrTdqqII);
            stateBuffer.Write(formatDescriptor.PmiiNIxWMtFPbNgcMcMWrTdqqII, 0);
        }

        /// <summary>
        /// lastState starts at 0, so the first poll reports a change unless the read gives 0. The
        /// stored value is updated only when it differs.
        /// </summary>
        public bool HasChanged() {
            int t = ReadState();
            if (t == lastState) return false;
            lastState = t;
            return true;
        }
        /// <summary>
        /// Seeds the comparison value, so the next HasChanged call reports a change only if the
        /// state differs from this value.
        /// </summary>
        public void SetLastState(int state) {
            lastState = state;
        }
        private int ReadState() {
            try {
                return NativeStateReader.ElLZoHuBxxsiVTrldSQYwJwRnAR(ref dataFormat, stateBuffer);
            } catch {
                // Any exception is read as state 0, so a failing read looks the same as a real
                // zero state.
                return 0;
            }
        }
    }

    /// <summary>
    /// Each member has an explicit value from 17 to 28, equal to its name suffix, so casting an
    /// integer in that range gives the matching member.
    /// </summary>
    private enum DeviceKind {
        Feature17 = 17,
        Feature18 = 18,
        Feature19 = 19,
        Feature20 = 20,
        Feature21 = 21,
        Feature22 = 22,
        Feature23 = 23,
        Feature24 = 24,
        Feature25 = 25,
        Feature26 = 26,
        Feature27 = 27,
        Feature28 = 28
    }
}
