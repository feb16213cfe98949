/*
 * Bobs a UI element vertically around its starting anchored position, with y = start + Amplitude *
 * sin(elapsed * Speed), so Speed 0.1 repeats about every 63 seconds.
 */
using UnityEngine;


public class PulsateVertical : MonoBehaviour {
    public float Speed = 0.1f;
    public float Amplitude = 0.1f;


    private float initialPosX;
    private float initialPosY;
    private float time;
    private RectTransform rekt;


    void Start() {
        rekt = GetComponent<RectTransform>();
        initialPosX = rekt.anchoredPosition.x;
        initialPosY = rekt.anchoredPosition.y;
    }


    void Update() {
        time += Time.deltaTime;
        rekt.anchoredPosition = new Vector2(initialPosX, initialPosY + Amplitude * Mathf.Sin(time * Speed));
    }
}
