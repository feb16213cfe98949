/*
 * Builds and fills the rows of the battle results list. On race start, or lazily on the first
 * update, it creates one inactive row per car and per pedestrian. UpdateRankings writes each car's
 * battle stats into its StageResult, stores it on the racer and shows it in the row at the car's
 * rank. In campaign mode pedestrians fill the rows after the cars. SetFinalResults then reads the
 * stored campaign results and flags the racers with the most kills and drifts.
 */
using UnityEngine;
using SelteNia;

public class BattleRankingsView : MonoBehaviour
{
    public BattleFinishedItem ItemPrefab;
    public BattleFinishedItem[] Items;
    [SerializeField] Transform itemContainer;
    int positionsCount;
    bool isLoaded = false;

    /// <summary>
    /// Linear scan over every Driftometer in the scene on each call; returns null when none targets
    /// this car.
    /// </summary>
    Driftometer FindDrifometerFor(SelteNia.Car car)
	{
        var driftometers = FindObjectsOfType<Driftometer>();
        foreach(var d in driftometers)
		{
            if(d.Target.gameObject == car.gameObject)
                return d;
		}
        return null;
	}

    void LoadItems()
    {
        isLoaded = true;
        // Destroys any rows left in the container before the new set is built.
        Cleanup();
        // Rows are laid out cars first, then pedestrians. For example, with 3 cars and 2
        // pedestrians, Items[0..2] hold cars by rank and Items[3..4] hold pedestrians.
        positionsCount = Car.CarsInGame.Count + Pedestrian.PedsInGame.Count;
        Items = new BattleFinishedItem[positionsCount];
        for (int i=0;i<positionsCount;i++)
		{
            Items[i] = Instantiate(ItemPrefab, itemContainer);
            Items[i].transform.localScale = Vector3.one;
            Items[i].gameObject.SetActive(false);
		}
    }

    public void UpdateRankings()
    {
        // Builds the rows on first use if the race-start message never reached this view.
        if (!isLoaded)
            LoadItems();

        // The party achievement needs four human racers, read from the campaign in campaign mode
        // and from the race-mode setting otherwise.
        if (GameRuntime.GetBool(Const.IsCampaignMode, false))
		{
            if (Campaign.Current.HumanRacerCount == 4)
                SteamStats.UnlockAchievement("ACH_PARTY");
		}
        else if(GameRuntime.GetInt(Const.RaceMode_HumanRacerCount) == 4)
            SteamStats.UnlockAchievement("ACH_PARTY");

        if (GameRuntime.GetBool(Const.IsCampaignMode))
        {
            for (int i = 0; i < Pedestrian.PedsInGame.Count; i++)
            {
                var ped = Pedestrian.PedsInGame[i];

                var item = Items[i + Car.CarsInGame.Count];
                var racer = ped.Racer;
                item.Racer = racer;
                var res = racer.GetResult(CampaignStage.Current);
                // A row already showing the same racer with an unchanged photo count is left as
                // is. Any change rewrites the pedestrian's result.
                if (item.gameObject.activeSelf && item.Racer.Id == racer.Id && res.PhotosTaken == ped.PhotosTaken)
                    continue;

                // Pedestrians get position 0 and are marked finished, DNF and pedestrian, with
                // their photo stats copied over.
                res.Position = 0;
                res.IsFinished = true;
                res.DNF = true;
                res.WasPedestrian = true;
                res.PhotosTaken = ped.PhotosTaken;
                res.GoodPhotosTaken = ped.GoodPhotosTaken;
                res.PhotosCashBonus = ped.PhotosCashBonus;
                racer.SetResult(res);

                item.SetData(racer, res);
                item.gameObject.SetActive(true);
            }
        }

        var cars = BattleTracker.CarsByPosition;

        for (int i = 0; i < cars.Length; i++)
        {
            var item = Items[i];
            var car = cars[i];
            var racer = car.Racer;
            var driftometer = FindDrifometerFor(car);

            // A row already showing this racer is skipped, so only rows whose rank changed hands
            // are refreshed.
            if (item.gameObject.activeSelf && item.Racer.Id == racer.Id)
                continue;

            StageResult res = null;
            if (GameRuntime.GetBool(Const.IsCampaignMode))
                res = racer.GetResult(CampaignStage.Current);
            else
                res = new StageResult(1, 1);

            // Ranks are 1-based: index 0 is position 1.
            int pos = i + 1;
            var model = car.CarSO.Model;
            var carName = racer != null ? racer.Name : (car.CarInput.Player != null ? car.CarInput.Player.descriptiveName : string.Empty);
            if (res != null)
            {
                res.Position = pos;
                res.IsFinished = true;

                res.Frags = car.Frags;

                // The driftometer is used without a null check, so every car needs a Driftometer
                // targeting it.
                res.Kills = driftometer.Kills;
                res.Jumps = driftometer.JumpCount;
                res.LongestJump = driftometer.JumpMaxDistance;
                res.Drifts = driftometer.DriftCount;
                res.LongestDriftTime = driftometer.LongestDrift;

                res.UnusedNitro = car.CarPhysics.NitroValue;

                res.CarDamageTaken = car.DamageTaken;
                res.CarDamageGiven = car.DamageGiven;
                res.CarId = car.CarSO.Id;
                if (racer != null)
                    racer.SetResult(res);

                item.SetData(racer, res);
            }

            // The row is shown even when no result was written to it.
            item.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Runs in two passes over the cars. The first finds the highest kill and drift counts among
    /// results above zero. The second flags every result that ties those highs. For example, with
    /// kills of 3, 5 and 5, both cars with 5 get MostKills.
    /// </summary>
    public void SetFinalResults(bool forceFinish = false)
    {
        StageResult mostKills = null;
        StageResult mostDrifts = null;
        StageResult longestDrift = null;
        var cars = BattleTracker.CarsByPosition;
        for (int i = 0; i < cars.Length; i++)
        {
            // Reads each car's stored result for the current campaign stage, so every car needs a
            // racer.
            var res = cars[i].Racer.GetResult(CampaignStage.Current);
            if (res.Kills > 0)
            {
                if (mostKills == null || (res.Kills > mostKills.Kills))
                    mostKills = res;
            }
            if (res.Drifts > 0)
            {
                if (mostDrifts == null || (res.Drifts > mostDrifts.Drifts))
                    mostDrifts = res;
                if (longestDrift == null || (res.LongestDriftTime == longestDrift.LongestDriftTime))
                    longestDrift = res;
            }
        }
        for (int i = 0; i < cars.Length; i++)
        {
            var res = cars[i].Racer.GetResult(CampaignStage.Current);
            if (res.Kills > 0)
            {
                if (res.Kills == mostKills.Kills)
                    res.MostKills = true;
            }
            if (res.Drifts > 0)
            {
                if (res.Drifts == mostDrifts.Drifts)
                    res.MostDrifts = true;
            }
        }
    }

    void Cleanup()
    {
        // Iterating a Transform yields its direct children; the check keeps the container itself
        // from being destroyed.
        foreach (Transform t in itemContainer)
        {
            if (t != itemContainer)
                Destroy(t.gameObject);
        }
    }

    /// <summary>
    /// Rows are rebuilt at every race start.
    /// </summary>
    void OnEnable() { Msg.Subscribe("msg.on_race_start", LoadItems); }
    void OnDisable() { Msg.Unsubscribe("msg.on_race_start", LoadItems); }
}
