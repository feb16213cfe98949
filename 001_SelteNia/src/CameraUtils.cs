using UnityEngine;

/// <summary>
/// Camera helpers.
/// </summary>
public static class CameraUtils {
    /// <summary>
    /// How far the camera is zoomed out: its orthographic size, half the view's height in world
    /// units. Distances, zoom speed and the camera's depth are scaled by it.
    /// </summary>
    public static float OrthographicScale(Camera cam) {
        return cam.orthographicSize;
    }
}
