/// The race: quick and random races run to the end, laps and rankings, driving, damage, ghosts, pause, exit and restart.
public class RaceTests : GameTest
{
    static Racer NewRacer(string name, bool human, CarSO car) =>
        new Racer { Name = name, IsHuman = human, AiSkill = 0.5f, QuickRaceCar = car == null ? null : new OwnedCar(car) };

    /// The setup menu's saved quick race (one human, with a car or on foot, or two, and two AI, two laps, at the difficulty)
    /// is loaded and its race started, in the race scene with any further parts.
    static void StartQuickRace(RaceMode.RaceModeType mode = RaceMode.RaceModeType.Race, bool twoHumans = false, bool onFoot = false,
        float difficulty = 0.5f, params Action<GameObject, Transform>[] more)
    {
        Boot();
        var cars = CachedResources.AllFactoryCars;
        NewQuickRace(new[] { NewRacer("Ann", true, onFoot ? null : cars[0]), NewRacer("Bob", false, cars[1]), NewRacer("Cid", false, cars[2]), NewRacer("Dee", true, cars[0]) }
            .Take(twoHumans ? 4 : 3).ToArray());
        (ConfigurationState.NumberOfLaps, ConfigurationState.RaceModeType, ConfigurationState.Difficulty) = (2, mode, difficulty);
        QuickRace.Save();
        QuickRace.Current = null;
        QuickRace.Load();
        SwitchScene("QuickRace");
        Race(more);
    }

    static Car Player => Car.PlayerCars.Single();

    [Fact]
    public void AQuickRaceRunsFromTheCountdownToEveryCarFinished()
    {
        var events = new List<string>();
        foreach (string m in new[] { "msg.on_race_start", "msg.on_race_end", "msg.on_race_end_all_finish" })
            Msg.Subscribe(m, () => events.Add(m));
        StartQuickRace();
        Assert.IsType<CustomRace>(Object.FindObjectOfType<BaseRace>());
        Assert.Equal(new[] { "msg.on_race_start" }, events);
        Assert.Equal(3, RaceTracker.Instance.CurrentRankings.Count);

        var order = Car.CarsInGame.OrderBy(c => c.IsAI).ToList();
        Lap(order);
        // The race's laps, written under one name, reach the HUD and the checkpoints under others.
        Assert.All(order, c => Assert.Equal(2, c.Checkpoints.CurrentLap));
        Assert.EndsWith(" / 2", Player.Driftometer.LapNumberText.text);
        Lap(order);

        Assert.Equal(new[] { "msg.on_race_start", "msg.on_race_end", "msg.on_race_end_all_finish" }, events);
        Assert.Equal(order, RaceTracker.Instance.CurrentRankings.Select(c => c.Car));
        Assert.Equal(new[] { 1, 2, 3 }, order.Select(c => c.Position));
        var results = Object.FindObjectOfType<RaceRankingsView>().Items;
        Assert.Equal(order.Select(c => c.Racer.Name), results.Select(r => r.Racer.Name));
    }

    [Fact]
    public void ACheckpointCrossedOutOfOrderDoesNotCountALap()
    {
        StartQuickRace();
        var messages = new List<string>();
        Msg.Subscribe<GameObject, string>("msg.on_hud_message", (go, m) => messages.Add(m));
        // Round the track past its end: the way from the last checkpoint back to the first counts.
        int last = TrackCheckpoint.Count - 1;
        Assert.Equal(TrackCheckpoint.DistanceBetweenDirect(last, 0) + TrackCheckpoint.DistanceBetweenDirect(0, 1),
            TrackCheckpoint.DistanceBetweenOnTrack(last, 1), 3);

        // From the second checkpoint straight to the last one: the way round the track is cut short.
        Lap(new[] { Player }, new[] { 0, 1, TrackCheckpoint.Count - 1 });
        Assert.Equal(1, Player.Checkpoints.CurrentLap);
        Assert.False(Player.Checkpoints.ReachedMiddle);
        Assert.Equal(1, Player.Checkpoints.NumCutCorners);

        Lap(new[] { Player });
        Assert.Equal(2, Player.Checkpoints.CurrentLap);
        Assert.Contains("FINAL LAP!", messages);
    }

