/*
 * Shows or hides the laps, difficulty, weapons and demo mode controls to suit the current race
 * mode. Whenever a setting-changed message arrives, whether it carries a string or an int, it
 * rechecks the controls and saves the quick race settings.
 */
using UnityEngine;
using UnityEngine.Events;

public class RaceOptionsControls : MonoBehaviour
{
    public GameObject LapsControl;
    public GameObject DifficultyControl;
    public GameObject RaceWeaponsControl, DemoModeControl;
    
    void Start()
    {
        CheckControls();
    }

    public void CheckControls()
    {
        DifficultyControl.SetActive(!RaceMode.IsTimeAttack);
        LapsControl.SetActive(!RaceMode.IsBattle);
        RaceWeaponsControl.SetActive(RaceMode.IsRace);
        DemoModeControl.SetActive(!RaceMode.IsTimeAttack);

        // Time attack hides the demo mode control, so its value is also reset to 0 here to keep a
        // hidden option from staying on.
        if (RaceMode.IsTimeAttack == true)
            ConfigurationState.DemoMode = 0;
    }

    void SettingChanged(string setting)
    {
        CheckControls();
        QuickRace.Save();
    }

    void SettingChangedInt(int setting)
    {
        CheckControls();
        QuickRace.Save();
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_setting_changed", new UnityAction<string>(SettingChanged));
        Msg.Subscribe("msg.on_setting_changed", new UnityAction<int>(SettingChangedInt));
    }
    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_setting_changed", new UnityAction<string>(SettingChanged));
        Msg.Unsubscribe("msg.on_setting_changed", new UnityAction<int>(SettingChangedInt));
    }
}
