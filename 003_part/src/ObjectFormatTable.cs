/*
 * Describes a fixed-layout joystick state buffer for the DirectInput data-format attributes; the
 * struct is marked with the Primary format kind. Each field carries a DataObjectFormat attribute
 * giving an object GUID (none for buttons), an element count where the field covers several, type
 * flags and, for axes and sliders, an attribute flag. The fields form four groups of six axes plus
 * a two-slot slider block, and only the first group also holds the POV and button blocks. Nested
 * structs with a fixed Size reserve room for arrays that a single field could not express.
 */
using System.Runtime.InteropServices;
using Rewired.Libraries.SharpDX.DirectInput;

#pragma warning disable 169 // field is never used
#pragma warning disable 649

[StructLayout(LayoutKind.Sequential)]
[DataFormat(DataFormatKind.Primary)]
internal struct ObjectFormatTable
{
    /// <summary>
    /// First axis group starts at offset 0, so X, Y, Z, Rx, Ry and Rz take four bytes each at 0, 4,
    /// 8, 12, 16 and 20. All six share one ObjectAttributeFlags value. The later groups repeat the
    /// same GUIDs and type flags, so in these attributes the groups differ only in that value.
    /// </summary>
    [DataObjectFormat("a36d02e0-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.zLrnnNUSruqVOLgPulWirkSOESV)]
    public int XAxisFirstOffset;
    [DataObjectFormat("a36d02e1-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.zLrnnNUSruqVOLgPulWirkSOESV)]
    public int YAxisFirstOffset;
    [DataObjectFormat("a36d02e2-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.zLrnnNUSruqVOLgPulWirkSOESV)]
    public int ZAxisFirstOffset;
    [DataObjectFormat("a36d02f4-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.zLrnnNUSruqVOLgPulWirkSOESV)]
    public int RxAxisFirstOffset;
    [DataObjectFormat("a36d02f5-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.zLrnnNUSruqVOLgPulWirkSOESV)]
    public int RyAxisFirstOffset;
    [DataObjectFormat("a36d02e3-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.zLrnnNUSruqVOLgPulWirkSOESV)]
    public int RzAxisFirstOffset;
    /// <summary>
    /// Slider block at offsets 24 to 31. The attribute count of 2 matches FirstSliderData2's 8-byte
    /// Size, two four-byte slots. Changing the count or the Size alone would make the format and
    /// the layout disagree.
    /// </summary>
    [DataObjectFormat("a36d02e4-c9f3-11cf-bfc7-444553540000", 2, AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.zLrnnNUSruqVOLgPulWirkSOESV)]
    public FirstSliderData2 FirstSliderData;
    /// <summary>
    /// Four POV slots at offsets 32 to 47, with the count of 4 matching PovData's 16-byte Size. Its
    /// first type flag differs from the axes' flag, and it carries no attribute flag.
    /// </summary>
    [DataObjectFormat("a36d02f2-c9f3-11cf-bfc7-444553540000", 4, AxisFlags.fgInBpWAarNLfsykwDlpMfWUEud | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk)]
    public PovData FirstPovData;
    /// <summary>
    /// Button block at offsets 48 to 175, one byte for each of 128 buttons. It is the only entry
    /// without a GUID, so it is described by count and type flags alone.
    /// </summary>
    [DataObjectFormat(128, AxisFlags.RqhHFOxnCggWJeLYhxpCRGLyAlgE | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk)]
    public ButtonData2 FirstButtonData;
    /// <summary>
    /// Second axis group at offsets 176 to 199. It has the same GUIDs and type flags as the first
    /// group but a different ObjectAttributeFlags value, and no POV or button fields follow it.
    /// </summary>
    [DataObjectFormat("a36d02e0-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.alHIgDWbWoyTdPSISgqAsElWeBo)]
    public int XAxisSecondOffset;
    [DataObjectFormat("a36d02e1-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.alHIgDWbWoyTdPSISgqAsElWeBo)]
    public int YAxisSecondOffset;
    [DataObjectFormat("a36d02e2-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.alHIgDWbWoyTdPSISgqAsElWeBo)]
    public int ZAxisSecondOffset;
    [DataObjectFormat("a36d02f4-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.alHIgDWbWoyTdPSISgqAsElWeBo)]
    public int RxAxisSecondOffset;
    [DataObjectFormat("a36d02f5-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.alHIgDWbWoyTdPSISgqAsElWeBo)]
    public int RyAxisSecondOffset;
    [DataObjectFormat("a36d02e3-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.alHIgDWbWoyTdPSISgqAsElWeBo)]
    public int RzAxisSecondOffset;
    /// <summary>
    /// Second slider pair at offsets 200 to 207.
    /// </summary>
    [DataObjectFormat("a36d02e4-c9f3-11cf-bfc7-444553540000", 2, AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.alHIgDWbWoyTdPSISgqAsElWeBo)]
    public SecondSliderData2 SecondSliderData;
    /// <summary>
    /// Third axis group at offsets 208 to 231, followed by its slider pair at 232 to 239.
    /// </summary>
    [DataObjectFormat("a36d02e0-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.HrzxOORfbugihAGHESXTLTTzDOz)]
    public int XAxisThirdOffset;
    [DataObjectFormat("a36d02e1-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.HrzxOORfbugihAGHESXTLTTzDOz)]
    public int YAxisThirdOffset;
    [DataObjectFormat("a36d02e2-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.HrzxOORfbugihAGHESXTLTTzDOz)]
    public int ZAxisThirdOffset;
    [DataObjectFormat("a36d02f4-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.HrzxOORfbugihAGHESXTLTTzDOz)]
    public int RxAxisThirdOffset;
    [DataObjectFormat("a36d02f5-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.HrzxOORfbugihAGHESXTLTTzDOz)]
    public int RyAxisThirdOffset;
    [DataObjectFormat("a36d02e3-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.HrzxOORfbugihAGHESXTLTTzDOz)]
    public int RzAxisThirdOffset;
    [DataObjectFormat("a36d02e4-c9f3-11cf-bfc7-444553540000", 2, AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.HrzxOORfbugihAGHESXTLTTzDOz)]
    public ThirdSliderData2 ThirdSliderData;
    /// <summary>
    /// Fourth axis group at offsets 240 to 263. Its slider pair at 264 to 271 ends the struct, so
    /// the whole layout is 272 bytes with no padding, since every member's size is a multiple of
    /// four.
    /// </summary>
    [DataObjectFormat("a36d02e0-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.EjQQrGsNoaDuTZIRPCJJDpPQeGoO)]
    public int XAxisFourthOffset;
    [DataObjectFormat("a36d02e1-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.EjQQrGsNoaDuTZIRPCJJDpPQeGoO)]
    public int YAxisFourthOffset;
    [DataObjectFormat("a36d02e2-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.EjQQrGsNoaDuTZIRPCJJDpPQeGoO)]
    public int ZAxisFourthOffset;
    [DataObjectFormat("a36d02f4-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.EjQQrGsNoaDuTZIRPCJJDpPQeGoO)]
    public int RxAxisFourthOffset;
    [DataObjectFormat("a36d02f5-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.EjQQrGsNoaDuTZIRPCJJDpPQeGoO)]
    public int RyAxisFourthOffset;
    [DataObjectFormat("a36d02e3-c9f3-11cf-bfc7-444553540000", AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.EjQQrGsNoaDuTZIRPCJJDpPQeGoO)]
    public int RzAxisFourthOffset;
    [DataObjectFormat("a36d02e4-c9f3-11cf-bfc7-444553540000", 2, AxisFlags.IhyaReFSNhirlrmQhJwnDFRjsyvf | AxisFlags.haNexPhuNVlCOzEfjFzyOsEvOud | AxisFlags.bTpgSSbUPxYnZXKcChTwubnXpsk, ObjectAttributeFlags.EjQQrGsNoaDuTZIRPCJJDpPQeGoO)]
    public FourthSliderData2 FourthSliderData;

    /// <summary>
    /// Reserves 128 bytes, one per button. Value names only the first byte, and the other 127 have
    /// no field of their own.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 128)]
    public struct ButtonData2
    {
        public byte Value;
    }

    /// <summary>
    /// Reserves 16 bytes for four int POV values, and only the first has a field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct PovData
    {
        public int Value;
    }

    /// <summary>
    /// Reserves 8 bytes for two slider ints, matching the count of 2 in its attribute, and only the
    /// first has a field. The other three slider structs have this same shape.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct SecondSliderData2
    {
        public int Value;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct ThirdSliderData2
    {
        public int Value;
    }


    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct FirstSliderData2
    {
        public int Value;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct FourthSliderData2
    {
        public int Value;
    }
}
