/*
 * A garage car card, checked against the racer's owned cars and cash in the campaign, or against
 * the best racer level reached in quick race. Load fills the card, and LoadRacer writes the
 * racer's paint job and tuning into the Car object, or blank tuning and a random paint job, for
 * the preview and paint menu. Selecting a card broadcasts "msg.on_car_card_selected"; every
 * enabled card listens and stays selected only if it sent it. SetTexts decides whether the buy
 * button selects, buys or is locked, and OnCarSelect follows the same rules.
 */
using SelteNia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CampaignCarCard : ZoomableCard {
    public Button BuyButton;
    public Button PaintButton;
    public GameObject RequireLevelLabel;
    public TMP_Text RequireLevelText;

    public CarPaintMenu CarPaintMenu;

    public TMP_Text CarTitleText;
    public TMP_Text CarPriceText;
    public TMP_Text CarSelectButtonText;
    public Image CarSelectButtonImage;
    public Image CarSelectButtonBackground;
    public Sprite BuyCarIcon;
    public Sprite LockedCarIcon;
    public Sprite ChangeCarIcon;
    public Sprite SteamIcon;
    public Sprite CustomIcon;
    public Sprite LockedButtonSprite;
    public Sprite BuyButtonSprite;
    public Image CustomImage;
    public CarPreviewImage CarPreviewImage;
    public TMP_Text NumberLabel;
    public CanvasGroup[] ButtonCanvas;
    /// <summary>
    /// Most recently selected card, shared by all cards.
    /// </summary>
    public static CampaignCarCard Selected;
    public bool IsForQuickRace;

    /// <summary>
    /// Set by SetTexts in the campaign; OnCarSelect reads it to choose between selecting and
    /// buying.
    /// </summary>
    private bool isOwned;
    private bool isLoaded;
    private Racer racer;
    public CarSO Car;

    /// <summary>
    /// Serialized copies of the car's tuning and paint job, refreshed in Reload.
    /// </summary>
    [SerializeField] private CarTuning Tuning;
    [SerializeField] private CarPaintJob PaintJob;

    void Start() {
        AddOnClickListener(OnCardClicked);
        BuyButton.onClick.AddListener(OnCarSelect);
        PaintButton.onClick.AddListener(PaintButtonClicked);
        InitZoomableCard();
    }

    /// <summary>
    /// Only the buy button gets explicit navigation: up to paint, down to exit, left and right to
    /// neighbouring cards. At either end of the row it falls back to Unity's automatic neighbour.
    /// </summary>
    public void SetNavigation(CampaignCarCard prevCard, CampaignCarCard nextCard, Selectable exitButton) {
        Navigation navigation = new Navigation() {
            mode = Navigation.Mode.Explicit,
            selectOnUp = PaintButton,
            selectOnDown = exitButton,
            selectOnLeft = prevCard != null ? prevCard.Button : BuyButton.FindSelectableOnLeft(),
            selectOnRight = nextCard != null ? nextCard.Button : BuyButton.FindSelectableOnRight(),
        };

        BuyButton.navigation = navigation;
    }

    public void Load(CarSO so, Racer r, int num) {
        name = "CampaignCarCard_" + so.Model + "_" + so.Id;
        racer = r;

        // A workshop car gets the Steam icon and a custom car the custom icon; a stock car hides
        // the icon.
        if (so.WorkshopId > 0)
            CustomImage.sprite = SteamIcon;
        else if (CachedResources.IsCarCustom(so.Model))
            CustomImage.sprite = CustomIcon;
        else
            CustomImage.gameObject.SetActive(false);

        this.Car = so;
        CarTitleText.SetText(Car.Model);
        NumberLabel.SetText(num.ToString());
        // The tooltip component is added only if missing, so later Loads reuse it.
        WithTooltip toolTipTrigger = BuyButton.GetComponent<WithTooltip>();

        if (toolTipTrigger == null) {
            toolTipTrigger = BuyButton.gameObject.AddComponent<WithTooltip>();
        }
        toolTipTrigger.Tooltip = Car.Description;
        LoadRacer(r);
        // isLoaded must be set before Reload, which re-reads the racer and copies paint and tuning
        // only when it is true.
        isLoaded = true;
        Reload(r);
    }

    private void LoadRacer(Racer r) {
        racer = r;
        SetTexts(r);

        if (IsForQuickRace) {
            // The racer's paint and tuning apply only when their quick race car is this car. The
            // null-conditional chain sends a missing car to blank tuning and random paint.
            if (r.QuickRaceCar?.Car?.Id == Car.Id) {
                Car.PaintJob = r.QuickRaceCar.PaintJob;
                Car.Tuning = r.QuickRaceCar.Tuning;
            } else {
                Car.Tuning = SelteNia.CarTuning.Blank;
                Car.PaintJob = SelteNia.CarPaintJob.Random();
            }
        }
        else {
            // A null racer or an unowned car gets blank tuning and a fresh CarPaintJob.Random() on
            // each load.
            if (r != null && r.Owns(Car)) {
                var ownedCar = r.Owned(Car);
                Car.PaintJob = ownedCar.PaintJob;
                Car.Tuning = ownedCar.Tuning;
            } else {
                Car.Tuning = SelteNia.CarTuning.Blank;
                Car.PaintJob = SelteNia.CarPaintJob.Random();
            }
        }
    }

    public void Reload(Racer r) {
        if (isLoaded) {
            // The racer is re-read only when its Id differs from the one shown; the
            // null-conditional comparison treats two null racers as equal.
            if (racer?.Id != r?.Id)
                LoadRacer(r);

            PaintJob = Car.PaintJob;
            Tuning = Car.Tuning;
        }
        // The preview reloads on every call, even before Load has run.
        CarPreviewImage.ExpectedPaintJob = Car.PaintJob;
        CarPreviewImage.Load(Car, Car.PaintJob, gameObject);
    }

    /// <summary>
    /// Quick race ignores the racer entirely. In the campaign, a null racer leaves the labels
    /// untouched.
    /// </summary>
    void SetTexts(Racer racer) {
        if (IsForQuickRace) {
            if (Car.IsCarUnlockedOutsideCampaign(Progression.State.MaxRacerLevel)) {
                CarPriceText.SetText("AVAILABLE");
                CarSelectButtonImage.sprite = ChangeCarIcon;
                CarSelectButtonText.SetText("SELECT");
                RequireLevelLabel.SetActive(false);
            }
            else {
                CarSelectButtonImage.sprite = LockedCarIcon;
                // Shows the levels still needed with an offset of 3: required level 10 and max
                // racer level 4 give 10-3-4 = 3.
                CarPriceText.SetText("{0} LVL TO GO", Car.RequiredLevel - 3 - Progression.State.MaxRacerLevel);
                CarSelectButtonText.SetText("LOCKED");
                BuyButton.interactable = false;
                PaintButton.gameObject.SetActive(false);
                RequireLevelLabel.SetActive(true);
                RequireLevelText.SetText(Car.RequiredLevel.ToString());
            }

            return;
        }

        if (racer == null)
            return;
        isOwned = racer.Owns(Car);
        if (isOwned) {
            CarPriceText.SetText("OWNED");
            CarSelectButtonText.SetText("SELECT");
            CarSelectButtonImage.sprite = ChangeCarIcon;
            CarSelectButtonBackground.sprite = BuyButtonSprite;
            BuyButton.interactable = true;
            PaintButton.gameObject.SetActive(true);
            RequireLevelLabel.SetActive(false);
        }
        else {
            // An unowned car becomes buyable once the racer's level reaches the required level.
            // The price shows either way.
            if (racer.Level >= Car.RequiredLevel) {
                CarSelectButtonImage.sprite = BuyCarIcon;
                CarSelectButtonText.SetText("BUY");
                CarSelectButtonBackground.sprite = BuyButtonSprite;
                CarPriceText.SetText("${0}", Car.Price);
                BuyButton.interactable = true;
                PaintButton.gameObject.SetActive(true);
                RequireLevelLabel.SetActive(false);
            }
            else {
                CarSelectButtonImage.sprite = LockedCarIcon;
                CarPriceText.SetText("${0}", Car.Price);
                CarSelectButtonText.SetText("LOCKED");
                CarSelectButtonBackground.sprite = LockedButtonSprite;
                BuyButton.interactable = false;
                PaintButton.gameObject.SetActive(false);
                RequireLevelLabel.SetActive(true);
                RequireLevelText.SetText(Car.RequiredLevel.ToString());
            }
        }

        // In hardcore, a wrecked car overrides everything above: it is labelled lost, the paint
        // button shows but is disabled, and buying is disabled.
        if (Campaign.Current.IsHardcore && racer.WreckedCarIds.Contains(Car.Id)) {
            CarSelectButtonImage.sprite = LockedCarIcon;
            CarSelectButtonText.SetText("LOST");
            CarPriceText.SetText("OWNED");
            PaintButton.gameObject.SetActive(true);
            PaintButton.interactable = false;
            RequireLevelLabel.SetActive(false);
            BuyButton.interactable = false;
        }

        CarSelectButtonImage.SetNativeSize();
    }

    /// <summary>
    /// Handler for "msg.on_campaign_updated". It refreshes labels only, and only once the card is
    /// loaded with a racer.
    /// </summary>
    void Reload() {
        if (!isLoaded || racer == null)
            return;
        SetTexts(racer);
    }

    public void ForceSelect() {
        OnCardClicked();
    }

    public void ForceDeselect() {
        OnCardDeselected();
    }

    /// <summary>
    /// The card claims Selected and, after a short Invoke delay, focuses the buy button. It then
    /// broadcasts so the other cards deselect.
    /// </summary>
    void OnCardClicked() {
        EnableButtons(true);
        Selected = this;
        Invoke("SelectBuyButtonIfPossible", 0.02f);
        Msg.Trigger("msg.on_car_card_selected", gameObject);
    }

    private void SelectBuyButtonIfPossible() {
        // Focus moves only when the cursor is hidden and the button is interactable, so keyboard
        // or gamepad navigation lands on it.
        if (!Cursor.visible && BuyButton.interactable) {
            GameInput.UINavigationCrutch.SelectIfNotSelected(BuyButton, false);
        }
    }

    void PaintButtonClicked() {
        CarPaintMenu.Load(this, racer);
    }

    /// <summary>
    /// Disabled buttons fade to alpha 0.1 and stop taking clicks and raycasts.
    /// </summary>
    void EnableButtons(bool en) {

        for (int i = 0; i < ButtonCanvas.Length; i++) {
            if (ButtonCanvas[i] == null) {
                Debug.LogError("Null button in some shiet", gameObject);
            }
            ButtonCanvas[i].interactable = en;
            ButtonCanvas[i].blocksRaycasts = en;
            if (en) {
                ButtonCanvas[i].alpha = 1f;
            } else {
                ButtonCanvas[i].alpha = 0.1f;
            }
        }
    }

    /// <summary>
    /// In quick race, a locked car leaves the racer's car unchanged but still goes back. In the
    /// campaign, an owned car becomes the selected one. Otherwise the car is bought if affordable,
    /// re-read so the card shows it as owned, and the garage tutorial marked seen; if not
    /// affordable, a dialog appears.
    /// </summary>
    void OnCarSelect() {
        if (IsForQuickRace) {
            if (Car.IsCarUnlockedOutsideCampaign(Progression.State.MaxRacerLevel)) {
                Racer.Selected.QuickRaceCar = new SelteNia.OwnedCar(this.Car);
            }

            Msg.Trigger("msg.on_menu_back");
        }
        else {
            if (isOwned) {
                racer.SelectedCarId = Car.Id;
                Msg.Trigger("msg.on_menu_back");
            }
            else {
                if (racer.CanAfford(Car.Price)) {
                    racer.Buy(Car);
                    LoadRacer(racer);
                    Msg.Trigger("msg.on_menu_back");
                    Progression.MarkTutorialAsSeen(TutorialItemId.CAMPAIGN_GARAGE);
                }
                else {
                    DialogInput.Instance.ShowInformationDialog("You do not have enough cash!", _ => { });
                    DialogInput.Instance.Shake();
                }
            }
        }
    }

    private void OnSomeCardSelected(GameObject cardGo) {
        SetSelected(cardGo == this.gameObject);
    }

    /// <summary>
    /// With the cursor hidden, reaching the card by navigation acts as a click, unless it is
    /// already the selected card.
    /// </summary>
    protected override void OnCardSelected() {
        if (!Cursor.visible && Selected != this)
            OnCardClicked();
    }

    protected override void OnCardDeselected() {
        EnableButtons(false);
    }

    /// <summary>
    /// KeepSelected is set before Select or Deselect so the highlight state sticks.
    /// </summary>
    private void SetSelected(bool selected) {
        KeepSelected = selected;
        if (selected) {
            Selected = this;
            Select();
            Invoke("SelectBuyButtonIfPossible", 0.01f);
        }
        else {
            Deselect();
        }
    }

    /// <summary>
    /// Both subscriptions are removed in OnDisable, so a disabled card ignores selection and
    /// campaign updates.
    /// </summary>
    void OnEnable() {
        Msg.Subscribe("msg.on_car_card_selected", OnSomeCardSelected);
        Msg.Subscribe("msg.on_campaign_updated", Reload);
    }

    void OnDisable() {
        Msg.Unsubscribe("msg.on_car_card_selected", OnSomeCardSelected);
        Msg.Unsubscribe("msg.on_campaign_updated", Reload);
    }
}
