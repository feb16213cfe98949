/// <summary>
/// Three int-backed read modes, none, buffered and direct, valued 0 to 2.
/// </summary>
internal enum ReadMode : int
{
    None = 0,

    Buffered = 1,

    Direct = 2
}
