/*
 * Builds and refreshes the race results table from the live race state, then settles the final
 * standings. A pool of rows, one per car and pedestrian, is built when the race starts. Each
 * finish message refills the rows: pedestrian rows sit after the car rows, and car rows follow
 * ranking order, taking their stats from the car's Driftometer and checkpoint tracker. In a couch
 * race, AI results may be boosted against the first human result met since loading.
 * SetFinalResults then checks missions, renumbers finished cars from 1 and flags the most-kills
 * and most-drifts results.
 */
using System.Collections.Generic;
using System.Linq;
using SelteNia;
using Rewired;
using UnityEngine;
using UnityEngine.Events;

public class RaceRankingsView : MonoBehaviour
{
    /// <summary>
    /// Cloned once per row into itemContainer by LoadItems.
    /// </summary>
    public RaceFinishedItem ItemPrefab;
    /// <summary>
    /// Row pool: indices below the car ranking count hold car rows in ranking order, and pedestrian
    /// rows follow at an offset of that count.
    /// </summary>
    public RaceFinishedItem[] Items;
    [SerializeField] Transform itemContainer = null;

    /// <summary>
    /// Counted once at load, so cars or pedestrians added later get no row.
    /// </summary>
    int positionsCount;

    /// <summary>
    /// Set by LoadItems; OnCarFinished ignores messages until then, while UpdateRankings loads the
    /// rows itself if needed.
    /// </summary>
    bool isLoaded;

    /// <summary>
    /// First non-AI racer reached in ranking order since the last load, together with its result;
    /// AI results are boosted against this pair.
    /// </summary>
    Racer bestHumanRacer;
    StageResult bestHumanResult;

    void LoadItems()
    {
        isLoaded = true;
        bestHumanRacer = null;
        bestHumanResult = null;
        // Destroys the container's existing children, including rows from an earlier load, before
        // the new pool is built.
        Cleanup();

        // For example, 6 cars and 2 pedestrians give 8 rows.
        this.positionsCount = Car.CarsInGame.Count + Pedestrian.PedsInGame.Count;

        this.Items = new RaceFinishedItem[this.positionsCount];

        for (var i=0; i<this.positionsCount; i++)
        {
            var item = Instantiate(this.ItemPrefab, this.itemContainer);
            item.transform.localScale = Vector3.one;
            // Rows stay hidden until UpdateRankings fills them.
            item.gameObject.SetActive(false);

            this.Items[i] = item;
        }
    }

    /// <summary>
    /// Builds a boost score that adds a random 1 to 2 times difficulty for each of the four
    /// comparisons the human leads. For example, at difficulty 2 a single lead already gives 2 to 4
    /// and passes the threshold below.
    /// </summary>
    void BoostAiResult(Racer racer, StageResult result, Racer bestHuman, StageResult bestHumanResult)
    {
        var chc = 0f;
        var diff = Campaign.Current.Difficulty;

        if (bestHuman.BestCar.Car.SpeedIndex > racer.CurrentCar.Car.SpeedIndex)
            chc += Random.Range(1f, 2f)*diff;
        if (bestHuman.Level > racer.Level)
            chc += Random.Range(1f, 2f)*diff;
        if (bestHuman.PointsTotal > racer.PointsTotal)
            chc += Random.Range(1f, 2f)*diff;
        if (bestHuman.UsableCash > racer.UsableCash)
            chc += Random.Range(1f, 2f)*diff;

        // A score under 1 leaves the AI result untouched.
        if (chc < 1f)
            return;

        result.Kills = Mathf.CeilToInt(Boost(result.Kills, bestHumanResult.Kills, chc));
        result.Jumps = Mathf.CeilToInt(Boost(result.Jumps, bestHumanResult.Jumps, chc));
        result.LongestJump = Mathf.CeilToInt(BoostRealistic(result.LongestJump, bestHumanResult.LongestJump, chc));
        result.Drifts = Mathf.CeilToInt(Boost(result.Drifts, bestHumanResult.Drifts, chc));
        result.UnusedNitro = Boost(result.UnusedNitro, bestHumanResult.UnusedNitro, chc);

        // A human value of 0 makes any positive corner count Random.Range(0, 0), so a boosted AI
        // reports no cut corners.
        result.CornersCut = Mathf.CeilToInt(InverseBoost(result.CornersCut, 0, chc));
        result.LongestDriftTime = BoostRealistic(result.LongestDriftTime, bestHumanResult.LongestDriftTime, chc);
        result.CarDamageTaken = InverseBoost(result.CarDamageTaken, bestHumanResult.CarDamageTaken, chc);
        result.CarDamageGiven = Boost(result.CarDamageGiven, bestHumanResult.CarDamageGiven, chc);
    }

