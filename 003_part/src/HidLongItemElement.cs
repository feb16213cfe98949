/*
 * Describes one value field of a HID report and maps its raw reading linearly onto -65535..65535,
 * or 0..65535 for axis buttons. The constructor settles the logical bounds and the neutral raw
 * reading, rebuilding bounds from the bit size when they are unusable, and sets up sign extension
 * for signed fields. Clear resets the reading to neutral, and Value returns 0 for that reading.
 */
using UnityEngine;

internal class HidLongItemElement : HidElement2 {
    public readonly bool IsSigned;
    private int extent = 0;
    private int baseValue = 0;
    private bool clamp = false;
    public readonly int LogicalMin;
    public readonly int LogicalMax;
    public readonly int NeutralRaw;
    public readonly int OutputMin;
    public readonly int OutputMax;
    public readonly int NeutralValue;
    public readonly uint Units;
    public readonly uint UnitExponent;
    public readonly int ReportIndex;
    public uint RawValue;

    public virtual int Value {
        get {
            int v = (int)this.RawValue;
            // Raw bits arrive unsigned, so a signed reading above the positive extent is shifted
            // down by 2^BitSize; with 8 bits, raw 255 becomes 255 - 256 = -1.
            if (IsSigned && clamp) {
                if (v > extent) {
                    v += baseValue;
                }
            }
            if (v == NeutralRaw)
                return NeutralValue;
            return (int)MapRange(v, LogicalMin, LogicalMax, OutputMin, OutputMax);
        }
    }

    public HidLongItemElement(byte reportId, ushort usagePage, ushort usage, int dataIndex, int bitSize, int logicalMin, int logicalMax, int physicalMin, int physicalMax, uint units, uint unitsExp, int reportIndex, bool isAxisButton)
        : base(reportId, usagePage, usage, dataIndex, bitSize) {
        this.LogicalMin = logicalMin;
        this.LogicalMax = logicalMax;
        this.Units = units;
        this.UnitExponent = unitsExp;
        this.ReportIndex = reportIndex;
        this.IsSigned = logicalMin < 0 || logicalMax < 0;
        // Bounds that are reversed or cover fewer than three values are replaced with bounds
        // derived from the bit size.
        if (logicalMin > logicalMax || logicalMax - logicalMin < 2) {
            // Zero minimums paired with negative maximums are read as an unsigned field.
            if (logicalMin == 0 && logicalMax < 0 && physicalMin == 0 && physicalMax < 0) {
                this.IsSigned = false;
            }
            if (bitSize > 1 && bitSize < 32) {
                // With 8 bits, signed bounds become -128..127 and unsigned bounds become 0..255
                // with neutral 128.
                int vrange = 1 << bitSize;
                if (this.IsSigned) {
                    NeutralRaw = 0;
                    this.LogicalMin = -(vrange >> 1);
                    this.LogicalMax = (vrange >> 1) - 1;
                } else {
                    this.NeutralRaw = vrange >> 1;
                    this.LogicalMin = 0;
                    this.LogicalMax = vrange - 1;
                }
            } else if (this.IsSigned) {
                NeutralRaw = 0;
                this.LogicalMin = short.MinValue;
                this.LogicalMax = short.MaxValue;
            } else {
                NeutralRaw = 32768;
                this.LogicalMin = 0;
                this.LogicalMax = ushort.MaxValue;
            }
        } else {
            // Neutral is half the span counted from zero, so 0..1023 gives 511.
            this.NeutralRaw = (this.LogicalMax - this.LogicalMin) / 2;
        }
        this.NeutralValue = 0;
        this.OutputMin = -65535;
        this.OutputMax = 65535;
        if (this.IsSigned) {
            CalculateRange();
            // Signed fields rest at raw 0.
            NeutralRaw = 0;
        }
        // Axis buttons rest at 0 and map 0..LogicalMax onto 0..65535.
        if (isAxisButton) {
            this.LogicalMin = 0;
            this.NeutralRaw = 0;
            this.OutputMin = 0;
        }
        Clear();
    }

    public override void Clear() {
        RawValue = (uint)NeutralRaw;
    }

    private static float MapRange(float v, float inLow, float inHigh, float outLow, float outHigh) {
        float inRange = inHigh - inLow;
        // A zero-width input range returns the low output instead of dividing by zero.
        if (Rewired.Utils.MathTools.Approximately(inRange, 0.0f)) return outLow;
        float outRange = outHigh - outLow;
        // For 0..255 mapped onto -65535..65535, raw 0 gives -65535 and raw 255 gives 65535.
        return (v - inLow) * outRange / inRange + outLow;
    }

    private void CalculateRange() {
        // For a BitSize of 0, or 32 and up, clamp stays off, so Value applies no sign extension.
        if (BitSize > 0 && BitSize < 32) {
            int vrange = 1 << BitSize;
            int halfrange = vrange >> 1;
            extent = halfrange - 1;
            baseValue = -vrange;
            clamp = true;
        }
    }
}
