/*
 * A settings screen driven by messages. A section request activates a side section, reaching
 * section 4 asks the input mapper to appear, and when the mapper hides the submenu panel slides
 * back out. Changes to the global camera type and camera zoom are copied into the per-player
 * slots.
 */
using UnityEngine;

public class SettingsMenu : MenuWithSidePanel
{
    private void OnInputMapperHidden()
    {
        // The panel slides to minus the larger of its own width and the active section's width.
        // The duration is divided by TimeScale, so at a TimeScale of 0.5 it takes 0.3 s of
        // unscaled time.
        LeanTween.value(gameObject, SubmenuPanel.anchoredPosition.x,
                -Mathf.Max(SubmenuPanel.sizeDelta.x, PanelWidth(activeSection)), 0.15f / ConfigurationState.TimeScale)
            .setIgnoreTimeScale(true).setOnUpdate(UpdateSidePanelPosition);
    }

    private void OnSettingChanged(string settingName)
    {
        switch (settingName)
        {
            case "CameraType":
                // The single camera setting is copied into all four per-player slots, overwriting
                // any per-player value.
                for (int i = 0; i < 4; i++)
                {
                    ConfigurationState.PlayerCamera[i] = ConfigurationState.CameraType;
                }
                break;
            case "CameraZoom":
                for (int i = 0; i < 4; i++)
                {
                    ConfigurationState.PlayerCameraZoom[i] = ConfigurationState.CameraZoom;
                }
                break;
        }
    }

    protected override void OnCompleteSlideInSection()
    {
        if (activeSection == 4)
        {
            Msg.Trigger("msg.on_input_show_mapper");
        }
    }

    private void OnEnable()
    {
        Msg.Subscribe("msg.on_menu_setting_section", ActivateSection);
        Msg.Subscribe("msg.on_input_mapper_hidden", OnInputMapperHidden);
        Msg.Subscribe("msg.on_setting_changed", OnSettingChanged);
    }

    private void OnDisable()
    {
        Msg.Unsubscribe("msg.on_menu_setting_section", ActivateSection);
        Msg.Unsubscribe("msg.on_input_mapper_hidden", OnInputMapperHidden);
        Msg.Unsubscribe("msg.on_setting_changed", OnSettingChanged);
    }
}
