/*
 * Shows a selected campaign racer's profile and car, and lets the current player give them cash,
 * resurrect them or take control of them. Every action compares the static Racer.Selected against
 * Racer.Player and moves cash through the player's methods. It then shows a random line from
 * GratitudeLines or NoCashLines and triggers msg.on_campaign_updated. OnSwitchedIn rebuilds the
 * button visibility and car view every time the menu is entered.
 */
using SelteNia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShowRacerMenu : BaseMenu
{
  public RacerProfileBox RacerProfileBox;
  public CarPreviewImage Preview;
  public CarStatsContainer Stats;
  public GameObject CarViewContainer;
  public GameObject NoCarViewContainer;
  public CarUpgradesContainer Upgrades;
  public TMP_Text CarNameText;
  public Button SwitchButton;
  public Button GiveCashButton;
  public Button ResurrectButton;
  public GameObject GarageButton;
  private readonly string[] GratitudeLines = new string[11]
  {
    "Thank you!",
    "Whoa! You are the best!",
    "OMG! Thanks!",
    "Thanks!!",
    "I owe you!",
    "You are the greatest!",
    "I will not forget this",
    "What did I do to deserve this?",
    "I'm forever in your debt!",
    "Cool! I appreciate that!",
    "Nice!"
  };
  private readonly string[] NoCashLines = new string[7]
  {
    "Dude, your pockets are empty!",
    "Nice try, you can't afford it!",
    "Are you mocking me? Look at your wallet!",
    "Duh. You're short on cash!",
    "You don't have enough yourself...",
    "I don't want to bankrupt you, sorry",
    "You haven't got enough!"
  };

  private void Start()
  {
    SwitchButton.onClick.AddListener(new UnityEngine.Events.UnityAction(SwitchPlayer));
    GiveCashButton.onClick.AddListener(new UnityEngine.Events.UnityAction(GiveCash));
    ResurrectButton.onClick.AddListener(new UnityEngine.Events.UnityAction(ResurrectPlayer));
  }

  private void ResurrectPlayer()
  {
    // Acting on one's own racer is ignored, and OnSwitchedIn also hides these buttons then.
    if (Racer.Player == Racer.Selected)
      return;
    int resurrectionCost = Racer.Selected.ResurrectionCost;
    // On success, both dead flags are cleared, the menu goes back, and the dashboard racer list
    // refreshes in a coroutine owned by this component.
    if (Racer.Player.CanAfford(resurrectionCost))
    {
      Racer.Player.TakeCash(resurrectionCost);
      Racer.Selected.IsDead = false;
      Racer.Selected.IsAnnouncedDead = false;
      DialogInput.Instance.OneTimeAvatar = CachedResources.LoadAvatar(Racer.Selected.Avatar, false);
      DialogInput.Instance.ShowInformationDialog(MiscUtils.RandomFrom<string>(this.GratitudeLines), null);
      Msg.Trigger("msg.on_campaign_updated");
      Msg.Trigger("msg.on_menu_back");
      this.StartCoroutine(CampaignDashboardMenu.Instance.RefreshRacers(true));
    }
    else
      DialogInput.Instance.ShowInformationDialog(MiscUtils.RandomFrom<string>(this.NoCashLines), null);
  }

  private void GiveCash()
  {
    if (Racer.Player == Racer.Selected)
      return;
    // The transfer is a fixed 5000 from the player to the selected racer.
    if (Racer.Player.CanAfford(5000f))
    {
      Racer.Player.TakeCash(5000);
      Racer.Selected.GiveCash(5000);
      DialogInput.Instance.OneTimeAvatar = CachedResources.LoadAvatar(Racer.Selected.Avatar, false);
      DialogInput.Instance.ShowInformationDialog(MiscUtils.RandomFrom<string>(this.GratitudeLines), null);
      Msg.Trigger("msg.on_campaign_updated");
    }
    else
    {
      DialogInput.Instance.OneTimeAvatar = CachedResources.LoadAvatar(Racer.Selected.Avatar, false);
      DialogInput.Instance.ShowInformationDialog(MiscUtils.RandomFrom<string>(this.NoCashLines), null);
    }
  }

  private void SwitchPlayer()
  {
    // Control moves at no cost. The campaign update and the back navigation let other screens pick
    // up the new player.
    Racer.Player = Racer.Selected;
    Msg.Trigger("msg.on_campaign_updated");
    Msg.Trigger("msg.on_menu_back");
  }

  private void HandleResurrectButton()
  {
    // The button is visible only for another racer who is dead. The label only updates in that
    // case; a cost of 1200 gives "RESURRECT <size=50%>($1200)</size>", with the price drawn at
    // half size by TextMeshPro.
    this.ResurrectButton.gameObject.SetActive(Racer.Selected != Racer.Player && Racer.Selected.IsDead);
    if (!Racer.Selected.IsDead)
      return;
    this.ResurrectButton.GetComponentInChildren<TMP_Text>().SetText(string.Format("RESURRECT <size=50%>(${0})</size>", Racer.Selected.ResurrectionCost));
  }

  protected override void OnSwitchedIn()
  {
    this.GiveCashButton.gameObject.SetActive(Racer.Selected != Racer.Player && Racer.Selected.IsAlive);
    this.HandleResurrectButton();
    this.RacerProfileBox.Load(Racer.Selected, false);
    this.SwitchButton.gameObject.SetActive(Racer.Selected.IsHuman && Racer.Selected != Racer.Player && Racer.Selected.IsAlive);
    // The car view needs a non-blank SelectedCarId, and CurrentCar then supplies the preview,
    // stats, name and upgrades.
    if (!string.IsNullOrWhiteSpace(Racer.Selected.SelectedCarId))
    {
      this.CarViewContainer.SetActive(true);
      this.NoCarViewContainer.SetActive(false);
      OwnedCar currentCar = Racer.Selected.CurrentCar;
      this.Preview.ExpectedPaintJob = currentCar.PaintJob;
      this.Preview.Load(currentCar, currentCar.PaintJob, this.gameObject);
      this.Stats.Load(currentCar, currentCar.Tuning);
      this.CarNameText.SetText(currentCar.Car.Model);
      this.Upgrades.Load(currentCar.Tuning, Racer.Selected);
      // The garage and upgrade editing are enabled only when the shown racer is the player and the
      // player is alive.
      bool canEdit = Racer.Selected?.Id == Racer.Player?.Id;
      if (Racer.Player.IsDead)
        canEdit = false;
      this.GarageButton.SetActive(canEdit);
      this.Upgrades.Interactable(canEdit);
    }
    else
    {
      this.CarViewContainer.SetActive(false);
      // AI racers without a car show neither container, while human racers get the no-car
      // placeholder.
      if (!Racer.Selected.IsHuman)
        return;
      this.NoCarViewContainer.SetActive(true);
    }
  }

  private void OnEnable() => this.SubscribeMenuEvents();

  private void OnDisable()
  {
    // Stops the racer-refresh coroutine started by ResurrectPlayer if it is still running.
    this.StopAllCoroutines();
    this.CancelInvoke();
    this.UnsubscribeMenuEvents();
  }
}
