using UnityEngine;

/// <summary>
/// Time budget for long-running coroutines (track generation, road building) so that one frame
/// is not stalled: they ask HasToYield inside their loops and yield return null when it is true.
/// The budget is shared by all such coroutines within a frame.
/// </summary>
public static class FrameTimer {
    /// <summary>
    /// Seconds of work allowed per frame, leaving room for the rest of a 60 fps frame.
    /// </summary>
    public const float BudgetSeconds = 0.01f;

    static int frame = -1;
    static float frameStart;

    /// <summary>
    /// True once the budget of this frame is used up. The first call in a frame starts the clock
    /// (Time.realtimeSinceStartup) and answers false.
    /// </summary>
    public static bool HasToYield() {
        if (Time.frameCount != frame) {
            frame = Time.frameCount;
            frameStart = Time.realtimeSinceStartup;
            return false;
        }
        return Time.realtimeSinceStartup - frameStart > BudgetSeconds;
    }
}
