/*
 * Cycles a button through named options bound to an integer setting. currentValue is an index into
 * ValueNames. When ValueMap is set, the setting stores ValueMap[index] instead, and Start maps the
 * stored number back to an index.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IntMultiTogglerButton : MonoBehaviour
{
    public TMP_Text TitleText;
    public TMP_Text ValueText;

    public string SettingTitle;
    public string SettingName;
    public string TriggerMessageAfterToggle;

    public bool IsZeroAllowed = true;

    public string DefaultValueName;
    public string[] ValueNames;
    public int[] ValueMap;

    private int currentValue;

    public string SetValueMessage;

    void Start()
    {
        TitleText.SetText(SettingTitle);

        if (!string.IsNullOrWhiteSpace(SettingName))
        {
            currentValue = ConfigurationState.GetIntValueByName(SettingName);

            if (ValueMap.Length != 0)
                currentValue = new List<int>(ValueMap).IndexOf(currentValue);
        }

        GetComponent<Button>().onClick.AddListener(ToggleValue);
        SetText();
    }

    private void OnSetValue(int val)
    {
        // The message carries an index, not a mapped value.
        currentValue = val;
        SetValue();
    }

    void SetValue()
    {
        var value = ValueMap.Length != 0 ? ValueMap[currentValue] : currentValue;

        if (!string.IsNullOrWhiteSpace(SettingName))
        {
            ConfigurationState.SetIntValueByName(SettingName, value);
            // Announces the change so that listeners can react to this setting name.
            Msg.Trigger("msg.on_setting_changed", SettingName);
        }

        SetText();

        if (!string.IsNullOrEmpty(TriggerMessageAfterToggle))
            Msg.Trigger(TriggerMessageAfterToggle, value);

        if (!string.IsNullOrWhiteSpace(SettingName))
            ConfigurationState.SaveState();
    }

    void ToggleValue()
    {
        // With ValueMap {0, 2, 5}, a stored 5 is index 2, and a click wraps to index 0, saving 0.
        // If zero is not allowed, it moves on to index 1 and saves 2.
        currentValue = (currentValue + 1) % ValueNames.Length;
        if (!IsZeroAllowed && currentValue == 0)
        {
            currentValue++;
        }

        SetValue();
    }

    void SetText()
    {
        if (currentValue == -1)
        {
            ValueText.SetText(DefaultValueName);
        }
        else
        {
            ValueText.SetText(ValueNames[currentValue]);
        }
    }

    void OnEnable()
    {
        if (!string.IsNullOrWhiteSpace(SetValueMessage))
            Msg.Subscribe(SetValueMessage, OnSetValue);
    }

    void OnDisable()
    {
        if (!string.IsNullOrWhiteSpace(SetValueMessage))
            Msg.Unsubscribe(SetValueMessage, OnSetValue);
    }
}
