/*
 * Campaign dashboard that, on each switch-in, labels season and week and starts coroutines to
 * refresh the racer list, the stage list and the player's profile and car view. It then settles
 * between-race bookkeeping: dead racers are revived or announced, every alive racer considers
 * purchases, and a cash giveaway may run. HandleAdvanceButton decides whether the advance button
 * shows and what it says, and runs after dead-racer handling. The canToggleSeason flag keeps
 * RacerList refreshes from overlapping between ToggleViewSeason and RefreshRacers. The static
 * NeedsFullRacerReload is a one-shot flag consumed by the profile box load.
 */
using System;
using System.Collections;
using System.Linq;

using SelteNia;


using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class CampaignDashboardMenu : BaseMenu
{
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so it is null whenever the menu is disabled.
    /// </summary>
    public static CampaignDashboardMenu Instance;

    public SeasonRacerList RacerList;
    public SeasonWeekRaceList StageList;
    public RacerProfileBox RacerProfileBox;

    public CarStatsContainer CarStats;
    public Color HardcoreTextColor;
    public CarUpgradesContainer CarUpgrades;
    public CarPreviewImage CarPreviewImage;
    public GameObject CarViewContainer;
    public GameObject NoCarViewContainer;

    public TMP_Text CarNameText;
    public TMP_Text CampaignNameText;
    public TMP_Text WeekText;
    public TMP_Text SeasonText;
    public TMP_Text AdvanceButtonText;
    public WithTooltip AdvanceButtonTooltip;

    public Button ViewSeasonButton;
    public Button AdvanceButton;
    public Button LeftmostTuningButton;
    public Button BuyCarButton;
    public Button GarageButton;

    /// <summary>
    /// BuyCarButton when it is active in the hierarchy, otherwise LeftmostTuningButton.
    /// </summary>
    public Button LeftPanelButton =>
        BuyCarButton.gameObject.activeInHierarchy ? BuyCarButton : LeftmostTuningButton;

    public GameObject TracksView;

    /// <summary>
    /// Static so a forced racer and profile reload can be requested before the next switch-in;
    /// RefreshRacerBox resets it after one use.
    /// </summary>
    public static bool NeedsFullRacerReload = false;

    void Start()
    {
        ViewSeasonButton.onClick.AddListener(ToggleViewSeason);
        AdvanceButton.onClick.AddListener(AdvanceCampaign);

        // Lets the switchable menu ask this dashboard which control to focus.
        SwitchableMenu.SelectFunction = SelectGameObject;
    }

    void AdvanceCampaign()
    {
        Campaign.Advance();
    }

    void ToggleViewSeason()
    {
        // Clicks are ignored while a RacerList refresh runs; the refresh callback sets the flag
        // back to true.
        if (!canToggleSeason)
            return;

        canToggleSeason = false;
        // The tracks view and the racer list's week mode flip together on each toggle.
        isShowingTracks = !isShowingTracks;
        TracksView.SetActive(isShowingTracks);

        RacerList.ShowWeek = !RacerList.ShowWeek;

        RacerList.Refresh(false, () => { canToggleSeason = true; });

        if (isShowingTracks)
        {
            // The stage list refreshes only when the tracks view is turned on.
            StageList.Refresh();
        }
    }

    /// <summary>
    /// The dashboard opens showing tracks, with toggling allowed until a refresh begins.
    /// </summary>
    bool isShowingTracks = true;
    bool canToggleSeason = true;

    protected override void OnSwitchedIn()
    {
        // Later lookups of Racer.Selected, such as the garage upgrade check, then refer to the
        // player.
        Racer.Selected = Racer.Player;
        CampaignNameText.SetText(Campaign.Current.Name);
        // DifficultyLevel is used directly as an index into DifficultyTitles.
        var diffLevel = CampaignDifficultyToggler.DifficultyTitles[Campaign.Current.DifficultyLevel];
        CampaignNameText.GetComponent<WithTooltip>().Tooltip = diffLevel;


        if (Campaign.Current.IsHardcore)
        {
            CampaignNameText.color = HardcoreTextColor;
        }

        // The season is padded to two digits, so season 3 reads SEASON 03; the week is shown out
        // of a fixed 7.
        SeasonText.SetText($"SEASON {Campaign.Current.CurrentSeason,2:00}");
        WeekText.SetText($"WEEK {Campaign.Current.CurrentWeek} / 7");

        StartCoroutine(RefreshRacers(NeedsFullRacerReload));
        StartCoroutine(RefreshStages());
        StartCoroutine(RefreshRacerBox());

        Msg.Trigger("msg.on_generate_week", Campaign.Current.CurrentWeek);

        // Hidden until HandleAdvanceButton, reached through HandleDeadRacers, decides whether it
        // should show.
        AdvanceButton.gameObject.SetActive(false);

        StartCoroutine(HandleDeadRacers());
        StartCoroutine(RacersGoShopping());

        var state = Campaign.Current;
        // The status text reads like S2 / W3 / ST1 for season 2, week 3, stage 1.
        Msg.Trigger("msg.on_discord_activity", "In Campaign Dashboard", string.Format($"S{state.CurrentSeason} / W{state.CurrentWeek} / ST{state.CurrentStage}"));

        StartCoroutine(MaybeGiveRandomDonation());
    }


    /// <summary>
    /// Expression-bodied, so each access builds a fresh array and re-rolls the insults and items
    /// embedded in the lines.
    /// </summary>
    private static string[] luckyTexts1 =>
        new string[] {
          $"Hey {RandomText.RandomShortInsult()}, I'm feeling generous today!",
          "I see some of you are as broke as those " + RandomText.RandomShortInsult() + " who risk their lives trying to take the photos.",
          $"Hey you, {RandomText.RandomShortInsult()}, stand in a line! Eenie meenie miney mo...",
          $"What a nice day! Thanks to one of you, a {RandomText.RandomCurseAdjective()} journalist that was writing nonsense about SOFACT was just carried away in a stretcher!",
          $"Damn pockets are full of cash, I have nowhere to put it. Might as well give some to you {RandomText.RandomShortInsult()}...",
          $"You know, I own a {RandomText.HipsterItemSolid} business, right? One of you {RandomText.RandomShortInsult()} took out the CEO of my main competitor in the last race!",
          $"I made a prank on one of you {RandomText.RandomShortInsult()}. I rubbed {RandomText.HipsterItemSolid} all over your seat, and you didn't even notice! Haha, hilarious! I'll make up for it though.",
        };
    /// <summary>
    /// Format templates: {0} takes the racer name and {1} the cash amount; they are rebuilt on each
    /// access like luckyTexts1.
    /// </summary>
    private static string[] luckyTexts2 =>
        new string[] {
          "The lucky winner is... {0}! Congrats, you get ${1}!",
          "{0}, come over here! I'll give you ${1}. Don't think it's free, it's in exchange for some future errands.",
          "{0}! Here's ${1}! Go buy something nice.",
          "{0}! Here's ${1}! Now beat it.",
          "{0}, take ${1}. Thank you for your service!",
          "I choose {0} to be the winner of this glorious ${1} cash prize. Don't spend it all in one place!",
          "{0}... I don't like you, but hey, take this ${1}. In return I'll ask you to do some favors. Nothing shady, I wouldn't!",
        };

    /// <summary>
    /// Waits for track generation or loading to finish, then runs at most once per stage and never
    /// on stage 1.
    /// </summary>
    IEnumerator MaybeGiveRandomDonation()
    {
        while (GenerateTrack.IsGeneratingOrLoading)
            yield return new WaitForSeconds(0.1f);

        var cs = CampaignStage.Current;
        if (cs == null || cs.IsCashLotteryGiven || cs.StageNumber == 1)
        {
            yield break;
        }

        // The flag is saved before the random roll, so a lost roll still uses up this stage's
        // chance and reopening the dashboard cannot roll again.
        CampaignStage.Current.IsCashLotteryGiven = true;
        Campaign.SaveState();
        yield return null;
        // Continues only when Random.value is at most 0.33, roughly one time in three.
        if (Random.value > 0.33f)
        {
            yield break;
        }

        var aliveRacers = Campaign.Current.AliveRacers;
        // The winner is drawn at random from the poorest 70% by UsableCash, floored: with 10 alive
        // racers the 7 poorest are candidates. With 1 alive racer, Take(0) leaves none and
        // FirstOrDefault gives null.
        var luckyRacer = Campaign.Current.AliveRacers
            .OrderBy(r => r.UsableCash)
            .Take(Mathf.FloorToInt(aliveRacers.Count * 0.7f))
            .OrderBy(r => Random.value)
            .FirstOrDefault();

        var nextCar = Campaign.Current.NextUnownedCarFor(luckyRacer);
        if (nextCar == null)
        {
            yield break;
        }

        // Only racers who cannot already afford their next car receive the gift.
        if (luckyRacer.CanAfford(nextCar.Price))
        {
            yield break;
        }

        // Takes 20–40% of the price, rounded up, then rounded down to a multiple of 500 by integer
        // division: a price of 100000 at 0.2534 gives 25340, then 50 * 500 = 25000.
        int cashToGive = Mathf.CeilToInt(nextCar.Price * Random.Range(0.2f, 0.4f)) / 500 * 500;
        if (cashToGive == 0)
        {
            // Zero only when the rounded-up share is below 500.
            yield break;
        }
        // Raised to at least 25000 per season number, so season 3 guarantees 75000.
        cashToGive = Mathf.Max(25000 * Campaign.Current.CurrentSeason, cashToGive);

        DialogInput.Instance.OneTimeAvatar = CachedResources.LoadAvatar(Characters.VPofDiversity.Avatar);
        var introText = luckyTexts1.RandomFrom();
        // The second dialog opens from the first dialog's close callback, so the two are shown in
        // sequence.
        DialogInput.Instance.ShowInformationDialog(introText, (s) => StartCoroutine(ShowSecondPartOfLuckyDialogue(luckyRacer, cashToGive)));
    }

    IEnumerator ShowSecondPartOfLuckyDialogue(Racer luckyRacer, int cashToGive)
    {
        // Waits one frame after the first dialog's callback before opening the next dialog.
        yield return null;
        DialogInput.Instance.OneTimeAvatar = CachedResources.LoadAvatar(Characters.VPofDiversity.Avatar);

        var txt = string.Format(luckyTexts2.RandomFrom(), luckyRacer.Name, cashToGive);
        // Cash is granted only when this dialog is dismissed; only a human recipient triggers a
        // profile refresh and a campaign-updated message.
        DialogInput.Instance.ShowInformationDialog(txt, (s) => {
            luckyRacer.GiveCash(cashToGive);
            if (luckyRacer.IsHuman) {
                StartCoroutine(RefreshRacerBox());
                Msg.Trigger("msg.on_campaign_updated");
            }
        });
    }

    IEnumerator HandleDeadRacers()
    {
        // Only racers who are dead but not yet announced are handled; with none, it goes straight
        // to the advance-button logic.
        var deadRacers = Campaign.Current.Racers.Where(r => r.IsDead && !r.IsAnnouncedDead).ToList();

        if (deadRacers.Count > 0)
        {
            Debug.LogWarningFormat("There are {0} dead racers, will try to resurrect", deadRacers.Count);
            yield return ResurrectDeadRacers(deadRacers);
        }
        else
        {
            yield return HandleAdvanceButton();
        }
    }

    IEnumerator ResurrectDeadRacers(System.Collections.Generic.List<Racer> dead)
    {
        bool playerWasResurrected = false;
        // Waits out the loading screen and any open dialog, then pauses briefly, so these dialogs
        // do not stack on others.
        while (LoadingScreen.Instance.IsVisible || DialogInput.Instance.IsVisible)
            yield return new WaitForSeconds(0.1f);

        yield return new WaitForSeconds(0.3f);
        foreach (var racer in dead)
        {
            string text;
            // Racers who can pay ResurrectionCost are revived; the rest are announced dead once
            // and stay dead.
            if (racer.CanAfford(racer.ResurrectionCost))
            {
                racer.TakeCash(racer.ResurrectionCost);
                racer.IsDead = false;

                if (racer.IsHuman)
                {
                    SteamStats.UnlockAchievement("ACH_RESURRECTION");

                    playerWasResurrected = true;
                    // Also clears the flag on Racer.Player when this entry has the player's Id.
                    if (racer.Id == Racer.Player.Id)
                        Racer.Player.IsDead = false;
                }

                text = $"Racer {racer.Name} was brought back to life by field medics for ${racer.ResurrectionCost}";
                // A human gets a blocking dialog unless DisableResurrectionMessage is set; AI
                // revivals and muted human ones go to the news feed instead.
                if (racer.IsHuman && !GameRuntime.GetBool(Const.DisableResurrectionMessage))
                {
                    DialogInput.Instance.ShowInformationDialog(text, null);
                }
                else
                {
                    Msg.Trigger("msg.on_show_news", racer.Avatar, text);
                }
            }
            else
            {
                if (!racer.IsAnnouncedDead)
                {
                    racer.IsAnnouncedDead = true;

                    text = $"Racer {racer.Name} didn't have enough cash to cover medical expenses. R.I.P.";
                    if (racer.IsHuman)
                    {
                        DialogInput.Instance.ShowInformationDialog(text, null);
                    }
                    else
                    {
                        Msg.Trigger("msg.on_show_news", racer.Avatar, text);
                    }

                    yield return null;
                }
            }

            // Each racer's dialog must close before the next racer is processed.
            while (DialogInput.Instance.IsVisible)
                yield return new WaitForSecondsRealtime(0.1f);
        }

        // Saves once after all racers, then sets up the advance button and refreshes the profile
        // box.
        Campaign.SaveState();

        yield return HandleAdvanceButton();

        yield return RefreshRacerBox();

        Msg.Trigger("msg.on_campaign_updated");

        if (playerWasResurrected)
            Msg.Trigger("msg.on_switch_menu", "Campaign Main Menu");
    }

    IEnumerator HandleAdvanceButton()
    {
        while (DialogInput.Instance.IsVisible)
            yield return new WaitForSecondsRealtime(0.1f);

        // True whenever exactly one racer is alive, whoever it is; as a side effect it opens the
        // congratulation dialog.
        var playerIsAlone = CheckPlayerIsAliveAlone();
        // The button shows when the week is finished, the player is dead, or a single racer is
        // left alive.
        var showAdvanceButton = (Campaign.Current.IsWeekFinished || Racer.Player.IsDead) || playerIsAlone;
        AdvanceButton.gameObject.SetActive(showAdvanceButton);

        if (showAdvanceButton)
        {
            if (!Progression.IsTutorialSeen(TutorialItemId.CAMPAIGN_ADVANCE))
            {
                StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CAMPAIGN_ADVANCE, 1, true));
            }
            else if (Campaign.Current.CurrentWeek > 1) // Mark it as seen
            {
                Progression.MarkTutorialAsSeen(TutorialItemId.CAMPAIGN_ADVANCE);
            }
        }

        if (showAdvanceButton)
        {
            // With the cursor hidden, OnSelect(null) is called so the selected look applies when
            // SelectIfNotSelected returns true.
            if (!Cursor.visible && GameInput.UINavigationCrutch.SelectIfNotSelected(AdvanceButton))
            {
                AdvanceButton.OnSelect(null);
            }
        }

        if (playerIsAlone)
        {
            // A lone survivor ends the season early, and this flag then picks the END SEASON label
            // below.
            Campaign.Current.IsSeasonFinished = true;
        }

        // Label priority: a dead player ends the campaign, then a finished season, then a finished
        // week 7, otherwise a normal week advance.
        if (Racer.Player.IsDead)
        {
            AdvanceButtonText.SetText("END CAMPAIGN");
            AdvanceButtonTooltip.Tooltip = "";
        }
        else if (Campaign.Current.IsSeasonFinished)
        {
            AdvanceButtonText.SetText("END SEASON");
            AdvanceButtonTooltip.Tooltip = "Advance to next Season";
        }
        else if (Campaign.Current.IsWeekFinished && Campaign.Current.CurrentWeek == 7)
        {
            AdvanceButtonText.SetText("END SEASON");
            AdvanceButtonTooltip.Tooltip = "Advance to next Season";
        }
        else
        {
            AdvanceButtonText.SetText("ADVANCE");
            AdvanceButtonTooltip.Tooltip = "Advance to next Week";
        }
    }

    IEnumerator RefreshRacerBox()
    {
        // Passes the one-shot full-reload flag and clears it, so a forced reload happens once; the
        // car view is set a frame later.
        this.RacerProfileBox.Load(Racer.Player, NeedsFullRacerReload);
        NeedsFullRacerReload = false;
        yield return null;
        SetPlayerCar(Racer.Player.CurrentCar, Racer.Player);

    }

    public IEnumerator RefreshRacers(bool force)
    {
        // Waits for any running racer-list refresh, including one started by ToggleViewSeason,
        // before starting its own.
        while (!canToggleSeason)
            yield return null;

        canToggleSeason = false;
        RacerList.Refresh(force, () => { canToggleSeason = true; });
    }

    IEnumerator RefreshStages()
    {
        // Does nothing when the stage list is not active in the hierarchy; otherwise it refreshes
        // a frame later.
        if (StageList.gameObject.activeInHierarchy)
        {
            yield return null;
            StageList.Refresh();
        }
    }

    /// <summary>
    /// Processes one alive racer per frame: assign a purchase strategy if missing, consider a new
    /// car, maybe an upgrade, then select its best owned car.
    /// </summary>
    IEnumerator RacersGoShopping()
    {
        foreach (var racer in Campaign.Current.AliveRacers)
        {
            if (racer.PurchaseStrategy == null)
                racer.PurchaseStrategy = Racer.AIPurchaseStrategy.Randomize;

            RacerAI.ConsiderPurchasingNewCar(racer, out bool considerAnyUpgrades);
            yield return null; // Next frame

            if (considerAnyUpgrades)
                RacerAI.ConsiderBuyingSomeUpgrade(racer);

            if (racer.OwnedCars.Count > 0)
                racer.SelectedCarId = racer.BestCar.Id;
        }

        // When every alive racer is broke, waits for open dialogs, then gives each alive racer
        // 20000 once the announcement is dismissed.
        if (AllPlayersAreBroke())
        {
            while (DialogInput.Instance.IsVisible)
                yield return new WaitForSecondsRealtime(0.1f);

            DialogInput.Instance.ShowInformationDialog(
                $"How did you {Characters.DirectorOfBR.RandomShortInsult(Campaign.Current.AliveRacers.Count)} manage to go {RandomText.RandomCurseAdjective()} broke all at once. Show must go on, SOFACT will give each of you losers $20000. Go buy something nice.",
                (t) =>
                    {
                        foreach (var racer in Campaign.Current.AliveRacers)
                        {
                            racer.GiveCash(20000);
                        }
                    }
            );
        }
    }

    bool CheckPlayerIsAliveAlone()
    {
        var count = Campaign.Current.AliveRacers.Count;
        if (count != 1)
        {
            return false;
        }

        // The racer named here is the single alive racer, not necessarily Racer.Player.
        var alone = Campaign.Current.AliveRacers.First();
        DialogInput.Instance.ShowInformationDialog(
            $"Wow, {alone.Name}, you eliminated everyone! We will have to end this season early. Congrats, you twisted {Characters.DirectorOfBR.RandomShortInsult(1)}, you have won!", null
        );
        return true;
    }

    /// <summary>
    /// Counts as broke when every alive racer lacks a car, or every alive racer cannot afford the
    /// current stage's dynamic entry fee from usable cash. With no current stage, noCashCount stays
    /// 0, so the result is false while racers are alive.
    /// </summary>
    bool AllPlayersAreBroke()
    {
        // If all have no cars
        if (Campaign.Current.RacersWithoutCars.Count == Campaign.Current.AliveRacers.Count)
        {
            return true;
        }

        int noCashCount = 0;
        var stage = Campaign.CurrentStage();
        if (stage != null)
        {
            foreach (var racer in Campaign.Current.AliveRacers)
            {
                int entryFee = stage.EntryFeeDynamic(racer.UsableCash, racer.IsAI);
                if (!racer.CanAfford(entryFee))
                {
                    noCashCount++;
                }
            }
        }

        return Campaign.Current.AliveRacers.Count == noCashCount;
    }

    /// <summary>
    /// Hash of the last car shown, with -1 meaning none yet; a matching hash skips reloading the
    /// view and the tutorial check.
    /// </summary>
    private int lastCarHash = -1;
    void SetPlayerCar(OwnedCar car, Racer r)
    {
        var hasCar = car != null;
        if (hasCar)
        {
            var hash = car.GetHashCode();
            if (hash == lastCarHash)
                return;

            lastCarHash = hash;

            // The first-stage tutorial is requested only in week 1, stage 1.
            if (Campaign.Current.CurrentWeek == 1 && Campaign.Current.CurrentStage == 1)
            {
                StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CAMPAIGN_FIRST_STAGE, 1, true));
            }
        }
        else
        {
            StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CAMPAIGN_FIRST_CAR, 1, true));
        }

        CarViewContainer.SetActive(hasCar);
        NoCarViewContainer.SetActive(!hasCar);

        if (hasCar)
        {
            // Time-attack mode shows the shared TimeTrial tuning instead of the car's own.
            if (RaceMode.IsTimeAttack)
            {
                CarStats.Load(car, CarTuning.TimeTrial);
                CarUpgrades.Load(CarTuning.TimeTrial, r);
            }
            else
            {
                CarStats.Load(car, car.Tuning);
                CarUpgrades.Load(car.Tuning, r);
            }

            CarNameText.SetText(car.Car.Model);
            CarPreviewImage.ExpectedPaintJob = car.PaintJob;
            CarPreviewImage.Load(car, car.PaintJob, gameObject);

            GarageButton.GetComponent<CampaignGarageButton>().CheckForUpgrade();

            // With controller navigation and no advance button, focus goes to the current stage.
            if (!AdvanceButton.gameObject.activeSelf && !Cursor.visible)
                StageList.SelectCurrentStage();
        }
        else if (!Cursor.visible)
        {
            GameInput.UINavigationCrutch.SelectIfNotSelected(NoCarViewContainer.GetComponentInChildren<MenuButton>().gameObject);
        }
    }

    /// <summary>
    /// Focus priority: the no-car panel's menu button, then a visible advance button, then the
    /// garage button when GarageUpgradable is set, otherwise the current stage button.
    /// </summary>
    public GameObject SelectGameObject()
    {
        if (NoCarViewContainer.gameObject.activeInHierarchy)
        {
            return NoCarViewContainer.GetComponentInChildren<MenuButton>().gameObject;
        }

        if (AdvanceButton.gameObject.activeSelf)
            return AdvanceButton.gameObject;

        if(GameRuntime.GetBool(Const.GarageUpgradable))
            return GarageButton.gameObject;

        return StageList.CurrentStageButton();
    }

    void OnBack()
    {
        // Back is ignored unless this dashboard is the current switchable menu; it first returns
        // from season view to tracks, otherwise it refocuses the current stage.
        if (SwitchableMenu.Current.gameObject != gameObject)
            return;

        if (!isShowingTracks)
        {
            ToggleViewSeason();
        }
        else
        {
            StageList.SelectCurrentStage();
        }
    }

    private void OnEnable()
    {
        Instance = this;

        SubscribeMenuEvents();
        Msg.Subscribe("msg.on_menu_back", OnBack);
    }

    private void OnDisable()
    {
        Instance = null;

        CancelInvoke();
        // Stops any dashboard coroutines still running, such as resurrection, shopping or
        // giveaway, when the menu is disabled.
        StopAllCoroutines();

        UnsubscribeMenuEvents();
        Msg.Unsubscribe("msg.on_menu_back", OnBack);
    }
}
