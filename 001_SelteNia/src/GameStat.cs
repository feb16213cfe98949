using System.Numerics;
using UnityEngine;

/// <summary>
/// A Steam stat: SteamValue is the last value read from or written to Steam, DirtyValue the local
/// value that the next flush writes.
/// </summary>
public class GameStat<T> where T : INumber<T>
{
    public string Id;
    public T SteamValue;

    public GameStat(string id)
    {
        Id = id;
    }

    public T DirtyValue { get; set; }

    public T Value => DirtyValue;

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
        SteamValue = T.Zero;
        DirtyValue = T.Zero;
        IsLoaded = false;
    }

    /// <summary>
    /// Steam accepted the local value.
    /// </summary>
    public void Flush()
    {
        SteamValue = DirtyValue;
    }

    public void IncrementBy(T amount)
    {
        DirtyValue += amount;
    }
}

/// <summary>
/// An integer Steam stat.
/// </summary>
public class GameStat : GameStat<int>
{
    public GameStat(string id) : base(id) { }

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
