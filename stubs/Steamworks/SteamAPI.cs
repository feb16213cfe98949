// Stand-in for Steamworks.NET's SteamAPI (the Steam client is not available here): the in-memory client starts at once;
// RunCallbacks delivers what was queued before it. RestartAppIfNecessary always answers true.
namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool Init() => true;

        public static void RunCallbacks() => SteamDispatch.Run();

        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => true;
    }
}
