// Stand-in for Steamworks.NET's SteamUser, SteamFriends, SteamUtils and SteamScreenshots (the Steam client is not
// available here): one local user named by GAME_USER (else "Player") with no friends and a plain 32x32 avatar, and the
// other players that the host names; server time is the clock's Unix time; the overlay counts as on, and a screenshot
// asked for is only counted (the host reads the count).
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID(76561197960265729ul);
    }

    public static class SteamFriends
    {
        const int AvatarImage = 1;
        static readonly Dictionary<ulong, string> others = new Dictionary<ulong, string>();

        static SteamFriends() { Host.OnReset += others.Clear; }

        public static string GetPersonaName()
        {
            string name = Environment.GetEnvironmentVariable("GAME_USER");
            return string.IsNullOrEmpty(name) ? "Player" : name;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend) =>
            steamIDFriend == SteamUser.GetSteamID() ? GetPersonaName()
                : others.TryGetValue(steamIDFriend.m_SteamID, out string name) ? name : "[unknown]";

        // Another player (not a friend) whose scores the host sets up: an id of its own, known by name.
        internal static CSteamID OtherPlayer(string name)
        {
            foreach (var pair in others) if (pair.Value == name) return new CSteamID(pair.Key);
            ulong id = SteamUser.GetSteamID().m_SteamID + 1 + (ulong)others.Count;
            others[id] = name;
            return new CSteamID(id);
        }

        public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly) => false;

        public static int GetSmallFriendAvatar(CSteamID steamIDFriend) => steamIDFriend == SteamUser.GetSteamID() ? AvatarImage : 0;

        internal static bool IsAvatar(int image) => image == AvatarImage;
    }

    public static class SteamUtils
    {
        const int AvatarSize = 32;

        public static AppId_t GetAppID() => new AppId_t(926860);

        public static uint GetServerRealTime() => (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { }

        public static bool IsOverlayEnabled() => true;

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            bool known = SteamFriends.IsAvatar(iImage);
            pnWidth = pnHeight = known ? AvatarSize : 0u;
            return known;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            int size = AvatarSize * AvatarSize * 4;
            if (!SteamFriends.IsAvatar(iImage) || pubDest == null || nDestBufferSize < size || pubDest.Length < size) return false;
            for (int i = 0; i < size; i += 4)
            {
                pubDest[i] = pubDest[i + 1] = pubDest[i + 2] = 128;
                pubDest[i + 3] = 255;
            }
            return true;
        }

        public static bool IsAPICallCompleted(SteamAPICall_t hSteamAPICall, out bool pbFailed)
        {
            pbFailed = !SteamDispatch.IsKnown(hSteamAPICall.m_SteamAPICall);
            return SteamDispatch.IsCompleted(hSteamAPICall.m_SteamAPICall);
        }

        public static ESteamAPICallFailure GetAPICallFailureReason(SteamAPICall_t hSteamAPICall) =>
            SteamDispatch.IsKnown(hSteamAPICall.m_SteamAPICall)
                ? ESteamAPICallFailure.k_ESteamAPICallFailureNone
                : ESteamAPICallFailure.k_ESteamAPICallFailureInvalidHandle;
    }

    public static class SteamScreenshots
    {
        internal static int triggered;

        static SteamScreenshots() { Host.OnReset += () => triggered = 0; }

        public static void TriggerScreenshot() => triggered++;
    }
}
