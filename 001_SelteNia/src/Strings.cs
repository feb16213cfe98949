/// <summary>
/// String helpers, callable as MiscUtils.Zip(str) or str.Zip() and so on.
/// </summary>
public static class Strings {
    /// <summary>
    /// The text as gzipped UTF-8; see MiscUtils.Zip.
    /// </summary>
    public static byte[] Zip(this string str) {
        return MiscUtils.Zip(str);
    }

    /// <summary>
    /// The number in the text, or 0 when there is none; see MiscUtils.ParseUint.
    /// </summary>
    public static uint ParseUint(this string input) {
        return MiscUtils.ParseUint(input);
    }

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
