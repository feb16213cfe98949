/*
 * Snapshots a raw HID report or a raw keyboard packet into reusable event objects. Each CopyFrom
 * copies every field from the struct passed by reference, stamps the current Rewired real time,
 * then draws the next id from the counter shared by all InputEvent objects. The copy and stamp
 * come first, so an id always belongs to a fully filled event, and ids follow the order of
 * CopyFrom calls.
 */
using System;

internal class HidInputEvent : InputEvent {
    public HidDeviceInfo Device;
    public uint Usage;
    public IntPtr ReportHandle;
    public uint RawData;
    public HidReportType ReportType;
    public int UsagePage;
    public int Value;
    public int Flags;

    public void CopyFrom(ref RawHidReport report) {
        Device = report.Device;
        Usage = report.Usage;
        ReportHandle = report.Handle;
        RawData = report.RawData;
        ReportType = report.ReportType;
        UsagePage = report.UsagePage;
        Value = report.Value;
        Flags = report.Flags;
        // The timestamp marks when the report was copied, not when the device produced it.
        Timestamp = Rewired.ReInput.realTime;
        AssignEventId();
    }

}
internal class KeyboardInputEvent : InputEvent {
    public IntPtr Device;
    public int ExtraInformation;
    public KeyCode2 Key;
    public int MakeCode;
    public ScanCodeFlags ScanCodeFlags;
    public KeyEventKind State;

    public void CopyFrom(ref RawKeyboardData data) {
        Device = data.Handle;
        ExtraInformation = data.ExtraInformation;
        Key = data.Key;
        MakeCode = data.MakeCode;
        ScanCodeFlags = data.ScanCodeFlags;
        State = data.State;
        Timestamp = Rewired.ReInput.realTime;
        AssignEventId();
    }

    public override string ToString() {
        string str = "";
        str += "device: " + Device + "\n";
        str += "extraInformation: " + ExtraInformation + "\n";
        str += "key: " + Key + "\n";
        str += "makeCode: " + MakeCode + "\n";
        str += "scanCodeFlags: " + ScanCodeFlags + "\n";
        str += "state: " + State + "\n";
        // The keyboard fields come first, followed by the base event id and timestamp lines.
        return str + base.ToString();
    }
}
