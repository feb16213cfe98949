// Stand-in for UnityEngine.Scripting.GarbageCollector (the Unity engine is not available here): keeps the mode that is set;
// the .NET collector runs as it always does.
namespace UnityEngine.Scripting
{
    public static class GarbageCollector
    {
        public enum Mode { Disabled, Enabled }

        public static Mode GCMode { get; set; } = Mode.Enabled;
    }
}
