/*
 * Bridges a raw-input joystick into the controller records that the rest of the input system uses,
 * and keeps that joystick's button state fed from a background input thread. BridgedJoystick loads
 * a default hardware map, builds a hardware identifier and copies device facts into
 * BridgedControllerHWInfo or BridgedController objects. JoystickButtonState samples the device on
 * the input thread, packs each sample and its time into a fixed 268-byte report, and queues it in
 * a ring buffer. On the main thread, PollButtons drains those reports into per-update-loop button
 * values, so each press keeps the time it was sampled. A shared lock keeps the input thread from
 * writing while state is copied or reset.
 */
using Rewired;
using Rewired.Config;
using Rewired.Data;
using Rewired.Interfaces;
using Rewired.Platforms;
using Rewired.Utils;
using Rewired.Utils.Classes.Utility;
using Rewired.Utils.Platforms.Windows;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

internal partial class JoystickInputManager : PlatformInputManager, IInputDeviceManager
{
    private partial class BridgedJoystick : IInputManagerJoystickPublic
    {
        /// <summary>
        /// Other code depends on the map made here: FillBridgedInfo(BridgedController) calls
        /// hardwareMap.ToGameHardwareControllerMap(), and the counts set here become the
        /// controller's axis and button counts.
        /// </summary>
        private void LoadDefaultHardwareMap()
        {
            // The factory may return null. In that case the error is logged and axisCount and
            // totalButtonCount keep their previous values.
            hardwareMap = hardwareMapFactory.Invoke(CreateHardwareInfo());
            if (hardwareMap == null)
            {
                Rewired.Logger.LogError("Default hardware map not found!");
                return;
            }
            axisCount = hardwareMap.axisCount;
            totalButtonCount = hardwareMap.buttonCount;
        }

        private string BuildHardwareIdentifier()
        {
            // The identifier is built by joining platform, source, name, product id and product
            // guid with no separators. The product name replaces defaultName only when
            // useAlternateName is set and productName is non-empty.
            return InputTools.FormatHardwareIdentifierString(string.Format("{0}{1}{2}{3}{4}", ReInput.currentPlatform.ToString(), InputSource.RawInput, (useAlternateName && !string.IsNullOrEmpty(productName)) ? productName : defaultName, productId, productGuid));
        }

        /// <summary>
        /// Copies the device's hardware facts into info. The source is RawInput for both
        /// inputManagerSource and inputSource, and devicePath becomes the tag used to match a
        /// definition.
        /// </summary>
        private void FillBridgedInfo(BridgedControllerHWInfo info)
        {
            info.inputManagerSource = InputSource.RawInput;
            info.inputSource = info.inputManagerSource;
            info.deviceType = ToControlDeviceType(deviceKind);
            info.hw_productName = defaultName;
            info.hw_deviceGuid = instanceGuid;
            info.hw_productId = productId;
            info.hw_pidVid = new PidVid(productGuid);
            // The Bluetooth flag and the choice of name in BuildHardwareIdentifier both come from
            // useAlternateName, so the two stay consistent.
            info.hw_isBluetoothDevice = useAlternateName;
            // Stored as an empty string rather than null when there is no product name.
            info.hw_bluetoothDeviceName = (!string.IsNullOrEmpty(productName)) ? productName : string.Empty;
            info.hardwareIdentifier = BuildHardwareIdentifier();
            info.hardwareHatCount = hatCount;
            // These are the device's raw counts. The controller overload below uses axisCount and
            // totalButtonCount from the hardware map instead.
            info.hardwareAxisCount = hardwareAxisCount;
            info.hardwareButtonCount = buttonCount;
            info.definitionMatchTag = devicePath;
        }

        /// <summary>
        /// Fills the hardware fields first, then adds the controller-only fields.
        /// </summary>
        private void FillBridgedInfo(BridgedController controller)
        {
            // The cast makes overload resolution pick the info overload. Without it, the call
            // would resolve to this method again and recurse.
            FillBridgedInfo((BridgedControllerHWInfo)controller);
            controller.sourceJoystick = this;
            controller.gameHardwareMap = hardwareMap.ToGameHardwareControllerMap();
            controller.instanceName = instanceName;
            controller.productName = defaultName;
            controller.isXInputDevice = isXInputDevice;
            controller.axisCount = axisCount;
            controller.buttonCount = totalButtonCount;
            // Null unless the device has an empty GUID.
            controller.unknownControllerHats = BuildUnknownHats();
            controller.controllerTypeGuid = hardwareGuid;
            controller.controllerExtension = extension;
        }

