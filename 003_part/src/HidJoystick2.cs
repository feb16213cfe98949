/*
 * Turns raw HID input reports from one joystick into button, axis and hat state by using the
 * native HID report parser. The constructor builds lookup tables once from the device's button and
 * value capabilities, and each report later goes through those tables. Reports reach UpdateValue
 * either directly or, for a HidReader source, through the input reader's callback
 * OnReportReceived, which Update drains with ProcessReports. For each report, ReadData fills the
 * shared dataList first, then UpdateButtons runs, then UpdateValues reads dataList, so that order
 * has to stay. Node and value-element arrays are built in step and indexed together.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Rewired;
using Rewired.Utils.Classes.Data;

internal class HidJoystick2 : HidDeviceBase, System.IDisposable, IInputDeviceInfo, IHidDeviceSource {
    /// <summary>
    /// Every native parser call result is compared against this status value, and any other result
    /// skips that element or report.
    /// </summary>
    private const int HidpStatusSuccess = 1114112;

    private class ButtonElement {
        public readonly HidElement Element;
        public ButtonElement(HidElement cap) {
            Element = cap;
        }
    }

    private class ValueElement {
        public readonly HidValueCaps ValueCaps;
        public ValueElement(HidValueCaps cap) {
            ValueCaps = cap;
        }
    }

    /// <summary>
    /// Node in the per-capability element tree; IsRange tells GetElement whether to cast to
    /// ElementRange or ElementGroup.
    /// </summary>
    private abstract class ElementNode {
        public readonly bool IsRange;

        protected ElementNode(bool isRange) {
            IsRange = isRange;
        }
    }

    /// <summary>
    /// Holds one element slot per report count of a capability; slots stay null for usages that are
    /// neither axis nor hat.
    /// </summary>
    private class ElementGroup : ElementNode {
        public readonly HidElement2[] Elements;
        /// <summary>
        /// A negative count is clamped to zero, giving an empty slot array instead of an exception.
        /// </summary>
        public ElementGroup(int count) : base(false) {
            if (count < 0) {
                count = 0;
            }
            Elements = new HidElement2[count];
        }
    }

    /// <summary>
    /// Holds one ElementGroup per data index of a range capability.
    /// </summary>
    private class ElementRange : ElementNode {
        public readonly ElementGroup[] Groups;
        public ElementRange(int count) : base(true) {
            if (count < 0) {
                count = 0;
            }
            Groups = new ElementGroup[count];
        }
    }

    private int deviceIndex;
    private JoystickSourceType sourceType;
    private nint sourceHandle;
    /// <summary>
    /// Parallel to buttonUsages: the report ID each button index belongs to, so a report only
    /// resets buttons it carries.
    /// </summary>
    private byte[] buttonReportIds;
    /// <summary>
    /// Scratch flags that UpdateButtons sets while scanning pressed usages and clears again in the
    /// same call.
    /// </summary>
    private bool[] buttonPressedFlags;
    private HidAxisElement[] axes;
    private HidHatElement[] hats;
    /// <summary>
    /// Hat values copied from the hat elements after each report; -1 until the first report sets
    /// them.
    /// </summary>
    private int[] hatValues;
    private int buttonCount;
    private int axisCount;
    private int hatCount;
    private Rewired.ButtonLoopSet buttonValues;
    private ButtonElement[] buttonElements;
    private ValueElement[] valueElements;
    /// <summary>
    /// Indexed the same as valueElements, because InitializeElements adds exactly one node and one
    /// value element for each accepted value capability.
    /// </summary>
    private ElementNode[] elementNodes;
    private ushort[] buttonUsages;
    private RawAxisMapper axisMapper;
    private readonly HidInputReader inputReader;
    /// <summary>
    /// Reused per report: ReadData refills it and TryGetDataValue searches it by data index.
    /// </summary>
    private readonly AList<HidNativeMethods.HidUsageEntry> dataList;
    /// <summary>
    /// Native scratch memory for the data entries of GetData; it only grows and is freed in
    /// Dispose.
    /// </summary>
    private NativeBuffer dataBuffer;
    private bool disposed;
    public int DeviceIndex { get { return deviceIndex; } }
    public JoystickSourceType SourceType { get { return sourceType; } }
    public nint SourceHandle { get { return sourceHandle; } }
    public bool[] ButtonStates { get { return buttonValues.Current.effectiveValue; } }
    public int[] HatValues { get { return hatValues; } }
    public int ButtonCount { get { return buttonCount; } }
    public int AxisCount { get { return axisCount; } }
    public int PovCount { get { return hatCount; } }
    /// <summary>
    /// True when initialization found at least one button, axis or hat.
    /// </summary>
    public bool IsAcquired { get { return buttonCount > 0 || axisCount > 0 || hatCount > 0; } }
    public bool SupportsVibration { get { return false; } }
    public int VibrationMotorCount { get { return 0; } }
    public InputSource Source { get { return (InputSource)5; } }
    public AxisCollector ElementIdentifier { get { return axisMapper; } }
    /// <summary>
    /// Every axis must be added to the mapper inside InitializeElements before Finish is called. A
    /// failed open is only logged, so the object is still built with its element tables.
    /// </summary>
    public HidJoystick2(int joystickId, JoystickSourceType joystickSourceType, nint joystickSourceHandle, HidDevice hidDevice) : base(hidDevice) {
        dataList = new AList<HidNativeMethods.HidUsageEntry>();
        dataBuffer = new NativeBuffer(0);

        deviceIndex = joystickId;
        sourceType = joystickSourceType;
        sourceHandle = joystickSourceHandle;

        axisMapper = new RawAxisMapper();
        InitializeElements();
        axisMapper.Finish();

        Device.OpenDevice();
        if (!Device.IsOpen) {
            Logger.LogError("Failed to open HID device for reading. This device (" + DeviceName + ") may not function.");
        }

        // Only a HidReader source gets a reader; for other sources inputReader stays null and
        // reports must be pushed into UpdateValue.
        if (sourceType == JoystickSourceType.HidReader) {
            inputReader = new HidInputReader(
                Device.DevicePath, 
                Device.Capabilities.InputReportByteLength, 
                DeviceName, 
                OnReportReceived);
        }
    }

    /// <summary>
    /// reportBuffer holds reportCount reports of reportLength bytes each, back to back; a
    /// reportCount of zero or less is treated as one report.
    /// </summary>
    public void UpdateValue(nint reportBuffer, int totalLength, int reportCount, int reportLength, float timestamp) {
        if (disposed) return;
        if (totalLength <= 0) return;

        // Set only when this call opened the device itself, so the finally block closes just what
        // was opened here.
        bool closeAfterRead = false;
        nint preparsedData = System.IntPtr.Zero;
        nint report;
        byte reportId;

        try {
            // A closed device is reopened for this read only when the source is not a HidReader; a
            // closed HidReader device makes the call return with no change.
            bool canOpen = sourceType != JoystickSourceType.HidReader;
            if (!Device.IsOpen) {
                if (canOpen) {
                    Device.OpenDevice();
                    if (!Device.IsOpen) return;
                    closeAfterRead = true;
                }
                else {
                    return;
                }
            }

            if (HidNativeMethods.GetPreparsedData(Device.Handle, ref preparsedData)) {
                // For example, reportCount 3 and reportLength 8 read reports at offsets 0, 8 and
                // 16.
                int batchCount = reportCount > 0 ? reportCount : 1;
                for (int batchIndex = 0; batchIndex < batchCount; batchIndex++) {
                    report = reportBuffer + batchIndex * reportLength;
                    // The first byte of each report is taken as its report ID, and only elements
                    // with that ID are updated.
                    reportId = reportLength > 0 ? Marshal.ReadByte(report, 0) : (byte)0;
                    ReadData(report, reportLength, preparsedData, dataList, dataBuffer);
                    UpdateButtons(report, reportLength, preparsedData, reportId, timestamp);
                    UpdateValues(dataList, report, reportLength, preparsedData, reportId, timestamp);
                }
            }
        }
        catch { }
        finally {
            try { if (preparsedData != System.IntPtr.Zero) HidNativeMethods.FreePreparsedData(preparsedData); } catch { }
            try { if (closeAfterRead) Device.CloseDevice(); } catch { }
        }
    }

    public override void Update(UpdateLoopType updateLoop) {
        base.Update(updateLoop);
        // The button set must follow the current loop before reports are processed, so SetValue
        // writes to the right loop's state.
        buttonValues.SetUpdateLoop(updateLoop);
        if (sourceType == JoystickSourceType.HidReader) {
            if (inputReader != null) inputReader.ProcessReports();
        }
    }

    /// <summary>
    /// Resets the per-frame "was true" marks after each frame.
    /// </summary>
    public override void UpdateFinished() { buttonValues.Current.ClearWasTrueThisFrame(); }
    public override void Acquire() { }
    public override void Unacquire() { }
    public void SetJoystickId(int joystickId) { deviceIndex = joystickId; }

    /// <summary>
    /// Builds all lookup tables from the device capabilities. Button ranges are expanded to one
    /// button per usage: UsageMin 1 and UsageMax 12 give 12 button indices with the same report ID.
    /// </summary>
    private void InitializeElements() {
        buttonCount = 0;
        HidElement[] buttonCaps = Device.ButtonCaps;

        {
            List<ushort> usages = new List<ushort>();
            List<byte> reportIds = new List<byte>();
            List<ButtonElement> elements = new List<ButtonElement>();

            if (buttonCaps != null) {
                for (int index = 0; index < buttonCaps.Length; index++) {
                    // Capabilities outside the button page are skipped completely and get no
                    // ButtonElement.
                    if (!HidElementUtil.IsButtonUsagePage(buttonCaps[index].UsagePage)) continue;
                    if (!buttonCaps[index].IsRange) {
                        ushort usage = buttonCaps[index].NotRange.Usage;
                        if (!HidElementUtil.IsSupportedUsage(buttonCaps[index].UsagePage, usage)) continue;
                        buttonCount++;
                        usages.Add(buttonCaps[index].NotRange.Usage);
                        reportIds.Add(buttonCaps[index].ReportId);
                    }
                    else {
                        HidElement.ElementUsageRange range = buttonCaps[index].Range;
                        ushort usageMin = range.UsageMin;
                        ushort usageMax = range.UsageMax;
                        int usageCount = usageMax - usageMin + 1;
                        int offset = 0;
                        while (offset < usageCount) {
                            buttonCount++;
                            usages.Add((ushort)(usageMin + offset));
                            reportIds.Add(buttonCaps[index].ReportId);
                            offset++;
                        }
                    }
                    // One ButtonElement per accepted capability, which is not the same as one per
                    // button; UpdateButtons queries the parser once for each of them.
                    elements.Add(new ButtonElement(buttonCaps[index]));
                }
            }

            buttonReportIds = reportIds.ToArray();
            buttonPressedFlags = new bool[buttonCount];
            buttonUsages = usages.ToArray();
            // Sized to buttonCount so button index i matches buttonUsages[i] and
            // buttonReportIds[i].
            buttonValues = new Rewired.ButtonLoopSet(ReInput.UserData.ConfigVars.updateLoop, buttonCount);
            buttonElements = elements.ToArray();
        }

        {
            HidValueCaps[] valueCaps = Device.ValueCaps;
            if (valueCaps != null) {
                List<ValueElement> values = new List<ValueElement>();
                List<HidAxisElement> axisList = new List<HidAxisElement>();
                List<HidHatElement> hatList = new List<HidHatElement>();
                List<ElementNode> nodes = new List<ElementNode>();

                for (int index = 0; index < valueCaps.Length; index++) {
                    if (!HidElementUtil.IsSupportedUsagePage(valueCaps[index].UsagePage)) continue;

                    if (valueCaps[index].IsRange) {
                        // A range capability becomes an ElementRange with one group per data
                        // index. Usages count up with the index only when there are several and
                        // their count equals the data index count; otherwise every index uses
                        // UsageMin.
                        int dataIndexCount = valueCaps[index].Range.DataIndexMax - valueCaps[index].Range.DataIndexMin + 1;
                        int usageCount = valueCaps[index].Range.UsageMax - valueCaps[index].Range.UsageMin + 1;
                        bool usagePerIndex = usageCount > 1 && usageCount == dataIndexCount;

                        ElementRange elementRange = new ElementRange(dataIndexCount);
                        nodes.Add(elementRange);
                        for (int rangeIndex = 0; rangeIndex < dataIndexCount; rangeIndex++) {
                            ushort usage = usagePerIndex ? (ushort)(valueCaps[index].Range.UsageMin + rangeIndex) : valueCaps[index].Range.UsageMin;
                            int reportCount = valueCaps[index].ReportCount;
                            elementRange.Groups[rangeIndex] = new ElementGroup(reportCount);
                            // A report count above 1 means several values share one usage and are
                            // read as an array, so each gets its own element with its report
                            // index.
                            if (reportCount > 1) {
                                for (int reportIndex = 0; reportIndex < reportCount; reportIndex++) {
                                    HidElement2 element = CreateElement(axisList, hatList, axisMapper, valueCaps[index], usage, true, rangeIndex, reportIndex);
                                    elementRange.Groups[rangeIndex].Elements[reportIndex] = element;
                                }
                            }
                            else {
                                HidElement2 element = CreateElement(axisList, hatList, axisMapper, valueCaps[index], usage, true, rangeIndex, 0);
                                // With a report count of zero the group has no slot, so the
                                // created element is not stored in it.
                                if (reportCount > 0) elementRange.Groups[rangeIndex].Elements[0] = element;
                            }
                        }
                    }
                    else {
                        ushort usage = valueCaps[index].NotRange.Usage;
                        int reportCount = valueCaps[index].ReportCount;
                        ElementGroup group = new ElementGroup(reportCount);
                        nodes.Add(group);
                        if (reportCount > 1) {
                            for (int reportIndex = 0; reportIndex < reportCount; reportIndex++) {
                                HidElement2 element = CreateElement(axisList, hatList, axisMapper, valueCaps[index], usage, false, 0, reportIndex);
                                group.Elements[reportIndex] = element;
                            }
                        }
                        else {
                            HidElement2 element = CreateElement(axisList, hatList, axisMapper, valueCaps[index], usage, false, 0, 0);
                            if (reportCount > 0) group.Elements[0] = element;
                        }
                    }

                    values.Add(new ValueElement(valueCaps[index]));
                }

                elementNodes = nodes.ToArray();
                axes = axisList.ToArray();
                axisCount = axes.Length;
                hats = hatList.ToArray();
                hatCount = hats.Length;

                hatValues = new int[hats.Length];
                // -1 is the starting hat value before any report sets it.
                for (int hatIndex = 0; hatIndex < hatValues.Length; hatIndex++) hatValues[hatIndex] = -1;

                valueElements = values.ToArray();
            }

            // Without value capabilities the node array is made empty so GetElement's bounds check
            // returns null; axes and hats stay null, but their zero counts make UpdateValues
            // return before touching them.
            if (elementNodes == null) elementNodes = new ElementNode[0];
        }
    }

    /// <summary>
    /// Asks the parser for the pressed usages on each button capability of this report. It marks
    /// the matching button indices pressed, then releases every button of this report ID that was
    /// not marked.
    /// </summary>
    private unsafe void UpdateButtons(nint report, int reportLength, nint preparsedData, byte reportId, float timestamp) {
        if (buttonCount == 0) return;
        ButtonElement[] elements = buttonElements;
        if (elements == null) return;

        int maxUsages = buttonCount;
        // The stack buffer holds one usage per known button, and usageLength passes that size in
        // and gets the number returned.
        ushort* usageList = stackalloc ushort[maxUsages];
        for (int index = 0; index < elements.Length; index++) {
            HidElement element = elements[index].Element;
            if (element.ReportId != reportId) continue;
            bool isRange = element.IsRange;
            // A single-usage capability is handled as a range of one, from usageMin to usageMax.
            ushort usageMin = isRange ? element.Range.UsageMin : element.NotRange.Usage;
            ushort usageMax = isRange ? element.Range.UsageMax : usageMin;
            uint usageLength = (uint)maxUsages;
            int status = HidNativeMethods.GetUsages(0, element.UsagePage, element.LinkCollection, (System.IntPtr)usageList, ref usageLength, preparsedData, report, (uint)reportLength);
            if (status != HidpStatusSuccess) continue;
            for (int usageIndex = 0; usageIndex < usageLength; usageIndex++) {
                ushort usage = usageList[usageIndex];
                if (isRange) {
                    if (usage < usageMin || usage > usageMax) continue;
                }
                else if (usage != element.NotRange.Usage) continue;

                // Maps the usage back to its button index by searching buttonUsages.
                int buttonIndex = Rewired.Utils.ArrayTools.IndexOf(buttonUsages, usage);
                if (buttonIndex < 0) continue;

                buttonValues.SetValue(buttonIndex, true, timestamp);
                buttonPressedFlags[buttonIndex] = true;
            }
        }

        // Only buttons of the current report ID are touched, so a report never releases buttons
        // that belong to another report. Flags that were set are cleared here, ready for the next
        // report.
        for (int index = 0; index < buttonCount; index++) {
            if (buttonReportIds[index] != reportId) continue;
            if (!buttonPressedFlags[index]) buttonValues.SetValue(index, false, timestamp);
            else buttonPressedFlags[index] = false;
        }
    }

    /// <summary>
    /// Clears every axis and hat tied to this report ID, then writes fresh raw values for each
    /// value capability of the report. Elements the report does not supply stay cleared.
    /// </summary>
    private void UpdateValues(AList<HidNativeMethods.HidUsageEntry> data, nint report, int reportLength, nint preparsedData, byte reportId, float timestamp) {

        if (axisCount == 0 && hatCount == 0) return;

        ValueElement[] elements = valueElements;
        if (elements == null) return;

        for (int index = 0; index < axisCount; index++) {
            if (axes[index].ReportId != reportId) continue;
            axes[index].Clear();
        }

        for (int index = 0; index < hatCount; index++) {
            if (hats[index].ReportId != reportId) continue;
            hats[index].Clear();
        }

        // index is used as the node index because valueElements and elementNodes are built in
        // step.
        for (int index = 0; index < elements.Length; index++) {
            ValueElement element = elements[index];
            HidValueCaps caps = element.ValueCaps;

            if (caps.ReportId != reportId) continue;

            if (caps.IsRange) {
                uint usageCount = (uint)caps.Range.UsageMax - (uint)caps.Range.UsageMin + 1;

                ushort usage = caps.Range.UsageMin;
                // Usages count up per range index only when UsageMax is above UsageMin; a
                // one-usage range repeats UsageMin for each index.
                bool usagePerIndex = caps.Range.UsageMax > usage;
                for (int rangeIndex = 0; rangeIndex < usageCount; rangeIndex++) {
                    if (usagePerIndex) usage = (ushort)(caps.Range.UsageMin + rangeIndex);
                    UpdateValueElement(data, index, element, reportLength, usage, preparsedData, report, rangeIndex);
                }
            }
            else {
                // A range index of -1 marks a non-range capability, so TryGetDataValue uses
                // NotRange.DataIndex.
                UpdateValueElement(data, index, element, reportLength, caps.NotRange.Usage, preparsedData, report, -1);
            }
        }

        for (int index = 0; index < hatCount; index++) {
            hatValues[index] = hats[index].Value;
        }
    }

    /// <summary>
    /// Array-valued capabilities are read as one packed bit buffer through the parser; single
    /// values are looked up in the data list filled by ReadData.
    /// </summary>
    private void UpdateValueElement(AList<HidNativeMethods.HidUsageEntry> data, int nodeIndex, ValueElement valueElement, int reportLength, ushort usage, nint preparsedData, nint report, int rangeIndex) {
        HidValueCaps caps = valueElement.ValueCaps;
        ushort reportCount = caps.ReportCount;
        if (reportCount > 1) {
            if (caps.BitSize <= 0) return;
            // Rounds the packed size up to whole bytes: report count 3 with bit size 10 is 30
            // bits, giving 3 bytes plus 1, so 4 bytes.
            int bufferLength = (reportCount * caps.BitSize) / 8 + (((reportCount * caps.BitSize) % 8 == 0) ? 0 : 1);
            nint buffer = Marshal.AllocHGlobal(bufferLength);
            if (TryGetUsageValueArray(caps, reportLength, preparsedData, report, usage, reportCount, bufferLength, buffer)) {
                SetArrayValues(nodeIndex, caps.UsagePage, usage, rangeIndex, reportCount, buffer, bufferLength, caps.BitSize);
            }
            // The buffer is freed whether the read succeeded or not.
            Marshal.FreeHGlobal(buffer);
        }
        else {
            uint rawValue;
            if (TryGetDataValue(data, caps, rangeIndex, out rawValue)) {
                SetElementValue(nodeIndex, caps.UsagePage, usage, rawValue, rangeIndex, 0);
            }
        }
    }

    /// <summary>
    /// Looks through the entries from ReadData for the wanted data index and returns false when the
    /// report did not supply it.
    /// </summary>
    private bool TryGetDataValue(AList<HidNativeMethods.HidUsageEntry> data, HidValueCaps caps, int rangeIndex, out uint rawValue) {
        int count = data._count;

        // Range index values past the range are clamped: DataIndexMin 4, DataIndexMax 6 and range
        // index 5 give min(9, 6) = 6.
        int dataIndex = rangeIndex >= 0
            ? UnityEngine.Mathf.Min(caps.Range.DataIndexMin + rangeIndex, (int)caps.Range.DataIndexMax)
            : caps.NotRange.DataIndex;

        for (int index = 0; index < count; index++) {
            if (data._items[index].DataIndex != dataIndex) continue;
            rawValue = data[index].RawValue;
            return true;
        }

        rawValue = 0;
        return false;
    }

    private bool TryGetUsageValueArray(HidValueCaps caps, int reportLength, nint preparsedData, nint report, ushort usage, int reportCount, int bufferLength, nint buffer) {
        int status = HidNativeMethods.GetUsageValueArray(0, caps.UsagePage, caps.LinkCollection, usage, buffer, (ushort)bufferLength, preparsedData, report, (uint)reportLength);
        return status == HidpStatusSuccess;
    }

    /// <summary>
    /// Gets every data entry of one report into data through the parser. The native buffer is sized
    /// at eight bytes per entry for the parser's maximum list length, and it only grows.
    /// </summary>
    private static unsafe bool ReadData(nint report, int reportLength, nint preparsedData, AList<HidNativeMethods.HidUsageEntry> data, NativeBuffer buffer) {
        data.Clear();
        int maxLength = HidNativeMethods.MaxDataListLength(0, preparsedData);
        int byteLength = maxLength * 8;
        if (buffer.Length < byteLength) buffer.Resize(byteLength, false);
        nint pointer = buffer.Pointer;
        // Passes in the buffer's capacity in entries and gets back the number actually written.
        uint dataLength = (uint)maxLength;
        int status = HidNativeMethods.GetData(0, pointer, ref dataLength, preparsedData, report, (uint)reportLength);
        // Entries are copied out of native memory so they stay usable after the buffer is reused
        // for the next report.
        if (status == HidpStatusSuccess && dataLength > 0) {
            HidNativeMethods.HidUsageEntry* entries = (HidNativeMethods.HidUsageEntry*)pointer;
            for (int index = 0; index < dataLength; index++) {
                data.Add(entries[index]);
            }
        }
        return status == HidpStatusSuccess;
    }

    /// <summary>
    /// Values whose usage is neither axis nor hat are dropped.
    /// </summary>
    private void SetElementValue(int nodeIndex, ushort usagePage, ushort usage, uint rawValue, int rangeIndex, int reportIndex) {

        if (HidElementUtil.IsAxisUsage(usagePage, usage)) {
            SetAxisRawValue(nodeIndex, usagePage, usage, rangeIndex, reportIndex, rawValue);
        }
        else if (HidElementUtil.IsHatUsage(usagePage, usage)) {
            SetHatRawValue(nodeIndex, usagePage, usage, rangeIndex, reportIndex, rawValue);
        }
    }

    /// <summary>
    /// Unpacks reportCount values of bitSize bits each from the packed buffer, bit by bit, least
    /// significant bit first. For bit size 10, value 1 starts at bit offset 10, which is byte 1,
    /// bit 2, and fills two value bytes.
    /// </summary>
    private unsafe void SetArrayValues(int nodeIndex, ushort usagePage, ushort usage, int rangeIndex, ushort reportCount, nint buffer, int bufferLength, ushort bitSize) {

        if (reportCount > 1 && bufferLength > 0) {
            if (bitSize == 0) return;

            int remainderBits = bitSize % 8;
            int byteCount = bitSize / 8;
            if (remainderBits != 0) byteCount++;
            // At most four value bytes go into the 32-bit raw value, so wider values keep only
            // their low bytes.
            int copyCount = System.Math.Min(4, byteCount);

            byte* source = (byte*)buffer;
            byte* value = stackalloc byte[byteCount];

            for (ushort reportIndex = 0; reportIndex < reportCount; reportIndex++) {
                // The value bytes are zeroed for each report index because bits are only ever ORed
                // in.
                for (int index = 0; index < byteCount; index++) value[index] = 0;

                int bitOffset = reportIndex * bitSize;
                int byteOffset = bitOffset / 8;
                int bitInByte = bitOffset - byteOffset * 8;
                int bitsLeft = bitSize;
                for (int index = 0; index < byteCount; index++) {
                    int bitCount = System.Math.Min(8, bitsLeft);
                    int endBit = bitInByte + bitCount;
                    int targetBit = 0;
                    for (int bit = bitInByte; bit < endBit; bit++) {
                        if ((source[byteOffset + index + (bit >> 3)] & (1 << (bit & 7))) != 0) value[index] |= (byte)(1 << targetBit);
                        targetBit++;
                        bitsLeft--;
                    }
                    // Every value byte starts at the same bit offset, so its bits may span two
                    // source bytes.
                }

                uint rawValue = 0;
                for (int index = 0; index < copyCount; index++) ((byte*)&rawValue)[index] = value[index];

                if (HidElementUtil.IsAxisUsage(usagePage, usage)) {
                    SetAxisRawValue(nodeIndex, usagePage, usage, rangeIndex, reportIndex, rawValue);
                }
                else if (HidElementUtil.IsHatUsage(usagePage, usage)) {
                    SetHatRawValue(nodeIndex, usagePage, usage, rangeIndex, reportIndex, rawValue);
                }
            }
        }
    }

    private void SetAxisRawValue(int nodeIndex, ushort usagePage, ushort usage, int rangeIndex, int reportIndex, uint rawValue) {
        // The element is null when the slot holds a hat, is empty or is out of range, and then the
        // value is dropped.
        HidAxisElement element = GetElement(elementNodes, nodeIndex, rangeIndex, reportIndex) as HidAxisElement;
        if (element == null) return;
        element.RawValue = rawValue;
    }

    private void SetHatRawValue(int nodeIndex, ushort usagePage, ushort usage, int rangeIndex, int reportIndex, uint rawValue) {
        HidHatElement element = GetElement(elementNodes, nodeIndex, rangeIndex, reportIndex) as HidHatElement;
        if (element == null) return;
        element.RawValue = rawValue;
    }

    /// <summary>
    /// The reader's callback sends its batch through UpdateValue with total length reportLength ×
    /// reportCount.
    /// </summary>
    private void OnReportReceived(nint buffer, int reportLength, int reportCount, float timestamp) { UpdateValue(buffer, reportLength * reportCount, reportCount, reportLength, timestamp); }

    /// <summary>
    /// Setting disposed makes later calls do nothing, and UpdateValue checks it too. The reader and
    /// native buffer are released only on an explicit dispose.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (disposed) return;
        if (disposing) {
            if (inputReader != null) inputReader.Dispose();
            if (dataBuffer != null) dataBuffer.Dispose();
        }
        disposed = true;
        base.Dispose(disposing);
    }

    private static HidElement2 CreateElement(List<HidAxisElement> axisList, List<HidHatElement> hatList, RawAxisMapper mapper, HidValueCaps caps, ushort usage, bool isRange, int rangeIndex, int reportIndex) {
        // A range element's data index is DataIndexMin plus its range index: min 4 and range index
        // 2 give 4 + 2 = 6.
        int dataIndex = isRange ? (caps.Range.DataIndexMin + rangeIndex) : caps.NotRange.DataIndex;

        if (HidElementUtil.IsAxisUsage(caps.UsagePage, usage)) {
            HidAxisElement axis = new HidAxisElement(
                caps.ReportId,
                caps.UsagePage,
                usage,
                dataIndex,
                caps.BitSize,
                caps.LogicalMin,
                caps.LogicalMax,
                caps.PhysicalMin,
                caps.PhysicalMax,
                caps.UnitsExp,
                caps.Units,
                reportIndex,
                HidElementUtil.IsSupportedUsage(caps.UsagePage, usage)
            );
            axisList.Add(axis);
            // Axes are also registered with the mapper, which is finished in the constructor after
            // all elements exist; hats are not registered.
            mapper.AddAxis(axis);
            return axis;
        }
        else if (HidElementUtil.IsHatUsage(caps.UsagePage, usage)) {
            HidHatElement hat = new HidHatElement(caps.ReportId, caps.UsagePage, usage, dataIndex, caps.BitSize, caps.LogicalMin, caps.LogicalMax, caps.PhysicalMin, caps.PhysicalMax, caps.UnitsExp, caps.Units, reportIndex);
            hatList.Add(hat);
            return hat;
        }
        else {
            // Usages that are neither axis nor hat leave a null slot, and the raw-value setters
            // skip it.
            return null;
        }
    }

    /// <summary>
    /// Finds the element for a node, range index and report index, and returns null for any index
    /// out of bounds. The unsigned casts also reject negatives: -1 as uint is far above any length.
    /// </summary>
    private HidElement2 GetElement(ElementNode[] nodes, int nodeIndex, int rangeIndex, int reportIndex) {
        if ((uint)nodeIndex >= (uint)nodes.Length) return null;
        ElementNode node = nodes[nodeIndex];
        if (node == null) return null;

        if (node.IsRange) {
            ElementRange range = (ElementRange)node;
            ElementGroup[] groups = range.Groups;
            if ((uint)rangeIndex >= (uint)groups.Length) return null;
            ElementGroup group = groups[rangeIndex];
            if ((uint)reportIndex >= (uint)group.Elements.Length) return null;
            return group.Elements[reportIndex];
        }
        else {
            // A non-range node ignores rangeIndex, so the -1 passed for single capabilities is
            // fine here.
            ElementGroup group = (ElementGroup)node;
            if ((uint)reportIndex >= (uint)group.Elements.Length) return null;
            return group.Elements[reportIndex];
        }
    }
}
