/*
 * Decides an AI racer's car and upgrade purchases from its PurchaseStrategy plus random rolls. A
 * racer without cars buys a first car from the affordable campaign cars. Otherwise
 * NextFastestUnownedCars finds the next two step-up cars by SpeedIndex, and
 * ConsiderPurchasingNewCar buys one, saves for one, or uses its out flag to leave room for
 * upgrades. ConsiderBuyingSomeUpgrade spends on the fastest owned car while keeping cash reserves.
 * Human racers are skipped unless an experimental auto-buy runtime flag is on, and purchases post
 * news messages.
 */
using System;
using System.Linq;
using SelteNia;
using UnityEngine;

public class RacerAI
{
    /// <summary>
    /// They always buy their first car in this very module :)
    /// </summary>
    public static bool BuyFirstCar(Racer r)
    {
        // Returns false without buying when a current car exists; reading CurrentCar may also
        // select a car as a side effect.
        if (r.CurrentCar != null)
        {
            return false;
        }

        // Candidates must be unlocked and affordable. A coin flip sorts them by price or by top
        // speed, then one of the top two is picked at random, so the first car is among the two
        // priciest or the two fastest affordable cars.
        var cars = CachedResources.CampaignCars.Where(c => c.RequiredLevel <= r.Level && c.Price <= r.UsableCash);
        if (UnityEngine.Random.value > .5f)
        {
            cars = cars.OrderByDescending(c => c.Price);
        }
        else
        {
            cars = cars.OrderByDescending(c => c.MaxSpeedKMH);
        }

        var cheapAffordableCar = cars.Take(2).OrderBy(c => UnityEngine.Random.value).FirstOrDefault();
        if (cheapAffordableCar != null)
        {
            cheapAffordableCar = cheapAffordableCar.Clone();
            cheapAffordableCar.PaintJob = CarPaintJob.Random();
            if (r.Buy(cheapAffordableCar))
            {
                return true;
            }
            return false;
        }
        return false;
    }

    public static bool ConsiderPurchasingNewCar(Racer racer, out bool considerAnyOldCarUpgrades)
    {
        // The out flag tells the caller whether upgrading the racer's current cars is still worth
        // considering, and it ends false while the racer is saving for a car. With
        // MinimumSpareCash 3000 and a next car costing 50000, cash above 30000 starts saving and
        // cash above 53000 buys, unless the car after it is also within reach.
        considerAnyOldCarUpgrades = true;

        if (racer.IsHuman)
        {
            if (!GameRuntime.GetBool(Const.ExperimentalAutoBuy))
            {
                return false;
            }
        }

        // A racer with no owned cars goes to BuyFirstCar.
        if (racer.OwnedCars.Select(o => o.Car).Count() == 0)
        {
            return BuyFirstCar(racer);
        }

        var chosenCars = NextFastestUnownedCars(racer);
        // Slot 0 holds the smallest SpeedIndex step above the best owned car and slot 1 the step
        // after it, so secondFastestCar is the faster of the two.
        var fastestCar = chosenCars[0];
        var secondFastestCar = chosenCars[1];

        if (fastestCar == null)
        {
            return false;
        }

        if (racer.UsableCash > fastestCar.Price * 0.6f)
        {
            if (fastestCar.RequiredLevel <= racer.Level + 1)
            {
                considerAnyOldCarUpgrades = false;
            }
        }

        if (racer.UsableCash > fastestCar.Price + racer.PurchaseStrategy.MinimumSpareCash)
        {
            // When the faster car's price times SaveForBetterCarThreshold is below the cash, the
            // racer aims for that car: it buys the car if cash covers the price plus the reserve,
            // and otherwise returns false while saving. With threshold 0.9 and cash 60000, a 65000
            // car qualifies (58500 < 60000) but is not bought.
            if (secondFastestCar != null && secondFastestCar.Price * racer.PurchaseStrategy.SaveForBetterCarThreshold < racer.UsableCash && secondFastestCar.RequiredLevel <= racer.Level + 1)
            {
                considerAnyOldCarUpgrades = false;
                if (secondFastestCar.Price < racer.UsableCash - racer.PurchaseStrategy.MinimumSpareCash)
                {
                    BuyACar(racer, secondFastestCar);
                    considerAnyOldCarUpgrades = true;
                    return true;
                }
                return false;
            }
            BuyACar(racer, fastestCar);
            considerAnyOldCarUpgrades = true;
            return true;
        }

        return false;
    }

