/*
 * Shows the upgrade picked in `CarUpgradeButton.Current` for the selected racer's car, previews
 * its effect and sells it. `LoadUpgrade` runs on switch-in and after each purchase. It keeps the
 * car's own tuning and a cloned tuning with the next upgrade applied, and the hover handlers swap
 * the stats panel and bars between the two. A purchase is refused when the week is finished, when
 * an upgrade was already done in the current stage, or when the racer cannot afford it. Upgrade
 * levels run 0 to 3, with three bars.
 */
using System.Collections;
using System.Collections.Generic;
using SelteNia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CarUpgradeMenu : BaseMenu
{
    public Image CarUpgradeIcon;
    public CarPreviewImage CarPreviewImage;
    public Image[] Bars;
    public Sprite BarFull, BarEmpty, BarPending;
    public CarUpgradeBuyButton BuyButton;
    public TMP_Text CarUpgradeText;
    public Button UpgradeButton;
    public TMP_Text UpgradePriceText;
    public CarStatsContainer CarStats;

    /// <summary>
    /// `currentTuning` is the car's own `Tuning` object, assigned without copying; `upgradedTuning`
    /// comes from `Clone`, so applying the preview upgrade to it leaves the car's tuning as it was.
    /// </summary>
    private CarTuning currentTuning;
    private CarTuning upgradedTuning;

    void Start ()
    {
        BuyButton.Initialize (OnHoverUpgrade, OnHoverOutUpgrade);
        UpgradeButton.onClick.AddListener (OnBuyUpgrade);
    }

    void OnBuyUpgrade ()
    {
        if (Campaign.Current.IsWeekFinished)
        {
            DialogInput.Instance.ShowInformationDialog("Cannot upgrade the car right now, this week is over! Mechanics are already on the move.");
            DialogInput.Instance.Shake();
            return;
        }
        
        CarUpgrade u = CarUpgradeButton.Current.NextUpgrade;
        Racer racer = Racer.Selected;
        // Only one upgrade is allowed per stage; the flag lives on the stage result and is written
        // back through `SetResult`.
        StageResult result = racer.GetResult (Campaign.Current.CurrentWeek, Campaign.Current.CurrentStage);
        if (result.CarUpgradePerformed)
        {
            DialogInput.Instance.ShowInformationDialog("Mechanics are still working on your previous upgrade! Come back after completing the next stage.");
            DialogInput.Instance.Shake();
            return;
        }

        // The price depends on the car, so the same upgrade can cost different amounts on
        // different cars.
        int cost = u.Cost (racer.CurrentCar.Car);
        if (racer.CanAfford (cost))
        {
            racer.CurrentCar.Tuning.ApplyUpgrade (u);
            racer.TakeCash (cost);
            result.CarUpgradePerformed = true;
            racer.SetResult (result);
            // The level is raised before `LoadUpgrade` so the reload shows the next tier, or MAXED
            // OUT once the level reaches 3.
            CarUpgradeButton.Current.Level = u.Level + 1;
            Msg.Trigger("msg.on_campaign_updated");
            LoadUpgrade ();
        }
        else 
        {
            DialogInput.Instance.ShowInformationDialog("You can't afford this upgrade!", _ => { });
            DialogInput.Instance.Shake();
        }
        // Reached after any attempt that passes the week and per-stage checks, whether or not the
        // racer could pay.
        Progression.MarkTutorialAsSeen(TutorialItemId.CAMPAIGN_CAR_UPGRADES);
    }

    void OnHoverUpgrade ()
    {
        // At level 3 there is no next bar to mark. For example, at level 1 bar 0 stays full and
        // bar 1 shows as pending.
        if (CarUpgradeButton.Current.Level < 3)
            Bars [CarUpgradeButton.Current.Level].sprite = BarPending;
        if (Racer.Selected != null)
            CarStats.Load (Racer.Selected.CurrentCar, upgradedTuning);
    }

    void OnHoverOutUpgrade ()
    {
        ReloadBars (CarUpgradeButton.Current.Level);
        if (Racer.Selected != null)
            CarStats.Load (Racer.Selected.CurrentCar, currentTuning);
    }

    protected override void OnSwitchedIn()
    {
        LoadUpgrade ();
    }

    protected override void OnSwitchedOut()
    {
        StopAllCoroutines();
    }

    void LoadUpgrade ()
    {
        CarUpgradeButton b = CarUpgradeButton.Current;
        CarUpgradeIcon.sprite = b.UpgradeImage.sprite;
        CarUpgradeIcon.GetComponent<RectTransform> ().sizeDelta = 
            b.UpgradeImage.GetComponent<RectTransform> ().sizeDelta;
        CarUpgradeIcon.preserveAspect = true;
        CarUpgradeText.SetText (b.UpgradeLine);
        OwnedCar car = Racer.Selected.CurrentCar;
        currentTuning = car.Tuning;
        upgradedTuning = currentTuning.Clone();
        // When the upgrade is maxed, `upgradedTuning` is an unchanged clone, so hovering shows no
        // stat change.
        if (b.Level < 3)
        {
            upgradedTuning.ApplyUpgrade (b.NextUpgrade);
        }
        if (b.Level > 2)
        {
            UpgradePriceText.SetText ("MAXED OUT");
            BuyButton.DisableButton();
        }
        else if (ProgressionLock.CanGet(Racer.Selected.Level, b.NextUpgrade)) 
        {
            Debug.LogFormat("Racer {0} can get upgrade {1} {2}", Racer.Selected.Level, b.NextUpgrade.TheType, b.NextUpgrade.Level);
            // The price is read from `Upgrade[b.Level]`, the entry at the current level, and the
            // car is passed in because cost depends on it.
            UpgradePriceText.SetText ("${0}", b.Upgrade [b.Level].Cost (Racer.Selected.CurrentCar.Car));
            BuyButton.EnableButton();
            StartCoroutine(SelectBuyButtonWhenEnabled());
        }
        else 
        {
            int required = ProgressionLock.RequiredLevelFor(b.NextUpgrade);
            UpgradePriceText.SetText ("REQ LVL: {0}", required);
            BuyButton.LockButton();
        }
        CarStats.Load (car, currentTuning);
        CarPreviewImage.ExpectedPaintJob = car.PaintJob;
        CarPreviewImage.Load (car, car.PaintJob, gameObject);
        ReloadBars (b.Level);
    }

    IEnumerator SelectBuyButtonWhenEnabled()
    {
        Button button = BuyButton.GetComponent<Button>();
        // Selection only matters when the cursor is hidden, as with controller navigation. The
        // loop polls up to 100 times every 0.05 s, about 5 s in all, then selects the button
        // whether it became enabled or not.
        if (!Cursor.visible)
        {
            int buttonCheckCountTimeout = 100;
            while (!button.enabled && buttonCheckCountTimeout-- > 0)
            {
                yield return new WaitForSeconds(0.05f);
            }
            GameInput.UINavigationCrutch.SelectIfNotSelected(BuyButton.gameObject, false);
        }
    }

    void ReloadBars (int level)
    {
        // Bars below `level` are full and the rest are empty; at level 2, bars 0 and 1 are full
        // and bar 2 is empty.
        for (int a=0; a < 3; a++)
        {
            if (a >= level)
            {
                Bars [a].sprite = BarEmpty;
            }
            else
            {
                Bars [a].sprite = BarFull;
            }
        }
    }

    void OnEnable()
    {
        SubscribeMenuEvents();
    }

    void OnDisable()
    {
        // This also stops a pending `SelectBuyButtonWhenEnabled`, so it cannot select a button
        // after the menu is gone.
        StopAllCoroutines();
        UnsubscribeMenuEvents();
    }

}
