/*
 * Shows the latest HUD message in the text component on the same object, as either the label alone
 * or the label and value joined by a space.
 */
using TMPro;
using UnityEngine;

public class HudDebug : MonoBehaviour
{

    TMP_Text msgText;

    void Start()
    {
        msgText = GetComponent<TMP_Text>();
    }

    void OnHudMessageWithValue(GameObject carGO, string label, string value)
    {
        msgText.SetText(label + " " + value);
    }
    void OnHudMessage(GameObject carGO, string label)
    {
        msgText.SetText(label);
    }

    void OnEnable()
    {
        // Both handlers are subscribed to the same message name.
        Msg.Subscribe("msg.on_hud_message", OnHudMessageWithValue);
        Msg.Subscribe("msg.on_hud_message", OnHudMessage);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_hud_message", OnHudMessageWithValue);
        Msg.Unsubscribe("msg.on_hud_message", OnHudMessage);
    }

}
