/*
 * Idles a garage camera around a fixed start point. Repeating timers start tweens that sway its
 * position slightly, tilt it around Z, and drift its orthographic size between 2.2 and 2.5.
 */
using System;
using UnityEngine;

public class GarageCamera : MonoBehaviour
{
    Vector3 StartPosition = new Vector3(-10, -5, -10);

    float startOrtoSize = 2.4f;

    float targetZoomMin = 2.2f;
    float targetZoomMax = 2.5f;

    [SerializeField] private Camera cam;

    // Start is called before the first frame update
    void Start()
    {
        cam = GetComponent<Camera>();
        MoveToStartPosition();
    }

    public void MoveToStartPosition()
    {
        transform.position = StartPosition;
        cam.orthographicSize = startOrtoSize;

        // Each timer fires at once and then every 5, 3 and 10 seconds. The sway and tilt tweens
        // last as long as their period.
        InvokeRepeating(nameof(SwayCamera), 0, 5);
        InvokeRepeating(nameof(RotateCamera), 0, 3f);
        InvokeRepeating(nameof(Zoom), 0, 10);
    }

    private void SwayCamera()
    {
        LeanTween.value(gameObject, new Vector2(transform.position.x, transform.position.y),
                (Vector2)StartPosition + UnityEngine.Random.insideUnitCircle * 0.02f, 5f)
            .setOnUpdateVector2(UpdatePosition).setEaseInOutSine();
    }

    private void RotateCamera()
    {
        LeanTween.rotateZ(gameObject, UnityEngine.Random.Range(-1f, 1), 3).setEaseInOutSine();
    }

    private void Zoom()
    {
        LeanTween.value(gameObject, cam.orthographicSize, UnityEngine.Random.Range(targetZoomMin, targetZoomMax), 7f)
            .setEaseInOutSine()
            .setOnUpdate(UpdateZoom);
    }

    private void UpdateZoom(float value)
    {
        cam.orthographicSize = value;
    }

    private void UpdatePosition(Vector2 val)
    {
        // Z follows the zoom: a size of 2.4 gives z = -10.3.
        transform.position = new Vector3(val.x, val.y, -10 - (cam.orthographicSize / 8));
    }

    private void OnDisable()
    {
        // Stops the timers and any running tweens so that nothing moves a disabled camera.
        CancelInvoke();
        LeanTween.cancel(gameObject);
    }
}
