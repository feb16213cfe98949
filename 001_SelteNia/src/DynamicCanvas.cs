/*
 * Keeps a CanvasScaler's reference resolution at 1920x1080 times the configured UI scale and a
 * rescale amount supplied by message. It also picks the width/height match once at startup from
 * the screen size. The parameterless and float forms of msg.on_canvas_rescale both recompute the
 * resolution, and only the float form changes the stored amount.
 */
using UnityEngine;
using UnityEngine.UI;

public class DynamicCanvas : MonoBehaviour
{
    private static readonly Vector2 baseRefrerenceResolution = new Vector2(1920, 1080);
    private CanvasScaler cs;
    private float currentUIScale = 1;
    private float rescaleAmount = 1;

    private void Awake()
    {
        cs = GetComponent<CanvasScaler>();
        SetReferenceResolution();
        // Screens smaller than 1920x1080 in either dimension match width. Wider screens under 2600
        // blend half and half, and 2600 or wider match height; for example, 2560x1440 gives 0.5.
        if (Screen.width < 1920 || Screen.height < 1080)
        {
            cs.matchWidthOrHeight = 0;
        }
        else if (Screen.width < 2600)
        {
            cs.matchWidthOrHeight = 0.5f;
        }
        else
        {
            cs.matchWidthOrHeight = 1;
        }
    }

    private void SetReferenceResolution()
    {
        // Example: rescaleAmount 1 and UIScale 1.25 give a 2400x1350 reference resolution.
        currentUIScale = rescaleAmount * ConfigurationState.UIScale;
        cs.referenceResolution = baseRefrerenceResolution * currentUIScale;
    }

    private void OnRescale(float amount)
    {
        rescaleAmount = amount;
        SetReferenceResolution();
    }

    private void OnRescaleSettingChange()
    {
        SetReferenceResolution();
    }

    private void OnEnable()
    {
        Msg.Subscribe("msg.on_canvas_rescale", OnRescaleSettingChange);
        Msg.SubscribeFloat("msg.on_canvas_rescale", OnRescale);
    }

    private void OnDisable()
    {
        Msg.Unsubscribe("msg.on_canvas_rescale", OnRescaleSettingChange);
        Msg.UnsubscribeFloat("msg.on_canvas_rescale", OnRescale);
    }
}
