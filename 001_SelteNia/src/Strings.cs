/// <summary>
/// String helpers.
/// </summary>
public static class Strings {
    /// <summary>
    /// A hash of the text that is the same in every run, unlike string.GetHashCode, which .NET
    /// randomizes per process.
    /// </summary>
    public static int StableHashCode(this string str) {
        unchecked {
            int hash = 17;
            foreach (char c in str) {
                hash = hash * 31 + c;
            }
            return hash;
        }
    }
}
