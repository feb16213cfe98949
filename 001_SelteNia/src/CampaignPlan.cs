using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds the sequences and list of tracks to play for the Campaign.
/// 
/// This is the basis for making the Campaign into a logically-consistent storyline, and ensuring the difficulty
/// ramps at the right rate.
/// 
/// This deals with:
/// 
///  * Track List: Chooses which 35 tracks get shown in the Campaign. Importantly here it picks the
///    Generation Param set (track loop shape) and the random seed (first 32-bit random roll).
///  * Track Length: Some stages are longer/shorter, at random. This determines how far the player
///    can go on that track.
///  * Missions and Weapons: Picks out the missions to show for each player, and when weapons should be shown.
/// </summary>
[Serializable]
public class CampaignPlan
{
    /// <summary>
    /// All per-stage arrays hold 7 weeks x 5 days = 35 entries, indexed through
    /// CampaignStage.StageIndex.
    /// </summary>
    public string[] StageTemplates = new string[35];
    public int[] StageSeeds = new int[35];
    public Mission.Type[] StageMissions = new Mission.Type[35];
    public Mission.Type[] StageMissionsP2 = new Mission.Type[35];
    public TrackData.Surface[] WeekSurfaces = new TrackData.Surface[7];
    public bool[] StageWeapons = new bool[35];
    public int[] StageLengthMeters = new int[35];
    
    private static readonly TrackData.Surface[] AvailableSurfaces = new TrackData.Surface[]
    {
        TrackData.Surface.Dirt,
        TrackData.Surface.Dirt,
        TrackData.Surface.Snow,
        TrackData.Surface.Snow,
        TrackData.Surface.Tarmac,
        TrackData.Surface.Tarmac,
        TrackData.Surface.Grass, // 40% Grass ^
        TrackData.Surface.Grass, // 40% Grass ^ v
        TrackData.Surface.Grass,
        TrackData.Surface.Grass,
    };

    /// <summary>
    /// Every call removes exactly one entry from mtq, accepted or not, so the loops in Build always
    /// end once the pools run dry. queue is checked as a whole, so a repeat anywhere in that
    /// player's list (not only the previous week) can be dropped.
    /// </summary>
    private static void MaybeEnqueueMission(Queue<Mission.Type> queue, Queue<Mission.Type> mtq, float difficulty)
    {
        Mission.Type queued = mtq.Peek();
        
        // Don't put the same type of mission in back-to-back weeks, usually.
        if (queue.Contains(queued) && UnityEngine.Random.value > 0.5f) // 50% of being able to ignore it.
        {
            // The rejected entry is discarded for good rather than put back, so each draw from the
            // pool happens at most once.
            mtq.Dequeue();
            return; // reroll
        }
                
        bool accepted = false;
        // Accepted only when difficulty is above 0.55, with a chance of difficulty / 3. For
        // example, at difficulty 0.9 the chance is 0.3, and at 1.0 it is about 0.33.
        if (queued == Mission.Type.YOUR_CAR_STOLEN)
        {
            // only possible at higher difficulty.
            if (difficulty > 0.55f && (UnityEngine.Random.value) * 3.00f < difficulty)
            {
                accepted = true;
            }
        }
        else
        {
            // 90% chance for anything else to pass.
            if (UnityEngine.Random.value < 0.9f)
            {
                accepted = true;
            }
        }
        if (accepted)
        {
            queue.Enqueue(mtq.Dequeue());
        }
        else
        {
            mtq.Dequeue();
        }
    }

    /// <summary>
    /// Indexed by day - 1. Day 4 has 0 and can never get a mission. Day 5 is never read from here,
    /// because Build always gives the last day a mission.
    /// </summary>
    private static readonly float[] StageMissionChances = new float[5]
    {
        0.00f,
        0.03f,
        0.05f,
        0.00f,
        1.00f,
    };
    
