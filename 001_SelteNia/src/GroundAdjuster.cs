/*
 * Ctrl+F2 switches between the main ground sprite and a plain colored sprite, and Ctrl+F3 steps
 * through GroundColors. Both choices live in static fields, so every instance and later scenes
 * start with the last choice.
 */
using UnityEngine;

public class GroundAdjuster : MonoBehaviour
{
    public SpriteRenderer MainSR;
    public SpriteRenderer ColorSR;
    static int colorIndex;

    public Color[] GroundColors;
    static bool mainTexActive = true;

    void Start()
    {
        MainSR.enabled = mainTexActive;
        ColorSR.gameObject.SetActive(!mainTexActive);
    }

    void Update() {
        if (Input.GetKey(KeyCode.LeftControl)) {
            if (Input.GetKeyDown(KeyCode.F2)) {
                mainTexActive = !mainTexActive;
                MainSR.enabled = mainTexActive;
                ColorSR.gameObject.SetActive(!mainTexActive);
            }
            if (Input.GetKeyDown(KeyCode.F3)) {
                // The index wraps modulo the array length; with three colors it yields 0, 1, 2, 0.
                ColorSR.color = GroundColors[colorIndex++ % GroundColors.Length];
            }
        }
    }
}
