/// <summary>
/// Array helpers, callable as Arrays.RandomFrom(arr) or arr.RandomFrom().
/// </summary>
public static class Arrays {
    /// <summary>
    /// A random element (UnityEngine.Random), or default for a null or empty array; see MiscUtils.RandomFrom.
    /// </summary>
    public static T RandomFrom<T>(this T[] arr) {
        return MiscUtils.RandomFrom(arr);
    }
}
