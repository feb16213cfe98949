/// <summary>
/// One Steam achievement as SteamStats keeps it: plain fields, because Steam fills them through out
/// parameters.
/// </summary>
public class Achievement
{
    public string Id;
    public bool IsAchieved;
    /// <summary>
    /// Seconds since the Unix epoch, UTC.
    /// </summary>
    public uint UnlockTime;
    public string Name;
    public string Description;
    /// <summary>
    /// Steam's "hidden" display attribute as text: "0" for visible, "1" for hidden.
    /// </summary>
    public string Hidden;
    /// <summary>
    /// Set when the global unlock percentages could not be had.
    /// </summary>
    public bool SkipPercentages;
    public float AchievedPercent;

    public Achievement(string id)
    {
        Id = id;
    }
}
