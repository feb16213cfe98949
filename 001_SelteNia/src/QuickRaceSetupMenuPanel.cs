/*
 * Quick race side panel driven by messages. Switching to the quick race setup menu broadcasts a
 * request for section 0, and any section message, whether sent from here or elsewhere, starts the
 * animated section change in the base class.
 */
using UnityEngine;
using UnityEngine.Events;

public class QuickRaceSetupMenuPanel : MenuWithSidePanel
{
    private void OnMenuSwitched(string menuName)
    {
        if (menuName != "Quick Race Setup Menu")
            return;

        Msg.Trigger("msg.on_menu_quick_race_section", 0);
    }

    private void ActivateSectionWrapped(int section)
    {
        ActivateSection(section);
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_switch_menu", new UnityAction<string>(OnMenuSwitched));
        Msg.Subscribe("msg.on_menu_quick_race_section", new UnityAction<int>(ActivateSectionWrapped));
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_switch_menu", new UnityAction<string>(OnMenuSwitched));
        Msg.Unsubscribe("msg.on_menu_quick_race_section", new UnityAction<int>(ActivateSectionWrapped));
    }
}