        /// <summary>
        /// For a device with an empty GUID, this describes two hats as runs of eight consecutive
        /// button indices. Hat 0 gets 128 to 135 and hat 1 gets 136 to 143 (firstIndex is 128 + i *
        /// 8). For any other device it returns null.
        /// </summary>
        private UnknownControllerHat[] BuildUnknownHats()
        {
            if (hasEmptyGuid)
            {
                UnknownControllerHat[] array = new UnknownControllerHat[2];
                for (int i = 0; i < 2; i++)
                {
                    int firstIndex = 128 + i * 8;
                    int[] indices = new int[8]
                    {
                    firstIndex,
                    firstIndex + 1,
                    firstIndex + 2,
                    firstIndex + 3,
                    firstIndex + 4,
                    firstIndex + 5,
                    firstIndex + 6,
                    firstIndex + 7
                    };
                    UnknownControllerHat.HatButtons hatButtons = new UnknownControllerHat.HatButtons(indices);
                    array[i] = new UnknownControllerHat(hatButtons);
                }
                return array;
            }
            return null;
        }

        /// <summary>
        /// Runs the release with disposing true. It then removes this object from the finalizer
        /// queue, because the cleanup has already happened.
        /// </summary>
        public void ReleaseResources()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Passes false, so the finalizer path never touches owner.
        /// </summary>
        ~BridgedJoystick()
        {
            ReleaseResources(false);
        }

        /// <summary>
        /// disposed guards against running twice, whether from the explicit call or the finalizer.
        /// owner is disposed only on the explicit path, because from the finalizer it may already
        /// have been finalized.
        /// </summary>
        protected virtual void ReleaseResources(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing && owner != null)
            {
                owner.Dispose();
            }
            // This is set only after owner.Dispose() returns. If that call throws, a later
            // ReleaseResources call will try again.
            disposed = true;
        }

        /// <summary>
        /// Orders joysticks by ascending inputManagerIdValue, in the shape of a
        /// Comparison&lt;BridgedJoystick&gt;. Equal ids return 0, so this comparison does not fix
        /// the order of ties.
        /// </summary>
        public static int CompareByPrimaryIndex(BridgedJoystick left, BridgedJoystick right)
        {
            if (left.inputManagerIdValue < right.inputManagerIdValue)
            {
                return -1;
            }
            if (left.inputManagerIdValue > right.inputManagerIdValue)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Same ordering rule as CompareByPrimaryIndex, applied to extraFlags.
        /// </summary>
        public static int CompareBySecondaryIndex(BridgedJoystick left, BridgedJoystick right)
        {
            if (left.extraFlags < right.extraFlags)
            {
                return -1;
            }
            if (left.extraFlags > right.extraFlags)
            {
                return 1;
            }
            return 0;
        }
    }

    private partial class JoystickButtonState : IDisposable
    {
        /// <summary>
        /// Fixed from the source's device info at construction. CopyStateFrom refuses to copy
        /// between instances whose counts differ.
        /// </summary>
        private readonly int buttonCount;
        /// <summary>
        /// Holds button values separately for each update loop. PollButtons selects the active loop
        /// before feeding values in.
        /// </summary>
        private readonly ButtonLoopSet buttonLoopSet;
        /// <summary>
        /// Carries packed 268-byte reports from the input thread (Write) to the main thread
        /// (StartRead and Read).
        /// </summary>
        private readonly DualRingReportBuffer reportBuffer;
        public readonly ControllerInputSource Source;
        /// <summary>
        /// Main-thread state, filled from drained reports.
        /// </summary>
        private readonly ButtonReportData baseData;
        /// <summary>
        /// Input-thread state, filled by Source.ReadState before it is packed.
        /// </summary>
        private readonly ButtonReportData readData;
        private readonly object syncLock;
        /// <summary>
        /// This is the ring buffer's own read area, so each Read() places the next report here.
        /// </summary>
        private byte[] readBuffer;
        /// <summary>
        /// Scratch buffer for packing. It is used under syncLock, both by the thread writer and by
        /// CopyStateFrom.
        /// </summary>
        private byte[] writeBuffer;
        private ButtonReportFrame pendingFrame;
        /// <summary>
        /// Points to baseData until BeginFrame or CopyStateFrom installs a frame. After that it
        /// points to that frame's state.
        /// </summary>
        private ButtonReportData currentData;
        private bool updatesEnabled;
        private bool disposed;

