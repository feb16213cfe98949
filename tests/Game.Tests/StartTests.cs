/// The start: the boot scene, the resource cache, scene switching, the dialog, the version check.
public class StartTests : GameTest
{
    [Fact]
    public void ANewUserBootsToTheMainMenu()
    {
        Assert.Equal(0, Program.Main(new string[0]));

        Assert.Equal("MainMenu", SceneSwitch.CurrentScene);
        Assert.False(CachedResources.IsLoading);
        Assert.Equal(4, CachedResources.AllFactoryCars.Count);
        Assert.Equal(3, CachedResources.AllPaintJobNames.Count);
        Assert.Empty(CachedResources.CustomCars);
        Assert.NotNull(CachedResources.LoadTrackData("Demo", false));
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception") || l.StartsWith("Error"));

        // A save of an older input version: the next start resets the input maps, shows it and saves the current
        // version.
        Progression.State.InputVersion = -1;
        Progression.SaveState();
        NewProcess();
        Assert.Equal(0, Program.Main(new string[0]));
        Assert.Contains("reset to defaults", DialogInput.Instance.HeaderText.text);
        Progression.LoadState();
        Assert.True(Progression.State.VerifyInputVersion());
    }

    [Fact]
    public void TheCacheFindsCustomCarsAndTracksAndSkipsBlankAndOldCars()
    {
        string cars = Path.Combine(DataDir, "Data/Cars");
        WriteCar(Path.Combine(cars, "mine/item.car"), "custom-1", "Homebuilt", CarSO.VERSION);
        WriteCar(Path.Combine(cars, "old/item.car"), "custom-2", "Relic", CarSO.VERSION - 1);
        FileUtils.WriteTextZipped(Path.Combine(cars, "blank/item.car"), " ");
        FileUtils.WriteTextZipped(Path.Combine(DataDir, "Data/Tracks/My Track/item.track"), JsonUtility.ToJson(new TrackData()));

        Boot();

        CarSO car = Assert.Single(CachedResources.CustomCars);
        Assert.Equal("Homebuilt", car.Model);
        Assert.Same(car, CachedResources.GetCar("custom-1"));
        Assert.Null(CachedResources.GetCar("custom-2"));
        Assert.Equal(new[] { "My Track" }, CachedResources.CustomTrackNames);
        Assert.Contains(Log, l => l.StartsWith("Warning: Car") && l.Contains("old version 2"));
        Assert.Contains(Log, l => l.StartsWith("Warning: Skipping custom car, JSON file is blank"));
    }

