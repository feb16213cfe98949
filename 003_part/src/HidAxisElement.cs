/// <summary>
/// A joystick axis read from HID input reports.
/// </summary>
internal class HidAxisElement : HIDPreparsedDataAxis {
    public HidAxisElement(byte reportId, ushort usagePage, ushort usage, int dataIndex, int bitSize, int logicalMin, int logicalMax, int physicalMin, int physicalMax, uint units, uint unitsExp, int reportIndex, bool isAxisButton)
        : base(reportId, usagePage, usage, dataIndex, bitSize, logicalMin, logicalMax, physicalMin, physicalMax, units, unitsExp, reportIndex, isAxisButton) {
    }
}
