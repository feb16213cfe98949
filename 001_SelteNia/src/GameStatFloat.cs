/// <summary>
/// A float Steam stat, kept as GameStat keeps an integer one.
/// </summary>
public class GameStatFloat
{
    public string Id;
    public float SteamValue;

    public GameStatFloat(string id)
    {
        Id = id;
    }

    public float DirtyValue { get; set; }

    public float Value => DirtyValue;

    public bool IsLoaded { get; private set; }

    public bool IsFlushNeeded => IsLoaded && DirtyValue != SteamValue;

    /// <summary>
    /// Takes SteamValue, just read from Steam, as the local value.
    /// </summary>
    public void Load()
    {
        DirtyValue = SteamValue;
        IsLoaded = true;
    }

    /// <summary>
    /// Back to the defaults: zero, and not loaded until the next Load.
    /// </summary>
    public void Reset()
    {
        SteamValue = 0f;
        DirtyValue = 0f;
        IsLoaded = false;
    }

    /// <summary>
    /// Steam accepted the local value.
    /// </summary>
    public void Flush()
    {
        SteamValue = DirtyValue;
    }

    public void IncrementBy(float amount)
    {
        DirtyValue += amount;
    }
}
