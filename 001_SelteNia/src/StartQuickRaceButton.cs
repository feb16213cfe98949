/*
 * Start button for a quick race. Its label names the mode and chosen track and, under controller
 * navigation, which button selects a track. Every tenth frame it refreshes the label and shows the
 * hint arrow when a track is set and there are two or more racers, or the mode is Time Attack. A
 * click checks racer count and track, then either switches to the "QuickRace" scene or shows a
 * shaking information dialog. The button pulsates while unselected and takes focus on
 * "msg.on_menu_back".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StartQuickRaceButton : MonoBehaviour
{
    public TMP_Text ButtonText;

    private ButtonWithSelectCallback btn;
    private PulsateScale pScale;
    public GameObject HintArrow;

    private bool isSelected = false;

    /// <summary>
    /// Needs a ButtonWithSelectCallback on this object and a PulsateScale among its children.
    /// </summary>
    private void Awake()
    {
        btn = GetComponent<ButtonWithSelectCallback>();
        pScale = GetComponentInChildren<PulsateScale>();
        pScale.IsEnabled = true;

        btn.onClick.AddListener(StartRace);
        btn.onSelected.AddListener(OnSelected);
        btn.onDeselected.AddListener(OnDeselected);
    }

    private void Start()
    {
        HintArrow.SetActive(false);
        SetTexts();
    }

    private void OnSelected()
    {
        isSelected = true;
        pScale.IsEnabled = false;
        SetTexts();
    }

    private void OnDeselected()
    {
        isSelected = false;
        pScale.IsEnabled = true;
        SetTexts();
    }

    private void SetTexts()
    {
        if (QuickRace.Current == null)
            return;

        string raceTitle = "RACE";
        if (RaceMode.IsBattle)
            raceTitle = "BATTLE";
        else if (RaceMode.IsTimeAttack)
            raceTitle = "TIME ATTACK";

        // Without track data the label keeps its previous text, even when no track name is set.
        if (QuickRace.Current.TrackData == null)
            return;
        // While selected or with the mouse cursor visible, the back-button hint is left out.
        if (isSelected || Cursor.visible)
        {
            if (string.IsNullOrWhiteSpace(QuickRace.Current.Track))
                ButtonText.SetText($"{raceTitle}");
            else
                ButtonText.SetText($"{raceTitle} in {QuickRace.Current.TrackData.Title}");
        }
        else
        {
            if (string.IsNullOrWhiteSpace(QuickRace.Current.Track))
                ButtonText.SetText($"{raceTitle} ({GameInput.UINavigationCrutch.BackButtonName} to select)");
            else
                ButtonText.SetText($"{raceTitle} in {QuickRace.Current.TrackData.Title} ({GameInput.UINavigationCrutch.BackButtonName} to select)");
        }
    }

    void Update()
    {
        // Label and arrow update only on frames whose count divides by 10.
        if (Time.frameCount % 10 != 0)
            return;

        SetTexts();
        HintArrow.SetActive(SettingsValid);
    }

    private bool SettingsValid
    {
        get
        {
            // Two racers on a chosen track are valid in any mode; one racer only in Time Attack.
            return !string.IsNullOrWhiteSpace(QuickRace.Current?.Track) && QuickRace.Current?.TrackData != null && (QuickRace.Current.RacerCount > 1 || RaceMode.IsTimeAttack);
        }
    }

    private void StartRace()
    {
        // Racer count is checked before the track, so a lone racer without a track sees the racer
        // message.
        if (QuickRace.Current.RacerCount == 1 && !RaceMode.IsTimeAttack)
        {
            DialogInput.Instance.ShowInformationDialog("Hey man! You shouldn't drive alone, unless you are in \"Time Attack\" mode. Add some opponents using \"Add Player\", \"+1\" or \"+10\" buttons!");
            DialogInput.Instance.Shake();
            return;
        }

        if (!string.IsNullOrWhiteSpace(QuickRace.Current.Track) && QuickRace.Current?.TrackData != null)
            Msg.Trigger("msg.on_switch_scene", "QuickRace");
        else
        {
            DialogInput.Instance.ShowInformationDialog("Please select some track first!");
            DialogInput.Instance.Shake();
        }
    }

    void OnBack()
    {
        // After a menu back, such as the one a RaceTrackCard click triggers, focus returns to this
        // button.
        GameInput.UINavigationCrutch.SelectIfNotSelected(btn);
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_menu_back", OnBack);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_menu_back", OnBack);
    }
}
