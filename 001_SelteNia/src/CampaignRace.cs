/*
 * Sets up, runs and settles one campaign race on top of BaseRace. PrepareStage reads the current
 * CampaignStage into track data and runtime parameters, loads the track, then tops up hittable
 * objects for every human racer's hit-object mission. After the cars load, each racer's mission is
 * applied to its car, and a difficulty-based roll may add an armed AI "Director" car, followed by
 * a delayed HUD warning to player one. The all-finished and exit messages both lead to
 * FinishCampaignRace, which the isSettled flag lets run only once per instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelteNia;
using Random = UnityEngine.Random;
using UnityEngine;

public class CampaignRace : BaseRace
{
    protected override string RaceType => "CampaignRace";

    /// <summary>
    /// One of these is picked at random for the HUD warning sent by NotifyDirector.
    /// </summary>
    static readonly string[] DirectorTexts = new string[] {
        "Director Nicolas Merryland is participating too...",
        "There is a psychopath in the track, and he is not racing!",
        "Watch out for the Director, he has a weapon!",
        "Uh oh, Director is in his car again!",
        "Director Nicolas himself is present in this race!"
    }; 

    protected override void PrepareStage()
    {
        Track.Data = CachedResources.LoadCampaignTrackData(CampaignStage.Current);
        GameRuntime.SetParam(Const.TOTALLAP, CampaignStage.Current.Laps);
        GameRuntime.SetParam(Const.IS_WEAPONS_ALLOWED, CampaignStage.Current.HasWeapons);
        // Sprint overrides the stage's lap count with one lap; it has to come after the stage
        // value is set or that value would win.
        if (GameRuntime.GetBool(Const.IS_SPRINT, false))
        {
            GameRuntime.SetParam(Const.TOTALLAP, 1);
        }

        var isMissionsAllowed = Campaign.Current.HumanRacers.Count(r => r.Mission != null) > 0;

        LoadTrackObjects(isMissionsAllowed);

        // A deferred query, enumerated only by the loop below, after Track.Load.
        var missions = Campaign.Current.HumanRacers.Where(r => r.Mission != null).Select(r => r.Mission);

        Track.Load(true);

        foreach (var mission in missions)
        {
            FillInMissingHittableObjectsFor(mission);
        }
        var camp = Campaign.Current;
        Msg.Trigger("msg.on_discord_activity_instanced", "In Campaign Race", string.Format("S{0} / W{1} / ST{2}", camp.CurrentSeason, camp.CurrentWeek, camp.CurrentStage));
    }

    private void FillInMissingHittableObjectsFor(Mission mission)
    {
        if (mission.MissionType != Mission.Type.HIT_OBJ) return;

        var currentCount = 0;
        var targetCount = mission.HitObjectTargetAmount;

        // The integer Random.Range returns 1 to 4, and easier campaigns get more extra targets: at
        // difficulty 0.5 a roll of 3 adds ceil(1.5) = 2, while at difficulty 1.0 nothing is added.
        targetCount += Mathf.CeilToInt(UnityEngine.Random.Range(1, 5) * (1 - Campaign.Current.Difficulty));

        var objType = mission.HitObjectType;

        // When the type has no entry, currentCount stays 0 and the whole target is spawned.
        HittableObjectCounts.TryGetValue(objType, out currentCount);

        Debug.LogFormat("Hittable obj {0}: {1}", objType, currentCount);

        if (currentCount < targetCount)
        {
            // One random prefab of the type is chosen, and every copy below uses it, each at its
            // own roadside point with a random Z rotation.
            var objToSpawn = GameResources.Instance.HittableObjectPrefabs.Where(o => o.ObjectType == objType).OrderBy(o => Random.value).FirstOrDefault();

            if (objToSpawn == null)
            {
                Debug.LogWarningFormat("Could not find prefab for hittable object: {0}", objType);
                return;
            }
            
            Debug.LogFormat("Filling in {0}: {1} < {2}", objType, currentCount, targetCount);
            for (var i = currentCount; i < targetCount; i++)
            {
                AddTrackObject(objToSpawn.name, Track.Data.Path.RandomRoadsidePoint, Quaternion.Euler(0, 0, Random.Range(0f, 360f)), true);
            }
        }
    }

    /// <summary>
    /// Builds the Director from a random opponent: AI skill equals the campaign difficulty, tuning
    /// is random, it uses battle AI, and it is placed 20 to 99 units from the origin in a random
    /// direction. It carries a random firearm with infinite bullets.
    /// </summary>
    protected Car LoadDirector()
    {
        Racer r = Racer.RandomOpponent;
        r.Avatar = Characters.DirectorOfBR.Avatar;
        r.Name = "Director";
        r.AiSkill = Campaign.Current.Difficulty;
        Car car = Instantiate(GameResources.Instance.CarTemplatePrefab);
        car.IsPsycho = true;
        car.ApplyTuning(CarTuning.Random);
        car.Racer = r;
        car.CarIntelligence = car.gameObject.AddComponent<CarIntelligenceBattle>();
        car.Initialize();
        car.MoveTo(Random.insideUnitCircle.normalized * UnityEngine.Random.Range(20, 100));
        var weapon = GameResources.Instance.RandomFirearmInstance;
        weapon.PickUp(car);
        weapon.InfiniteBullets = true;
        return car;
    }

    protected override void AfterCarsLoaded(List<Car> cars)
    {
        foreach (var c in cars)
        {
            var m = c.Racer.Mission;
            if (m != null)
            {
                m.ApplyFor(c);
            }
        }

        var diff = Campaign.Current.Difficulty;

        // Random.value * 1.5 spans 0 to 1.5, so the chance is about difficulty / 1.5: 10% at 0.15,
        // 50% at 0.75, about 67% at 1.0.
        var directorChance = Random.value * 1.5f < diff;

        // With a human pedestrian in the race, the Director can only appear at difficulty 0.7 or
        // above.
        if (HasHumanPedestrian && diff < 0.7f)
        {
            Debug.LogWarning("Disabling director because of human pedestrian");
            directorChance = false;    
        }

        if (directorChance)
        {
            LoadDirector();
            StartCoroutine(NotifyDirector());
        }

    }

    /// <summary>
    /// Waits 12 seconds, finds the car with player number 1, waits one more frame, then shows a
    /// random Director text; without such a car nothing is shown.
    /// </summary>
    IEnumerator NotifyDirector()
    {
        yield return new WaitForSeconds(12);
        var humanRacer = Car.CarsInGame.FirstOrDefault(c => c.PlayerNumber == 1);
        yield return null;
        if (humanRacer != null)
        {
            Msg.Trigger("msg.on_slow_hud_message", humanRacer.gameObject, MiscUtils.RandomFrom(DirectorTexts));
        }
    }

    /// <summary>
    /// Every car has finished: the results are settled and the campaign menu will show the
    /// rewards.
    /// </summary>
    void OnRaceEndAllFinish()
    {
        FinishCampaignRace(false);
    }

    /// <summary>
    /// Leaving the race once somebody has finished still counts it: the rest get a simulated
    /// finish. Leaving before that abandons the stage.
    /// </summary>
    void OnExitCampaignRace()
    {
        // If nobody has finished yet, nothing is settled here.
        if (RaceTracker.Instance.CurrentRankings.Any(c => c.IsFinished))
        {
            FinishCampaignRace(true);
        }
    }

    bool isSettled;

    /// <summary>
    /// The isSettled guard stops a second message from settling results twice. A forced finish
    /// refreshes the rankings before the final results are set.
    /// </summary>
    void FinishCampaignRace(bool forceFinish)
    {
        if (isSettled)
        {
            return;
        }
        isSettled = true;
        var rankings = FindObjectOfType<RaceRankingsView>();
        if (forceFinish)
        {
            rankings.UpdateRankings(true);
        }
        rankings.SetFinalResults(forceFinish);
        GameRuntime.SetParam(Const.RuntimeCampaignRaceFinished, true);
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_race_end_all_finish", OnRaceEndAllFinish);
        Msg.Subscribe("msg.on_exit_campaign_race", OnExitCampaignRace);
    }

    void OnDestroy()
    {
        Msg.Unsubscribe("msg.on_race_end_all_finish", OnRaceEndAllFinish);
        Msg.Unsubscribe("msg.on_exit_campaign_race", OnExitCampaignRace);
    }

    protected override OwnedCar CarFor(Racer racer)
    {
        return racer.CurrentCar;
    }

    /// <summary>
    /// Racers with the fewest current points come first, then by tuned speed index, where a missing
    /// car or value sorts first, and a random key breaks the remaining ties.
    /// </summary>
    protected override IOrderedEnumerable<Racer> Racers => Campaign.Current.Racers.OrderBy(r => r.PointsCurrent).ThenBy(r => r.CurrentCar?.Car?.SpeedIndexTuned).ThenBy(r=>Random.value);

}
