/// <summary>
/// Names for configuration values that ConfigurationState keeps as plain ints.
/// </summary>
public static class ConfigurationData
{
    public static class Config
    {
        /// <summary>
        /// Values of ConfigurationState.LeaderboardType.
        /// </summary>
        public static class LeaderboardType
        {
            public const int Global = 0;
            public const int Local = 1;
        }
    }
}
