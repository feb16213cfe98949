using System.Collections.Generic;

/// <summary>
/// In-memory runtime parameters of the current session, keyed by <see cref="Const"/>. Nothing is
/// saved; every key reads as its default until it is written.
/// </summary>
/// <remarks>
/// Bools and ints share one store: a bool is kept as 1 or 0 and reads back as "not 0", so a key
/// written as a bool and read as an int (or the other way round) sees the same value. Strings and
/// objects have stores of their own.
/// </remarks>
public static class GameRuntime
{
	static readonly Dictionary<Const, int> values = new Dictionary<Const, int>();
	static readonly Dictionary<Const, string> strings = new Dictionary<Const, string>();
	static readonly Dictionary<Const, object> objects = new Dictionary<Const, object>();

	public static bool GetBool(Const k, bool def = false)
	{
		int v;
		return values.TryGetValue(k, out v) ? v != 0 : def;
	}

	public static int GetInt(Const k, int def = 0)
	{
		int v;
		return values.TryGetValue(k, out v) ? v : def;
	}

	/// <summary>
	/// Null when the key is unset or was set to null.
	/// </summary>
	public static string GetString(Const k)
	{
		string v;
		return strings.TryGetValue(k, out v) ? v : null;
	}

	/// <summary>
	/// Stores the flag and returns the value it had before (false when unset), so a caller can
	/// read and reset a one-shot flag in one step.
	/// </summary>
	public static bool SetParam(Const k, bool v)
	{
		var previous = GetBool(k);
		values[k] = v ? 1 : 0;
		return previous;
	}

	public static void SetParam(Const k, int v)
	{
		values[k] = v;
	}

	/// <summary>
	/// Null clears the key, so GetString returns null again.
	/// </summary>
	public static void SetParam(Const k, string v)
	{
		if (v == null)
			strings.Remove(k);
		else
			strings[k] = v;
	}

	public static void SetObject(Const k, object o)
	{
		objects[k] = o;
	}

	/// <summary>
	/// The default of T when the key is unset or holds something that is not a T.
	/// </summary>
	public static T GetObject<T>(Const k)
	{
		object o;
		if (objects.TryGetValue(k, out o) && o is T)
			return (T)o;
		return default(T);
	}

	public static bool HasObject(Const k)
	{
		return objects.ContainsKey(k);
	}

	/// <summary>
	/// Removes the key and returns what it held (the default of T when unset or not a T).
	/// </summary>
	public static T RemoveObject<T>(Const k)
	{
		var o = GetObject<T>(k);
		objects.Remove(k);
		return o;
	}
}
