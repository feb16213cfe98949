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

    public void Load()
    {
        DirtyValue = SteamValue;
        IsLoaded = true;
    }

    public void Reset()
    {
        SteamValue = 0;
        DirtyValue = 0;
        IsLoaded = false;
    }

    public void Flush()
    {
        SteamValue = DirtyValue;
    }

    public void IncrementBy(float amount)
    {
        DirtyValue += amount;
    }
}
