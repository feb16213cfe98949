/*
 * Top bar of the quick-race setup screen, with add-player, new-session, settings and leaderboard
 * buttons and four player slots. Refresh makes sure QuickRace.Current exists, then shows one slot
 * per human racer with its name and controller. It runs on every "msg.on_quick_race_updated" while
 * the bar is enabled. Add-player clears Racer.Selected and opens the racer editor. New-session
 * replaces the race and returns to the dashboard.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;

using Rewired;

public class QuickRaceSetupTopBar : MonoBehaviour
{
    public Button AddPlayerButton;
    public Button NewSessionButton;
    public Button SettingsButton;
    public Button LeaderboardsButton;

    /// <summary>
    /// Both arrays are indexed by PlayerNumber - 1, so each needs at least four entries.
    /// </summary>
    public GameObject[] PlayerIcons;
    public TMP_Text[] PlayerTexts;

    public void EnableButtons()
    {
        AddPlayerButton.interactable = true;
        SettingsButton.interactable = true;
        NewSessionButton.interactable = true;
        LeaderboardsButton.interactable = true;
    }

    public void DisableButtons()
    {
        AddPlayerButton.interactable = false;
        SettingsButton.interactable = false;
        NewSessionButton.interactable = false;
        LeaderboardsButton.interactable = false;
    }

    private void Start()
    {
        AddPlayerButton.onClick.AddListener(AddNewPlayer);
        NewSessionButton.onClick.AddListener(CreateNewSession);
        
        // The leaderboards button is hidden when Steam did not initialize.
        if (!SteamManager.Initialized)
            LeaderboardsButton.gameObject.SetActive(false);
    }

    private void AddNewPlayer()
    {
        // With showDialogue set, the refusal message comes from CanAddAnotherRacer, so this only
        // returns.
        if (!QuickRace.Current.CanAddAnotherRacer(showDialogue: true))
            return;

        // A list row's edit button opens the same menu with Racer.Selected set to its racer; here
        // it is cleared instead.
        Racer.Selected = null;
        Msg.Trigger("msg.on_switch_menu", "Add Racer Menu");
    }

    private void CreateNewSession()
    {
        QuickRace.CreateNew();

        Msg.Trigger("msg.on_switch_menu", "Quick Race Dashboard Menu");
    }

    public void RefreshPart(string part)
    {
        if (part == "RacerList")
            Refresh();
    }

    public void Refresh()
    {
        var race = QuickRace.Current;
        // Fallback order is the current race, then QuickRace.Load, then QuickRace.CreateNew, so
        // later code can use race.
        if (race == null)
        {
            Debug.LogWarning("Quick Race not initialized, trying to load");
            QuickRace.Load();
            race = QuickRace.Current;

            if (race == null)
            {
                Debug.LogWarning("Quick Race could not be loaded, creating new");
                QuickRace.CreateNew();
                race = QuickRace.Current;
            }
        }
        var racers = race.HumanRacers;

        NewSessionButton.gameObject.SetActive(racers.Count > 0);
        // With four human racers the add button hides; with three it shows.
        AddPlayerButton.gameObject.SetActive(racers.Count < 4);

        // All slots are hidden first, so slots of removed players don't linger.
        for (int i = 0; i < 4; i++)
        {
            PlayerIcons[i].SetActive(false);
            PlayerTexts[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < racers.Count; i++)
        {
            var r = racers[i];
            // PlayerNumber is 1-based: player 2 uses slot 1 and Rewired player index 1.
            PlayerIcons[r.PlayerNumber - 1].SetActive(true);
            PlayerTexts[r.PlayerNumber - 1].gameObject.SetActive(true);

            var p = ReInput.players.GetPlayer(r.PlayerNumber - 1);
            bool joystick = p.controllers.joystickCount > 0;
            string controller = "";

            // The last active controller's name is preferred, then the first joystick's. Without
            // joysticks, the layout name of the player's first keyboard map in category 2 is used.
            if (joystick)
            {
                if (p.controllers.GetLastActiveController() != null)
                    controller = p.controllers.GetLastActiveController().name;
                else
                    controller = p.controllers.Joysticks[0].name;
            }
            else
                controller = ReInput.mapping.GetLayout(ControllerType.Keyboard, p.controllers.maps.GetFirstMapInCategory(p.controllers.Keyboard, 2).layoutId).descriptiveName;

            // The controller name goes on a second line at 80% size through a TextMeshPro
            // rich-text tag.
            PlayerTexts[r.PlayerNumber - 1].SetText($"{r.Name}\n<size=80%>{controller}");
        }
    }
    void OnEnable()
    {
        Msg.Subscribe("msg.on_quick_race_updated", Refresh);
        Msg.Subscribe("msg.on_quick_race_updated", RefreshPart);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_quick_race_updated", Refresh);
        Msg.Unsubscribe("msg.on_quick_race_updated", RefreshPart);
    }
}