    [Fact]
    public void ACustomPaintJobNamedLikeAFactoryOneStillLetsTheCacheFinishLoading()
    {
        Directory.CreateDirectory(Path.Combine(DataDir, "Data/PaintJobs"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources/PaintJobs/Flames.png"), Path.Combine(DataDir, "Data/PaintJobs/Flames.png"));

        Boot();

        Assert.Equal(new[] { "Flames" }, CachedResources.CustomPaintJobs);
        Assert.NotNull(CachedResources.GetPaintJobTexture("Flames"));
    }

    static void WriteCar(string path, string id, string model, int version)
    {
        var car = ScriptableObject.CreateInstance<CarSO>();
        car.Id = id;
        car.Model = model;
        car.EditorVersion = version;
        FileUtils.WriteTextZipped(path, JsonUtility.ToJson(car));
    }

    [Fact]
    public void AMenuButtonWithASceneNameSwitchesTheSceneBehindTheLoadingScreen()
    {
        Boot();
        var go = new GameObject("Quick Race", typeof(RectTransform));
        var button = go.AddComponent<Button>();
        go.AddComponent<MenuButton>().LoadScene = "QuickRaceSetup";
        Host.Frame();
        button.onClick.Invoke();

        Assert.True(Host.RunUntil(() => SceneSwitch.CurrentScene == "QuickRaceSetup", 10));
        Assert.True(go == null);
        Assert.True(LoadingScreen.Instance.IsVisible);
        HideLoadingScreen();
    }

    [Fact]
    public void AConfirmationCallsBackOnYesOnlyAndTheDialogMessagesAreSent()
    {
        Boot();
        var dialog = DialogInput.Instance;
        int shown = 0, hidden = 0, confirmed = 0, cancelled = 0;
        Msg.Subscribe("msg.on_dialog_visible", () => shown++);
        Msg.Subscribe("msg.on_dialog_hidden", () => hidden++);

        dialog.ShowConfirmationDialog("Sure?", _ => confirmed++, () => cancelled++);
        Assert.True(dialog.IsVisible && dialog.Window.activeSelf && dialog.BtnCancel.gameObject.activeSelf);
        dialog.BtnCancel.onClick.Invoke();
        Assert.Equal((0, 1), (confirmed, cancelled));

        dialog.ShowConfirmationDialog("Sure?", _ => confirmed++, () => cancelled++);
        dialog.BtnOk.onClick.Invoke();
        Assert.Equal((1, 1), (confirmed, cancelled));
        Assert.False(dialog.IsVisible || dialog.Window.activeSelf);
        Assert.Equal((2, 2), (shown, hidden));

        // An information dialog has no cancel; a read-only one passes its text back.
        string got = null;
        dialog.ShowInformationDialog("Note");
        Assert.False(dialog.BtnCancel.gameObject.activeSelf);
        dialog.ShowReadOnlyDialog("Delete?", "My Track", s => got = s);
        dialog.BtnOk.onClick.Invoke();
        Assert.Equal("My Track", got);
        Assert.Equal((3, 3), (shown, hidden));
    }

    [Fact]
    public void TheCreditsScrollBackToTheMainMenuAndExitAsksThenFlushesTheSteamStatsAndQuits()
    {
        Boot();
        (CreditsMenu credits, ExitToDesktopButton exit) = (null, null);
        Load("Main Menu", (scene, prefabs) =>
        {
            GameObject canvas = Canvas("Main Menu", scene);
            Menu("Main Menu", canvas);
            credits = Menu<CreditsMenu>("Credits Menu", canvas);
            exit = Add<ExitToDesktopButton>("Exit", canvas, typeof(Button));
        });
        Assert.True(Host.RunUntil(() => SteamStats.Instance.IsStatsReceived, 600));

        Msg.Trigger("msg.on_switch_menu", "Credits Menu");
        Host.RunFrames(100, 0.25f);
        Assert.Equal(0.9f, Get<ScrollRect>(credits, "scroll").verticalNormalizedPosition, 0.01f);
        Assert.True(Host.RunUntil(() => SwitchableMenu.Current.MenuName == "Main Menu", 600, 0.25f));

        bool quit = false;
        Application.quitting += () => quit = true;
        Click(exit);
        Assert.Equal("Are you sure you want to exit to Desktop?", DialogInput.Instance.HeaderText.text);
        DialogInput.Instance.BtnCancel.onClick.Invoke();
        Host.RunFrames(100);
        Assert.False(quit || DialogInput.Instance.IsVisible);

        Msg.Trigger("msg.on_increment_stat", "STAT_NUM_PEOPLE_HIT");
        Click(exit);
        DialogInput.Instance.BtnOk.onClick.Invoke();
        Steamworks.SteamUserStats.GetStat("STAT_NUM_PEOPLE_HIT", out int hits);
        Assert.Equal(1, hits);
        Assert.True(Host.RunUntil(() => quit, 200));
    }

    [Fact]
    public void TheVersionCheckWithoutANetworkEndsOnItsErrorPath()
    {
        Boot();
        new GameObject("Version").AddComponent<TextMeshProUGUI>().gameObject.AddComponent<VersionInfo>();
        var go = new GameObject("Version Check");
        go.SetActive(false);
        var menu = go.AddComponent<VersionCheckMenu>();
        menu.CheckHeaderText = new GameObject("Header").AddComponent<TextMeshProUGUI>();
        menu.NewChangesText = new GameObject("Changes").AddComponent<TextMeshProUGUI>();
        go.SetActive(true);

        Assert.True(Host.RunUntil(() => menu.CheckHeaderText.text == "COULD NOT CHECK FOR UPDATES", 300));
        Assert.Contains("no network connection", menu.NewChangesText.text);
    }
}