        public bool[] ButtonStates
        {
            get
            {
                // Reads the values of whichever update loop PollButtons last selected.
                return buttonLoopSet.Current.effectiveValue;
            }
        }

        public ButtonReportData CurrentData
        {
            get
            {
                return currentData;
            }
        }

        /// <summary>
        /// The ring buffer uses 268-byte reports, which matches the layout written by PackReport.
        /// Both data objects are reset before use.
        /// </summary>
        public JoystickButtonState(ControllerInputSource source, UpdateLoopSetting updateLoops)
        {
            Source = source;
            buttonCount = source.DeviceInfo.ButtonCount;
            reportBuffer = new DualRingReportBuffer(268, 25);
            buttonLoopSet = new ButtonLoopSet(updateLoops, buttonCount);
            readBuffer = reportBuffer.ReadBuffer;
            writeBuffer = new byte[268];
            baseData = new ButtonReportData();
            currentData = baseData;
            ResetState(baseData);
            readData = new ButtonReportData();
            ResetState(readData);
            syncLock = new object();
            // Subscribing comes last, so OnThreadUpdate cannot run before syncLock and the buffers
            // exist. With no input thread, nothing is subscribed here.
            if (InputThreadManager.InputThread != null)
            {
                InputThreadManager.InputThread.ThreadUpdateEvent += new Action(OnThreadUpdate);
            }
        }

        /// <summary>
        /// Main-thread step with a fixed order. First the current update loop is selected, so
        /// queued samples land in the right loop's values. Then buffered reports are applied, and
        /// then any pending frame is applied at the current real time.
        /// </summary>
        public void PollButtons()
        {
            buttonLoopSet.SetUpdateLoop(ReInput.currentUpdateLoop);
            ApplyBufferedReports(baseData);
            pendingFrame?.Apply(ReInput.realTime);
        }

        public void ClearPressedFlags()
        {
            buttonLoopSet.Current.ClearWasTrueThisFrame();
        }

        public void EnableUpdates()
        {
            updatesEnabled = true;
        }

        /// <summary>
        /// Besides stopping OnThreadUpdate, this drops queued reports and resets both data sets, so
        /// stale presses are not replayed after re-enabling.
        /// </summary>
        public void DisableUpdates()
        {
            updatesEnabled = false;
            ResetState();
        }

        /// <summary>
        /// Returns silently for null, for itself, or when the button counts differ. Both locks are
        /// held, so neither instance's input thread can write during the copy.
        /// </summary>
        public void CopyStateFrom(JoystickButtonState other)
        {
            if (other == null)
            {
                return;
            }
            if (other == this)
            {
                return;
            }
            if (other.buttonCount != buttonCount)
            {
                return;
            }
            float realTime = ReInput.realTime;
            lock (syncLock)
            {
                lock (other.syncLock)
                {
                    buttonLoopSet.Import(other.buttonLoopSet);
                    // Packing and then unpacking through writeBuffer copies every field into this
                    // instance's own baseData and readData objects. References held elsewhere stay
                    // valid.
                    PackReport(other.baseData, realTime, writeBuffer);
                    UnpackReport(writeBuffer, baseData);
                    PackReport(other.readData, realTime, writeBuffer);
                    UnpackReport(writeBuffer, readData);
                    // The new frame is built on this instance's baseData. If no frame results,
                    // currentData is left unchanged.
                    pendingFrame = ButtonReportFrame.Create(other.pendingFrame, baseData);
                    if (pendingFrame != null)
                    {
                        currentData = pendingFrame.State;
                    }
                    updatesEnabled = other.updatesEnabled;
                }
            }
        }

