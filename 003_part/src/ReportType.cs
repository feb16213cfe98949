/// <summary>
/// Byte-valued report kinds: input, output and feature, plus reserved values 4 to 8, 11 and 19.
/// </summary>
internal enum ReportType : byte
{
    Input = 1,

    Output = 2,

    Feature = 3,

    Reserved4 = 4,

    Reserved5 = 5,

    Reserved6 = 6,

    Reserved7 = 7,

    Reserved8 = 8,

    Reserved11 = 11,

    Reserved19 = 19
}
