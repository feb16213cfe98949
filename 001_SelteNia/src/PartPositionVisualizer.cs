/*
 * Moves an editor marker along local X or Y when slider messages arrive, and briefly makes it
 * visible. Start stores the renderer's colour and then hides the marker. Each position message
 * restores that full colour, and Update then fades the alpha back toward zero. OnEnable and
 * OnDisable pair up subscriptions to each configured message and its "_init" variant, so initial
 * values place the marker the same way as live edits.
 */
using UnityEngine;

public class PartPositionVisualizer : MonoBehaviour
{
    public Renderer Renderer;

    public string SortingLayer;
    public int SortingOrder;

    public float XModifier = 1;
    public float YModifier = 1;

    public string PosXMessage;
    public string PosYMessage;

    private Color c;

    public void SetPosX(float w)
    {
        // The modifier scales or flips the incoming value; with XModifier -1, a value of 0.8 puts
        // the marker at x = -0.8.
        w *= XModifier;
        var posit = transform.localPosition;
        transform.localPosition = new Vector3(w, posit.y, posit.z);

        Renderer.material.color = c;
    }

    public void SetPosY(float h)
    {
        h *= YModifier;
        var posit = transform.localPosition;
        transform.localPosition = new Vector3(posit.x, h, posit.z);

        Renderer.material.color = c;
    }

    void Start()
    {
        // The colour must be captured before it is cleared, because both Set methods restore this
        // value to flash the marker.
        c = Renderer.material.color;
        Renderer.material.color = new Color(0f, 0f, 0f, 0f);

        Renderer.sortingLayerName = SortingLayer;
        Renderer.sortingOrder = SortingOrder;
    }

    void Update()
    {
        if (Renderer.material.color.a > 0f)
        {
            // Each frame covers deltaTime * 0.5 of the remaining distance toward transparent, so
            // the fade slows as it nears zero.
            Renderer.material.color = Color.Lerp(Renderer.material.color, new Color(c.r, c.g, c.b, 0f), Time.deltaTime * 0.5f);
        }
    }

    void OnEnable()
    {
        // An empty message name skips subscription, which leaves that axis fixed.
        if (!string.IsNullOrWhiteSpace(PosXMessage))
        {
            Msg.SubscribeFloat(PosXMessage, SetPosX);
            Msg.SubscribeFloat(PosXMessage + "_init", SetPosX);
        }

        if (!string.IsNullOrWhiteSpace(PosYMessage))
        {
            Msg.SubscribeFloat(PosYMessage, SetPosY);
            Msg.SubscribeFloat(PosYMessage + "_init", SetPosY);
        }
    }

    void OnDisable()
    {
        if (!string.IsNullOrWhiteSpace(PosXMessage))
        {
            Msg.UnsubscribeFloat(PosXMessage, SetPosX);
            Msg.UnsubscribeFloat(PosXMessage + "_init", SetPosX);
        }

        if (!string.IsNullOrWhiteSpace(PosYMessage))
        {
            Msg.UnsubscribeFloat(PosYMessage, SetPosY);
            Msg.UnsubscribeFloat(PosYMessage + "_init", SetPosY);
        }
    }
}
