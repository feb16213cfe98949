/// <summary>
/// Base record for input events. AssignEventId draws from one counter shared by all events and
/// wraps to 0 after uint.MaxValue, which is never assigned as an id.
/// </summary>
internal abstract class InputEvent {
    public uint EventId;
    public float Timestamp;
    private static uint nextEventId;
    
    public void AssignEventId() {
        EventId = (nextEventId != uint.MaxValue) ? nextEventId++ : nextEventId = 0;
    }

    public override string ToString() {
        string str = "";
        str += "eventId: " + EventId + "\n";
        str += "timestamp: " + Timestamp + "\n";
        return str;
    }
}