    [Fact]
    public void ARandomRaceGeneratesATrackAndOpponentsAndRunsToTheEnd()
    {
        var allFinished = false;
        Msg.Subscribe("msg.on_race_end_all_finish", () => allFinished = true);
        Boot();
        UnityEngine.Random.InitState(7);
        GameRuntime.SetParam(Const.IS_QUICK_RACE, true);
        // The demo menu's player count is for its example race only.
        GameRuntime.SetParam(Const.Override_PLAYER_COUNT, 2);
        SwitchScene("QuickRace");
        Race();

        Assert.IsType<RandomRace>(Object.FindObjectOfType<BaseRace>());
        Assert.True(Track.Current.Data.Path.NumSegments > 3 && TrackCheckpoint.Count > 10);
        Assert.InRange(Car.CarsInGame.Count, 3, 7);
        Assert.Equal(1, BaseRace.HumanCount);
        Assert.Single(Car.PlayerCars);
        // With no name used before, the player races under the platform's name (GAME_USER, else "Player").
        Assert.Equal(Environment.GetEnvironmentVariable("GAME_USER") ?? "Player", Car.PlayerCars[0].Racer.Name);
        for (int i = 0; i < GameRuntime.GetInt(Const.NumberOfLaps); i++) Lap(Car.CarsInGame.ToList());
        Assert.True(allFinished);
        Assert.All(Car.CarsInGame, c => Assert.True(c.Checkpoints.IsFinished));

        // The restart button reloads the scene, which generates a track with its objects again.
        GameObject pause = Root("Pause Menu");
        var restart = Add<RaceRestartButton>("Restart", pause, typeof(Button));
        pause.SetActive(true);
        Host.Frame();
        Click(restart);
        Assert.True(Host.RunUntil(() => Object.FindObjectOfType<BaseRace>() == null));
        Race();
        Assert.True(Track.Current.Data.Path.NumSegments > 3 && Object.FindObjectsOfType<EditableObject>().Length > 0);
    }

    [Fact]
    public void EachOfTwoPlayersDrivesWithHisDefaultKeysThrottleSpeedsUpBrakeSlowsDownSteeringTurns()
    {
        StartQuickRace(twoHumans: true);
        Car[] cars = Car.PlayerCars.OrderBy(c => c.Racer.PlayerNumber).ToArray();
        Assert.Equal(new[] { 1, 2 }, cars.Select(c => c.Racer.PlayerNumber));
        Host.PressKey(KeyCode.W);
        Host.PressKey(KeyCode.UpArrow);
        Host.RunFrames(120);
        float fast = cars[0].CarPhysics.SpeedKMH;
        Assert.All(cars, c => Assert.True(c.CarPhysics.SpeedKMH > 30f, "speed " + c.CarPhysics.SpeedKMH));

        Host.ReleaseKey(KeyCode.W);
        Host.PressKey(KeyCode.S);
        Host.RunFrames(30);
        Assert.True(cars[0].CarPhysics.SpeedKMH < fast * 0.8f, "speed " + cars[0].CarPhysics.SpeedKMH);
        Assert.True(cars[1].CarPhysics.SpeedKMH > fast, "speed " + cars[1].CarPhysics.SpeedKMH);

        Host.ReleaseKey(KeyCode.S);
        Host.PressKey(KeyCode.W);
        Host.PressKey(KeyCode.D);
        Host.PressKey(KeyCode.LeftArrow);
        Vector2[] heading = cars.Select(c => (Vector2)c.transform.up).ToArray();
        Host.RunFrames(60);
        Assert.All(cars, c => Assert.True(Vector2.Angle(heading[c.Racer.PlayerNumber - 1], c.transform.up) > 10f));
        // Every player's race actions are bound: no missing-bindings warning came up.
        Assert.False(DialogInput.Instance.IsVisible);
    }

