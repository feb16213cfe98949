/// Progression saved and loaded, random texts.
public class SettingsTests : GameTest
{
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
