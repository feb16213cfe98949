/// <summary>
/// Abstract base that stores a HID element's report id, usage page, usage, data index and bit size
/// as read-only values set in the constructor, with subclasses supplying Clear.
/// </summary>
internal abstract class HidElement2 {
    public readonly ushort UsagePage;
    public readonly ushort Usage;
    public readonly int DataIndex;
    public readonly int BitSize;
    public readonly byte ReportId;

    public HidElement2(byte reportId, ushort usagePage, ushort usage, int dataIndex, int bitSize) {
        ReportId = reportId;
        UsagePage = usagePage;
        Usage = usage;
        DataIndex = dataIndex;
        BitSize = bitSize;
    }

    public abstract void Clear();
}