    [Fact]
    public void AHumanWithoutACarWalksBesideTheRoadPhotographsCarsForCashSpeedsTimeUpAndIsRunOver()
    {
        StartQuickRace(onFoot: true);
        var ped = Object.FindObjectOfType<Pedestrian>();
        Assert.Equal(("Ann", 2), (ped.Racer.Name, Car.CarsInGame.Count));
        // She stands beside the road: off its width, near its side.
        Vector3 start = ped.transform.position;
        CurvePath path = Track.Current.Data.Path;
        Assert.InRange(path.CalculateEvenlySpacedPoints(1f, 1f).Min(p => Vector2.Distance(p, start)) / path.ExpectedWidth, 0.5f, 1.6f);
        Host.PressKey(KeyCode.W);
        Host.RunFrames(60);
        Host.ReleaseKey(KeyCode.W);
        Host.RunFrames(2);
        Assert.True(Vector3.Distance(start, ped.transform.position) > 0.5f);

        // She stops far from the track, where no car is within 20: the photo pays nothing.
        ped.Rigidbody.velocity = Vector3.zero;
        ped.transform.position = Track.Current.rc.TrackBounds.max + new Vector3(100f, 100f, 0f);
        void Photo()
        {
            Host.PressKey(KeyCode.T);
            Host.Frame();
            Host.ReleaseKey(KeyCode.T);
            // A photo takes a second.
            Host.RunFrames(90);
        }
        Photo();
        Assert.Equal((1, 0), (ped.PhotosTaken, ped.PhotosCashBonus));
        // A car standing 5 away: 1000 / 5, at 0.9 for the second photo.
        Car car = Car.CarsInGame[0];
        car.CarPhysics.ControlsLocked = true;
        car.CarPhysics.RB.velocity = Vector3.zero;
        car.MoveTo(ped.transform.position + new Vector3(5f, 0f, 0f), Quaternion.identity);
        // The physics steps take it there.
        Host.RunFrames(3);
        Photo();
        Assert.Equal((2, 180), (ped.PhotosTaken, ped.PhotosCashBonus));

        Host.PressKey(KeyCode.LeftShift);
        Host.RunFrames(60);
        Assert.True(Time.timeScale > 3f, "time scale " + Time.timeScale);
        Host.ReleaseKey(KeyCode.LeftShift);
        Assert.True(Host.RunUntil(() => Time.timeScale == 1f, 120));
        // Held while the pause panel shows, fast forward leaves time stopped.
        Msg.Trigger("msg.on_show_pause_panel", "Ann");
        Host.PressKey(KeyCode.LeftShift);
        Host.RunFrames(30);
        Assert.Equal(0f, Time.timeScale);
        Host.ReleaseKey(KeyCode.LeftShift);
        Msg.Trigger("msg.on_hide_pause_panel");
        Assert.True(Host.RunUntil(() => Time.timeScale >= ConfigurationState.TimeScale, 600));

        Host.Collide(ped.gameObject, Body(car), new Vector3(0f, 15f, 0f));
        Assert.True(ped.Racer.IsDead && !ped.Observer.isAlive);
        // Every binding of the on-foot controls is there: no missing-bindings warning came up.
        Assert.False(DialogInput.Instance.IsVisible);
    }

    [Fact]
    public void ACarLosesHealthOnHitsDiesAtZeroAndRespawns()
    {
        StartQuickRace();
        var health = Player.CarHealth;
        var wall = Add<BoxCollider>("Wall", null);
        wall.tag = "Wall";

        Host.Collide(Player.gameObject, wall, new Vector3(0f, 12f, 0f));
        Assert.InRange(health.Health, 80f, 95f);
        for (int i = 0; i < 20 && !health.Totalled; i++)
        {
            Host.RunFrames(5);
            Host.Collide(Player.gameObject, wall, new Vector3(0f, 15f, 0f));
        }
        Assert.True(health.Totalled);
        Assert.Equal(0f, health.Health);
        Assert.False(Player.IsEngineRunning);

        Assert.True(Host.RunUntil(() => !health.Totalled, 600));
        Assert.Equal(Player.CarSO.MaxHealth, health.Health);
        Assert.True(Player.IsEngineRunning);
    }

