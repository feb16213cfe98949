/*
 * Builds the mission a racer gets for a campaign stage. A mission type is either drawn from one of
 * three weight tables (player, fake AI, real AI) or passed in directly. ApplyType then sends it to
 * a factory that creates a Mission, fills in targets, description and tip, and stores it on
 * racer.Mission. Targets scale with the week, difficulty and hardcore flag read from
 * Campaign.Current, so a campaign must be loaded before any call. The car-stolen mission also
 * changes campaign state: it removes the racer's current car, increments the loss counter and
 * saves at once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public static class GenerateMission
{
    /// <summary>
    /// Singular names of the objects a hit mission can target. HitObjMission uses one random index
    /// into both this list and OBJ_TYPES_PL, so the two must keep the same length and order. These
    /// exact strings also pick the target-count case in HitObjMission's switch.
    /// </summary>
    public static readonly List<string> OBJ_TYPES = new List<string> {
        "Traffic Cone",
        "Porta Potty",
        "Bush",
        "Pedestrian",
        "Snowman"
    };
    /// <summary>
    /// Plural display names, index-aligned with OBJ_TYPES, shown when the target count is above
    /// one.
    /// </summary>
    public static readonly List<string> OBJ_TYPES_PL = new List<string> {
        "Traffic Cones",
        "Porta Potties",
        "Bushes",
        "Pedestrians",
        "Snowmen"
    };

    /// <summary>
    /// Weights for player missions. The dictionary is rebuilt on every read, so the car-stolen
    /// weight reflects the campaign state at the moment of each draw.
    /// </summary>
    private static Dictionary<Mission.Type, int> MissionWeights
    {
        get {
            Dictionary<Mission.Type, int> weightDict = new Dictionary<Mission.Type, int>();
            weightDict.Add(Mission.Type.HIT_OBJ, 10);
            weightDict.Add(Mission.Type.ASSASSINATE, 10);
            weightDict.Add(Mission.Type.TINY_CAR, 7);
            weightDict.Add(Mission.Type.HUGE_CAR, 7);
            weightDict.Add(Mission.Type.INVERSE_STEERING, 4);
            weightDict.Add(Mission.Type.MAKE_SURE_CAR_X_COMES_LAST, 7);
            weightDict.Add(Mission.Type.WEAPONIZE, 7);
            weightDict.Add(Mission.Type.TAKE_DMG, 7);
            weightDict.Add(Mission.Type.STAY_ON_TRACK, 7);
            weightDict.Add(Mission.Type.LOCKED_CAMERA, 5);
            weightDict.Add(Mission.Type.FINISH_XTH, 7);
            weightDict.Add(Mission.Type.FULL_THROTTLE, 7);
            weightDict.Add(Mission.Type.BE_A_PED, 5);
            weightDict.Add(Mission.Type.SHIELD, 7);
            weightDict.Add(Mission.Type.DISTRIBUTE_SPAM, 7);
            weightDict.Add(Mission.Type.YOUR_CAR_STOLEN, YourCarStolenChance());
            return weightDict;
        }
    }

    /// <summary>
    /// Table ForStage uses when fakeAiMission is set; it has none of the tiny or huge car,
    /// pedestrian or car-stolen types.
    /// </summary>
    private static Dictionary<Mission.Type, int> FakeAIMissionWeights
    {
        get {
            Dictionary<Mission.Type, int> weightDict = new Dictionary<Mission.Type, int>();
            weightDict.Add(Mission.Type.HIT_OBJ, 10);
            weightDict.Add(Mission.Type.ASSASSINATE, 10);
            weightDict.Add(Mission.Type.TAKE_DMG, 7);
            weightDict.Add(Mission.Type.FINISH_XTH, 7);
            weightDict.Add(Mission.Type.LOCKED_CAMERA, 7);
            weightDict.Add(Mission.Type.INVERSE_STEERING, 7);
            weightDict.Add(Mission.Type.STAY_ON_TRACK, 7);
            return weightDict;
        }
    }
    /// <summary>
    /// Table behind RandomizedRealAIMission; like the others, a fresh dictionary is built on each
    /// read.
    /// </summary>
    private static Dictionary<Mission.Type, int> RealAIMissionWeights
    {
        get {
            Dictionary<Mission.Type, int> weightDict = new Dictionary<Mission.Type, int>();
            weightDict.Add(Mission.Type.FULL_THROTTLE, 10);
            weightDict.Add(Mission.Type.TINY_CAR, 8);
            weightDict.Add(Mission.Type.HUGE_CAR, 6);
            weightDict.Add(Mission.Type.MAKE_SURE_CAR_X_COMES_LAST, 6);
            weightDict.Add(Mission.Type.FINISH_XTH, 10);
            weightDict.Add(Mission.Type.SHIELD, 10);
            weightDict.Add(Mission.Type.DISTRIBUTE_SPAM, 4);
            return weightDict;
        }
    }

    public static Mission.Type RandomizedRealAIMission => MiscUtils.RandomWeighted(RealAIMissionWeights);

    /// <summary>
    /// Returns the YOUR_CAR_STOLEN weight, from 0 to 10, and is zero below difficulty 0.55.
    /// Otherwise each week past the third adds a point, up to 5, multiplied by ceil(0.5 +
    /// difficulty - TimesCarLost), and hardcore adds 3 - TimesCarLost. Example: week 6, difficulty
    /// 0.8, no losses gives 3 * ceil(1.3) = 6, or 9 in hardcore. After one loss it is 3 * 1 = 3, or
    /// 5 in hardcore.
    /// </summary>
    private static int YourCarStolenChance() {
        if (Campaign.Current.Difficulty < 0.55f) {
            return 0;
        }
        var chance = Mathf.Clamp(Campaign.Current.CurrentWeek - 3, 0, 5);
        // With two or more losses this factor is 0 or negative; the final clamp turns any negative
        // total into 0.
        chance *= Mathf.CeilToInt(0.5f + Campaign.Current.Difficulty - Campaign.Current.TimesCarLost);
        if (Campaign.Current.IsHardcore) {
            // This applies even in weeks 1 to 3, where the week term is zero, so hardcore
            // campaigns can get a nonzero weight early.
            chance += (3 - Campaign.Current.TimesCarLost);
        }
        var finalChance = Mathf.Clamp(chance, 0, 10);
        Debug.LogFormat("Car stolen chance: {0}", finalChance);
        return finalChance;
    }

    /// <summary>
    /// Draws from the player table, or from the fake-AI table when fakeAiMission is set, and
    /// applies the result.
    /// </summary>
    public static void ForStage(CampaignStage stage, Racer racer, Mission previous, bool fakeAiMission = false)
    {
        var mType = MiscUtils.RandomWeighted(fakeAiMission ? FakeAIMissionWeights : MissionWeights);
        ApplyType(stage, racer, mType);
    }

    /// <summary>
    /// Applies a type the caller already chose, such as one from RandomizedRealAIMission, with no
    /// draw.
    /// </summary>
    public static void ForStageAI(CampaignStage stage, Mission.Type selectedMission, Racer racer) {
        ApplyType(stage, racer, selectedMission);
    }

    /// <summary>
    /// Same as ForStageAI with the parameters reordered. The type is applied without looking at any
    /// weights or allow flags.
    /// </summary>
    public static void Force(CampaignStage stage, Racer racer, Mission.Type type) {
        ApplyType(stage, racer, type);
    }

    /// <summary>
    /// Dead racers keep whatever mission they had. A type with no case here leaves racer.Mission
    /// unchanged.
    /// </summary>
    private static void ApplyType(CampaignStage stage, Racer racer, Mission.Type mType) {
        if (racer.IsDead) {
            return;
        }
        switch (mType)
        {
            case Mission.Type.HIT_OBJ:
                racer.Mission = HitObjMission(racer, stage);
                break;
            case Mission.Type.ASSASSINATE:
                racer.Mission = AssassinatePedMission(racer, stage);
                break;
            case Mission.Type.BE_A_PED:
                racer.Mission = BePedestrianMission(racer, stage);
                break;
            case Mission.Type.YOUR_CAR_STOLEN:
                racer.Mission = YourCarStolenMission(racer, stage);
                break;
            case Mission.Type.TINY_CAR:
                racer.Mission = TinyCarMission(racer, stage);
                break;
            case Mission.Type.HUGE_CAR:
                racer.Mission = HugeCarMission(racer, stage);
                break;
            case Mission.Type.WEAPONIZE:
                racer.Mission = WeaponizeMission(racer, stage);
                break;
            case Mission.Type.STAY_ON_TRACK:
                racer.Mission = StayOnTrackMission(racer, stage);
                break;
            case Mission.Type.INVERSE_STEERING:
                racer.Mission = InverseSteeringMission(racer, stage);
                break;
            case Mission.Type.FULL_THROTTLE:
                racer.Mission = FullThrottleMission(racer, stage);
                break;
            case Mission.Type.TAKE_DMG:
                racer.Mission = TakeDamageMission(racer, stage);
                break;
            case Mission.Type.FINISH_XTH:
                racer.Mission = FinishXthMission(racer, stage);
                break;
            case Mission.Type.LOCKED_CAMERA:
                racer.Mission = LockedCamera(racer, stage);
                break;
            case Mission.Type.MAKE_SURE_CAR_X_COMES_LAST:
                racer.Mission = MakeCarComeLastMission(racer, stage);
                break;
            case Mission.Type.SHIELD:
                racer.Mission = ShieldMission(racer, stage);
                break;
            case Mission.Type.DISTRIBUTE_SPAM:
                racer.Mission = DistributeSpamMission(racer, stage);
                break;
        }
    }

    public static Mission ShieldMission(Racer racer, CampaignStage stage) {
        var m = new Mission(Mission.Type.SHIELD, racer, true) {
            Description = "Complete the race equipped with a Force Field",
            Tip = "Remember Newton's 3rd law"
        };
        return m;
    }

    /// <summary>
    /// The target is a random other living racer. If no other racer is alive, FirstOrDefault leaves
    /// TargetRacer null.
    /// </summary>
    public static Mission MakeCarComeLastMission(Racer racer, CampaignStage stage) {
        var m = new Mission(Mission.Type.MAKE_SURE_CAR_X_COMES_LAST, racer, false) {
            TargetRacer = Campaign.Current.AliveRacers
                .Where(r => r.Id != racer.Id)
                .OrderBy(r => Random.value)
                .FirstOrDefault(),
            Tip = "Target car will be marked."
        };
        return m;
    }

    public static Mission AssassinatePedMission(Racer racer, CampaignStage stage) {
        var m = new Mission(Mission.Type.ASSASSINATE, racer, false);
        // Counts by week: 1 in weeks 1 and 2, then 1 or 2 in weeks 3 and 4, since integer
        // Random.Range excludes its upper bound. From week 5 on it is 2 to 5. Hardcore doubles
        // these, giving 4 to 10 late in the campaign.
        switch (Campaign.Current.CurrentWeek)
        {
            case 1:
            case 2:
                m.HitObjectTargetAmount = 1;
                break;
            case 3:
            case 4:
                m.HitObjectTargetAmount = Random.Range(1, 3);
                break;
            default:
                m.HitObjectTargetAmount = Random.Range(2, 6);
                break;
        }
        if (Campaign.Current.IsHardcore) {
            m.HitObjectTargetAmount *= 2;
        }
        m.Tip = "You can use Photo Mode to find targets and plan your hits";
        return m;
    }

    public static Mission TakeDamageMission(Racer racer, CampaignStage stage) {
        var m = new Mission(Mission.Type.TAKE_DMG, racer, false);
        // Used only when the racer has no current car; otherwise the car's MaxHealth replaces it.
        int maxHealth = Random.Range(20, 80);
        if (racer.CurrentCar?.Car != null) {
            maxHealth = racer.CurrentCar.Car.MaxHealth;
        }
        // The damage target is 50 to 80 percent of max health, rounded up: MaxHealth 100 gives 50
        // to 80.
        m.HitObjectTargetAmount = Mathf.CeilToInt( Random.Range(maxHealth * 0.5f, maxHealth * 0.8f));
        m.Tip = "Driving into obstacles is the fastest way to take damage";
        return m;
    }
    
    public static Mission DistributeSpamMission(Racer racer, CampaignStage stage) {
        var m = new Mission(Mission.Type.DISTRIBUTE_SPAM, racer, false);
        // One flyer per 100 units of stage distance, varied by ±20 percent: a 3000 m stage asks
        // for 24 to 36.
        float km = stage.Distance / 100f;
        m.HitObjectTargetAmount = Mathf.RoundToInt(km * Random.Range(0.8f, 1.2f));
        m.Tip = TextUtils.FillInActionButtons("Keep pressing {Action.Fire} to print those flyers");
        return m;
    }

    public static Mission FinishXthMission(Racer racer, CampaignStage stage) {
        var m = new Mission(Mission.Type.FINISH_XTH, racer, false);
        // Half the number of living racers who will drive; racers flagged as pedestrians are not
        // counted.
        float amountOfRacers = Campaign.Current.AliveRacers.Count(r => !r.IsPedestrianForNextRace) / 2f;
        // The offset is (1 + half) / 2. With 10 drivers: half is 5 and the offset 3, so the range
        // is 2 to 8, giving positions 2 to 7 because the top is excluded. The lower bound never
        // goes below 2.
        float randomOffset = Mathf.Lerp(1, amountOfRacers, 0.5f);
        
        int minRange = Mathf.Max(Mathf.FloorToInt(amountOfRacers - randomOffset), 2);
        int maxRange = Mathf.CeilToInt(amountOfRacers + randomOffset);
        int desiredPosition = Random.Range(minRange, maxRange);
        // Mathf.Sign yields +1 or -1, so about half of these missions store a negative position.
        m.HitObjectTargetAmount = desiredPosition * (int)Mathf.Sign(Random.value - 0.5f);

        m.Tip = string.Format("Keep an eye on your position marker in top right corner");
        return m;
    }

    public static Mission LockedCamera(Racer racer, CampaignStage stage) {
        var m = new Mission(Mission.Type.LOCKED_CAMERA, racer, false) {
            Description = "Complete the race without changing camera settings",
            Tip = "If penalty seems less painful than driving with current camera settings, just change it!"
        };
        return m;
    }

    public static Mission StayOnTrackMission(Racer racer, CampaignStage stage)
    {
        var m = new Mission(Mission.Type.STAY_ON_TRACK, racer, false);
        var difficulty = Campaign.Current.Difficulty;
        // Seconds allowed off-road: 3 to 8, scaled by 1.5 - difficulty. Difficulty 0.5 keeps 3 to
        // 8; difficulty 1 gives 2 to 4 after rounding.
        m.HitObjectTargetAmount = Mathf.RoundToInt(Random.Range(3f, 8f) * (1.5f - difficulty));
        m.Description = string.Format("Don't go off-road for more than {0} seconds at a time", m.HitObjectTargetAmount);
        m.Tip = "Take it slow on the corners, and it will be fine!";
        return m;
    }

    public static Mission TinyCarMission(Racer racer, CampaignStage stage) {
        var m = new Mission(Mission.Type.TINY_CAR, racer, true) {
            Description = "Complete the race with tiny car",
            Tip = "You can fit through smaller gaps you normaly would"
        };
        return m;
    }
    
    public static Mission WeaponizeMission(Racer racer, CampaignStage stage) {
        var m = new Mission(Mission.Type.WEAPONIZE, racer, true) {
            Description = "Complete the race with weaponized cars",
            Tip = "Try to stay alive."
        };
        return m;
    }

    public static Mission HugeCarMission(Racer racer, CampaignStage stage)
    {
        var m = new Mission(Mission.Type.HUGE_CAR, racer, true) {
            Description = "Complete the race with enlarged car",
            Tip = "Bigger size means you can do more damage to other cars!"
        };
        return m;
    }

    public static Mission InverseSteeringMission(Racer racer, CampaignStage stage)
    {
        var m = new Mission(Mission.Type.INVERSE_STEERING, racer, true) {
            Description = "Complete the race with your steering inverted",
            Tip = "If you could just use the controller upside down..."
        };
        return m;
    }

    public static Mission FullThrottleMission(Racer racer, CampaignStage stage)
    {
        var m = new Mission(Mission.Type.FULL_THROTTLE, racer, true) {
            Description = "Complete the race with your throttle stuck at 100%",
            Tip = "Focus on steering and avoid any obstacles"
        };
        return m;
    }

    /// <summary>
    /// changeOfTakingPhotos is the chance of the modifier form. The flag set first keeps this racer
    /// out of FinishXthMission's driver count.
    /// </summary>
    public static Mission BePedestrianMission(Racer racer, CampaignStage stage, float changeOfTakingPhotos = 0.66f) {
        racer.IsPedestrianForNextRace = true;
        var m = new Mission(Mission.Type.BE_A_PED, racer, Random.value < changeOfTakingPhotos);

        if (m.IsModifier) {
            m.Description = "Participate in the race as a pedestrian";
        }
        else {
            m.HitObjectType = "Photo";
            // Photo target of 1 to Laps * 3 - 1: a one-lap stage asks for 1 or 2.
            m.HitObjectTargetAmount = Random.Range(1, stage.Laps * 3);
        }
        m.Tip = "Don't stand too close to the track!";
        return m;
    }

    public static Mission YourCarStolenMission(Racer racer, CampaignStage stage) {
        // A racer with no cars cannot lose one. They get a pedestrian mission with the photo
        // chance argument at 1.0, and no car is removed or loss counted.
        if (racer.OwnedCars.Count == 0) {
            return BePedestrianMission(racer, stage, 1.0f);
        }
        racer.IsPedestrianForNextRace = true;
        racer.RemoveCar(racer.CurrentCar);
        Campaign.Current.TimesCarLost++;
        // Saved at once, so the lost car and the higher loss count, which lowers future steal
        // weights, persist before the race starts.
        Campaign.SaveState();
        var m = new Mission(Mission.Type.YOUR_CAR_STOLEN, racer, Random.value > 0.5f);

        if (m.IsModifier) {
            m.Description = "Your car was stolen";
        }
        else {
            m.HitObjectType = "Photo";
            // Photo target of 1 to Laps.
            m.HitObjectTargetAmount = Random.Range(1, stage.Laps + 1);
        }

        m.Tip = "Better start saving money for a new car";
        return m;

    }

    public static Mission HitObjMission(Racer racer, CampaignStage stage)
    {
        var m = new Mission(Mission.Type.HIT_OBJ, racer, false);
        // About one in five hit missions is negative, and its tip tells the player to avoid the
        // marked objects.
        m.IsNegative = Random.value > 0.8f;
        
        if (m.IsNegative)
        {
            m.Tip = "Avoid driving into marked objects at any cost";
        }
        else
        {
            m.Tip = "Look for marked objects";
        }
        
        string rndType;
        
        // A single index selects from both the singular and the plural name lists.
        int selected = Random.Range(0, OBJ_TYPES.Count);
        rndType = OBJ_TYPES[selected];
        var rndTypePL = OBJ_TYPES_PL[selected];
        m.HitObjectType = rndType;
        CachedResources.LoadCampaignTrackData(stage);

        // Scales counts from 0.5x at difficulty 0 up to 1x at difficulty 1.
        float difficulty = Mathf.Lerp(0.5f, 1f, Campaign.Current.Difficulty);

        switch (rndType)
        {
            case "Traffic Cone":
                m.HitObjectTargetAmount = Mathf.CeilToInt(Random.Range(10, 40) * difficulty);
                break;
            
            case "Porta Potty":
                m.HitObjectTargetAmount = Mathf.CeilToInt(Random.Range(1, 7) * difficulty);
                break;

            case "Bush":
                m.HitObjectTargetAmount = Mathf.CeilToInt(Random.Range(3, 10) * difficulty);
                break;
            
            case "Pedestrian":
                m.HitObjectTargetAmount = Mathf.CeilToInt(Random.Range(10, 30) * difficulty);
                break;

            // Reached by Snowman, which gets 1 to 9 before scaling.
            default:
                m.HitObjectTargetAmount = Mathf.CeilToInt(Random.Range(1, 10) * difficulty);
                break;
        }

        if (m.IsNegative)
        {
            // For negative missions the count becomes round(count * (1.1 - difficulty)) - 1, kept
            // between 0 and ceil(5 * (2 - difficulty)). Example at difficulty 0: 20 cones scale to
            // 10, then 11 - 1 = 10, within the cap of 10. At difficulty 1, 20 gives 2 - 1 = 1.
            m.HitObjectTargetAmount = Mathf.Clamp(Mathf.RoundToInt(m.HitObjectTargetAmount * (1.1f - Campaign.Current.Difficulty))-1, 0, Mathf.CeilToInt(5 * (2 - Campaign.Current.Difficulty)));
            m.InDrift = false;
        }
        else {
            // With a probability equal to difficulty, InDrift is rolled true 70 percent of the
            // time; otherwise it stays as the constructor left it.
            if (Random.value < Campaign.Current.Difficulty)
            {
                m.InDrift = Random.value > 0.3f;
            }
        }

        // Counts of 0 or 1 use the singular name.
        if (m.HitObjectTargetAmount > 1)
        {
            m.HitObjectTypeDisplay = rndTypePL;
        }
        else
        {
            m.HitObjectTypeDisplay = rndType;
        }
        
        return m;
    }
}
