// Stand-in for UnityEngine.QualitySettings (the Unity engine is not available here): keeps the level and vSyncCount that
// are set. Reset with the engine.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int level;

        static QualitySettings()
        {
            Engine.resetHooks.Add(Reset);
            Reset();
        }

        public static int vSyncCount { get; set; }

        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = index;

        static void Reset()
        {
            level = 0;
            vSyncCount = 1;
        }
    }
}
