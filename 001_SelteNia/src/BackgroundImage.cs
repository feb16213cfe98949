/*
 * Sizes a background RectTransform to a 16:9 box that covers the screen. It fits to the width on
 * wide screens and to the height otherwise, and resizes when the screen height changes.
 */
using UnityEngine;

public class BackgroundImage : MonoBehaviour
{
    private const float aspectR = 16f / 9f;
    private int screenH;

    void Start()
    {
        UpdateSize();
    }

    private void UpdateSize()
    {
        var currentRatio = Screen.width / (float)Screen.height;

        // The 0.1 slack treats ratios just under 16:9 as wide.
        if (currentRatio + 0.1f > aspectR)
        {
            GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.width / aspectR);
        }
        else
        {
            screenH = Screen.height;
            GetComponent<RectTransform>().sizeDelta = new Vector2(screenH * aspectR, screenH);
        }
    }

    private void Update()
    {
        if (Screen.height != screenH)
        {
            UpdateSize();
        }
    }
}
