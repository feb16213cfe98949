/*
 * Shows HUD messages for one target car, either as a label and value pair or as a plain message.
 * The panel is shown by setting canvas alpha and hidden when a countdown runs out. The sound plays
 * only if the panel was hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class HudMessage : MonoBehaviour
{
    /// <summary>
    /// In seconds. Slow messages use twice this, 6 s.
    /// </summary>
    const float TimeToShow = 3.0f;
    public TMP_Text MessageText;
    public TMP_Text LabelText;
    public TMP_Text ValueText;
    public GameObject Target;
    public CanvasGroup cg;
    public Image ValueBG;
    bool isShowing;
    float timeToShow;

    /// <summary>
    /// The last texts written, so SetText is only called when a text changes.
    /// </summary>
    string lastMsg;
    string lastLabel;
    string lastValue;

    void Start()
    {
        cg.alpha = 0;
    }

    void Update()
    {
        if (!isShowing)
        {
            return;
        }
        if (timeToShow > 0.0f)
        {
            // The countdown uses unscaled time multiplied by the configured TimeScale, so it
            // ignores Time.timeScale but follows that setting.
            timeToShow -= Time.unscaledDeltaTime * ConfigurationState.TimeScale;
        }
        else
        {
            cg.alpha = 0.0f;
            isShowing = false;
        }
    }

    void OnHudMessageWithValue(GameObject carGO, string label, string value)
    {
        if (Target == null || carGO != Target.gameObject)
        {
            return;
        }

        // A blank value zeroes the timer, so the next Update hides the panel.
        if (string.IsNullOrWhiteSpace(value))
        {
            timeToShow = 0;
            return;
        }

        // Sound plays only if the panel was mostly invisible, so back-to-back messages don't
        // replay it.
        bool needPlaying = cg.alpha < 0.5f;
        ValueBG.enabled = true;
        isShowing = true;
        timeToShow = TimeToShow;

        if (lastMsg != "")
        {
            MessageText.SetText("");
            lastMsg = "";
        }

        if (lastLabel != label)
        {
            lastLabel = label;
            LabelText.SetText(label);
        }

        if( lastValue != value)
        {
            lastValue = value;
            ValueText.SetText(value);
        }

        cg.alpha = 1.0f;

        if (needPlaying)
        {
            PlaySound();
        }
    }
    void OnHudMessage(GameObject carGO, string label)
    {
        DoHudMessage(carGO, label, TimeToShow);
    }

    void OnSlowHudMessage(GameObject carGO, string label)
    {
        DoHudMessage(carGO, label, TimeToShow * 2);
    }

    /// <summary>
    /// The plain-message path hides the value background and clears the label and value texts
    /// before showing the message with the given duration.
    /// </summary>
    void DoHudMessage(GameObject carGO, string label, float tts)
    {
        if (Target == null || carGO != Target.gameObject)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(label))
        {
            timeToShow = 0;
            return;
        }

        bool needPlaying = cg.alpha < 0.5f;
        ValueBG.enabled = false;

        if (lastValue != "")
        {
            lastValue = "";
            ValueText.SetText("");
        }

        if (lastLabel != "")
        {
            LabelText.SetText("");
            lastLabel = "";
        }

        if (label != lastMsg)
        {
            MessageText.SetText(label);
            lastMsg = label;
        }

        isShowing = true;
        timeToShow = tts;
        cg.alpha = 1.0f;

        if (needPlaying)
        {
            PlaySound();
        }
    }

    void PlaySound()
    {
        AudioResources.PlayHudMessage(false);
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_hud_message", OnHudMessageWithValue);
        Msg.Subscribe("msg.on_hud_message", OnHudMessage);
        Msg.Subscribe("msg.on_slow_hud_message", OnSlowHudMessage);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_hud_message", OnHudMessageWithValue);
        Msg.Unsubscribe("msg.on_hud_message", OnHudMessage);
        Msg.Unsubscribe("msg.on_slow_hud_message", OnSlowHudMessage);
    }
}
