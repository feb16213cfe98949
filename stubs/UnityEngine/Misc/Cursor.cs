// Stand-in for UnityEngine's Cursor, CursorLockMode and CursorMode (the Unity engine is not available here): keeps what is
// set; there is no cursor to show. Reset with the engine.
namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        static Cursor()
        {
            Engine.resetHooks.Add(Reset);
            Reset();
        }

        public static bool visible { get; set; }
        public static CursorLockMode lockState { get; set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }

        static void Reset()
        {
            visible = true;
            lockState = CursorLockMode.None;
        }
    }
}