        /// <summary>
        /// Replaces any earlier pending frame. From now on CurrentData reads the new frame's state
        /// until another frame replaces it.
        /// </summary>
        public void BeginFrame(int first, int second, int third, float time)
        {
            pendingFrame = new ButtonReportFrame(baseData, first, second, third, time);
            currentData = pendingFrame.State;
        }

        /// <summary>
        /// Runs on the input thread. Each sample is read, stamped with the current real time,
        /// packed and queued as one 268-byte report.
        /// </summary>
        private void OnThreadUpdate()
        {
            if (!updatesEnabled)
            {
                return;
            }
            float realTime;
            lock (syncLock)
            {
                try
                {
                    Source.ReadState(readData);
                    realTime = ReInput.realTime;
                }
                catch
                {
                    // A failed read drops this sample without queuing anything.
                    return;
                }
                PackReport(readData, realTime, writeBuffer);
                reportBuffer.Write(writeBuffer, 268);
            }
        }

        /// <summary>
        /// StartRead's byte count divided by 268 gives the number of queued reports. For example,
        /// 804 bytes gives 3 reports: the first two copy only the button bytes, and the third does
        /// a full unpack. Every report still feeds every button into buttonLoopSet, each with its
        /// own sample time.
        /// </summary>
        private unsafe void ApplyBufferedReports(ButtonReportData data)
        {
            int reportCount = reportBuffer.StartRead() / 268;
            if (reportCount == 0)
            {
                return;
            }
            bool[] buttons = data.buttons;
            while (reportBuffer.Read() > 0)
            {
                int i;
                // While more than one report is queued, only the button bytes are copied. The full
                // unpack runs only for the last report (reportCount == 1), so the non-button fields end up
                // matching the newest sample.
                if (reportCount > 1)
                {
                    for (i = 0; i < buttonCount; i++)
                    {
                        // A nonzero byte counts as pressed.
                        buttons[i] = readBuffer[i] != 0;
                    }
                }
                else
                {
                    UnpackReport(readBuffer, data);
                }
                float realtimeSinceStartup;
                fixed (byte* ptr = &readBuffer[0])
                {
                    // The sample time sits at byte offset 264, right after the 34 packed ints.
                    realtimeSinceStartup = *(float*)(ptr + 264);
                }
                for (i = 0; i < buttonCount; i++)
                {
                    buttonLoopSet.SetValue(i, buttons[i], realtimeSinceStartup);
                }
                reportCount--;
            }
        }

        /// <summary>
        /// Reads the layout that PackReport writes. Bytes 0 to 127 are one byte per button. Bytes
        /// 128 to 263 hold 34 ints in the fixed order below. The two methods must keep the same
        /// order, or fields will land in the wrong members.
        /// </summary>
        private unsafe void UnpackReport(byte[] buffer, ButtonReportData data)
        {
            fixed (byte* bufferPtr = &buffer[0])
            {
                int* ptr = (int*)bufferPtr;
                fixed (bool* ptr2 = &data.buttons[0])
                {
                    // Always copies 128 entries whatever buttonCount is, so data.buttons needs at
                    // least 128 elements.
                    Marshal.Copy(buffer, 0, (IntPtr)ptr2, 128);
                }
                ptr = (int*)((byte*)ptr + 128);
                for (int i = 0; i < 2; i++)
                {
                    data.sliders[i] = *ptr;
                    ptr++;
                }
                data.axisX = *ptr;
                ptr++;
                data.axisY = *ptr;
                ptr++;
                data.axisZ = *ptr;
                ptr++;
                data.rotationX = *ptr;
                ptr++;
                data.rotationY = *ptr;
                ptr++;
                data.rotationZ = *ptr;
                ptr++;
                data.velocityX = *ptr;
                ptr++;
                data.velocityY = *ptr;
                ptr++;
                data.velocityZ = *ptr;
                ptr++;
                for (int i = 0; i < 2; i++)
                {
                    data.velocitySliders[i] = *ptr;
                    ptr++;
                }
                data.angularVelocityX = *ptr;
                ptr++;
                data.angularVelocityY = *ptr;
                ptr++;
                data.angularVelocityZ = *ptr;
                ptr++;
                for (int i = 0; i < 2; i++)
                {
                    data.povs[i] = *ptr;
                    ptr++;
                }
                data.accelerationX = *ptr;
                ptr++;
                data.accelerationY = *ptr;
                ptr++;
                data.accelerationZ = *ptr;
                ptr++;
                for (int i = 0; i < 2; i++)
                {
                    data.accelerationSliders[i] = *ptr;
                    ptr++;
                }
                data.angularAccelerationX = *ptr;
                ptr++;
                data.angularAccelerationY = *ptr;
                ptr++;
                data.angularAccelerationZ = *ptr;
                ptr++;
                for (int i = 0; i < 2; i++)
                {
                    data.forceSliders[i] = *ptr;
                    ptr++;
                }
                data.forceX = *ptr;
                ptr++;
                data.forceY = *ptr;
                ptr++;
                data.forceZ = *ptr;
                ptr++;
                data.torqueX = *ptr;
                ptr++;
                data.torqueY = *ptr;
                ptr++;
                data.torqueZ = *ptr;
                ptr++;
            }
        }

