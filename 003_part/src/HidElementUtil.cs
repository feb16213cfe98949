/// <summary>
/// Which HID usages a joystick reads, and as what. Pages: 1 Generic Desktop, 2 Simulation
/// Controls, 9 Button.
/// </summary>
internal static class HidElementUtil {
    private const ushort GenericDesktopPage = 0x01;
    private const ushort SimulationPage = 0x02;
    private const ushort ButtonPage = 0x09;
    private const ushort HatSwitch = 0x39;

    public static bool IsButtonUsagePage(ushort usagePage) {
        return usagePage == ButtonPage;
    }

    /// <summary>
    /// A button usage: Button page, usage 1 and up (0 means no button). A value reported on the
    /// Button page is an analog button, read as an axis that rests at 0.
    /// </summary>
    public static bool IsSupportedUsage(ushort usagePage, ushort usage) {
        return usagePage == ButtonPage && usage != 0;
    }

    public static bool IsSupportedUsagePage(ushort usagePage) {
        return usagePage == GenericDesktopPage || usagePage == SimulationPage || usagePage == ButtonPage;
    }

    /// <summary>
    /// X, Y, Z, Rx, Ry, Rz, Slider, Dial, Wheel (0x30-0x38) and the vector usages (0x40-0x48) of
    /// Generic Desktop, every Simulation control, and analog buttons.
    /// </summary>
    public static bool IsAxisUsage(ushort usagePage, ushort usage) {
        switch (usagePage) {
            case GenericDesktopPage:
                return (usage >= 0x30 && usage <= 0x38) || (usage >= 0x40 && usage <= 0x48);
            case SimulationPage:
                return usage != 0;
            case ButtonPage:
                return usage != 0;
            default:
                return false;
        }
    }

    public static bool IsHatUsage(ushort usagePage, ushort usage) {
        return usagePage == GenericDesktopPage && usage == HatSwitch;
    }

    /// <summary>
    /// Whether an axis of this usage reads from 0 at rest (an analog button) rather than over the
    /// full range around its centre.
    /// </summary>
    public static bool GetDefaultAxisFid(ushort usagePage, ushort usage) {
        return IsSupportedUsage(usagePage, usage);
    }
}
