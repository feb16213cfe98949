/*
 * Runs a race with random racers, cars and track, in one of three forms chosen from GameRuntime
 * flags. Time attack uses one car on a chosen or random factory track. A weapons battle and a
 * plain race both use a generated track, and the plain race also gets random laps and weapons. In
 * time attack each car gets a ghost recorder, and the leaderboard loads early when Steam stats are
 * ready.
 */
using SelteNia;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RandomRace : BaseRace
{
    /// <summary>
    /// CarFor reads this car, so it stays null until PrepareStage has chosen one.
    /// </summary>
    private CarSO randomTimeAttackCar;


    protected override string RaceType => "RandomRace";

    protected override System.Linq.IOrderedEnumerable<Racer> Racers
    {
        get
        {
            // 3 to 7 cars. Time attack forces one car, and that racer is then the human.
            var carCount = Random.Range(3, 8);
            if (RaceMode.IsTimeAttack)
            {
                carCount = 1;
            }

            var playerOrder = Random.Range(0, carCount);

            var racers = new List<Racer>();
            for (var i = 0; i < carCount; i++)
            {
                var racer = Racer.RandomOpponent;

                if (i == playerOrder)
                {
                    racer.IsHuman = true;
                    racer.PlayerNumber = 1;

                    if (!string.IsNullOrWhiteSpace(Progression.State.LastUsedNameForP1))
                    {
                        racer.Name = Progression.State.LastUsedNameForP1;
                    }
                    else
                    {
                        var name = PlatformUtils.GetPlayerName();
                        if (!string.IsNullOrWhiteSpace(name))
                        {
                            racer.Name = name;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(Progression.State.LastUsedAvatarForP1))
                    {
                        racer.Avatar = Progression.State.LastUsedAvatarForP1;
                    }
                }

                racers.Add(racer);
            }

            // Shuffles the list so the human's slot index does not decide the order.
            return racers.OrderBy(r => Random.value);
        }
    }

    protected override SelteNia.OwnedCar CarFor(Racer racer)
    {
        OwnedCar ownedCar;

        // In time attack, every car uses the one chosen model with time trial tuning. Other races
        // draw a balanced car for each racer.
        if (GameRuntime.GetBool(Const.RandomRaceIsTimeAttack))
        {
            ownedCar = new OwnedCar(randomTimeAttackCar);
            ownedCar.Tuning = CarTuning.TimeTrial;
        }
        else
        {
            ownedCar = new OwnedCar(CachedResources.GetRandomBalancedCar());
            ownedCar.Tuning = CarTuning.Random;
        }

        return ownedCar;
    }

    protected override void PrepareStage()
    {
        ConfigurationState.DemoMode = 0;

        if (GameRuntime.GetBool(Const.RandomRaceIsTimeAttack))
        {
            if (!string.IsNullOrWhiteSpace(GameRuntime.GetString(Const.RandomRaceTrackTitle)))
            {
                // coming from track leaderboard
                this.randomTimeAttackCar = TrackLeaderboardMenu.LastSelectedCar;
                this.LoadRandomTimeAttackTrack(TrackLeaderboardMenu.LastSelectedTrack);
            }
            else
            {
                this.randomTimeAttackCar = CachedResources.GetRandomFactoryCar();
                this.LoadRandomTimeAttackTrack();
            }
        }
        else if (GameRuntime.GetBool(Const.RandomRaceUseWeapons))
        {
            this.LoadRandomTrack();
        }
        else
        {
            // Integer range 1 to 4 laps. Weapons are on when Random.value is above 0.7, roughly
            // 30% of the time.
            GameRuntime.SetParam(Const.NumberOfLaps, Random.Range(1, 5));
            GameRuntime.SetParam(Const.UseWeapons, Random.value > 0.7f);
            LoadRandomTrack();
        }
    }

    protected override void AfterCarsLoaded(List<Car> cars)
    {
        if (!GameRuntime.GetBool(Const.RandomRaceIsTimeAttack))
        {
            // nothing else to do
            return;
        }

        // enable ghost functionality
        foreach (var c in cars)
        {
            var recorder = c.gameObject.AddComponent<CarGhostRecorder>();
            recorder.SetCarGhost(Instantiate(GameResources.Instance.CarGhostPrefab));
            c.Checkpoints.Ghost = recorder;
        }

        if (isTimeAttack)
        {
            // A weekly challenge takes its activity text from the leaderboard menu's selection
            // rather than from the loaded track.
            if (GameRuntime.GetBool(Const.IsWeeklyChallenge))
            {
                var activity = $"{TrackLeaderboardMenu.LastSelectedTrack.Title} / {TrackLeaderboardMenu.LastSelectedCar.Model}";
                Msg.Trigger("msg.on_discord_activity_instanced", "In Daily Challenge", activity);
            }
            else
            {
                // Uses the first car's model. Time attack has one car.
                var activity = $"{Track.Data.Title} / {cars[0].CarSO.Model}";
                Msg.Trigger("msg.on_discord_activity_instanced", "In Time Attack", activity);
            }
        }
        else
        {
            if (RaceMode.IsBattle)
            {
                Msg.Trigger("msg.on_discord_activity_instanced", "In Random Car Battle", null);
            }
            else
            {
                Msg.Trigger("msg.on_discord_activity_instanced", "In Random Race", null);
            }
        }
    }

    private void LoadRandomTimeAttackTrack(TrackData forceTrack = null)
    {
        GameRuntime.SetParam(Const.LoadingTrackData, false);
        GameRuntime.SetParam(Const.LoadingRandomTrackData, true);

        if (forceTrack != null)
        {
            Track.Data = forceTrack;
        }
        else
        {
            Track.Data = CachedResources.LoadRandomTimeAttackTrack();
        }


        var isSteamStatsReady = true;
        isSteamStatsReady = SteamManager.Initialized && SteamStats.Instance.IsStatsReceived;


        if (isTimeAttack && isSteamStatsReady)
        {
            // load greedily as soon as steam stat receives
            LoadTimeAttackLeaderboard(randomTimeAttackCar);
        }

        // Time attack runs two laps unless ForceSingleLap sets one.
        GameRuntime.SetParam(Const.NumberOfLaps, 2);

        if (GameRuntime.GetBool(Const.ForceSingleLap))
        {
            GameRuntime.SetParam(Const.NumberOfLaps, 1);
        }

        LoadTrackObjects();
        Track.Load();
    }

    private void LoadRandomTrack()
    {
        // Starts from an empty path at the origin with the current road width, which the generator
        // then fills.
        Track.Data.Path = new CurvePath(Vector2.zero, Track.Data.RoadWidth);
        ObjectsEditor.Clear();

        Track.Data.IsRandom = true;
        Track.Load();

        var gen = Track.GetComponent<GenerateTrack>();
        gen.Params = GameResources.Instance.GenParams
            .OrderBy(r => Random.value)
            .First();
        // Integer Random.Range excludes int.MaxValue, so any other int can be the seed.
        gen.TrackSeed = Random.Range(int.MinValue, int.MaxValue);
        gen.Generate();

        // handle possibly open track
        if (!Track.pc.path.IsClosed)
        {
            // An open path has no loop back to the start, so it is raced only once.
            GameRuntime.SetParam(Const.NumberOfLaps, 1);
        }
    }
}
