using System.Collections.Generic;
using System.Linq;
using SelteNia;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Keeps the race order of every car's Checkpoints, sets car positions, and ends the race: it
/// sends msg.on_race_end once every player car has finished (or every car, when no player drives
/// one) and msg.on_race_end_all_finish once every car has finished.
/// </summary>
public class RaceTracker : MonoBehaviour
{
    public static RaceTracker Instance;

    /// <summary>
    /// The Checkpoints of every car in the race, in start order; empty before the race starts.
    /// </summary>
    public SelteNia.Checkpoints[] Checkpoints = new SelteNia.Checkpoints[0];

    /// <summary>
    /// The cars' Checkpoints in race order, leader first.
    /// </summary>
    public List<SelteNia.Checkpoints> CurrentRankings = new List<SelteNia.Checkpoints>();

    public Driftometer[] Driftometers = new Driftometer[0];

    bool isRaceStarted;
    bool isRaceEnded;
    bool isAllFinished;
    bool isHighScoreSet;

    /// <summary>
    /// The leader's Checkpoints, or null before the race starts.
    /// </summary>
    public SelteNia.Checkpoints WinnerCheckpoints => CurrentRankings.Count > 0 ? CurrentRankings[0] : null;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void OnRaceStart()
    {
        Checkpoints = Car.CarsInGame.Where(c => c.Checkpoints != null).Select(c => c.Checkpoints).ToArray();
        CurrentRankings = new List<SelteNia.Checkpoints>(Checkpoints);
        CollectDriftometers();
        isRaceStarted = true;
        isRaceEnded = false;
        isAllFinished = false;
        isHighScoreSet = false;
        UpdateRankings();
    }

    /// <summary>
    /// Each car's driftometer: the HUD one for player cars, the car's own for AI cars.
    /// </summary>
    void CollectDriftometers()
    {
        Driftometers = Checkpoints.Where(c => c != null && c.Car != null && c.Car.Driftometer != null)
            .Select(c => c.Car.Driftometer).ToArray();
    }

    void FixedUpdate()
    {
        if (!isRaceStarted)
        {
            return;
        }
        UpdateRankings();
    }

    /// <summary>
    /// Sorts the rankings and writes the positions: CurrentPosition from 0 and, outside battles
    /// (where BattleTracker ranks by frags), Car.Position from 1.
    /// </summary>
    void UpdateRankings()
    {
        CurrentRankings.RemoveAll(c => c == null);
        CurrentRankings.Sort();
        for (int i = 0; i < CurrentRankings.Count; i++)
        {
            var cp = CurrentRankings[i];
            cp.CurrentPosition = i;
            if (!RaceMode.IsBattle && cp.Car != null)
            {
                cp.Car.Position = i + 1;
            }
        }
    }

    void OnCarFinished(GameObject carGO)
    {
        if (!isRaceStarted)
        {
            return;
        }
        UpdateRankings();
        CollectDriftometers();
        // Checked after this frame's finish handlers, so the results view has written every result.
        Invoke(nameof(CheckRaceEnd), 0f);
    }

    void CheckRaceEnd()
    {
        var cars = CurrentRankings.Where(c => c.Car != null).ToList();
        var playerCars = cars.Where(c => c.Car.IsPlayer).ToList();
        var allFinished = cars.All(c => c.IsFinished);

        // Battles end on time, in BattleTracker.
        if (!isRaceEnded && !RaceMode.IsBattle)
        {
            if (playerCars.Count > 0 ? playerCars.All(c => c.IsFinished) : allFinished)
            {
                isRaceEnded = true;
                SetHighScore(true);
                Msg.Trigger("msg.on_race_end");
            }
        }

        if (!isAllFinished && allFinished)
        {
            isAllFinished = true;
            Msg.Trigger("msg.on_race_end_all_finish");
        }
    }

    /// <summary>
    /// Time attack only: sends each player's best lap and its ghost to the track's leaderboard (or
    /// the daily one), once per race. notify shows the submitted time to the player.
    /// </summary>
    public void SetHighScore(bool notify)
    {
        if (isHighScoreSet || !RaceMode.IsTimeAttack || Track.Current == null)
        {
            return;
        }
        isHighScoreSet = true;

        foreach (var car in Car.PlayerCars.ToArray())
        {
            if (car == null || car.Driftometer == null || !car.Driftometer.HasBestLapTime)
            {
                continue;
            }
            car.StopGhostRecording();
            var bestLap = car.Driftometer.BestLapTime;
            var ghost = car.BestLapGhost;
            if (GameRuntime.GetBool(Const.IS_DAILY_RACE))
            {
                SteamLeaderboards.WriteDailyLeaderboardEntry(GameRuntime.GetString(Const.CURRENT_LEADERBOARD_NAME), bestLap, ghost);
            }
            else
            {
                SteamLeaderboards.WriteTrackLeaderboardEntry(Track.Current.Data, car.CarSO, bestLap, ghost);
            }
            if (notify)
            {
                Msg.Trigger("msg.on_hud_message", car.gameObject, "Best Lap", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}s", bestLap));
            }
        }
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_race_start", OnRaceStart);
        Msg.Subscribe("msg.on_car_finished", new UnityAction<GameObject>(OnCarFinished));
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_race_start", OnRaceStart);
        Msg.Unsubscribe("msg.on_car_finished", new UnityAction<GameObject>(OnCarFinished));
    }
}