    [Fact]
    public void AtDifficultyOneTheNewsHelicopterComesArmedAndFliesToTheLeaderAtZeroItStaysAway()
    {
        // A draw that spawns the helicopter far from the leader.
        UnityEngine.Random.InitState(1);
        StartQuickRace(difficulty: 1f, more: AddHelicopter);
        var heli = Object.FindObjectsOfType<Helicopter>(true).Single();
        Assert.NotNull(heli.GetComponentInChildren<WeaponNailgun>());
        float Distance() => Vector2.Distance(heli.transform.position, RaceTracker.Instance.WinnerCheckpoints.transform.position);
        float start = Distance();
        Host.RunFrames(180);
        Assert.True(start > 50f && Distance() < start / 4, start + " " + Distance());

        NewProcess();
        StartQuickRace(difficulty: 0f, more: AddHelicopter);
        heli = Object.FindObjectsOfType<Helicopter>(true).Single();
        Assert.False(heli.gameObject.activeSelf);
    }

    [Fact]
    public void ALapRecordedByTheGhostRecorderReplaysThroughTheGhost()
    {
        StartQuickRace(RaceMode.RaceModeType.TimeAttack);
        var recorder = Player.Checkpoints.Ghost;
        Lap(new[] { Player });
        Assert.True(recorder.IsRecording);
        Lap(new[] { Player });

        var best = recorder.BestGhost;
        Assert.True(best.Positions.Count > 100);
        Assert.True(recorder.CarGhost.gameObject.activeSelf);
        Host.RunFrames(30);
        Assert.Contains(recorder.CarGhost.transform.position, best.Positions.Select(p => (Vector3)p));
    }

    [Fact]
    public void ThePausePanelStopsTimeAndTheRaceCanBeRestartedAndLeft()
    {
        StartQuickRace();
        Object.FindObjectOfType<InRace>().SendMessage("OnApplicationFocus", false);
        Assert.Equal(0f, Time.timeScale);
        Host.RunFrames(10);
        Msg.Trigger("msg.on_hide_pause_panel");
        Assert.True(Host.RunUntil(() => Time.timeScale >= ConfigurationState.TimeScale, 600));

        Click(Object.FindObjectOfType<RaceRestartButton>());
        Assert.True(Host.RunUntil(() => Car.CarsInGame.Count == 0));
        Race();
        Assert.Equal(3, Car.CarsInGame.Count);

        Click(Object.FindObjectOfType<RaceExitButton>());
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "QuickRaceSetup"));
        Assert.Empty(Car.CarsInGame);
    }

    [Fact]
    public void PhotoModeFreezesTimeFreesTheCameraTakesASteamScreenshotAndEscapeResumesTheRace()
    {
        StartQuickRace();
        Object.FindObjectOfType<InRace>().SendMessage("OnApplicationFocus", false);
        Host.RunFrames(10);
        Click(Object.FindObjectOfType<PausePanel>().GetComponentInChildren<MenuButton>());
        CameraFollow cam = CameraFollow.P1Camera;
        (Vector3 at, float size) = (cam.transform.position, cam.Cam.orthographicSize);
        Host.PressKey(KeyCode.D);
        Host.PressKey(KeyCode.E);
        Host.RunFrames(30);
        Host.ReleaseKey(KeyCode.D);
        Host.ReleaseKey(KeyCode.E);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(cam.enabled);
        Assert.True(Vector3.Distance(at, cam.transform.position) > 1f && cam.Cam.orthographicSize < size);

        foreach (KeyCode key in new[] { KeyCode.Return, KeyCode.Escape })
        {
            Host.PressKey(key);
            Host.Frame();
            Host.ReleaseKey(key);
            Host.Frame();
        }
        Assert.Equal(1, Host.SteamScreenshots);
        Assert.True(cam.enabled);
        Assert.True(Host.RunUntil(() => Time.timeScale >= ConfigurationState.TimeScale, 600));
        Host.PressKey(KeyCode.W);
        Host.RunFrames(60);
        Assert.True(Player.CarPhysics.SpeedKMH > 10f, "speed " + Player.CarPhysics.SpeedKMH);
    }

    [Fact]
    public void ACancelledCountdownNeverUnlocksTheControls()
    {
        GameObject scene = Root("Race");
        var timer = Add<RaceCountdownTimer>("Countdown", scene);
        scene.SetActive(true);
        int done = 0;
        timer.StartCountdown(3, () => done++);
        Host.RunFrames(60);
        timer.CancelCountdown();
        Host.RunFrames(300);
        Assert.Equal(0, done);

        timer.StartCountdown(1, () => done++);
        Assert.True(Host.RunUntil(() => done == 1, 120));
    }
}