    /// <summary>
    /// Lowers an AI value only when it is worse than the human's, picking a random value from 0 to
    /// the human value divided by the score. For example, AI damage 50, human 20 and score 2 give 0
    /// to 10.
    /// </summary>
    float InverseBoost(float aiValue, float hValue, float amount)
    {
        if (aiValue > 0 && hValue < aiValue)
            return Random.Range(0, hValue/amount);

        return aiValue;
    }

    /// <summary>
    /// Adds a random share of up to the human value times the score. For example, AI 3 kills, human
    /// 4 and score 1.5 give 3 to 9 before the caller rounds up.
    /// </summary>
    float Boost(float aiValue, float hValue, float amount)
    {
        return aiValue + Random.Range(0,hValue*amount);
    }

    /// <summary>
    /// Raises an AI value toward the human's but keeps it if it is already at or above. For
    /// example, AI 10, human 15 and difficulty 1 give a value from 10 to 15.3, so the AI can
    /// slightly beat the human.
    /// </summary>
    float BoostRealistic(float aiValue, float hValue, float amount)
    {
        if (aiValue >= hValue)
            return aiValue;

        return Random.Range(aiValue, (hValue*1f + (0.3f*Campaign.Current.Difficulty)));
    }

    /// <summary>
    /// Runs on each car finish, and with forceUpdate when the race is closed early. In that case,
    /// unfinished AI cars are marked finished with simulated extra time, and an unfinished player
    /// is recorded as DNF at position 0.
    /// </summary>
    public void UpdateRankings(bool forceUpdate=false)
    {
        if (!isLoaded)
            LoadItems();

        // The party achievement unlocks when a couch race has 4 humans, or otherwise when the
        // saved party win count is 4.
        if (!forceUpdate && GameRuntime.GetBool(Const.IsCouchRace))
        {
            if (Campaign.Current.HumanRacerCount == 4)
            {
                SteamStats.UnlockAchievement("ACH_PARTY");
            }
        }
        else if (!forceUpdate && GameRuntime.GetInt(Const.Save_Party_Wins) == 4)
        {
            SteamStats.UnlockAchievement("ACH_PARTY");
        }

        var carRankings = RaceTracker.Instance.CurrentRankings;

        var driftos = RaceTracker.Instance.Driftometers;

        if (GameRuntime.GetBool(Const.IsCouchRace, true))
        {
            for (int i = 0; i < Pedestrian.PedsInGame.Count; i++)
            {
                Pedestrian pedestrianInGame = Pedestrian.PedsInGame[i];

                // Pedestrian rows are offset past every car ranking.
                var item = this.Items[i + carRankings.Count];
                var racer = pedestrianInGame.Racer;
                item.Racer = racer;
                var result = racer.GetResult(CampaignStage.Current);

                // A row already showing this racer with an unchanged photo count is left alone, so
                // repeated calls do not rewrite it.
                if (item.gameObject.activeSelf && item.Racer.Id == racer.Id && result.PhotosTaken == pedestrianInGame.PhotosTaken)
                    continue;

                result.Position = 0;
                result.IsFinished = true;
                result.DNF = true;
                result.WasPedestrian = true;

                // A human pedestrian leaving through a forced close keeps the photo stats already
                // stored and is flagged AbruptExit instead.
                if (!forceUpdate || !pedestrianInGame.Racer.IsHuman)
                {
                    result.PhotosTaken = pedestrianInGame.PhotosTaken;
                    result.PedestrianNearMisses = pedestrianInGame.NearMisses;
                    result.GoodPhotosTaken = pedestrianInGame.GoodPhotosTaken;
                    result.PhotosCashBonus = pedestrianInGame.PhotosCashBonus;
                }

                if (forceUpdate && pedestrianInGame.Racer.IsHuman)
                {
                    result.AbruptExit = true;
                }

                racer.SetResult(result);

                item.SetData(racer, result);
                item.gameObject.SetActive(true);
            }
        }

        // Staggers forced AI finishes: the first one gets 1 to 2 extra seconds, and each later one
        // adds 0.1 to 2.5 more, so their times grow in ranking order.
        var timeAdd = Random.Range(1, 2f);

        // Racer ids already handled in this pass; a racer listed twice fills only its first row.
        List<string> done = new List<string>();
        for (int i = 0; i < carRankings.Count; i++)
        {
            RaceFinishedItem item = this.Items[i];
            Checkpoints ranking = carRankings[i];
            var racer = ranking.Car.Racer;

            if (done.Contains(racer.Id))
                continue;

            done.Add(racer.Id);

            // A row already filled for this racer keeps the result from the earlier pass.
            if (item.gameObject.activeSelf && item.Racer.Id == racer.Id)
                continue;

            if (forceUpdate && !ranking.IsFinished)
            {
                // The player is not forced to finish and becomes a DNF further down.
                if (ranking.Car.IsPlayer)
                    ranking.IsFinished = false;
                else
                {
                    ranking.IsFinished = true;
                    ranking.simulatedExtraRaceTime = timeAdd;
                    timeAdd += Random.Range(0.1f, 2.5f);
                }
            }

            // Rankings are in position order, so outside a forced close the first unfinished car
            // ends the pass and the rows below it stay hidden.
            if (!ranking.IsFinished && !forceUpdate)
                break;

            Driftometer drifto = FindDrifometerFor(driftos, ranking);

            if (drifto == null)
            {
                Debug.LogErrorFormat("Cannot find driftometer for ranking: {0}. Available Driftos: {1}, Available rankings: {2}", ranking.name, driftos.Length, carRankings.Count);
            }

            StageResult result = null;
            // Outside a couch race, each pass builds a fresh result object instead of reading the
            // racer's stored one.
            if (GameRuntime.GetBool(Const.IsCouchRace))
                result = racer.GetResult(CampaignStage.Current);
            else
                result = new StageResult(1, 1);

            // Ranking index plus one; a DNF player gets 0 instead.
            var position = i + 1;

            var playerDNF = false;
            if (forceUpdate && ranking.Car.IsPlayer && !ranking.IsFinished)
            {
                playerDNF = true;
            }

            var carName = ranking.Car.CarSO.Model;

            string name;
            if (racer != null)
                name = racer.Name;
            else
            {
                if (ranking.Car.CarInput.Player != null)
                    name = ranking.Car.CarInput.Player.descriptiveName;
            }

            // For AI cars finished by a forced close, this includes the staggered extra time.
            float time = ranking.TotalRaceTime + ranking.simulatedExtraRaceTime;
            float fastestLapTime = drifto != null ? drifto.BestLapTime : 0f;

            if (ranking.IsFinished && !forceUpdate && ranking.Car.IsPlayer && GameRuntime.GetInt(Const.Save_Total_Laps) > 99)
            {
                SteamStats.UnlockAchievement("ACH_FINISH_100_LAPS");
            }

            if (result != null)
            {
                if (playerDNF)
                    result.Position = 0;
                else
                    result.Position = position;

                result.IsFinished = true;
                result.FastestLapTime = fastestLapTime;
                result.TotalTime = time;
                result.Kills = drifto != null ? drifto.Kills : 0;
                result.Jumps = drifto != null ? drifto.JumpCount : 0;
                result.LongestJump = drifto != null ? drifto.JumpMaxDistance : 0;
                result.Drifts = drifto != null ? drifto.DriftCount : 0;
                result.UnusedNitro = ranking.Car.CarPhysics.NitroValue;
                result.CornersCut = ranking.NumCutCorners;
                result.LongestDriftTime = drifto != null ? drifto.LongestDrift : 0;
                result.CarDamageTaken = ranking.Car.DamageTaken;
                result.CarDamageGiven = ranking.Car.DamageGiven;
                result.CarId = ranking.Car.CarSO.Id;
                result.DNF = playerDNF;

                // In a couch race, an AI is boosted only against a human ranked above it in this
                // pass or a previous one since loading. AI cars ahead of every human stay
                // unboosted.
                if (racer.IsAI && bestHumanRacer != null && GameRuntime.GetBool(Const.IsCouchRace))
                {
                    BoostAiResult(racer, result, bestHumanRacer, bestHumanResult);
                }
                else if (!racer.IsAI && bestHumanRacer == null)
                {
                    bestHumanRacer = racer;
                    bestHumanResult = result;
                }

                racer.SetResult(result);

                item.SetData(racer, result);
            }

            // The row is shown even when no result was written to it.
            item.gameObject.SetActive(true);

            // Hides any active row whose position jumps more than one past the previous row;
            // positions 1, 2, 4 hide the row at 4. A row at position 0 takes the next place in the run.
            var lastPosition = 0;
            for (var y=0; y < this.Items.Length; y++)
            {
                var item2 = this.Items[y];
                var curPos = item2.Position;
                if (!item2.gameObject.activeInHierarchy) continue;
                if (curPos > 0 && curPos > lastPosition + 1)
                {
                    var name2 = item2.Racer.Name;
                    Debug.LogWarningFormat("Disabling item: {0}: {1}", curPos, name2);
                    item2.gameObject.SetActive(false);
                    continue;
                }
                lastPosition = curPos > 0 ? curPos : lastPosition + 1;
            }
        }
    }

