/*
 * Static flags built from ConfigurationState.RaceModeType and runtime switches, which other code
 * such as the battle wall reads before acting; ModeName turns them into a display string.
 */
using System.Collections.Generic;
using UnityEngine;

public class RaceMode
{
    public enum RaceModeType {
        Race,       /*1st Place Race* */
        TimeAttack, /*Raceoff to see who's the fastest* */
        CarBattle,  /*Free for All, last one standing* */
        Elimination /*Checkpoint race, last one left behind*/
    };

    static List<RaceModeType> AllModes = new List<RaceModeType> {
        RaceModeType.Race,
        RaceModeType.TimeAttack,
        RaceModeType.CarBattle,
    };

    /// <summary>
    /// Nitro is off in Time Attack, and also in any mode while the ForceCollectible runtime flag is
    /// set.
    /// </summary>
    public static bool CanUseNitro {
        get { return ConfigurationState.RaceModeType != RaceModeType.TimeAttack && !GameRuntime.GetBool(Const.ForceCollectible); }
    }

    /// <summary>
    /// CarBattle only counts as a battle while the Waypoint runtime flag is false.
    /// </summary>
    public static bool IsBattle {
        get { return !GameRuntime.GetBool(Const.Waypoint) && ConfigurationState.RaceModeType == RaceModeType.CarBattle; }
    }

    public static bool IsRace {
        get { return ConfigurationState.RaceModeType == RaceModeType.Race; }
    }

    public static bool IsTimeAttack {
        get { return ConfigurationState.RaceModeType == RaceModeType.TimeAttack; }
    }

    public static bool IsCampaign {
        get { return Campaign.Current != null; }
    }

    /// <summary>
    /// The checks run Race, then Time Attack, then Battle, so Elimination, or CarBattle with the
    /// Waypoint flag set, falls through to Unknown Mode.
    /// </summary>
    public static string ModeName {
        get {
            if (IsRace) {
                return "Race";
            }

            if (IsTimeAttack) {
                return "Time Attack";
            }

            if (IsBattle) {
                return "Car Battle";
            }

            return "Unknown Mode";
        }
    }
}
