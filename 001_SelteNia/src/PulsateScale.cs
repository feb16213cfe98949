using UnityEngine;

/// <summary>
/// The scale twin of PulsateVertical: swings the scale by up to Amplitude (a fraction of the
/// starting scale) either side of its start while IsEnabled; when not enabled the start scale is
/// held.
/// </summary>
public class PulsateScale : MonoBehaviour
{
    public float Speed = 0.1f;
    public float Amplitude = 0.1f;
    public bool IsEnabled = true;

    private Vector3 initialScale;
    private float time;

    void Awake()
    {
        initialScale = transform.localScale;
    }

    void Update()
    {
        if (!IsEnabled)
        {
            // The swing starts again from the start scale when enabled once more.
            time = 0;
            transform.localScale = initialScale;
            return;
        }
        time += Time.deltaTime;
        // Speed is radians per second, as in PulsateVertical.
        transform.localScale = initialScale * (1f + Amplitude * Mathf.Sin(time * Speed));
    }

    void OnDisable()
    {
        time = 0;
        transform.localScale = initialScale;
    }
}
