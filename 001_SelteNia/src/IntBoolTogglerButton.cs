/*
 * Shows a two-image on/off toggle bound either to a runtime parameter keyed by SettingConst or to
 * a saved integer setting. Refresh reads the current value, and Start and OnEnable both call it.
 * Clicks and SetValue go through ToggleValue, which writes and saves the value, swaps the sprites
 * and sends an optional message with 0 or 1.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IntBoolTogglerButton : MonoBehaviour
{
    public Image OnImage;
    public Image OffImage;
    public Sprite EnabledSprite;
    public Sprite DisabledSprite;

    public TMP_Text TitleText;

    public string SettingTitle;
    public string SettingName;
    public Const SettingConst;
    public string TriggerMessageAfterToggle;
    public bool IsSettingRuntime;
    public bool SetRuntimeDefault;
    public string InheritRuntimeDefaultFromSetting;
    public bool RuntimeDefault;

    private int currentValue;

    public bool Value
    {
        get { return currentValue == 1; }
    }

    void Start()
    {
        TitleText.SetText(SettingTitle);
        GetComponent<Button>().onClick.AddListener(ToggleValue);
        Refresh();
    }

    public void Refresh()
    {
        if (IsSettingRuntime)
        {
            // Writes the default before reading it back, so every Refresh resets the runtime
            // value. The default is either RuntimeDefault or whether the named setting equals 1.
            if (SetRuntimeDefault)
            {
                if (string.IsNullOrWhiteSpace(InheritRuntimeDefaultFromSetting))
                {
                    GameRuntime.SetParam(SettingConst, RuntimeDefault);
                }
                else
                {
                    GameRuntime.SetParam(SettingConst,
                        ConfigurationState.GetIntValueByName(InheritRuntimeDefaultFromSetting) == 1);
                }
            }

            currentValue = GameRuntime.GetBool(SettingConst, false) ? 1 : 0;
        }
        else if (!string.IsNullOrWhiteSpace(SettingName))
            currentValue = ConfigurationState.GetIntValueByName(SettingName);

        SetSprites();
    }

    public void SetValue(bool val)
    {
        var valTranslated = val ? 1 : 0;

        // Only toggles when the value changes, so an outside set follows the same write and notify
        // path as a click.
        if (currentValue != valTranslated)
            ToggleValue();
    }

    void ToggleValue()
    {
        // Flips between 0 and 1; any other stored number ends up as 0 or 1, for example 2 becomes
        // 1.
        currentValue = (currentValue + 1) % 2;

        if (IsSettingRuntime)
        {
            GameRuntime.SetParam(SettingConst, Value);
        }
        else if (!string.IsNullOrWhiteSpace(SettingName))
        {
            ConfigurationState.SetIntValueByName(SettingName, currentValue);
            ConfigurationState.SaveState();
        }

        SetSprites();

        if (!string.IsNullOrEmpty(TriggerMessageAfterToggle))
            Msg.Trigger(TriggerMessageAfterToggle, currentValue);
    }

    void SetSprites()
    {
        // The chosen side gets the enabled sprite: when on, OnImage gets it; when off, OffImage
        // does.
        if (currentValue == 1)
        {
            OnImage.sprite = EnabledSprite;
            OffImage.sprite = DisabledSprite;
        }
        else
        {
            OnImage.sprite = DisabledSprite;
            OffImage.sprite = EnabledSprite;
        }
    }

    void OnEnable()
    {
        Refresh();
    }
}
