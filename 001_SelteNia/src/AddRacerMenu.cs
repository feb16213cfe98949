/*
 * Registers a new racer or edits an existing one, for the campaign or for a quick race depending
 * on IsForQuickRace. The private properties send each read to Campaign.Current or
 * QuickRace.Current. Switching into the menu calls Refresh, which builds a blank form when
 * Racer.Selected is null and otherwise loads that racer. A chosen avatar arrives through the
 * static AvatarCard.Selected, which an avatar card sets before switching here, and both setup
 * paths use it and then clear it. The "msg.on_racer_add" message drives OnSave, which validates
 * the name, copies the form into the racer, stores it and switches menus.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AddRacerMenu : BaseMenu {
    public TMP_Text MenuTitleText;
    public Sprite UnselectedAvatar;
    public TMP_Text SelectAvatarText;
    public Image AvatarImage;
    public TMP_InputField NameInput;
    public RandomizeTextFieldButton RndNameButton;
    public RandomizeTextFieldButton RndTeamButton;
    public IntBoolTogglerButton HumanTogglerButton;
    public FloatTogglerSlider SkillSlider;
    public VoicePitchSlider VoicePitchSlider;
    public Button RegisterButton;
    public Button BackButton;
    public bool IsForQuickRace;

    /// <summary>
    /// Racer whose profile is open, or null while registering a new one. SetupNewRacer and
    /// LoadRacer set it, and OnSave and IsNameTaken read it.
    /// </summary>
    private Racer currentlyEditing;

    private int CurrentRacerCount {
        get {
            if (!IsForQuickRace)
                return Campaign.Current.RacerCount;
            return QuickRace.Current.RacerCount;
        }
    }

    private int HumanRacerCount {
        get {
            if (!IsForQuickRace)
                return Campaign.Current.HumanRacerCount;
            return QuickRace.Current.HumanRacerCount;
        }
    }

    private float CurrentDifficulty {
        get {
            if (!IsForQuickRace)
                return Campaign.Current.Difficulty;
            return QuickRace.Current.Difficulty;
        }
    }

    /// <summary>
    /// The campaign list comes back as a fresh copy, while the quick race list comes back as is. A
    /// null campaign list yields null, which IsNameTaken treats as no names taken.
    /// </summary>
    private List<Racer> Racers {
        get {
            if (!IsForQuickRace) {
                if (Campaign.Current.Racers != null)
                    return new List<Racer>(Campaign.Current.Racers);
                return null;
            }
            return QuickRace.Current.Racers;
        }
    }

    /// <summary>
    /// In quick race mode, Back returns to the quick race dashboard and the voice pitch slider is
    /// hidden. OnSave still reads the hidden slider's value.
    /// </summary>
    void Start() {
        if (IsForQuickRace) {
            BackButton.GetComponent<MenuButton>().SwitchToMenu = "Quick Race Dashboard Menu";
            VoicePitchSlider.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only sprite names ending in "F" count as female. Every other name, including the placeholder
    /// avatar, counts as male for random names.
    /// </summary>
    bool IsAvatarMale() {
        return !AvatarImage.sprite.name.EndsWith("F");
    }

    protected override void OnSwitchedIn() {
        Refresh();
    }

    /// <summary>
    /// The skill slider shows only for value 0, that is, only for AI racers.
    /// </summary>
    void OnHumanToggle(int val) {
        SkillSlider.gameObject.SetActive(val == 0);
    }

    /// <summary>
    /// Level, XP and cash are rolled only for a racer created in this visit, never when editing.
    /// The racer is added only when none is selected; player numbers are then compacted and the
    /// campaign saved.
    /// </summary>
    private void SetNewRacerCampaignProperties(Racer r) {
        if (currentlyEditing == null) { // newly created racer
            // AI levels are rolled around the player's level. Unity's integer Random.Range
            // excludes its upper bound, so hardcore gives the player's level plus 2 to 6.
            if (Racer.Player != null && !r.IsHuman) {
                if (Campaign.Current.IsHardcore) {
                    r.Level = Racer.Player.Level + Random.Range(2, 7);
                }
                else {
                    // At difficulty 0: FloorToInt(2*0.5)=1 and CeilToInt(3*0.5)=2, so
                    // Random.Range(P-1, P+2) gives P-1 to P+1. At difficulty 0.75 the else branch
                    // gives CeilToInt(4*1.25)=5, so P to P+4.
                    if (Campaign.Current.Difficulty < 0.5f) {
                        r.Level = Random.Range(Racer.Player.Level - Mathf.FloorToInt((2 * (0.5f - Campaign.Current.Difficulty))),
                                               Racer.Player.Level + Mathf.CeilToInt((3 * (0.5f + Campaign.Current.Difficulty))));
                    }
                    else {
                        r.Level = Random.Range(Racer.Player.Level, Racer.Player.Level + Mathf.CeilToInt((4 * (0.5f + Campaign.Current.Difficulty))));
                    }
                    // A roll below 1, such as P-1 for a level 1 player, is clamped to level 1.
                    if (r.Level < 1)
                        r.Level = 1;
                }
                // XP becomes XPCurLevel plus 0 to 29, since the upper bound of 30 is excluded.
                r.XP = r.XPCurLevel + Random.Range(0, 30);
            }
            
            // Starting cash scales with level: at level 3 a normal campaign gives 36000 to 47997.
            // In hardcore only AI racers get cash, 20000 to 99999 per level.
            float diff = r.Level;
            if (Campaign.Current.IsHardcore) {
                if (!r.IsHuman)
                    r.GiveCash(Mathf.RoundToInt(Random.Range(20000, 100000) * diff));
            }
            else {
                r.GiveCash(Mathf.RoundToInt(Random.Range(12000, 16000) * diff));
            }
        }

        // An edited racer is already in the campaign, so only an unselected, new racer is added.
        if (Racer.Selected == null) {
            Campaign.Current.AddRacer(r);
        }
        Campaign.Current.CompactPlayerNumbers();
        
        Campaign.SaveState();
    }

    /// <summary>
    /// An existing selection is updated in place. Otherwise the new racer becomes Racer.Selected
    /// and is appended, and in both cases player numbers are compacted.
    /// </summary>
    private void SetNewRacerQuickRaceProperties(Racer r) {
        if (Racer.Selected != null) {
            QuickRace.Current.UpdateSelectedRacer(r);
        }
        else {
            Racer.Selected = r;
            QuickRace.Current.AddRacer(r);
        }

        QuickRace.Current.CompactPlayerNumbers();
    }

    /// <summary>
    /// The edited racer is excluded by Id, so a profile can keep its own name. Names are compared
    /// exactly, so "Ann" and "ann" are distinct.
    /// </summary>
    private bool IsNameTaken(string racerName) {
        if (Racers == null)
            return false;
        else {
            if (currentlyEditing != null)
                return Racers.Count(r => r.Id != currentlyEditing.Id && r.Name == racerName) > 0;
            else
                return Racers.Count(r => r.Name == racerName) > 0;
        }
    }

    /// <summary>
    /// Set first, so the dashboard reload flag stays set even when validation below rejects the
    /// save.
    /// </summary>
    void OnSave() {
        CampaignDashboardMenu.NeedsFullRacerReload = true;

        Racer r;
        // Holds the human flag from before the form overwrites it, so a switch in either direction
        // can be detected.
        bool wasHuman = false;
        if (currentlyEditing != null) {
            wasHuman = currentlyEditing.IsHuman;
            r = currentlyEditing;
        } else {
            r = new Racer();
        }

        r.Avatar = AvatarImage.sprite.name;
        r.IsHuman = HumanTogglerButton.Value;
        r.AiSkill = SkillSlider.Slider.value;
        r.VoicePitch = VoicePitchSlider.Slider.value;
        // In the campaign, a racer switched to human gets the next free player number, and one
        // switched to AI goes back to player number 0.
        if (currentlyEditing != null) {
            if (!IsForQuickRace) {
                if (!wasHuman && r.IsHuman) {
                    r.PlayerNumber = Campaign.Current.NextFreePlayerNumber(r);
                }
                else if (wasHuman && !r.IsHuman) {
                    r.PlayerNumber = 0;
                }
            }
        }

        // The duplicate check runs before the empty check. Either failure shows a dialog, shakes
        // it and returns before the racer is stored or saved.
        if (IsNameTaken(NameInput.text)) {
            DialogInput.Instance.ShowInformationDialog(string.Format("The name {0} is already taken by another racer!", NameInput.text), null);
            DialogInput.Instance.Shake();
            return;
        }

        if (string.IsNullOrWhiteSpace(NameInput.text)) {
            DialogInput.Instance.ShowInformationDialog("Name is required!", null);
            DialogInput.Instance.Shake();
            return;
        }

        r.Name = NameInput.text;


        // With no racers yet, this is the first racer. Its avatar, name and campaign voice pitch
        // are remembered so SetupNewRacer can prefill them the next time the roster is empty.
        if (CurrentRacerCount == 0) {
            Progression.State.LastUsedAvatarForP1 = AvatarImage.sprite.name;
            Progression.State.LastUsedNameForP1 = r.Name;
            
            if (!IsForQuickRace) {
                Progression.State.LastUsedVoicePitchForP1 = VoicePitchSlider.Slider.value;
            }
            if (!IsForQuickRace)
                Progression.MarkTutorialAsSeen(TutorialItemId.CAMPAIGN_ADD_RACER);
            else
                Progression.SaveState();
        }

        if (IsForQuickRace)
            SetNewRacerQuickRaceProperties(r);
        else
            SetNewRacerCampaignProperties(r);

        // Clearing the avatar statics means the next visit starts with no pending avatar choice.
        AvatarCard.Selected = null;
        AvatarCard.CurrentAvatar = null;

        if (IsForQuickRace) {
            SwitchToMenu("Quick Race Dashboard Menu");
            Msg.Trigger("msg.on_quick_race_updated", "RacerList");
        }
        else {
            // Until the season introduction has been made, the campaign returns to its main menu
            // rather than the racer list.
            if (Campaign.Current.IsSeasonIntroductionMade) {
                SwitchToMenu("Racer List Menu");
            }
            else {
                SwitchToMenu("Campaign Main Menu");
            }
        }
    }

    /// <summary>
    /// Racer.Selected picks the mode: null means register, anything else means edit that racer. The
    /// add-racer tutorial appears only in the campaign, once at least one racer exists and the
    /// tutorial is unseen.
    /// </summary>
    private void Refresh() {
        if (Racer.Selected == null) {
            SetupNewRacer();
            if (!IsForQuickRace && Campaign.Current.RacerCount > 0 && !Progression.IsTutorialSeen(TutorialItemId.CAMPAIGN_ADD_RACER)) {
                StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CAMPAIGN_ADD_RACER, 1, true));
            }
        } else {
            LoadRacer(Racer.Selected);
        }
    }

    /// <summary>
    /// Clears the pending AvatarCard.Selected, hides the prompt, sets the name randomizer's gender
    /// and enables Register. Register stays disabled for a new racer until an avatar is applied.
    /// </summary>
    private void AvatarSelected(Sprite avatarSprite, string avatarName) {
        AvatarImage.sprite = avatarSprite;
        AvatarCard.CurrentAvatar = avatarName;
        AvatarCard.Selected = null;
        SelectAvatarText.gameObject.SetActive(false);
        RndNameButton.IsRacerMale = IsAvatarMale();
        RegisterButton.interactable = true;
    }

    void SetupNewRacer() {
        currentlyEditing = null;
        MenuTitleText.SetText("REGISTER NEW RACER");
        BackButton.gameObject.SetActive(CurrentRacerCount > 0);
        // A pending avatar from the picker replaces only the image. Name, skill and the other
        // fields keep the values they had before the picker opened.
        if (AvatarCard.Selected != null) {
            AvatarSelected(AvatarCard.Selected, AvatarCard.Selected.name);
        }
        else {
            // Without a pending avatar, the form resets to the placeholder image and Register is
            // disabled.
            AvatarImage.sprite = UnselectedAvatar;
            AvatarCard.CurrentAvatar = null;

            if (AvatarCard.Selected == null) {
                SelectAvatarText.gameObject.SetActive(true);
                RegisterButton.interactable = false;
            }

            SkillSlider.Slider.value = CurrentDifficulty;
            // For the first racer, the name comes from the remembered P1 name, else the platform
            // player name, else a random name. The racer is forced human with the toggle hidden,
            // and a remembered avatar is reapplied, which enables Register.
            if (CurrentRacerCount == 0) {
                if (!IsForQuickRace) {
                    VoicePitchSlider.Slider.value = Progression.State.LastUsedVoicePitchForP1;
                }
                if (!string.IsNullOrWhiteSpace(Progression.State.LastUsedNameForP1))
                    NameInput.text = Progression.State.LastUsedNameForP1;
                else {
                    string playerName = PlatformUtils.GetPlayerName();
                    if (string.IsNullOrWhiteSpace(playerName)) {
                        playerName = RandomText.FullName(IsAvatarMale());
                    }

                    NameInput.text = RandomText.Capitalize(playerName);
                }
                HumanTogglerButton.SetValue(true);
                HumanTogglerButton.gameObject.SetActive(false);
                if (!string.IsNullOrWhiteSpace(Progression.State.LastUsedAvatarForP1))
                    AvatarSelected(CachedResources.LoadAvatar(Progression.State.LastUsedAvatarForP1, false), Progression.State.LastUsedAvatarForP1);
            } else {
                // Later racers get a random name. They default to human only while quick race has
                // fewer than 4 human racers, or the campaign fewer than 2.
                NameInput.text = RandomText.FullName(IsAvatarMale());
                if (IsForQuickRace)
                    HumanTogglerButton.SetValue(QuickRace.Current.HumanRacerCount < 4);
                else
                    HumanTogglerButton.SetValue(Campaign.Current.HumanRacerCount < 2);
                HumanTogglerButton.gameObject.SetActive(true);
            }
        }
        // Recomputed here because either branch above may have changed the avatar.
        RndNameButton.IsRacerMale = IsAvatarMale();
        RegisterButton.GetComponentInChildren<TMP_Text>().SetText("REGISTER");
    }

    /// <summary>
    /// The human toggle is hidden for Racer.Player, and also whenever 4 or more human racers exist.
    /// </summary>
    void LoadRacer(Racer r) {
        currentlyEditing = r;
        MenuTitleText.SetText("EDIT RACER PROFILE");
        Debug.LogFormat("Loading racer: {0} with PN: {1}", r.Name, r.PlayerNumber);
        HumanTogglerButton.gameObject.SetActive(r != Racer.Player && HumanRacerCount < 4);
        // After the avatar picker, the new avatar is written straight into the racer and only the
        // image changes, so unsaved edits in other fields remain. Otherwise every field is loaded
        // from the racer.
        if (AvatarCard.Selected != null) {
            AvatarImage.sprite = AvatarCard.Selected;
            r.Avatar = AvatarImage.sprite.name;
            AvatarCard.CurrentAvatar = r.Avatar;
            AvatarCard.Selected = null;
        }
        else {
            AvatarImage.sprite = CachedResources.LoadAvatar(r.Avatar, false);
            AvatarCard.CurrentAvatar = r.Avatar;
            SkillSlider.Slider.value = r.AiSkill;
            NameInput.text = r.Name;
            VoicePitchSlider.Slider.value = r.VoicePitch;
            HumanTogglerButton.SetValue(r.IsHuman);
            SkillSlider.gameObject.SetActive(!r.IsHuman);
            SelectAvatarText.gameObject.SetActive(false);
        }
        RegisterButton.interactable = true;
        RegisterButton.GetComponentInChildren<TMP_Text>().SetText("SAVE");
    }

    /// <summary>
    /// The handlers listen only while the menu is enabled; OnDisable removes the same pairs.
    /// </summary>
    void OnEnable() {
        SubscribeMenuEvents();
        Msg.Subscribe("msg.on_racer_add", OnSave);
        Msg.Subscribe("msg.on_racer_human_toggle", OnHumanToggle);
    }

    void OnDisable() {
        UnsubscribeMenuEvents();
        Msg.Unsubscribe("msg.on_racer_add", OnSave);
        Msg.Unsubscribe("msg.on_racer_human_toggle", OnHumanToggle);
    }
}