    /// <summary>
    /// Indexed by day - 1 and scaled by (difficulty + 0.5). For example, day 3 at difficulty 1
    /// gives 0.3 * 1.5 = 0.45.
    /// </summary>
    private static readonly float[] StageWeaponChances = new float[5]
    {
        0.15f,
        0.20f,
        0.30f,
        0.20f,
        0.05f,
    };
    
    private static readonly Mission.Type[] AllMissionsEasy = new Mission.Type[]
    {
        Mission.Type.TINY_CAR,
        Mission.Type.HUGE_CAR,
        Mission.Type.FULL_THROTTLE,
        
        Mission.Type.HIT_OBJ,
        Mission.Type.HIT_OBJ,
        Mission.Type.HIT_OBJ,
        Mission.Type.HIT_OBJ,
        
        Mission.Type.LOCKED_CAMERA,
        
        Mission.Type.SHIELD,
        Mission.Type.SHIELD,
 
        Mission.Type.DISTRIBUTE_SPAM,     
        Mission.Type.DISTRIBUTE_SPAM,     
    };

    private static readonly Mission.Type[] AllMissionsHard = new Mission.Type[]
    {
        Mission.Type.TAKE_DMG,
        Mission.Type.WEAPONIZE,
        Mission.Type.WEAPONIZE,
        
        Mission.Type.ASSASSINATE,
        Mission.Type.ASSASSINATE,
        Mission.Type.ASSASSINATE,
        Mission.Type.ASSASSINATE,
        
        Mission.Type.STAY_ON_TRACK,
        Mission.Type.STAY_ON_TRACK,
        Mission.Type.INVERSE_STEERING,
        
        Mission.Type.FINISH_XTH,
        Mission.Type.FINISH_XTH,
        Mission.Type.MAKE_SURE_CAR_X_COMES_LAST, 
        Mission.Type.MAKE_SURE_CAR_X_COMES_LAST,
        
        Mission.Type.YOUR_CAR_STOLEN, 
        Mission.Type.BE_A_PED,
    };

    private static readonly Mission.Type[] AllMissionsExtra = new Mission.Type[]
    {
        Mission.Type.ASSASSINATE, // 4 ^ v
        Mission.Type.ASSASSINATE,
        Mission.Type.ASSASSINATE,
        Mission.Type.ASSASSINATE,
        
        Mission.Type.BE_A_PED, // 1 extra ^ for a total of 2
        
        Mission.Type.HIT_OBJ, // 4 ^ v
        Mission.Type.HIT_OBJ,
        Mission.Type.HIT_OBJ,
        Mission.Type.HIT_OBJ,
        
        Mission.Type.TAKE_DMG, // 2 ^ v
        Mission.Type.TAKE_DMG,

        Mission.Type.STAY_ON_TRACK, // 2 ^ v
        Mission.Type.STAY_ON_TRACK,
        
        Mission.Type.FINISH_XTH, // 2 ^
        Mission.Type.FINISH_XTH,
    };

