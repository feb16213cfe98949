/*
 * Binds a child UI slider to a named float setting. The slider's 0..1 position maps linearly onto
 * MinValue..MaxValue, optionally reversed, and each change is stored, saved and shown as a
 * percentage.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FloatSettingSlider : MonoBehaviour
{
    public TMP_Text PercentageText;
    public string SettingName;
    public float MinValue;
    public float MaxValue = 1;
    public bool isInverse;
    /// <summary>
    /// Assigned in OnEnable, which Unity runs before Start, so Start can attach its listener.
    /// </summary>
    Slider slider;

    void Start()
    {
        slider.onValueChanged.AddListener(SliderChanged);
        InitializeValue();
    }

    void SliderChanged(float val)
    {
        // Example: Min 0.5, Max 2, inverse, slider 0.25 gives 0.75, so the stored value is 1.625.
        if (isInverse)
        {
            val = 1.0f - val;
        }
        float newval = Mathf.Lerp(MinValue, MaxValue, val);
        ConfigurationState.SetFloatValueByName(SettingName, newval);
        SetPrecentText(newval);

        ConfigurationState.SaveState();
    }

    void InitializeValue()
    {
        float curValue = ConfigurationState.GetFloatValueByName(SettingName);
        float val = Mathf.InverseLerp(MinValue, MaxValue, curValue);
        if (isInverse)
        {
            slider.value = 1.0f - val;
        }
        else
        {
            slider.value = val;
        }
        SetPrecentText(curValue);
    }

    void SetPrecentText(float val)
    {
        // Shows the setting value times 100, not the slider position.
        PercentageText.SetText("{0:0}%", val * 100);
    }
    void OnEnable()
    {
        slider = GetComponentInChildren<Slider>();

        ControllerSliderRegistry.Register(slider);
    }

    void OnDisable()
    {
        ControllerSliderRegistry.Unregister(slider);
    }
}
