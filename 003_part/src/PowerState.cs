/// <summary>
/// Byte-backed power levels valued 0 to 3, with 255 for an unknown state.
/// </summary>
internal enum PowerState : byte
{
    Unknown = 255,

    Off = 0,

    Standby = 1,

    Low = 2,

    On = 3
}
