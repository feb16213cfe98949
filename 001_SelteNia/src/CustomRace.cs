/*
 * Runs a race from the saved quick race setup in QuickRace.Current: it picks and orders the
 * racers, loads that setup's track and lap count, and gives each racer the car already stored on
 * it. In time attack only human racers take part, the leaderboard is fetched early when Steam
 * stats are ready, and every car gets a ghost recorder once cars are loaded. Leaderboard objects
 * put into GameRuntime are removed again when the component is destroyed.
 */
using System.Linq;
using SelteNia;
using UnityEngine;

public class CustomRace : BaseRace
{
    protected override string RaceType => "CustomRace";

    /// <summary>
    /// Time attack keeps only humans, in random order. Otherwise all racers are sorted by tuned
    /// speed index, lowest first, with ties shuffled. A racer with no car gets a null key, which
    /// LINQ sorts first.
    /// </summary>
    protected override System.Linq.IOrderedEnumerable<Racer> Racers =>
        isTimeAttack
            ? QuickRace.Current.Racers.Where(r => r.IsHuman).OrderBy(r => Random.value)
            : QuickRace.Current.Racers.OrderBy(r => r.QuickRaceCar?.Car?.SpeedIndexTuned).ThenBy(r => Random.value);


    protected override void PrepareStage()
    {
        GameRuntime.SetParam(Const.LoadingTrackData, false);
        GameRuntime.SetParam(Const.LoadingRandomTrackData, true);

        Track.Data = QuickRace.Current.TrackData;

        var isSteamStatsReady = true;
        isSteamStatsReady = SteamManager.Initialized && SteamStats.Instance.IsStatsReceived;


        if (isTimeAttack && isSteamStatsReady)
        {
            // load greedily as soon as steam stat receives
            LoadTimeAttackLeaderboard(QuickRace.Current.Player1.QuickRaceCar.Car);
        }


        // At least one lap, even if the configuration holds 0, as it does after
        // QuickRace.CreateNew. ForceSingleLap then overrides this to exactly one.
        GameRuntime.SetParam(Const.NumberOfLaps, Mathf.Max(1, ConfigurationState.NumberOfLaps));

        if (GameRuntime.GetBool(Const.ForceSingleLap))
        {
            GameRuntime.SetParam(Const.NumberOfLaps, 1);
        }

        LoadTrackObjects();
        Track.Load();

        // A failure while building the activity text, such as a missing Player1 or car, is only
        // logged, so stage preparation still finishes.
        try
        {
            if (isTimeAttack)
            {
                var activity = $"{QuickRace.Current.Track} / {QuickRace.Current.Player1.QuickRaceCar.Car.Model}";
                Msg.Trigger("msg.on_discord_activity_instanced", "In Time Attack", activity);
            }
            else
            {
                Msg.Trigger("msg.on_discord_activity_instanced", "In Custom Race", $"{Track.Data.Title} ({RaceMode.ModeName})");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogErrorFormat("Could not notify discord about quick race time attack: {0}", e.Message);
            Debug.LogException(e);
        }
    }

    protected override void AfterCarsLoaded(System.Collections.Generic.List<Car> cars)
    {
        if (!isTimeAttack)
        {
            return;
        }

        foreach (var c in cars)
        {
            // Each car gets its own recorder and ghost instance, and its checkpoints hold that
            // recorder as Ghost.
            var recorder = c.gameObject.AddComponent<CarGhostRecorder>();
            recorder.SetCarGhost(Instantiate(GameResources.Instance.CarGhostPrefab));
            c.Checkpoints.Ghost = recorder;
        }
    }

    protected override SelteNia.OwnedCar CarFor(Racer racer) => racer.QuickRaceCar /* should have assigned */;

    void OnDestroy()
    {
        // Clears the leaderboard ghost and personal best entry, so a later race does not see
        // values left over from this one.
        GameRuntime.RemoveObject<GhostData>(Const.LeaderboardGhostData);
        GameRuntime.RemoveObject<Steamworks.LeaderboardEntry_t>(Const.TimeAttackPersonalBestLeaderboardEntry);
    }
}
