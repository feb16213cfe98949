using UnityEngine;

/// <summary>
/// An integer Steam stat: SteamValue is the last value read from or written to Steam, DirtyValue
/// the local value that the next flush writes.
/// </summary>
public class GameStat
{
    public string Id;
    public int SteamValue;

    public GameStat(string id)
    {
        Id = id;
    }

    public int DirtyValue { get; set; }

    public int Value => DirtyValue;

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
        SteamValue = 0;
        DirtyValue = 0;
        IsLoaded = false;
    }

    /// <summary>
    /// Steam accepted the local value.
    /// </summary>
    public void Flush()
    {
        SteamValue = DirtyValue;
    }

    public void IncrementBy(int amount)
    {
        DirtyValue += amount;
    }

    /// <summary>
    /// The stats set this way are highs (longest jump, level reached), so a lower value leaves the
    /// stat as it is.
    /// </summary>
    public void SetValue(int value)
    {
        DirtyValue = Mathf.Max(DirtyValue, value);
    }

    public void Increment()
    {
        DirtyValue++;
    }
}
