using System.Collections.Generic;
using UnityEngine;

public static class FactoryTracks {
    /// <summary>
    /// Tracks named here are left out of challenges.
    /// </summary>
    public static readonly string[] ChallengeExclusionList = new string[] {
        "Drag Race"
    };

    public static readonly string[] Names = new string[] {
        "Area 51",
        "Crocodile",
        "Drag Race",
        "Woodchuck",
        "Captain Hook",
        "Deo Juvante",
        "Doublecross",
        "Kacherga",
        "Hamburger",
        "The Loop",
        "Serpent Twist",
        "Frozen Heights",
        "Dirty Hairpins",
        "Soulless City",
        "The Infinite",
        "Double Nascar",
        "Pepperidge Farm",
        "Gunslinger",
        "Secret Satan",
        "Sahara",
        "Yakuza",
        "Tailspin Valley",};

    /// <summary>
    /// Key => Track name
    /// Value => should be removed for days before this date.
    /// </summary>
    /// <see cref="DailyChallengeNamesBefore(string)"/>
    public static Dictionary<string, string> RemoveTracksBeforeDay = new Dictionary<string, string> {
        {"Deo Juvante", "2020-01-28"}
    };

    /// <summary>
    /// Get Factory Track names for a given day. It is checking if Daily challenge configuration has track that should be removed.
    /// Example: Track released at specified day, but never fixed in the game.
    /// </summary>
    public static List<string> DailyChallengeNamesBefore(string day) {
        // Expects a day in month/day/year form. It is reordered into year-month-day so that an
        // ordinal string compare matches date order, which needs zero-padded fields.
        var splited = day.Split('/');
        var key = $"{splited[2]}-{splited[0]}-{splited[1]}";

        var lst = new List<string>(Names);
        foreach (var pair in RemoveTracksBeforeDay) {
            // A track is removed when its cutoff date is later than the given day.
            if (string.Compare(pair.Value, key) > 0) {
                Debug.LogFormat("Removing {0} as it does not belong to the day {1}", pair.Key, key);
                lst.Remove(pair.Key);
            }
        }

        return lst;
    }

    public static readonly string[] SystemNames = new string[] {
        "Car Editor",
        "Campaign Intro Screen",
        "IntroScreen",
        "Demo"
    };
}
