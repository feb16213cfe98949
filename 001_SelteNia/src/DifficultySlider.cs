/*
 * Keeps a child Slider and ConfigurationState.Difficulty in step, showing the value as a
 * percentage and triggering ON_DIFFICULTY_CHANGED on each user change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the difficulty slider and updates the config upon value changes.
/// </summary>
public class DifficultySlider : MonoBehaviour {
    public TMP_Text PercentageText;
    public GameObject ShowOnHundredPercent;

    private Slider slider;

    // Start is called before the first frame update
    private void Start() {
        // OnEnable runs before Start, so slider is already found here; the listener is added
        // afterwards, so this initial assignment does not call SliderChanged.
        slider.value = ConfigurationState.Difficulty;
        SetPercentText(ConfigurationState.Difficulty);
        slider.onValueChanged.AddListener(SliderChanged);
    }

    private void SliderChanged(float val) {
        ConfigurationState.Difficulty = val;
        SetPercentText(val);
        Msg.Trigger(Msgs.ON_DIFFICULTY_CHANGED);
    }

    private void SetPercentText(float val) {
        if (PercentageText) {
            // A value of 0.5 is shown as "50%".
            PercentageText.SetText("{0:0}%", val * 100);
        }

        if (ShowOnHundredPercent != null) {
            bool percentOk = Mathf.Approximately(val, 1);
            ShowOnHundredPercent.SetActive(percentOk);
        }
    }

    private void OnEnable() {
        slider = GetComponentInChildren<Slider>();
        ControllerSliderRegistry.Register(slider);
    }

    private void OnDisable() {
        ControllerSliderRegistry.Unregister(slider);
    }
}
