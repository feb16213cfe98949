/*
 * Renders a top-down orthographic JPG of the track. TakeScreenshot frames the camera over the road
 * bounds, enables it and raises play mode. On the next OnPostRender with the flag set, the frame
 * is read back, written to the file and the setup is undone.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Based on http://answers.unity.com/answers/594526/view.html
/// </summary>
public class ScreenshotCamera : MonoBehaviour
{
    public static bool IsTakingScreenshot;
    public bool IsCampaignMode;

    public RoadCreator Road;
    int width = 512;
    int height = 512;
    Camera screenshotCam;
    bool takeScreenshot;
    bool fadeOutAfter;
    string path;

    void Start() {
        IsTakingScreenshot = false;
        screenshotCam = GetComponent<Camera>();
        screenshotCam.enabled = false;
    }

    void OnPostRender() {

        // The flag is cleared first so each request captures exactly one frame.
        if (takeScreenshot && screenshotCam.isActiveAndEnabled) {
            takeScreenshot = false;
            RenderTexture renderTexture = screenshotCam.targetTexture;

            Texture2D renderResult = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
            Rect rect = new Rect(0, 0, renderTexture.width, renderTexture.height);
            // ReadPixels copies from the active render target, which during this camera's
            // OnPostRender is its temporary texture.
            renderResult.ReadPixels(rect, 0, 0);

            byte[] byteArray = renderResult.EncodeToJPG();
            File.WriteAllBytes(path, byteArray);
            RenderTexture.ReleaseTemporary(renderTexture);

            screenshotCam.enabled = false;
            // In campaign mode play mode is left on after the capture.
            if (!IsCampaignMode) {
                Msg.Trigger("msg.on_play_mode", false);
            }
            if (fadeOutAfter) {
                LoadingScreen.Instance.FadeOut();
            }
            IsTakingScreenshot = false;
        }
    }

    public void TakeScreenshot(string path, bool fadeOutAfter = true) {
        Msg.Trigger("msg.on_loading_detail", "Taking track screenshot");

        GraphicsResources.Instance.OnDayTime(0);
        GraphicsResources.Instance.DayTimeMask.gameObject.SetActive(false);

        this.path = path;
        this.fadeOutAfter = fadeOutAfter;
        // The temporary 512x512 texture with a 16-bit depth buffer is released in OnPostRender
        // after the capture.
        screenshotCam.targetTexture = RenderTexture.GetTemporary(width, height, 16);
        screenshotCam.enabled = true;

        var bounds = Road.TrackBounds;
        bounds.Expand(1.2f); //it's too tight around the track, we need a margin, lets make that like 20%
        screenshotCam.transform.position = new Vector3(bounds.center.x, bounds.center.y, -20);

        // Half the larger extent plus 20%, capped at 400: extents (100, 50) give an orthographic
        // size of 120.
        screenshotCam.orthographicSize = Mathf.Min(Mathf.Max(bounds.extents.x * 1.2f, bounds.extents.y * 1.2f), 400);

        takeScreenshot = true;
        IsTakingScreenshot = true;

        // Raising play mode lets listeners build their play-mode scene state, such as the battle
        // walls in battle mode, before the captured frame.
        Msg.Trigger("msg.on_play_mode", true);
    }
}
