/// The demos: the example race of the demo menu, the AI demo scene and the menu demo behind the main menu.
public class DemoTests : GameTest
{
    static float Driven(IEnumerable<Car> cars, Dictionary<Car, Vector3> from) => cars.Min(c => Vector3.Distance(c.transform.position, from[c]));

    [Fact]
    public void TheDemoMenusTwoPlayerWeaponsRaceReachesTheExampleRaceWhichRunsToTheEnd()
    {
        var ended = false;
        Msg.Subscribe("msg.on_race_end_all_finish", () => ended = true);
        Boot();
        var menu = Add<DemoExampleRaceMenu>("Example Race Menu", null);
        Host.Frame();
        Get<Button>(menu, "demoRaceWeapons2PButton").onClick.Invoke();
        Race();

        Assert.IsType<DemoExampleRace>(Object.FindObjectOfType<BaseRace>());
        Assert.Equal(2, BaseRace.HumanCount);
        Assert.Equal(new[] { 1, 2 }, Car.PlayerCars.Select(c => c.PlayerNumber).OrderBy(n => n));
        Assert.InRange(Car.CarsInGame.Count, 6, 8);
        Assert.True(GameRuntime.GetBool(Const.UseWeapons));
        Assert.NotEmpty(Track.Current.GetComponentsInChildren<WeaponZone>());
        Assert.Contains(Track.Current.Data.Title, FactoryTracks.Names);
        Assert.True(TrackCheckpoint.Count > 10);

        var cars = Car.CarsInGame.ToList();
        for (int i = GameRuntime.GetInt(Const.NumberOfLaps); i > 0; i--) Lap(cars);
        Assert.True(ended);
        Assert.All(cars, c => Assert.True(c.Checkpoints.IsFinished));
    }

    /// The main menu's demo race: its object and camera beside the menu's track.
    static void LoadMenuScene() => Load("Main Menu Scene", AddTrack, (scene, prefabs) =>
    {
        Obj("Main Canvas", scene, typeof(Canvas)).tag = "MainCanvas";
        Add<MenuDemoLogic>("Menu Demo", scene);
        Obj("Menu Demo Camera", scene, typeof(Camera), typeof(MenuDemoCamera));
    });

    [Fact]
    public void TheMenuDemoRacesBehindTheMainMenuStopsOnItsMessageAndStartsAgain()
    {
        Boot();
        LoadMenuScene();
        Assert.True(Host.RunUntil(() => MenuDemoLogic.IsRunning));
        Assert.Equal(6, Car.CarsInGame.Count);
        Assert.All(Car.CarsInGame, c => Assert.True(c.IsAI));
        Assert.Equal("Demo", Track.Current.Data.Title);
        var from = Car.CarsInGame.ToDictionary(c => c, c => c.transform.position);
        Host.RunFrames(300);
        Assert.True(Driven(from.Keys, from) > 10f);

        Msg.Trigger("msg.on_menu_demo_stop");
        Host.Frame();
        Assert.False(MenuDemoLogic.IsRunning);
        Assert.Empty(Car.CarsInGame);

        Msg.Trigger("msg.on_menu_demo_start");
        Assert.True(MenuDemoLogic.IsRunning);
        Assert.Equal(6, Car.CarsInGame.Count);
    }

    /// The AI demo scene: the demo logic with its HUD beside the track, told to generate the track.
    static void LoadDemoScene() => Load("Demo Scene", AddTrack, (scene, prefabs) =>
    {
        Obj("Main Canvas", scene, typeof(Canvas)).tag = "MainCanvas";
        var demo = Add<DemoLogic>("Demo", scene);
        (demo.IsProcedural, demo.pc, demo.track) = (true, Hud(scene), scene.GetComponentInChildren<Track>(true));
        (demo.roadCr, demo.objectEditor) = (demo.track.rc, demo.track.GetComponentInChildren<ObjectsEditor>(true));
    });

    [Fact]
    public void TheAIDemoGeneratesItsTrackRacesAndReturnsToTheMainMenu()
    {
        Boot();
        UnityEngine.Random.InitState(5);
        var demoTrack = CachedResources.LoadTrackData("Demo").Path.FullPoints.ToArray();
        SwitchScene("Demo");
        LoadDemoScene();
        Host.Frame();
        Assert.True(DemoLogic.IsRunning);
        Assert.Equal("Default", Track.Current.Data.TrackGenerationTemplate);
        Assert.NotEqual(demoTrack, Track.Current.pc.path.FullPoints);
        Assert.InRange(Car.CarsInGame.Count, 10, 49);
        var from = Car.CarsInGame.ToDictionary(c => c, c => c.transform.position);
        Host.RunFrames(300);
        Assert.True(Driven(from.Keys, from) > 10f);

        Host.PressKey(KeyCode.Escape);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu"));
        Assert.False(DemoLogic.IsRunning);
        Assert.Equal(demoTrack, CachedResources.LoadTrackData("Demo").Path.FullPoints);
    }

    [Fact]
    public void TheMenuDemoStoppedBeforeItStartsWaitsToBeUnstoppedLeavesOutWeaponZonesAndEndsWithTheMenu()
    {
        Boot();
        GameRuntime.SetParam(Const.WEAPONS, true);
        LoadMenuScene();
        // Campaign generation stops it on the menu's first frame.
        Msg.Trigger("msg.on_menu_demo_stop");
        Host.RunFrames(5);
        Assert.False(MenuDemoLogic.IsRunning);
        Assert.Empty(Car.CarsInGame);

        MenuDemoLogic.Instance.UnstopDemo();
        MenuDemoLogic.Instance.UnstopDemo();
        Assert.True(MenuDemoLogic.IsRunning);
        Assert.Equal(6, Car.CarsInGame.Count);
        Host.Frame();
        Assert.Empty(Track.Current.GetComponentsInChildren<WeaponZone>());

        SwitchScene("QuickRace");
        Assert.False(MenuDemoLogic.IsRunning);
        Assert.Null(MenuDemoLogic.Instance);
        Assert.Empty(Car.CarsInGame);
    }
}