    public static CampaignPlan Build(float difficulty)
    {
        // Plan of action here - we have to choose a day for each of the missions of the campaign. We also
        // need to give them the right difficulty.
        // 
        // 1) Choose Surface
        CampaignPlan self = new CampaignPlan();
        
        // Only the first 7 of the 10 shuffled surfaces are read, so the duplicates in
        // AvailableSurfaces act as weights: each week starts with a 4 in 10 chance of Grass and 2
        // in 10 for each other surface.
        TrackData.Surface[] weekSurfaces = AvailableSurfaces.OrderBy((r) => { return UnityEngine.Random.value; }).ToArray();
        
        // 2) Choose Mission Lists
        Queue<Mission.Type> missions = new Queue<Mission.Type>();
        Queue<Mission.Type> missionsP2 = new Queue<Mission.Type>();
        
        // The pools hold 12 easy, 16 hard and 17 extra entries, 45 in all. Player 1 draws first,
        // and player 2 takes what is left.
        Queue<Mission.Type> mtEasy  = new Queue<Mission.Type>(AllMissionsEasy.OrderBy((m) => { return UnityEngine.Random.value; }));
        Queue<Mission.Type> mtHard  = new Queue<Mission.Type>(AllMissionsHard.OrderBy((m) => { return UnityEngine.Random.value; }));
        Queue<Mission.Type> mtExtra  = new Queue<Mission.Type>(AllMissionsExtra.OrderBy((m) => { return UnityEngine.Random.value; }));
        
        // Each week uses at most 2 missions per player (one from days 1 to 4, plus day 5), so 7
        // weeks need at most 14. A list of 15 leaves one spare.
        while (missions.Count < 15 && (mtEasy.Count > 0 || mtHard.Count > 0 || mtExtra.Count > 0))
        {
            if (mtEasy.Count > 0) MaybeEnqueueMission(missions, mtEasy, difficulty);
            if (mtHard.Count > 0) MaybeEnqueueMission(missions, mtHard, difficulty);
            if (mtExtra.Count > 0) MaybeEnqueueMission(missions, mtExtra, difficulty);
        }
        
        while (missionsP2.Count < 15 && (mtEasy.Count > 0 || mtHard.Count > 0 || mtExtra.Count > 0))
        {
            if (mtEasy.Count > 0) MaybeEnqueueMission(missionsP2, mtEasy, difficulty);
            if (mtHard.Count > 0) MaybeEnqueueMission(missionsP2, mtHard, difficulty);
            if (mtExtra.Count > 0) MaybeEnqueueMission(missionsP2, mtExtra, difficulty);
        }
        // Player 2 may find the shared pools already drained by player 1, so they are reshuffled
        // in full and drawing continues.
        if (missionsP2.Count < 15)
        {
            mtEasy  = new Queue<Mission.Type>(AllMissionsEasy.OrderBy((m) => { return UnityEngine.Random.value; }));
            mtHard  = new Queue<Mission.Type>(AllMissionsHard.OrderBy((m) => { return UnityEngine.Random.value; }));
            mtExtra  = new Queue<Mission.Type>(AllMissionsExtra.OrderBy((m) => { return UnityEngine.Random.value; }));
            
            while (missionsP2.Count < 15 && (mtEasy.Count > 0 || mtHard.Count > 0 || mtExtra.Count > 0))
            {
                if (mtEasy.Count > 0) MaybeEnqueueMission(missionsP2, mtEasy, difficulty);
                if (mtHard.Count > 0) MaybeEnqueueMission(missionsP2, mtHard, difficulty);
                if (mtExtra.Count > 0) MaybeEnqueueMission(missionsP2, mtExtra, difficulty);
            }
        }
        // 3) For each day, create a plan.
        TrackData.Surface lastSurface = weekSurfaces[0];
        for (int week = 1; week <= 7; week++)
        {
            // For each week, choose a terrain - but ensure the terrain is different than the previous one.
            TrackData.Surface weekSurface = weekSurfaces[week - 1];
            // The replacement is drawn from the weighted list with the current surface removed, so
            // two weeks in a row never share a surface. Later entries of weekSurfaces are not
            // rechecked here; each week is compared only with the one just before it.
            if (week > 1 && weekSurface == lastSurface)
            {
                weekSurface = AvailableSurfaces
                    .Where((s) => s != weekSurface)
                    .OrderBy((r) => { return UnityEngine.Random.value; })
                    .First();
                weekSurfaces[week - 1] = weekSurface;
            }
            lastSurface = weekSurface;
            Debug.LogFormat("PLAN: Chose surface {0} for week {1}", weekSurface, week);
            
            // Set the terrain for the week.
            self.WeekSurfaces[week - 1] = weekSurface;
            
            // Next, choose the possible track templates.
            TrackGenerationParamsSO[] tPossibles = GameResources.Instance.GenParamsForGroundSurface(weekSurface);
            
            // Next, build the plan for each day.
            bool missionUsed = false;
            for (int day = 1; day <= 5; day++)
            {
                int targetStageIndex = CampaignStage.StageIndex(week, day);
                int dayArrayZero = day - 1;
                
                // Pick the surface and track template!
                TrackGenerationParamsSO param;
                // A fixed template per day is used only when there are at least day + 1 templates;
                // otherwise a random one is picked. The surface needs at least one template, or
                // the indexing throws.
                if (tPossibles.Length > day)
                {
                    param = tPossibles[dayArrayZero];
                }
                else
                {
                    param = tPossibles[UnityEngine.Random.Range(0, tPossibles.Length)];
                }
                
                // Pick if there's a mission or not.
                Mission.Type missionType = Mission.Type.NONE;
                Mission.Type missionTypeP2 = Mission.Type.NONE;
                
                // Queue.Dequeue throws InvalidOperationException on an empty queue, so both
                // mission lists must hold enough entries for every mission stage.
                if (day < 5) // Last stage is boss stage which must always have mission
                {
                    // missionUsed limits days 1 to 4 to one random mission per week.
                    if (!missionUsed && UnityEngine.Random.value < StageMissionChances[dayArrayZero])
                    {
                        missionUsed = true;
                        missionType = missions.Dequeue();
                        missionTypeP2 = missionsP2.Dequeue();
                    }
                }
                else if (day == 5)
                {
                    missionType = missions.Dequeue();
                    missionTypeP2 = missionsP2.Dequeue();
                }
                
                // Pick seed.
                self.StageSeeds[targetStageIndex] = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
                
                // Pick length of the track.
                float lengthMetersPerMeterTrack = UnityEngine.Mathf.Lerp(500f, 800f, difficulty);
                // Both ends rise with the week. In week 1 the range is about 2.29 to 5.43; in week
                // 7 it is 4 to 8. At difficulty 0.5 (650 per unit), week 7 gives lengths of 2600
                // to 5200 meters.
                float timeDifficult = UnityEngine.Random.Range(
                    UnityEngine.Mathf.Lerp(2f, 4f, (float)week / 7f),
                    UnityEngine.Mathf.Lerp(5f, 8f, (float)week / 7f)
                );
                // Rounded up so a stage length is never zero or fractional.
                int stageLength = UnityEngine.Mathf.CeilToInt(lengthMetersPerMeterTrack * timeDifficult);
                self.StageLengthMeters[targetStageIndex] = stageLength;
                
                // Pick stuff
                self.StageMissions[targetStageIndex] = missionType;
                self.StageMissionsP2[targetStageIndex] = missionTypeP2;
                if (missionType != Mission.Type.NONE)
                {
                    Debug.LogFormat("PLAN: Mission: {0} -> {1}", targetStageIndex, missionType);
                }
                if (missionTypeP2 != Mission.Type.NONE)
                {
                    Debug.LogFormat("PLAN: Mission P2: {0} -> {1}", targetStageIndex, missionTypeP2);
                }
                // Weapons are rolled separately from missions, so a stage can have both.
                self.StageWeapons[targetStageIndex] = UnityEngine.Random.value < StageWeaponChances[dayArrayZero] * (difficulty + 0.5f);
                self.StageTemplates[targetStageIndex] = param.name;
            }
        }
        
        return self;
    }
    
    public TrackGenerationParamsSO GenParamsFor(int week, int stage)
    {
        int stageIndex = CampaignStage.StageIndex(week, stage);
        // The error is only logged. The array access that follows still throws
        // IndexOutOfRangeException when the index is past the end.
        if (StageTemplates.Length <= stageIndex)
        {
            Debug.LogErrorFormat("Failing to get track generation params for week {0} stage {1}, stage templates length is {2} and index forstage is {3}!"
                , week
                , stage
                , StageTemplates.Length
                , stageIndex);
        }
        string key = StageTemplates[stageIndex];
        return GameResources.Instance.GenerationParams(key);
    }
}
