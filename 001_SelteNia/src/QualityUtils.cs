/*
 * Picks a quality level and resolution from the hardware, reports how the current settings
 * compare, and applies the picks. RecommendedQualitySetting is 0 when graphics memory is at most
 * 500 MB, otherwise 1.
 */
using UnityEngine;
using UnityEngine.Rendering;

public static class QualityUtils
{
    static bool isMac => SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX;

    /// <summary>
    /// Current level minus the recommended one: 0 means they match, and a positive value means the
    /// current level is higher.
    /// </summary>
    public static int IsQualityOptimal
    {
        get
        {
            var expected = RecommendedQualitySetting;
            return QualitySettings.GetQualityLevel() - expected;
        }
    }

    public static bool IsResolutionOptimal
    {
        get
        {
            // False only on macOS screens wider than 3000 pixels, where the recommended width is
            // half the current width.
            if (isMac)
            {
                var res = Screen.currentResolution;
                return res.width <= RecommendedResolution.x;
            }
            return true;
        }
    }

    public static void SetSuggestedSettings()
    {
        QualitySettings.SetQualityLevel(RecommendedQualitySetting);
        var res = RecommendedResolution;
        // Passes the FPS cap value as the preferred refresh rate.
        Screen.SetResolution((int)res.x, (int)res.y, FullScreenMode.FullScreenWindow, ConfigurationState.FPSCapValue);
    }

    public static int RecommendedQualitySetting
    {
        get
        {
            var gpuMem = SystemInfo.graphicsMemorySize;
            int gpu;
            int cores = SystemInfo.processorCount;
            int ram = SystemInfo.systemMemorySize;


            if (gpuMem <= 500) gpu = 0;
            else gpu = 1;

            return gpu;
        }
    }

    public static Vector2 RecommendedResolution
    {
        get
        {
          int x,y;
            var res = Screen.currentResolution;
            // Halves large macOS resolutions; for example, 5120x2880 becomes 2560x1440.
            if (QualityUtils.isMac && res.width > 3000)
            {
                x = res.width / 2;
                y = res.height / 2;
            }
            else
            {
                x = res.width;
                y = res.height;
            }
            return new Vector2(x, y);
        }
    }
}
