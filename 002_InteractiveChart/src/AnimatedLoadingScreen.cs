/*
 * Scales a UI layout to the screen. Start caches the parent Canvas and runs Rescale, and Update
 * reruns it only when the canvas scale factor changes. Maximize separately scales Container so
 * that an image size covers its pixel-snapped rect.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedLoadingScreen : MonoBehaviour {
    public float CinemaAspectRatio = 2.4f;
    public Image Background;
    public RectTransform Container;
    /// <summary>
    /// A positive value overrides the width taken from Background's sprite, and ImageHeight works
    /// the same way; zero keeps it.
    /// </summary>
    public int ImageWidth;
    public int ImageHeight;
    public bool IsCinemaMode;
    public RectTransform Viewport;
    private Canvas canvas;
    private float currentCanvasScale;

    void Start() {
        this.canvas = this.GetComponentInParent<Canvas>();
        this.currentCanvasScale = this.canvas.scaleFactor;
        this.Rescale();
    }

    void Update() {
        if (this.canvas != null && this.canvas.scaleFactor != this.currentCanvasScale) {
            this.currentCanvasScale = this.canvas.scaleFactor;
            this.Rescale();
        }
    }

    void Rescale() {

        float screenWidth = Screen.width;
        float screenHeight = Screen.height;

        var vr = this.Viewport.rect;
        float viewportWidth = vr.width;
        float viewportHeight = vr.height;

        float screenAspect = screenWidth / screenHeight;
        float viewportAspect = viewportWidth / viewportHeight;

        // save position
        var oldPos = this.Viewport.gameObject.GetComponent<RectTransform>().anchoredPosition;

        // scale to screen
        RectTransform rekt = this.GetComponent<RectTransform>();
        // If the screen is wider than the viewport, heights are matched, otherwise widths, so the
        // viewport fits inside. Dividing by the canvas scale turns pixels into canvas units. E.g.
        // a 1920x1080 screen and a 1000x1000 viewport at scale 1 give 1.78 > 1, so the scale is
        // 1080/1000 = 1.08.
        if (screenAspect / viewportAspect > 1f) {
            rekt.localScale = Vector3.one * (screenHeight / viewportHeight) / this.currentCanvasScale;
        } else {
            rekt.localScale = Vector3.one * (screenWidth / viewportWidth) / this.currentCanvasScale;
        }

        // return position
        rekt.anchoredPosition = oldPos / -this.currentCanvasScale;
    }

    void Maximize() {
        var canvas = this.GetComponentInParent<Canvas>();
        float imageWidth = Screen.width;
        float imageHeight = Screen.height;

        if (this.Background != null) {
            imageWidth = this.Background.sprite.rect.width;
            imageHeight = this.Background.sprite.rect.height;
        }

        if (this.ImageWidth > 0) {
            imageWidth = this.ImageWidth;
        }

        if (this.ImageHeight > 0) {
            imageHeight = this.ImageHeight;
        }

        var snappedRect = RectTransformUtility.PixelAdjustRect(this.Container, canvas);
        var viewportWidth = snappedRect.width;
        var viewportHeight = snappedRect.height;

        var wRatio = viewportWidth / imageWidth;
        var hRatio = viewportHeight / imageHeight;
        // The larger ratio makes the image cover the container and crops the other axis: 1920x1080
        // over a 1000x1000 image gives max(1.92, 1.08) = 1.92.
        this.Container.localScale = Vector3.one * Mathf.Max(wRatio, hRatio);

        // Screens with a 1.6 aspect, such as 1280x800, get 5% extra scale.
        if (Mathf.Approximately(Screen.width / (float)Screen.height, 1.6f)) {
            this.Container.localScale *= 1.05f;
        }
    }
}
