/// GameRuntime's keys under their several names, progression saved and loaded, random texts.
public class SettingsTests : GameTest
{
    [Fact]
    public void AParameterWrittenUnderOneNameIsReadUnderItsOthers()
    {
        GameRuntime.SetParam(Const.Photo, true);
        Assert.True(GameRuntime.GetBool(Const.PHOTO_MODE));
        Assert.True(GameRuntime.GetBool((Const)50));

        GameRuntime.SetParam(Const.NUM_TRACK_LAPS, 4);
        Assert.Equal(4, GameRuntime.GetInt(Const.GAMESTATE_LAPS));
        Assert.Equal(4, GameRuntime.GetInt(Const.RaceLengthInLaps));

        GameRuntime.SetParam(Const.NUM_TRACK_RACERS, 6);
        Assert.Equal(6, GameRuntime.GetInt(Const.TotalCarsInRace));
        Assert.Equal(6, GameRuntime.GetInt((Const)24));

        GameRuntime.SetObject(Const.LEADERBOARD_ENTRY, "entry");
        Assert.Equal("entry", GameRuntime.GetObject<string>(Const.TRACK_LEADER_ENTRY));
        Assert.Equal("entry", GameRuntime.RemoveObject<string>(Const.CurrentLeaderboardEntry));
        Assert.False(GameRuntime.HasObject(Const.LEADERBOARD_ENTRY));
    }

    [Fact]
    public void ProgressionIsSavedZippedAndLoadedBack()
    {
        Progression.LoadState();
        Assert.Equal(1, Progression.State.MaxRacerLevel);

        Progression.State.MaxRacerLevel = 7;
        Progression.MarkTutorialAsSeen(TutorialItemId.NITRO);
        Progression.SaveState();
        string file = Path.Combine(DataDir, "Data/Saves/Progression.dat");
        Assert.Equal(0x1f, File.ReadAllBytes(file)[0]);

        Progression.State = null;
        Progression.LoadState();
        Assert.Equal(7, Progression.State.MaxRacerLevel);
        Assert.True(Progression.IsTutorialSeen(TutorialItemId.NITRO));
    }

    [Fact]
    public void RandomTextDrawsNamesAndInsultsFromTheShippedLists()
    {
        var runner = new GameObject("Runner").AddComponent<Progression>();
        runner.StartCoroutine(RandomText.LoadTextsAsync());
        Assert.True(Host.RunUntil(() => RandomText.IsReady, 100));

        string[] names = Resources.Load<TextAsset>("Text/names").text.SplitIntoLines();
        string[] surnames = Resources.Load<TextAsset>("Text/surnames").text.SplitIntoLines();
        string full = RandomText.FullName(true);
        Assert.Contains(names, n => full.StartsWith(n.Trim() + " "));
        Assert.Contains(surnames, s => full.EndsWith(" " + s.Trim()));

        string[] insults = Resources.Load<TextAsset>("Text/insults/light").text.SplitIntoLines();
        string insult = RandomText.RandomShortInsult(true, 0f, 0f);
        Assert.Contains(insults, i => insult.Contains(i.Trim()));
    }
}