    /// <summary>
    /// Resolves the racer's mission from its result. For FINISH_XTH, a positive target means
    /// finishing at or above that place, and a target of 0 or less counts from the bottom. For
    /// example, 8 rankings with target -2 need position 6 or higher, and target 0 needs last place.
    /// </summary>
    void CheckMission(Checkpoints ranking, StageResult res, bool forceFinish, List<Checkpoints> allRankings)
    {
        var racer = ranking.Car.Racer;
        var mission = racer?.Mission;
        if (mission == null)
            return;

        if (forceFinish && ranking.Car.IsPlayer && !ranking.IsFinished)
        {
            mission.Fail();
            return;
        }

        if (mission.MissionType == Mission.Type.FINISH_XTH)
        {
            var posForWin = mission.HitObjectTargetAmount;
            if (posForWin > 0 ? res.Position <= posForWin : res.Position >= allRankings.Count + posForWin)
            {
                mission.Complete();
            }
            else mission.Fail();
        }

        // Completes when the target's position is within the last four. With 8 cars, that means
        // positions above 4. A target missing from the rankings also completes the mission.
        if (mission.MissionType == Mission.Type.MAKE_SURE_CAR_X_COMES_LAST)
        {
            var carsInRace = allRankings.Count;
            var target = mission.TargetRacer;

            var targetCar = allRankings.FirstOrDefault(r => r.Car.Racer.Id == target.Id);
            if (targetCar != null)
            {
                if (targetCar.CurrentPosition > carsInRace - 4)
                {
                    mission.Complete();
                }
                else mission.Fail();
            }
            else mission.Complete();
        }
    }

