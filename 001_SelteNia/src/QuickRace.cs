/*
 * Holds the custom race setup (racers, laps, difficulty, mode, weapons, demo mode and track title)
 * as one serializable object in the static Current. It moves this setup between
 * ConfigurationState/GameRuntime and a zipped JSON save file. Save copies the live settings into
 * Current before writing, Load copies them back out after reading, and CreateNew starts a blank
 * setup and pushes its defaults out. Player numbers of human racers are kept compact from 1, and
 * track data for generated random tracks is cached by title.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;


[Serializable]
public class QuickRace
{
    /// <summary>
    /// Null until CreateNew runs, or until Load finds a save file.
    /// </summary>
    public static QuickRace Current;

    public List<Racer> Racers = new List<Racer>();
    public int Laps;
    public float Difficulty = 0.5f;
    public RaceMode.RaceModeType Mode;
    public bool UseWeapons;
    public int DemoMode;

    // no need for filename, just title
    public string Track;
    public bool IsTrackCustom = false;

    public const string RandomCustomTrackPrefix = "CustomRaceRandom_";

    public static string SaveFile => $"{Application.persistentDataPath}/Data/Saves/CustomRace.dat";
    public static string TrackSaveDir => $"{Application.persistentDataPath}/Data/Tracks";

    public int RacerCount => this.Racers.Count;

    /// <summary>
    /// Humans sorted by player number, built as a new list on each access.
    /// </summary>
    public List<Racer> HumanRacers => this.Racers
        .Where(r => r.IsHuman)
        .OrderBy(r => r.PlayerNumber)
        .ToList();

    public int HumanRacerCount => HumanRacers.Count;

    public Racer Player1
    {
        get
        {
            // If no racer holds number 1, the numbers are compacted once and the search runs
            // again. Compacting only renumbers humans with a positive number, so the result can
            // still be null, and that case is logged.
            var selected = Racers.Where(r => r.PlayerNumber == 1).FirstOrDefault();
            if (selected == null && Racers.Count > 0)
            {
                // fix the player number assignment
                CompactPlayerNumbers();

                // and find again
                selected = Racers.Where(r => r.PlayerNumber == 1).FirstOrDefault();
            }

            if (selected == null && RacerCount > 0)
            {
                Debug.LogErrorFormat("Cannot find player1 when there are {0} racers in QuickRace!", RacerCount);
            }

            return selected;
        }
    }

    public bool CanAddAnotherRacer(bool showDialogue)
    {
        // Checks the racer count of Current, not of this instance. The cap is 100 racers.
        var can = Current.RacerCount < 100;
        if (!can && showDialogue)
        {
            DialogInput.Instance.ShowInformationDialog(string.Format("You cannot have more than {0} cars in a single race!", 100), null);
            DialogInput.Instance.Shake();
        }

        return can;
    }

    TrackData cachedTrackData;
    string cachedTrackDataTrackName;

    public void ClearTrackDataCache()
    {
        cachedTrackData = null;
        cachedTrackDataTrackName = null;
    }

    public TrackData TrackData
    {
        get
        {
            if (string.IsNullOrEmpty(this.Track))
            {
                return null;
            }

            if (this.Track.StartsWith(RandomCustomTrackPrefix))
            {
                // Generated tracks reuse two slot names whose files get rewritten, so they are
                // read uncached. The result is kept here until the name changes or
                // ClearTrackDataCache is called.
                if (cachedTrackData != null && cachedTrackDataTrackName == Track)
                {
                    return cachedTrackData;
                }
                else
                {
                    cachedTrackDataTrackName = Track;
                    var data = new TrackData();
                    CachedResources.LoadTrackDataUncached(Track, true, data);
                    cachedTrackData = data;
                    return cachedTrackData;
                }
            }

            // custom races will typically use custom tracks
            return CachedResources.LoadTrackData(Track, IsTrackCustom);
        }
    }

    public static void CreateNew()
    {
        // The new setup's field values become the live configuration. For example, Laps 0 sets
        // NumberOfLaps to 0, which the custom race later raises to 1, and difficulty becomes 0.5.
        Current = new QuickRace();

        ConfigurationState.RaceModeType = RaceMode.RaceModeType.Race;
        ConfigurationState.NumberOfLaps = Current.Laps;
        ConfigurationState.DemoMode = Current.DemoMode;
        ConfigurationState.Difficulty = Current.Difficulty;

        GameRuntime.SetParam(Const.UseWeapons, Current.UseWeapons);

        Racer.Selected = null;
    }

    public void AddRacer(Racer r)
    {
        // The first racer added gets number 1 and becomes selected even if it is not human. A
        // later non-human racer keeps whatever number it came with.
        if (Racers.Count == 0)
        {
            // The first one is always P1
            r.PlayerNumber = 1;
            Racer.Selected = r;
        }
        else if (r.IsHuman)
        {
            r.PlayerNumber = NextFreePlayerNumber();
        }

        Racers.Add(r);
    }

    int NextFreePlayerNumber()
    {
        var i = 1;
        // Returns the lowest number not held by a human. With humans numbered 1 and 3, it returns
        // 2.
        while (Racers.Where(r => r.IsHuman).Select(r => r.PlayerNumber).Contains(i))
        {
            i++;
        }

        return i;
    }

    public void UpdateSelectedRacer(Racer r)
    {
        var found = false;
        var car = Racer.Selected?.QuickRaceCar;
        // Replaces the selected racer in place, matched by Id, and carries its car over. The old
        // racer is still in the list when the new number is picked, so a human replacing the only
        // human, number 1, gets 2 until the numbers are compacted.
        for (var i = 0; i < Racers.Count; ++i)
        {
            if (Racer.Selected?.Id == Racers[i].Id)
            {
                found = true;
                if (r.IsHuman)
                {
                    r.PlayerNumber = NextFreePlayerNumber();
                }
                else
                {
                    r.PlayerNumber = 0;
                }

                r.QuickRaceCar = car;

                Racers[i] = r;
                Racer.Selected = r;
                break;
            }
        }

        if (!found)
        {
            Debug.LogWarningFormat("Selected racer {0} was not found in racer list, will just add instead", Racer.Selected?.Name);
            AddRacer(r);
        }
    }

    public void CompactPlayerNumbers()
    {
        var p = 1;
        // Keeps the order but closes gaps: numbers 2 and 5 become 1 and 2. Humans numbered 0 are
        // left out.
        foreach (var h in Racers.Where(r => r.IsHuman && r.PlayerNumber > 0).OrderBy(r => r.PlayerNumber))
        {
            h.PlayerNumber = p++;
        }
    }

    public static void Save()
    {
        // Nothing is written while a factory reset is pending.
        if (FactoryResetButton.IsDeletePending)
        {
            return;
        }

        if (Current != null)
        {
            Current.CompactPlayerNumbers();
            Current.Mode = ConfigurationState.RaceModeType;
            Current.UseWeapons = GameRuntime.GetBool(Const.UseWeapons);
            Current.Difficulty = ConfigurationState.Difficulty;
            Current.Laps = ConfigurationState.NumberOfLaps;
            Current.DemoMode = ConfigurationState.DemoMode;

            FileUtils.WriteTextZipped(SaveFile, JsonUtility.ToJson(Current));
            Debug.LogFormat("Written custom race save file: {0}", SaveFile);
        }
    }

    public static void Load()
    {
        if (File.Exists(SaveFile))
        {
            // Current is replaced only when the file exists. Otherwise it keeps its previous
            // value.
            Current = JsonUtility.FromJson<QuickRace>(FileUtils.ReadTextZipped(SaveFile));
            ConfigurationState.RaceModeType = Current.Mode;
            GameRuntime.SetParam(Const.UseWeapons, Current.UseWeapons);
            ConfigurationState.Difficulty = Current.Difficulty;
            ConfigurationState.NumberOfLaps = Current.Laps;
            ConfigurationState.DemoMode = Current.DemoMode;
        }
    }
}
