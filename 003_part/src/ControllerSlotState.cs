/// <summary>
/// Names six states a controller slot can hold, backed by the ints 0 through 5.
/// </summary>
internal enum ControllerSlotState : int
{
    Idle = 0,

    Connecting = 1,

    Connected = 2,

    Polling = 3,

    Suspended = 4,

    Disconnected = 5
}
