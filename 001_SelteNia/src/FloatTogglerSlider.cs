/*
 * Binds a slider to a float setting and a value label. In percent mode the slider value is shown
 * times 100; otherwise the slider is a 0 to 1 position inside ValueRange. The setting stores the
 * slider value times ValueMultiplier. An optional message carries the shown value times
 * ValueMultiplier, and a float message can set the slider from outside.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FloatTogglerSlider : MonoBehaviour
{
    public TMP_Text TitleText;
    public TMP_Text ValueText;
    public Slider Slider;
    public string SettingTitle;
    public string SettingName;
    public string TriggerMessage;
    public bool HighPrecisionValue;
    public string Format;
    public bool IsPercent = true;
    public float ValueMultiplier = 1;

    public Vector2 ValueRange;
    public string SetValueMessage;

    void Start()
    {
        Refresh();
    }

    public void Refresh()
    {
        TitleText.SetText(SettingTitle);
        if (!string.IsNullOrEmpty(SettingName))
            Slider.value = ConfigurationState.GetFloatValueByName(SettingName) / ValueMultiplier;
    }

    private void OnSetValue(float val)
    {
        if (IsPercent)
        {
            Slider.value = val;
        }
        else
        {
            // Reverses the non-percent trigger value. For example, with range (0, 20) and
            // multiplier 1, a val of 10 gives a slider value of 0.5.
            Slider.value = Mathf.InverseLerp(ValueRange.x, ValueRange.y, val / ValueMultiplier);
        }
    }
    
    public void SetValue(float val)
    {
        OnSetValue(val);
    }

    protected virtual void OnValueChanged(float value)
    {
        if (!string.IsNullOrEmpty(SettingName))
            ConfigurationState.SetFloatValueByName(SettingName, value * ValueMultiplier);

        if (IsPercent)
        {
            ValueText.SetText(FormatOrDefault("{0:0}%"), value * 100);

            if (!string.IsNullOrEmpty(TriggerMessage))
                Msg.Trigger(TriggerMessage, value * ValueMultiplier);
        }
        else
        {
            var val = Mathf.Lerp(ValueRange.x, ValueRange.y, value);

            if (HighPrecisionValue)
            {
                // TMP's SetText reads the digit after the colon as the number of decimals. For
                // example, range (0, 20) at slider 0.5 goes to the one-decimal branch and shows
                // 10.0.
                ValueText.SetText(FormatOrDefault("{0:5}"), val);
            }
            else if (ValueRange.y < 10)
            {
                ValueText.SetText(FormatOrDefault("{0:2}"), val);
            }
            else if (ValueRange.y < 50)
            {
                ValueText.SetText(FormatOrDefault("{0:1}"), val);
            }
            else
            {
                ValueText.SetText(FormatOrDefault("{0:0}"), Mathf.Lerp(ValueRange.x, ValueRange.y, value));
            }

            if (!string.IsNullOrEmpty(TriggerMessage))
                Msg.Trigger(TriggerMessage, val * ValueMultiplier);
        }
    }

    private string FormatOrDefault(string f)
    {
        // A non-blank Format replaces every default pattern.
        if (!string.IsNullOrWhiteSpace(Format))
            return Format;
        return f;
    }

    void OnEnable()
    {
        Slider.onValueChanged.AddListener(OnValueChanged);

        if (!string.IsNullOrWhiteSpace(SetValueMessage))
            Msg.SubscribeFloat(SetValueMessage, OnSetValue);

        // Lets a gamepad's horizontal axis move this slider while it is selected.
        ControllerSliderRegistry.Register(Slider);
    }

    void OnDisable()
    {
        
        ControllerSliderRegistry.Unregister(Slider);
        
        Slider.onValueChanged.RemoveListener(OnValueChanged);

        if (!string.IsNullOrWhiteSpace(SetValueMessage))
            Msg.UnsubscribeFloat(SetValueMessage, OnSetValue);
    }
}
