// Stand-in for UnityEngine.Time (the Unity engine is not available here): advanced by the frame loop, not by the clock.
namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        internal static bool inFixedStep;
        static float frameDelta, frameUnscaledDelta;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float unscaledDeltaTime => frameUnscaledDelta;
        public static int frameCount { get; private set; }
        public static float timeScale { get => scale; set => scale = value < 0 ? 0 : value; }
        internal static float levelLoadTime;

        internal static void BeginFrame(float dt)
        {
            frameUnscaledDelta = dt;
            frameDelta = System.Math.Min(dt, maximumDeltaTime) * scale;
            time += frameDelta;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            time = unscaledTime = realtimeSinceStartup = fixedTime = levelLoadTime = 0f;
            frameDelta = frameUnscaledDelta = 0f;
            frameCount = 0;
            scale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
