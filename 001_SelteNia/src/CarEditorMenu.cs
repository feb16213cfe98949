/*
 * Drives a settings side panel that holds several sections. A section message slides the panel
 * off-screen, swaps in the new section and its width, then slides the panel back, and opens the
 * input mapper when section 3 arrives. The mapper-hidden message slides the panel away again.
 * activeSection is shared by the tween callbacks, so the section to show is read when the
 * out-slide completes. Whenever the camera type or zoom setting changes, the global value is
 * copied into all four player slots.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class CarEditorMenu : MonoBehaviour
{
    public RectTransform SubmenuPanel;
    public GameObject SectionHeader;
    public GameObject[] Sections;
    public GameObject[] AutoSelectedObject;
    public string[] SectionNames;
    public int[] PanelWidths;
    private int activeSection;
    public TMP_Text SettingHeaderText;
    /// <summary>
    /// Computed once, when the component is constructed, from the time scale at that moment. The
    /// tweens ignore time scale, so this is their real duration.
    /// </summary>
    private float slideTime = 0.15f / ConfigurationState.TimeScale;

    void ActivateSection(int section)
    {
        activeSection = section;
        // Stops any slide already running on this object, so an older sequence cannot finish and
        // show a stale section.
        LeanTween.cancel(gameObject);

        // Slides far enough left to hide both the current width and the incoming one. For example,
        // a 300 wide panel going to a 500 wide section moves to x = -500.
        LeanTween.value(gameObject, SubmenuPanel.anchoredPosition.x,
                  -Mathf.Max(SubmenuPanel.sizeDelta.x, PanelWidths[section]), slideTime)
              .setOnUpdate(UpdateSidePanelPosition)
              .setIgnoreTimeScale(true)
              .setOnComplete(ActivateAndSlideInSection);
    }

    void UpdateSidePanelPosition(float x)
    {
        SubmenuPanel.anchoredPosition = new Vector2(x, 0);
    }


    void ActivateAndSlideInSection()
    {
        ActivateSectionWithoutFX(activeSection);
        SubmenuPanel.sizeDelta = new Vector2(PanelWidths[activeSection], 0);

        LeanTween.value(gameObject, SubmenuPanel.anchoredPosition.x,
                  0, slideTime)
              .setOnUpdate(UpdateSidePanelPosition)
              .setOnComplete(MaybeShowMapper)
              .setIgnoreTimeScale(true);
    }

    void MaybeShowMapper()
    {
        if (activeSection == 3)
            Msg.Trigger("msg.on_input_show_mapper");
    }

    void OnInputMapperHidden()
    {
        LeanTween.value(gameObject, SubmenuPanel.anchoredPosition.x,
                  -Mathf.Max(SubmenuPanel.sizeDelta.x, PanelWidths[activeSection]), slideTime)
              .setOnUpdate(UpdateSidePanelPosition).setIgnoreTimeScale(true);
    }

    void ActivateSectionWithoutFX(int section)
    {
        activeSection = section;
        var nameStr = SectionNames[activeSection];
        SettingHeaderText.SetText(nameStr);
        // The header is hidden for sections whose name is empty.
        SectionHeader.SetActive(!string.IsNullOrEmpty(nameStr));

        for (var i = 0; i < Sections.Length; i++)
        {
            if (Sections[i])
                Sections[i].SetActive(i == section);
        }

        // AutoSelectedObject may be shorter than Sections; a section without an entry clears the
        // UI selection instead.
        if (AutoSelectedObject.Length > section && AutoSelectedObject[section])
            GameInput.UINavigationCrutch.SelectIfNotSelected(AutoSelectedObject[section], false);
        else
            GameInput.UINavigationCrutch.DeselectIfPossible();
    }
    
    void Start()
    {
        ActivateSectionWithoutFX(activeSection);
    }

    private void OnSettingChanged(string settingName)
    {
        switch (settingName)
        {
            case "CameraType":
                for (var i = 0; i < 4; i++)
                    ConfigurationState.PlayerCamera[i] = ConfigurationState.CameraType;
                break;
            case "CameraZoom":
                for (var i = 0; i < 4; i++)
                    ConfigurationState.PlayerCameraZoom[i] = ConfigurationState.CameraZoom;
                break;
        }
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_menu_setting_section", new UnityAction<int>(ActivateSection));
        Msg.Subscribe("msg.on_input_mapper_hidden", new UnityAction(OnInputMapperHidden));
        Msg.Subscribe("msg.on_setting_changed", new UnityAction<string>(OnSettingChanged));
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_menu_setting_section", new UnityAction<int>(ActivateSection));
        Msg.Unsubscribe("msg.on_input_mapper_hidden", new UnityAction(OnInputMapperHidden));
        Msg.Unsubscribe("msg.on_setting_changed", new UnityAction<string>(OnSettingChanged));
    }
}
