// Stand-in for Steamworks.NET's SteamAPI (the Steam client is not available here): the in-memory client starts at once;
// RunCallbacks delivers what was queued before it. RestartAppIfNecessary always answers true. With the environment
// variable STEAM_RUNNING set to 0 the client is not running and Init fails.
using System;

namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool Init() => Environment.GetEnvironmentVariable("STEAM_RUNNING") != "0";

        public static void RunCallbacks() => SteamDispatch.Run();

        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => true;
    }
}
