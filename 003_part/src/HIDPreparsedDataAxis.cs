/// <summary>
/// An axis found in a device's HID description; axis collectors (HidAxes) take these.
/// </summary>
internal abstract class HIDPreparsedDataAxis : HidLongItemElement {
    protected HIDPreparsedDataAxis(byte reportId, ushort usagePage, ushort usage, int dataIndex, int bitSize, int logicalMin, int logicalMax, int physicalMin, int physicalMax, uint units, uint unitsExp, int reportIndex, bool isAxisButton)
        : base(reportId, usagePage, usage, dataIndex, bitSize, logicalMin, logicalMax, physicalMin, physicalMax, units, unitsExp, reportIndex, isAxisButton) {
    }
}
