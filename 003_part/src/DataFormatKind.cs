/// <summary>
/// Two int-backed format kinds; ObjectFormatTable's DataFormat attribute picks Primary.
/// </summary>
internal enum DataFormatKind : int
{
    Primary = 1,

    Secondary = 2
}
