/*
 * Edits the saved lap count with ±1 and ±5 buttons, keeps it within 1 to 100, and saves after
 * every change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LapsTogglerButton : MonoBehaviour
{
    public TMP_Text TitleText;
    public TMP_Text ValueText;
    public string SettingTitle;
    private const string SettingName = "NumberOfLaps";
    private int currentValue;
    public Button BtnPlus1;
    public Button BtnPlus5;
    public Button BtnMinus1;
    public Button BtnMinus5;


    void Start()
    {
        TitleText.SetText(SettingTitle);
        currentValue = ConfigurationState.GetIntValueByName(SettingName);

        // The clamped starting value is only displayed here; it is written back on the first
        // button press.
        ValidateValue();

        SetText();
        
        // Each lambda captures a fixed step, so all four buttons share ModifyValue.
        BtnPlus1.onClick.AddListener(()=>ModifyValue(1));
        BtnPlus5.onClick.AddListener(()=>ModifyValue(5));
        
        BtnMinus1.onClick.AddListener(()=>ModifyValue(-1));
        BtnMinus5.onClick.AddListener(()=>ModifyValue(-5));
    }

    void SetValue()
    {
        ConfigurationState.SetIntValueByName(SettingName, currentValue);
        Msg.Trigger("msg.on_setting_changed", SettingName);
        SetText();
        ConfigurationState.SaveState();
    }

    void ValidateValue()
    {
        // Clamps rather than wraps: 98 plus 5 gives 100, and 3 minus 5 gives 1.
        if (currentValue > 100)
        {
            currentValue = 100;
        }
        else if (currentValue < 1)
        {
            currentValue = 1;
        }
    }

    void ModifyValue(int amt)
    {
        currentValue = currentValue + amt;
        ValidateValue();
        SetValue();
    }

    void SetText()
    {
        ValueText.SetText(currentValue.ToString());
    }
}
