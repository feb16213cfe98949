/*
 * A side panel with several sections, each with its own name, width and optional default
 * selection, all indexed by section number. Changing section slides the panel out to the left,
 * swaps the visible section, resizes the panel to the new width and slides it back to x = 0.
 * LeanTween runs these slides on unscaled time.
 */
using TMPro;
using UnityEngine;

public class MenuWithSidePanel : MonoBehaviour
{
    public RectTransform SubmenuPanel;

    public GameObject SectionHeader;
    public GameObject[] Sections;
    public GameObject[] AutoSelectedObject;

    public string[] SectionNames;
    public int[] PanelWidths;

    protected int activeSection;
    public TMP_Text SidePanelHeaderText;

    /// <summary>
    /// The duration is divided by the game's time scale, so a time scale of 0.5 gives a 0.3 second
    /// slide.
    /// </summary>
    float slideTime => 0.15f / ConfigurationState.TimeScale;

    protected void ActivateSection(int section)
    {
        activeSection = section;

        // Cancelling first stops an unfinished slide from driving the position alongside the new
        // one.
        LeanTween.cancel(gameObject);

        // The target is minus the larger of the current and new widths, so the panel leaves the
        // screen completely before it is resized; widths of 400 and 600 give -600.
        LeanTween.value(gameObject, SubmenuPanel.anchoredPosition.x, -Mathf.Max(SubmenuPanel.sizeDelta.x, PanelWidth(section)), slideTime)
            .setIgnoreTimeScale(true)
            .setOnUpdate(UpdateSidePanelPosition)
            .setOnComplete(ActivateAndSlideInSection);
    }

    protected float PanelWidth(int section)
    {
        return PanelWidths[section];
    }

    protected void UpdateSidePanelPosition(float x)
    {
        SubmenuPanel.anchoredPosition = new Vector2(x, 0);
    }

    void ActivateAndSlideInSection()
    {
        ActivateSectionWithoutFX(activeSection);

        SubmenuPanel.sizeDelta =  new Vector2(PanelWidth(activeSection), 0);

        LeanTween.cancel(gameObject);

        LeanTween.value(gameObject, SubmenuPanel.anchoredPosition.x, 0, slideTime)
            .setIgnoreTimeScale(true)
            .setOnUpdate(UpdateSidePanelPosition)
            .setOnComplete(OnCompleteSlideInSection);
    }

    protected virtual void OnCompleteSlideInSection()
    {
        
    }

    void ActivateSectionWithoutFX(int section)
    {
        activeSection = section;
        var sectionName = SectionNames[activeSection];
        SidePanelHeaderText.SetText(sectionName);
        SectionHeader.SetActive(!string.IsNullOrEmpty(sectionName));

        for (int i = 0; i < Sections.Length; i++)
        {
            if (Sections[i])
                Sections[i].SetActive(i == section);
        }

        // A section past the end of AutoSelectedObject, or with an empty slot there, clears the UI
        // selection instead.
        if (AutoSelectedObject.Length > section && AutoSelectedObject[section])
        {
            GameInput.UINavigationCrutch.SelectIfNotSelected(AutoSelectedObject[section], false);
        }
        else 
            GameInput.UINavigationCrutch.DeselectIfPossible();
    }

    void Start()
    {
        ActivateSectionWithoutFX(activeSection);
    }
}
