/// <summary>
/// Names of the scenes that code switches to by constant.
/// </summary>
public static class SceneNames
{
    public const string QUICK_RACE = "QuickRace";
    public const string QUICK_RACE_SETUP = "QuickRaceSetup";
}