        /// <summary>
        /// Mirror of UnpackReport: 128 button bytes, then 34 ints, then the time as a float. That
        /// totals 128 + 136 + 4 = 268 bytes.
        /// </summary>
        private unsafe void PackReport(ButtonReportData data, float time, byte[] buffer)
        {
            fixed (byte* ptr = &buffer[0])
            {
                int* ptr2 = (int*)ptr;
                fixed (bool* ptr3 = &data.buttons[0])
                {
                    Marshal.Copy((IntPtr)ptr3, buffer, 0, 128);
                }
                ptr2 = (int*)((byte*)ptr2 + 128);
                for (int i = 0; i < 2; i++)
                {
                    *ptr2 = data.sliders[i];
                    ptr2++;
                }
                *ptr2 = data.axisX;
                ptr2++;
                *ptr2 = data.axisY;
                ptr2++;
                *ptr2 = data.axisZ;
                ptr2++;
                *ptr2 = data.rotationX;
                ptr2++;
                *ptr2 = data.rotationY;
                ptr2++;
                *ptr2 = data.rotationZ;
                ptr2++;
                *ptr2 = data.velocityX;
                ptr2++;
                *ptr2 = data.velocityY;
                ptr2++;
                *ptr2 = data.velocityZ;
                ptr2++;
                for (int i = 0; i < 2; i++)
                {
                    *ptr2 = data.velocitySliders[i];
                    ptr2++;
                }
                *ptr2 = data.angularVelocityX;
                ptr2++;
                *ptr2 = data.angularVelocityY;
                ptr2++;
                *ptr2 = data.angularVelocityZ;
                ptr2++;
                for (int i = 0; i < 2; i++)
                {
                    *ptr2 = data.povs[i];
                    ptr2++;
                }
                *ptr2 = data.accelerationX;
                ptr2++;
                *ptr2 = data.accelerationY;
                ptr2++;
                *ptr2 = data.accelerationZ;
                ptr2++;
                for (int i = 0; i < 2; i++)
                {
                    *ptr2 = data.accelerationSliders[i];
                    ptr2++;
                }
                *ptr2 = data.angularAccelerationX;
                ptr2++;
                *ptr2 = data.angularAccelerationY;
                ptr2++;
                *ptr2 = data.angularAccelerationZ;
                ptr2++;
                for (int i = 0; i < 2; i++)
                {
                    *ptr2 = data.forceSliders[i];
                    ptr2++;
                }
                *ptr2 = data.forceX;
                ptr2++;
                *ptr2 = data.forceY;
                ptr2++;
                *ptr2 = data.forceZ;
                ptr2++;
                *ptr2 = data.torqueX;
                ptr2++;
                *ptr2 = data.torqueY;
                ptr2++;
                *ptr2 = data.torqueZ;
                ptr2++;
                *(float*)ptr2 = time;
                ptr2++;
            }
        }

        /// <summary>
        /// Takes the lock so the input thread cannot queue a report partway through clearing the
        /// buffer and resetting the data.
        /// </summary>
        private void ResetState()
        {
            lock (syncLock)
            {
                reportBuffer.Clear();
                ResetState(readData);
                ResetState(baseData);
            }
        }
    }
}
