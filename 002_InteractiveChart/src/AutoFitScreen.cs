/*
 * Each frame restores the rect's original size, then narrows it by how far any world corner passes
 * Screen.width, which keeps it inside the right edge.
 */
using UnityEngine;

// ScreenSpaceOverlay
public class AutoFitScreen : MonoBehaviour {
    private Vector3[] corners = new Vector3[4];
    private RectTransform rekt;
    private Vector2 origSizeDelta;
    private Canvas canvas;

    void Start() {
        rekt = GetComponent<RectTransform>();
        origSizeDelta = rekt.sizeDelta;
        canvas = GetComponentInParent<Canvas>();

        Recalculate();
    }

    void Update() {
        // Restoring first lets the rect widen again when the screen grows.
        rekt.sizeDelta = origSizeDelta;
        Recalculate();
    }

    private void Recalculate() {
        rekt.GetWorldCorners(corners);
        for (int i = 0; i < 4; i++) {
            if (corners[i].x > Screen.width) {
                rekt.sizeDelta = new Vector2(origSizeDelta.x - (corners[i].x - Screen.width), origSizeDelta.y);
            }
        }
    }
}
