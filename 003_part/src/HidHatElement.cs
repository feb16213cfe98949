/// <summary>
/// Holds one hat-switch field of a HID report and turns its raw reading into a direction value. The
/// constructor picks a null reading just outside the logical range (min - 1, or max + 1 when that
/// would be negative), splits the range into eight steps for vresolution (at least 1), and clears
/// to the null reading, so Value reads -1 until data arrives. Value is -1 outside the range,
/// otherwise steps times 4500, with 36000 or more folded to 0; with range 0–7, raw 3 gives 13500.
/// </summary>
internal class HidHatElement : HidElement2 {
    public readonly int LogicalMin;
    public readonly int LogicalMax;
    public readonly int NullRaw;
    public readonly int InvalidValue;
    public readonly uint Units;
    public readonly uint UnitExponent;
    public readonly int ReportIndex;
    private readonly int vresolution;
    public uint RawValue;

    public int Value {
        get {
            if (RawValue < LogicalMin || RawValue > LogicalMax) {
                return -1;
            }
            var value = (int)(((RawValue - LogicalMin) / vresolution) * 4500L);
            return (value < 36000) ? value : 0;
        }
    }

    public HidHatElement(byte reportId, ushort usagePage, ushort usage, int dataIndex, int bitSize, int logicalMin, int logicalMax, int physicalMin, int physicalMax, uint units, uint unitsExp, int reportIndex)
        : base(reportId, usagePage, usage, dataIndex, bitSize) {
        this.LogicalMin = logicalMin;
        this.LogicalMax = logicalMax;
        this.Units = units;
        this.UnitExponent = unitsExp;
        this.ReportIndex = reportIndex;
        NullRaw = logicalMin - 1;
        if (NullRaw < 0)
            NullRaw = logicalMax + 1;
        InvalidValue = -1;
        var range = logicalMax - logicalMin + 1;
        vresolution = Rewired.Utils.MathTools.Clamp(range / 8, 1, int.MaxValue);
        Clear();
    }

    public override void Clear() {
        RawValue = (uint)NullRaw;
    }
}
