using System;

/// <summary>
/// Numeric values passed to the native calls in NativeWindowMethods, kept as plain fields.
/// </summary>
internal class NativeConstants {

    /// <summary>
    /// A handle of -3 as a pointer-sized value, so it has the same width on 32 and 64 bit
    /// processes.
    /// </summary>
    public static IntPtr MessageWindowHandle = new IntPtr(-3);
    public static int Value01 = 56;
    public static int Value02 = 67;
    public static int Value03 = 80;
    public static int Value04 = 43;
    public static int Value05 = 8195;
    public static int Value06 = 13;
    public static int Value07 = 36;
    public static int Value08 = 68;
    public static int Value09 = 45;
    public static int Value10 = 83;
    public static int Value11 = 32;
    public static int Value12 = 16;
    public static int Value13 = 21;
    public static int Value14 = 10;
    public static int Value15 = 11;
    public static int Value16 = 38;
    public static int Value17 = 61;
    public static int Value18 = 59;
    public static int Value19 = 71;
    public static int Value20 = 54;
    public static int Value21 = 28;
    public static int Value22 = 57;
    public static int Value23 = 47;
    public static int Value24 = 34;
    public static int Value25 = 92;
    public static int Value26 = 30;
    public static int Value27 = 32;
    public static int Value28 = 49;
    public static int Value29 = 52;
    public static int Value30 = 78;
    public static int Value31 = 14;
    public static int Value32 = 37;
    public static int Value33 = 69;
    public static int Value34 = 46;
    /// <summary>
    /// The four uint fields are kept as uint because the native signatures they feed take uint
    /// parameters.
    /// </summary>
    public static int Value35 = 84;
    public static int Value36 = 33;
    public static int Value37 = 17;
    public static int Value38 = 12;
    public static int Value39 = 39;
    public static int Value40 = 18;
    public static int Value41 = 62;
    public static int Value42 = 60;
    public static int Value43 = 15;
    public static int Value44 = 72;
    public static int Value45 = 55;
    public static int Value46 = 29;
    public static int Value47 = 58;
    public static int Value48 = 48;
    public static int Value49 = 35;
    public static int Value50 = 31;
    public static int Value51 = 33;
    public static int Value52 = 51;
    public static int Value53 = 50;
    public static int Value54 = 53;
    public static int Value55 = 79;
    public static int Value56 = 20;
    public static int Value57 = 42;
    public static int Value58 = 22;
    public static int Value59 = 94;
    public static int Value60 = 82;
    public static int Value61 = 95;
    public static int Value62 = 87;
    public static int Value63 = 40;
    public static int Value64 = 74;
    public static int Value65 = 19;
    public static int Value66 = 91;
    public static int Value67 = 75;
    public static int Value68 = 63;
    public static int Value69 = 41;
    public static int Value70 = 8193;
    public static int Value71 = 4096;
    public static int Value72 = 81;
    public static int Value73 = 44;
    public static int Value74 = 89;
    public static int Value75 = 70;
    public static int Value76 = 8192;
    public static int Value77 = 73;
    public static int Value78 = 88;
    public static int SM_SWAPBUTTON = 23;
    public static int Value80 = 8196;
    public static int Value81 = 86;
    public static int Value82 = 76;
    public static int Value83 = 77;
    public static uint MAPVK_VK_TO_CHAR = 2u;
    public static uint Value85 = 0u;
    public static uint Value86 = 1u;
    public static uint Value87 = 3u;
}
