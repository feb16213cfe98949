/*
 * A Unity UI card shows one campaign stage: its image, stage number, fees, track facts and past
 * result on the front, and buttons to regenerate or save the track on the back. Load fills the
 * card from a CampaignStage and rebuilds the text rows, and Update keeps the fee rows in step with
 * the player's cash. Subscriptions made in OnEnable take generation messages, so a card shows an
 * overlay while its stage is generated and reloads when the stage appears. Pressing the race
 * button runs SelectTrack, which may ask for confirmation, and then DoStartRace, which charges
 * fees, prepares missions and switches scene or menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameInput;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CampaignTrackCard : ZoomableCard {

    /// <summary>
    /// Each half of a flip lasts this many seconds, so a full flip to the other side takes 0.4
    /// seconds.
    /// </summary>
    const float FlipSpeed = 0.2f;

    public GameObject FrontSide;
    public GameObject BackSide;

    public Button RegenerateButton;
    public Button SaveButton;

    /// <summary>
    /// These rows are kept so UpdateEntryFeeCost can rewrite their values in place. They are null
    /// when the card shows no such row.
    /// </summary>
    private CardTextLine entryFeeLine, retryFeeLine;

    public Button Btn;
    public Image TrackImage;
    public Image TrackImageBack;
    public TMP_Text TrackName;
    public Image CardCornerBG;
    public Sprite ActiveCardCornerBG;
    public Sprite InactiveCardCornerBG;
    public Sprite TrackImagePlaceholder;
    public Image SpecialStageIcon;
    public TMP_Text StageName;
    public TMP_Text StageNumber;
    public GameObject PositionContainer;
    public Image PlayerPosBG;
    public TMP_Text PlayerPosText;

    public CardTextLine CardTextPrefab;
    public RectTransform TextContainer;

    public Button FlipButton;
    public Button WalkOnFootButton;
    public Sprite[] PosSprites;
    public TMP_Text DebugText;


    public TMP_Text RaceButtonText;
    public Image RaceButtonBG;
    public Sprite ActiveButtonBG;
    public Sprite InactiveButtonBG;

    public GameObject GeneratingOverlay;
    public TMP_Text GeneratingOverlayText;
    public ConstantRotator GeneratingIconRotator;
    public GameObject CompletedOverlay;

    public GameObject RetryButton;
    public TMP_Text RetriesText;

    public GameObject CustomTrackCornerBG;
    public Image CustomTrackTypeImage;
    public Sprite CustomTrackWorkshopSprite;
    public Sprite CustomTrackSprite;

    /// <summary>
    /// Neighbouring cards, used only by EnsureProperNavigation to link left and right moves to
    /// their buttons.
    /// </summary>
    public CampaignTrackCard PreviousCard;
    public CampaignTrackCard NextCard;


    /// <summary>
    /// True while either runtime flag for generating a campaign track or a custom track is set.
    /// </summary>
    public bool IsGenerating => GameRuntime.GetBool(Const.GEN_TRACK) || GameRuntime.GetBool(Const.GEN_CUSTOM_TRACK);
    public CampaignStage Stage => stage;
    /// <summary>
    /// A stage may be retried only if it has been raced, has attempts left, and is either the stage
    /// just before the current one in an unfinished week or stage 5 once the week is finished. For
    /// example, with MaxRetries 2, attempts 1 to 3 pass the limit and a fourth attempt does not.
    /// </summary>
    private bool CanRetry {
        get {
            var c = Campaign.Current;
            var alreadyCompletedOnce = stage.Attempts > 0;
            var hasRetriesLeft = stage.Attempts <= c.MaxRetries;
            var isCurrentOrLastStage = (!c.IsWeekFinished) && (c.CurrentStage == stage.StageNumber + 1);
            var isPlayoff = c.IsWeekFinished && stage.StageNumber == 5;
            return alreadyCompletedOnce && hasRetriesLeft && (isCurrentOrLastStage || isPlayoff);
        }
    }

    // Remove all children from TextContainer that are of type CardTextLine
    private void Clear() {
        // The stored rows are about to be destroyed, so the references are dropped and the fee
        // refresh in Update does not write to them.
        entryFeeLine = retryFeeLine = null;
        var children = TextContainer.GetComponentsInChildren<CardTextLine>();
        foreach (CardTextLine child in children) {
            Destroy(child.gameObject);
        }
    }

    private void AddTextLine(string key, string val) {
        Instantiate(CardTextPrefab, TextContainer)
            .Load(key, val);
    }

    /// <summary>
    /// This overload returns the row so callers can keep it for later fee updates.
    /// </summary>
    private CardTextLine AddTextLine(string key, string valFormat, float val) {
        var line = Instantiate(CardTextPrefab, TextContainer);
        line.Load(key, valFormat, val);
        return line;
    }

    private void AddTextLine(string label) {
        Instantiate(CardTextPrefab, TextContainer)
            .Load(label);
    }

    /// <summary>
    /// Sets explicit pad navigation for the race button. Up goes to the flip button and down goes
    /// nowhere. Left falls back to Unity's automatic neighbour unless the previous card's button is
    /// interactable. Right is changed only when the next card's button is interactable. A card that
    /// is not interactable keeps its current navigation.
    /// </summary>
    private void EnsureProperNavigation(CampaignStage stage) {
        if (!Btn.interactable) {
            return;
        }
        var navigation = this.Btn.navigation;
        navigation.mode = Navigation.Mode.Explicit;
        navigation.selectOnUp = FlipButton;
        navigation.selectOnDown = null;
        navigation.selectOnLeft = this.Btn.FindSelectableOnLeft();
        if (this.PreviousCard != null && PreviousCard.Button.interactable) {
            navigation.selectOnLeft = PreviousCard.Button;
        }
        if (this.NextCard != null && NextCard.Button.interactable) {
            navigation.selectOnRight = NextCard.Button;
        }
        this.Btn.navigation = navigation;
    }


    /// <summary>
    /// Each call resets the card to its front face with the flip button hidden, even when the stage
    /// is null or is the same stage as before.
    /// </summary>
    public void Load(CampaignStage stage) {
        FlipButton.gameObject.SetActive(false);
        FrontSide.gameObject.SetActive(true);
        BackSide.gameObject.SetActive(false);

        if (stage == null || Campaign.Current == null) {
            return;
        }
        // Don't reload the same stage because it can break other unrelated things
        if (this.stage?.Index == stage.Index && this.stage?.Exists == stage.Exists) {
            return;
        }

        // Only a different stage, or a change in whether the same stage exists, gets past here.
        // That is how OnFinishedGenStage can reload a stage that has just been generated.
        Clear();

        this.stage = stage;

        if (stage.TrackName != null) {
            this.TrackName.SetText(stage.TrackName);
        }
        // The name stays hidden until the card is selected or Update shows a selection hint.
        this.TrackName.gameObject.SetActive(false);
        gameObject.name = $"CampaignTrackCard_{stage.WeekNumber}_{stage.StageNumber}";

        if (this.stage.StageNumber == 5) {
            this.StageName.SetText("SPECIAL");
            this.StageNumber.gameObject.SetActive(false);
            this.SpecialStageIcon.gameObject.SetActive(true);
        } else {
            this.StageName.SetText("STAGE");
            // Regular stages show a leading zero, so stage 3 reads "03". Stage 5 is treated as the
            // special stage.
            StageNumber.SetText("0{0}", stage.StageNumber);
            this.StageNumber.gameObject.SetActive(true);
            this.SpecialStageIcon.gameObject.SetActive(false);
        }


        // A missing stage shows only an overlay and returns before any fees, buttons or results
        // are set. Stage 1 shows the animated generating state, and later stages show "PENDING".
        if (!stage.Exists) {
            if (stage.StageNumber == 1) {
                SetGeneratingOverlay();
            } else {
                GeneratingOverlay.SetActive(true);
                GeneratingOverlayText.SetText("PENDING");
            }
            return;
        }
        else {
            // Unity cannot start coroutines on an inactive object, so the images load only while
            // the card is active. The placeholder shows until loading finishes.
            if (gameObject.activeSelf) {
                this.TrackImage.sprite = this.TrackImagePlaceholder;
                this.TrackImageBack.sprite = this.TrackImagePlaceholder;
                StartCoroutine(GraphicsResources.LoadExternalImage(this.TrackImage, Campaign.StageFile(stage, "jpg")));
                StartCoroutine(GraphicsResources.LoadExternalImage(this.TrackImageBack, Campaign.StageFile(stage, "jpg")));
            }
        }

        DebugText.gameObject.SetActive(false);

        CustomTrackCornerBG.SetActive(false);
        if (stage.IsCustom || stage.IsWorkshopItem) {
            CustomTrackCornerBG.SetActive(true);
            if (stage.IsWorkshopItem) {
                CustomTrackTypeImage.sprite = CustomTrackWorkshopSprite;
            } else if (stage.IsCustom) {
                CustomTrackTypeImage.sprite = CustomTrackSprite;
            }
        }


        var isNext = Campaign.Current.IsNext(stage);
        var alreadyCompletedOnce = stage.Attempts > 0;
        // A dead player cannot race. Otherwise the button is enabled for the next stage, or for a
        // completed stage that still allows a retry.
        Btn.interactable = !Racer.Player.IsDead && (isNext || CanRetry);

        RaceButtonText.transform.parent.gameObject.SetActive(isNext);

        RetryButton.SetActive(false);
        if (alreadyCompletedOnce) {
            // Show the penalty fee for retrying a completed stage
            if (CanRetry) {
                // A completed stage shows the retry fee only while retrying is possible. Its row
                // is kept so Update can refresh it.
                retryFeeLine = AddTextLine("Retry Fee", "${0}", stage.RetryFee(Racer.Player.UsableCash, false));
            }

            if (stage.IsBattle) {
                AddTextLine("Mode", "Battle");
                AddTextLine("Time Limit", stage.TimeLimitHuman);
            }
            else {
                if (stage.IsClosed)
                    AddTextLine("Laps", stage.Laps.ToString());
                // TMP's SetText reads the digit after the colon as the number of decimal places,
                // so a 3200 m track shows as 3.2km.
                AddTextLine("Distance", "{0:1}km", stage.Distance / 1000f);

                if (stage.HasWeapons)
                    AddTextLine("Weapons", "YES");

            }
            // Show race results
            var result = Racer.Player.GetResult(stage);
            PositionContainer.SetActive(true);
            this.PlayerPosText.SetText(TextUtils.Position(result.Position));
            // Places 1 to 3 index PosSprites directly by position and get a medal colour. Places 4
            // and below keep the existing background.
            if (result.Position < 4) {
                this.PlayerPosBG.sprite = this.PosSprites[result.Position];
                if (result.Position == 1) {
                    this.PlayerPosBG.color = GraphicsResources.Instance.Gold;
                } else if (result.Position == 2) {
                    this.PlayerPosBG.color = GraphicsResources.Instance.Silver;
                } else if (result.Position == 3) {
                    this.PlayerPosBG.color = GraphicsResources.Instance.Bronze;
                }
            }

            // Battle stages and results with almost no recorded time show no time row.
            if (!stage.IsBattle && result.TotalTime > 0.1f) {
                AddTextLine("Time", "{0:2}s", result.TotalTime);
            }
            CompletedOverlay.SetActive(true);
        }
        else {
            // Show the entry fee
            entryFeeLine = AddTextLine("Entry Fee", "${0}", stage.EntryFeeDynamic(Racer.Player.UsableCash, false));

            if (stage.IsBattle) {
                AddTextLine("Mode", "Battle");
                AddTextLine("Time Limit", stage.TimeLimitHuman);
            }
            else {
                if (stage.IsClosed)
                    AddTextLine("Laps", stage.Laps.ToString());
                AddTextLine("Distance", string.Format("{0:0.0}km", stage.Distance / 1000f));
            }
            if (stage.HasMission) {
                AddTextLine("Mission", "???");
            }
            if (stage.HasWeapons) {
                AddTextLine("Weapons", "YES");
            }

            PositionContainer.SetActive(false);
            CompletedOverlay.SetActive(false);
        }

        // Only the next stage and stages raced at least once get the active corner.
        if (!isNext && !alreadyCompletedOnce) {
            CardCornerBG.sprite = InactiveCardCornerBG;
        }
        else {
            CardCornerBG.sprite = ActiveCardCornerBG;
        }


        // While a track is still being generated, the race button stays disabled even if the
        // checks above enabled it.
        if (GameRuntime.GetBool(Const.GEN_TRACK, false)) {
            Btn.interactable = false;
        }
        GeneratingOverlay.SetActive(false);

    }


    /// <summary>
    /// Static, so only one card across all instances counts as selected, and selecting a card
    /// deselects the previous one.
    /// </summary>
    private static CampaignTrackCard CurrentlySelectedCard = null;
    private CampaignStage stage;

    /// <summary>
    /// Selecting a card shows its name and flip button, and the retry button when a retry is
    /// allowed. With MaxRetries 2 and 1 attempt, it shows "2 left".
    /// </summary>
    protected override void OnCardSelected() {
        if (CurrentlySelectedCard != null) {
            CurrentlySelectedCard.Deselect();
        }
        CurrentlySelectedCard = this;
        TrackName.gameObject.SetActive(true);
        FlipButton.gameObject.SetActive(true);

        if (CanRetry) {
            RetryButton.SetActive(CanRetry);
            var campaignMaxRetries = Campaign.Current.MaxRetries;
            this.RetriesText.SetText("RETRY <size=70%>{0} left", campaignMaxRetries + 1 - stage.Attempts);            
        }

        EnsureProperNavigation(stage);
    }

    protected override void OnCardDeselected() {
        // Decide whether to hide flip button a little later; otherwise clicking them doesn't work correctly
        Invoke("HideFlipButton", 0.1f);
        CurrentlySelectedCard = null;
        TrackName.gameObject.SetActive(false);
        RaceButtonBG.sprite = InactiveButtonBG;
        RetryButton.SetActive(false);
    }


    /// <summary>
    /// The flip button stays visible while focus is on the flip, regenerate, save or walk button.
    /// Any other focus hides it and turns a card showing its back to the front.
    /// </summary>
    private void HideFlipButton() {
        GameObject selected = UINavigationCrutch.CurrentlySelected;

        bool overEnablingButton = selected == FlipButton.gameObject;
        bool overRegenerateButton = selected == RegenerateButton.gameObject;
        bool overSaveButton = selected == SaveButton.gameObject;
        bool overWalkOnFootButton = selected == WalkOnFootButton.gameObject;
        if (!overEnablingButton && !overRegenerateButton && !overSaveButton && !overWalkOnFootButton) {
            FlipButton.gameObject.SetActive(false);

            if (BackSide.gameObject.activeSelf) {
                // If we're flipped backwards, flip back
                OnFlip();
            }
        }
    }

    private void Start() {
        this.FlipButton.onClick.AddListener(this.OnFlip);
        this.RegenerateButton.onClick.AddListener(this.OnRegenerate);
        this.SaveButton.onClick.AddListener(this.OnSave);
        this.WalkOnFootButton.onClick.AddListener(this.WalkOnFoot);
        this.Btn.onClick.AddListener(this.SelectTrack);
        // Listeners are added here, and InitZoomableCard from the base class is called once the
        // card starts.
        this.InitZoomableCard();
    }

    /// <summary>
    /// Regeneration is refused once a stage has any attempts. Otherwise the count goes up and the
    /// stage's track and image files are deleted before the menu switch.
    /// </summary>
    void OnRegenerate() {
        if (this.stage.Attempts > 0) {
            DialogInput.Instance.ShowInformationDialog("You cannot regenerate a stage that is already completed!", null);
            DialogInput.Instance.Shake();
            return;
        }
        this.stage.RegenerationCount++;
        Debug.LogFormat("Stage regenerated {0} times", stage.RegenerationCount);

        File.Delete(Campaign.StageFile(stage, "track"));
        File.Delete(Campaign.StageFile(stage, "jpg"));

        // Scene restart to actually regenerate
        Msg.Trigger("msg.on_switch_menu", "Campaign Main Menu");

    }

    // Save campaign track to track folder
    void OnSave() {
        var trackName = stage.TrackName;
        string trackDir = CachedResources.CustomTrackSavePath(trackName);
        // An existing folder with this track name needs confirmation before the save. Any dialog
        // result then runs the save.
        if (Directory.Exists(trackDir)) {
            DialogInput.Instance.ShowConfirmationDialog(
                $"Track \"{trackName}\" already exists in your collection. Do you want to replace it?",
                (_) => this.OnDoSave(trackName, trackDir));
            DialogInput.Instance.Shake();
            return;
        }
        this.OnDoSave(trackName, trackDir);
    }
    void OnDoSave(string trackName, string trackDir) {
        CachedResources.EnsureTrackDir(trackName);

        var track = Campaign.StageFile(stage, "track");
        var trackJpg = Campaign.StageFile(stage, "jpg");
        // The stage's track and image files are copied into the custom track folder, passing true
        // to the copy, and the track is then loaded uncached and registered with its image.
        FileUtils.CopyFile(track, CachedResources.CustomTrackSavePath(trackName, "track"), true);
        FileUtils.CopyFile(trackJpg, CachedResources.CustomTrackSavePath(trackName, "jpg"), true);

        // Need to manually set track's BS, otherwise it will be empty in custom track
        var data = new TrackData();
        CachedResources.LoadTrackDataUncached(trackName, true, data);
        CachedResources.AddCustomTrack(trackName, data);
        CachedResources.AddCustomTrackImage(trackName);

        StartCoroutine(ShowFileSaved());
    }

    /// <summary>
    /// Waits in real time until no dialog is open, for example the replace confirmation, so the
    /// saved notice is not hidden by it or lost.
    /// </summary>
    private IEnumerator ShowFileSaved() {
        while (DialogInput.Instance.IsVisible) {
            yield return new WaitForSecondsRealtime(0.1f);
        }
        DialogInput.Instance.ShowInformationDialog(
            $"Track \"{this.stage.TrackName}\" was added to your collection!",
            null);
    }

    void OnFlip() {
        // Flips are ignored while a flip is running or a track is being generated or loaded, so
        // tweens never overlap.
        if (this.isFlipping || GenerateTrack.IsGeneratingOrLoading) {
            return;
        }
        // The current X scale is captured so the card returns to it, which may differ from 1,
        // after shrinking to zero.
        var origScale = transform.localScale.x;
        this.isFlipping = true;
        LeanTween.scaleX(this.gameObject, 0, FlipSpeed).setEaseInOutCubic().setOnComplete(() => {
            var isFront = FrontSide.gameObject.activeSelf;
            FrontSide.SetActive(!isFront);
            BackSide.SetActive(isFront);
            // The race button works only on the front face, and only when the stage may be started.
            this.Btn.interactable = FrontSide.gameObject.activeSelf && !Racer.Player.IsDead
                && (Campaign.Current.IsNext(stage) || CanRetry) && !GameRuntime.GetBool(Const.GEN_TRACK, false);

            LeanTween.scaleX(this.gameObject, origScale, FlipSpeed).setEaseInOutCubic().setOnComplete(() => {
                this.isFlipping = false;
                // Select regenerate button over flip after flipping if it is not selected
                if (!Cursor.visible) {
                    UINavigationCrutch.SelectIfNotSelected(RegenerateButton);
                }
            });
        });
    }

    /// <summary>
    /// Starts at -1 so the first check in Update almost surely differs from the player's cash and
    /// refreshes the fee rows.
    /// </summary>
    int lastPlayerCash = -1;
    /// <summary>
    /// Fee rows are rewritten in place, without rebuilding the card, whenever the player's usable
    /// cash changes.
    /// </summary>
    void UpdateEntryFeeCost() {
        if (entryFeeLine != null) {
            entryFeeLine.Load("Entry Fee", "${0}", stage.EntryFeeDynamic(Racer.Player.UsableCash, false));
        }
        if (retryFeeLine != null) {
            retryFeeLine.Load("Retry Fee", "${0}", stage.RetryFee(Racer.Player.UsableCash, false));
        }
    }

    private void Update() {
        
        // The base card's update runs every frame. The checks below run only on every tenth frame.
        this.ParentUpdate();
        
        if (Time.frameCount % 10 != 0)
            return;

        if (this.stage == null)
            return;

        if (Racer.Player != null && lastPlayerCash != Racer.Player.UsableCash) {
            UpdateEntryFeeCost();
            lastPlayerCash = Racer.Player.UsableCash;
        }

        // When the next stage is not selected and input is not by mouse, the name area shows a
        // hint naming the button to press.
        if (Campaign.Current.IsNext(stage) && !isInSelectedState && !Cursor.visible && this.Btn.interactable) {
            this.TrackName.gameObject.SetActive(true);
            this.TrackName.SetText($"Press {UINavigationCrutch.BackButtonName} to select");
        }

        if (isInSelectedState || this.KeepSelected)
            this.TrackName.SetText(this.stage.TrackName);
    }

    /// <summary>
    /// Any stage starting to generate disables this card's button. Only the card for that week and
    /// stage shows the generating overlay.
    /// </summary>
    void OnGenStage(int w, int s) {
        if (this.stage != null) {
            this.Btn.interactable = false;
            if (w == this.stage.WeekNumber && s == this.stage.StageNumber) {
                SetGeneratingOverlay();
            }
        }
    }

    private void SetGeneratingOverlay() {
        GeneratingOverlay.SetActive(true);
        this.GeneratingOverlayText.SetText("GENERATING...");
        this.GeneratingIconRotator.enabled = true;
    }

    /// <summary>
    /// The stage is fetched again from the campaign, and its Exists value is now different, so Load
    /// rebuilds the card instead of returning early.
    /// </summary>
    void OnFinishedGenStage(int w, int s) {
        if (this.stage != null && w == stage.WeekNumber && s == stage.StageNumber) {
            GeneratingOverlay.SetActive(false);
            if (Campaign.Current == null) {
                Debug.LogError("Gen stage finished, but campaign current is null!");
                return;
            }
            var stage = Campaign.Current.GetStage(w, s);
            Load(stage);
        }
    }

    /// <summary>
    /// When all generation ends, the button state is recomputed as in Load. The first stage of week
    /// one shows its tutorial once, if the player has a car and has not seen it yet.
    /// </summary>
    void OnFinishedGen() {
        if (this.stage != null) {
            var isNext = Campaign.Current.IsNext(stage);
            Btn.interactable = !Racer.Player.IsDead && (isNext || CanRetry);
            if (Campaign.CurrentStage().Index == this.stage.Index && this.stage.WeekNumber == 1 && this.stage.StageNumber == 1 && Racer.Player.CurrentCar != null && !Progression.IsTutorialSeen(TutorialItemId.CAMPAIGN_FIRST_STAGE)) {
                StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CAMPAIGN_FIRST_STAGE, 1.0f, true));
            }
        }
    }


    void WalkOnFoot() {
        GameRuntime.SetParam(Const.SELECTED_TRACK_WALK_ON_FOOT, true);
        SelectTrack();
    }

    void SelectTrack() {
        // Clicks are ignored while generation runs and the button is disabled, and once the season
        // is finished.
        if (IsGenerating && !Btn.interactable) {
            return;
        }
        if (Campaign.Current.IsSeasonFinished) {
            return;
        }
        // AI racers without a car buy one first. The list is then read again so it holds only the
        // racers still without a car.
        foreach (var r in Campaign.Current.RacersWithoutCars) {
            if (!r.IsHuman) {
                RacerAI.BuyFirstCar(r);
            }
        }
        var _racersWithoutCars = Campaign.Current.RacersWithoutCars;
        if (_racersWithoutCars.Count > 0) {
            // If the player is the only racer without a car, the confirmation always appears. The
            // no-confirm flag skips only the other prompts.
            if (_racersWithoutCars.Count == 1 && _racersWithoutCars.Contains(Racer.Player)) {
                DialogInput.Instance.ShowConfirmationDialog(
                    $"Hold your horses, {Racer.Player.Name}, you don't have a car! Are you sure you want to enter the race as a Pedestrian?",
                    DoStartRace);
                DialogInput.Instance.Shake();
                return;
            }
            else {
                if (GameRuntime.GetBool(Const.NO_CONFIRM_DIALOGS)) {
                    DoStartRace(null);
                    return;
                }
                DialogInput.Instance.ShowConfirmationDialog(
                    $"Some Racers don't have a car! ({string.Join(", ", Campaign.Current.RacersWithoutCars.Select(r => r.Name))}). They will enter the race as Pedestrians. Is this ok?", 
                    DoStartRace);
                DialogInput.Instance.Shake();
                return;
            }
        }
        else {
            var withoutCashRacers = new List<Racer>();
            var withCashRacers = new List<Racer>();
            foreach (var r in Campaign.Current.AliveRacers) {
                // Each alive racer is checked against the fee that applies to them. Anyone who
                // cannot pay races as a pedestrian after confirmation.
                if (r.CanAfford(stage.CurrentFeeFor(r))) {
                    withCashRacers.Add(r);
                } else {
                    withoutCashRacers.Add(r);
                }
            }
            if (withoutCashRacers.Count > 0) {
                if (GameRuntime.GetBool(Const.NO_CONFIRM_DIALOGS)) {
                    DoStartRace(null);
                    return;
                }
                DialogInput.Instance.ShowConfirmationDialog($"Some racers cannot afford stage fee. They will enter race as pedestrians: {string.Join(", ", withoutCashRacers.Select(r => r.Name))}",
                    DoStartRace);
                DialogInput.Instance.Shake();
                return;
            }
            else {
                // Retrying a raced stage asks for confirmation. The special stage 5 uses a
                // different message.
                if (stage.Attempts > 0) {
                    if (GameRuntime.GetBool(Const.NO_CONFIRM_DIALOGS)) {
                        DoStartRace(null);
                        return;
                    }
                    if (stage.StageNumber == 5) {
                        DialogInput.Instance.ShowConfirmationDialog(
                            $"Are you sure you want to retry this stage? You can advance the campaign!",
                            DoStartRace);
                    } else {
                        DialogInput.Instance.ShowConfirmationDialog(
                            $"Are you sure you want to retry this stage?",
                            DoStartRace);
                    }
                    DialogInput.Instance.Shake();
                    return;
                } else {
                    DoStartRace(null);
                }
            }
        }
    }

    /// <summary>
    /// The dialog result is not read. Reaching this method means the race goes ahead.
    /// </summary>
    private void DoStartRace(string dialogResult) {
        Progression.MarkTutorialAsSeen(TutorialItemId.CAMPAIGN_FIRST_STAGE);
        // Two cases where player can't race:
        // 1. player doesn't have a current car at all
        // 2. player doesn't have enough cash for the stage fee
        // In both cases, player enters as though without purchasing a car for this race
        // This prevents player waiting and accumulating cash to complete the stage necessarily

        foreach (var r in Campaign.Current.AliveRacers) {
            var fee = stage.CurrentFeeFor(r);
            // Each alive racer's result for this stage is cleared before the race, so a retry
            // replaces the earlier result.
            r.ClearStageResult(stage.WeekNumber, stage.StageNumber);
            if (r.CurrentCar == null) {
                Debug.LogFormat("Racer {0} has no current car, will enter as a pedestrian!", r.Name);
                r.IsPedestrianForNextRace = true;

            } else if (r.CanAfford(fee)) {
                // Take the fee BEFORE generating a new random race to ensure it is charged every time
                r.TakeCash(fee);

            } else {
                r.IsPedestrianForNextRace = true;
            }
        }
        // The race setup is stored and the campaign saved after fees are charged, so the charged
        // cash is written before the scene changes.
        GameRuntime.SetParam(Const.SELECTED_TRACK, true);
        ConfigurationState.RaceModeType = stage.Mode;
        ConfigurationState.DemoMode = 0;
        CampaignStage.Current = stage;
        Campaign.SaveState();
        var skipCutscene = GameRuntime.GetBool(Const.NO_MISSION_CUTSCENE, false);
        var forceMissionType = GameRuntime.GetBool(Const.FORCE_MISSION, false);

        // Player has mission, or cheat toggle is on:
        if ((stage.HasMission && stage.Attempts == 0) || skipCutscene) {
            Mission last = null;
            foreach (var r in Campaign.Current.AliveHumanRacers) {
                if (skipCutscene && !forceMissionType) {
                    // With the skip flag set and mission forcing off, every human racer is given
                    // the mission type read from the runtime int parameter, which defaults to 0.
                    var withoutMission = (Mission.Type)GameRuntime.GetInt(Const.FORCE_MISSION_TYPE, 0);
                    GenerateMission.Force(stage, r, withoutMission);
                }
                else {
                    if (r.IsPedestrianForNextRace)
                        continue;
                    // Players 1 and 2 take their missions from the campaign plan, indexed by stage
                    // index. Other humans get a generated mission that takes the previous one as
                    // input.
                    if (r.PlayerNumber == 1) {
                        GenerateMission.Force(stage, r, Campaign.Current.Plan.StageMissions[stage.Index]);
                    } else if (r.PlayerNumber == 2) {
                        GenerateMission.Force(stage, r, Campaign.Current.Plan.StageMissionsP2[stage.Index]);
                    } else {
                        GenerateMission.ForStage(stage, r, last);
                    }
                    last = r.Mission;
                }
            }
            // Sample up to three AI to have cutscenes
            int numAI = 3;
            // Each AI has about a 70% chance to get a mission, since values above 0.7 are skipped,
            // and the loop stops after three AIs have one.
            foreach(var r in Campaign.Current.AliveRacers.Where(r => r.IsAI)) {
                var seed = UnityEngine.Random.value;
                if (seed > 0.7f) {
                    continue;
                }
                GenerateMission.ForStageAI(stage, GenerateMission.RandomizedRealAIMission, r);
                numAI--;
                if (numAI == 0) {
                    break;
                }
            }            
            Msg.Trigger("msg.on_switch_menu", "Cutscene Menu");
            return;
        }

        //no missions generated and no cutscenes
        Msg.Trigger("msg.on_switch_scene", "QuickRace");
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps hidden cards from reacting to
    /// generation messages. On enable, an already loaded card catches up with generation that
    /// finished while it was inactive.
    /// </summary>
    private void OnEnable() {
        Msg.Subscribe("msg.on_generate_stage", OnGenStage);
        Msg.Subscribe("msg.on_campaign_stage_generated", OnFinishedGenStage);
        Msg.Subscribe("msg.on_campaign_gen_end", OnFinishedGen);
        if (this.stage != null) {
            if (Campaign.StageExists(this.stage.WeekNumber, this.stage.StageNumber))
                OnFinishedGenStage(this.stage.WeekNumber, stage.StageNumber);
            if (GameRuntime.GetBool(Const.GEN_TRACK, false))
                Btn.interactable = false;
            else
                OnFinishedGen();
        }
    }

    private void OnDisable() {
        Msg.Unsubscribe("msg.on_generate_stage", OnGenStage);
        Msg.Unsubscribe("msg.on_campaign_stage_generated", OnFinishedGenStage);
        Msg.Unsubscribe("msg.on_campaign_gen_end", OnFinishedGen);
    }
}