    static CarSO[] NextFastestUnownedCars(Racer racer)
    {
        // Either slot may be null, and both are null when no unowned, unlocked car is faster than
        // the best owned car. Candidates exclude owned models and cars above the racer's level.
        // Exceptions are logged, and whatever was found before the exception is returned.
        var chosenCars = new CarSO[2];

        try
        {
            var allCampaignCars = CachedResources.CampaignCars;
            var ownedCars = racer.OwnedCars.Select(o => o.Car);
            var unownedCars =
                from c in allCampaignCars
                where !ownedCars.Contains(c)
                where !(c.RequiredLevel > racer.Level)
                select c;

            if (unownedCars.Count() == 0)
            {
                return chosenCars;
            }

            // If the racer owns no car this is null, so the next line throws into the catch and
            // both slots stay null.
            var currentFastestCar = ownedCars.OrderByDescending(c => c.SpeedIndex).FirstOrDefault();

            var fastestUnownedCar = unownedCars.Where(c => c.SpeedIndex > currentFastestCar.SpeedIndex).OrderBy(c => c.SpeedIndex).ToArray();
            if (fastestUnownedCar.Length > 0)
            {
                chosenCars[0] = fastestUnownedCar[0];
            }
            else
                return chosenCars;

            if (fastestUnownedCar.Length > 1)
            {
                chosenCars[1] = fastestUnownedCar[1];
            }
        }
        catch (Exception ex)
        {
            Debug.LogErrorFormat("Failed getting next fastes unowned car: {0}", ex.Message);
            Debug.LogException(ex);
        }

        return chosenCars;
    }

    public static void BuyACar(Racer racer, CarSO carToBuy)
    {
        // The result of Buy is not checked here; ConsiderPurchasingNewCar reaches this call only
        // after comparing cash with the price plus the reserve.
        var xClone = carToBuy.Clone();
        xClone.PaintJob = CarPaintJob.Random();
        racer.Buy(xClone);
        racer.SelectedCarId = xClone.Id;
        Msg.Trigger("msg.on_show_news", racer.Avatar,  string.Format("{0} just bought a {1}!", racer.Name, xClone.Model));
    }

    public static bool ConsiderBuyingSomeUpgrade(Racer racer)
    {
        if (racer.IsHuman)
        {
            if (!GameRuntime.GetBool(Const.ExperimentalAutoBuy))
            {
                return false;
            }
        }

        // Only the fastest owned car is upgraded, and it is made the selected car.
        var currentCar = racer.BestCar;
        if (currentCar == null)
        {
            return false;
        }
        if (currentCar.Id != racer.SelectedCarId)
        {
            racer.SelectedCarId = currentCar.Id;
        }

        var upgradeTypes = (CarUpgrade.UpgradeType[])Enum.GetValues(typeof(CarUpgrade.UpgradeType));

        // True when no faster unowned car exists. When a faster car does exist, a car with 5+
        // upgrades goes ahead half the time, and with 10+ upgrades only 15% of the time (0.5 ×
        // 0.3).
        var tryToSaveForFastestCar = NextFastestUnownedCars(racer)[0] == null;

        if (currentCar.Tuning.UpgradeCount >= 5 && !tryToSaveForFastestCar)
        {
            if (UnityEngine.Random.value > .5f)
            {
                return false;
            }
        }

        if (currentCar.Tuning.UpgradeCount >= 10 && !tryToSaveForFastestCar)
        {
            if (UnityEngine.Random.value > .3f)
            {
                return false;
            }
        }

        // Upgrade types are tried in random order, maxed or level-locked types are skipped, and
        // the first type that passes the rolls is bought.
        foreach (var upgradeType in upgradeTypes.OrderBy(u => UnityEngine.Random.value))
        {
            var upgrade = currentCar.Tuning.GetNextUpgradeFor(upgradeType);
            if (upgrade.MaxedOut)
            {
                continue;
            }

            if (!ProgressionLock.CanGet(racer.Level, upgrade))
            {
                continue;
            }

            if (UnityEngine.Random.value < racer.PurchaseStrategy.UpgradeChance(upgrade.Level))
            {
                // If paying would leave less than MinimumSpareCashForUpgrade, the whole attempt
                // ends rather than trying a cheaper type.
                if (racer.UsableCash - upgrade.Cost(currentCar.Car) < racer.PurchaseStrategy.MinimumSpareCashForUpgrade)
                {
                    return false;
                }
                
                var cost = upgrade.Cost(currentCar.Car);
                bool racerCanReallyAfford = racer.CanAfford(cost + racer.PurchaseStrategy.MinimumSpareCash);
                bool racerCanAffordButTriesToSave = racer.CanAfford(cost + racer.PurchaseStrategy.MinimumSpareCashForUpgrade);
                if (racerCanReallyAfford && tryToSaveForFastestCar || racerCanAffordButTriesToSave)
                {
                    // While a faster car is still available the chance is rolled twice, so an
                    // UpgradeL1Chance of 0.8 gives 0.64 overall.
                    if (tryToSaveForFastestCar || UnityEngine.Random.value < racer.PurchaseStrategy.UpgradeChance(upgrade.Level))
                    {
                        currentCar.Tuning.ApplyUpgrade(upgrade);
                        racer.TakeCash(cost);
                        Msg.Trigger("msg.on_show_news", racer.Avatar, string.Format("{0} just upgraded {1}!", racer.Name, upgrade.UpgradeName));
                        return true;
                    }
                }
            }
        }

        return false;
    }
}
