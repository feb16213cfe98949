// Stand-in for UnityEngine's Screen, Resolution and FullScreenMode (the Unity engine is not available here): a 1920x1080
// display at 60 Hz; SetResolution keeps what it is given. Reset with the engine.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        static Screen()
        {
            Engine.resetHooks.Add(Reset);
            Reset();
        }

        public static int width { get; private set; }
        public static int height { get; private set; }
        public static Resolution currentResolution { get; private set; }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
            if (fullscreenMode != FullScreenMode.Windowed)
                currentResolution = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : currentResolution.refreshRate };
        }

        static void Reset()
        {
            width = 1920;
            height = 1080;
            currentResolution = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        }
    }
}
