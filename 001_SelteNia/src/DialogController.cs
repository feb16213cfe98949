/// <summary>
/// Imported with "using static" by some mission cutscenes; everything they call comes from
/// MissionCutscene, so it holds nothing.
/// </summary>
public static class DialogController
{
}