    /// <summary>
    /// The first pass forces AI cars to finish, flags a player's abrupt exit, checks missions and
    /// finds the best kills and drifts results. The second pass renumbers finished cars
    /// consecutively and sets the tie flags. humanId is the position of human player number 1, or 0
    /// if that player did not finish, and is sent to analytics.
    /// </summary>
    public void SetFinalResults(bool forceFinish = false)
    {
        var humanId = 0;

        var carRankings = RaceTracker.Instance.CurrentRankings;

        StageResult mostKillsResult = null;
        StageResult mostDriftsResult = null;
        StageResult longestDriftResult = null;
        StageResult bestFastestLap = null;

        for (var i = 0; i < carRankings.Count; i++)
        {
            var ranking = carRankings[i];
            if (forceFinish && !ranking.IsFinished && !ranking.Car.IsPlayer)
            {
                //If some AI did not finish, make it finish!
                ranking.IsFinished = true;
            }

            var res = ranking.Car.Racer.GetResult(CampaignStage.Current);
            if (forceFinish && ranking.Car.IsPlayer && !ranking.IsFinished)
                res.AbruptExit = true;

            // Missions are checked before unfinished cars are skipped, so an unfinished player's
            // mission still fails.
            CheckMission(ranking, res, forceFinish, carRankings);

            if (!ranking.IsFinished)
            {
                Debug.LogWarningFormat("Final results has a car that did not finish. Belongs to: {0}", ranking.Car.Racer.Name);
                continue;
            }

            if (res.Kills > 0)
            {
                if (mostKillsResult == null || res.Kills > mostKillsResult.Kills)
                {
                    mostKillsResult = res;
                }
            }

            if (res.Drifts > 0)
            {
                if (mostDriftsResult == null || res.Drifts > mostDriftsResult.Drifts)
                {
                    mostDriftsResult = res;
                }


                if (longestDriftResult == null || res.LongestDriftTime == longestDriftResult.LongestDriftTime)
                {
                    longestDriftResult = res;
                }
            }

            if (bestFastestLap == null || res.FastestLapTime < bestFastestLap.FastestLapTime)
            {
                bestFastestLap = res;
            }
        }

        var position = 1;
        for (var i = 0; i < carRankings.Count; i++)
        {
            var ranking = carRankings[i];

            if (!ranking.IsFinished)
                continue;

            var racer = ranking.Car.Racer;

            if (racer.IsHuman && ranking.Car.PlayerNumber == 1)
                humanId = position;

            var rankRes = racer.GetResult(CampaignStage.Current);

            // Unfinished cars are skipped without using a number. For example, the order finished,
            // unfinished, finished gives positions 1 and 2.
            if (position != rankRes.Position)
            {
                Debug.LogFormat("Fixing result position for {0}: {1} -> {2}", racer.Name, rankRes.Position, position);
                rankRes.Position = position;
            }

            position++;

            // Every result that ties the top count gets the flag. The pointer is non-null here
            // because the same finished result was seen in the first pass.
            if (rankRes.Kills > 0 && rankRes.Kills == mostKillsResult.Kills)
            {
                rankRes.MostKills = true;
            }

            if (rankRes.Drifts > 0 && rankRes.Drifts == mostDriftsResult.Drifts)
            {
                rankRes.MostDrifts = true;
            }
        }

        // After race analytic

        BaseRace.LogAnalyticsEvent("Race End", humanId);
    }

    /// <summary>
    /// Matches a Driftometer whose Target shares the checkpoint's GameObject; returns null when
    /// none matches.
    /// </summary>
    Driftometer FindDrifometerFor(Driftometer[] driftos, Checkpoints cp)
    {
        for (int i = 0; i < driftos.Length; i++)
        {
            Driftometer driftometer = driftos[i];
            if (driftometer.Target.gameObject == cp.gameObject)
                return driftometer;
        }
        return null;
    }

    void Cleanup()
    {
        foreach (Transform item in this.itemContainer)
        {
            if (item != itemContainer)
                Destroy(item.gameObject);
        }
    }

    /// <summary>
    /// Finish messages before the rows exist are ignored.
    /// </summary>
    void OnCarFinished(GameObject carGO)
    {
        if (!isLoaded)
            return;

        UpdateRankings();
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_race_start", LoadItems);
        Msg.Subscribe("msg.on_car_finished", new UnityAction<GameObject>(OnCarFinished));
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_race_start", LoadItems);
        Msg.Unsubscribe("msg.on_car_finished", new UnityAction<GameObject>(OnCarFinished));
    }
}
