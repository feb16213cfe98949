/*
 * A button that cycles the race mode through Values on each click. It writes the new mode to
 * configuration, announces a setting change and shows the matching entry of ValueNames.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RaceModeTogglerButton : MonoBehaviour
{
    public TMP_Text TitleText, ValueText;
    public string SettingTitle;
    public string[] ValueNames;
    public RaceMode.RaceModeType[] Values;

    int currentValue;

    void Start()
    {
        TitleText.SetText(SettingTitle);

        List<RaceMode.RaceModeType> asList = new List<RaceMode.RaceModeType>(Values);
        currentValue = asList.IndexOf(ConfigurationState.RaceModeType);

        GetComponent<Button>().onClick.AddListener(ToggleValue);

        SetText();
    }

    void ToggleValue()
    {
        // Wraps by the length of ValueNames; with three names, index 2 goes to 0. Values is
        // indexed with the same number.
        currentValue = (currentValue + 1) % ValueNames.Length;

        ConfigurationState.RaceModeType = Values[currentValue];

        Msg.Trigger("msg.on_setting_changed", nameof(RaceMode));
        SetText();
    }
    void SetText()
    {
        ValueText.SetText(ValueNames[currentValue]);
    }
}
