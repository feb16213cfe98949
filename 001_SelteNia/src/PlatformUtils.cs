/*
 * Returns the Steam persona name when Steam is initialized and null otherwise, so callers must
 * handle null.
 */
using Steamworks;

public static class PlatformUtils
{
	public static string GetPlayerName()
	{
		if (SteamManager.Initialized)
			return SteamFriends.GetPersonaName();

		return null;
	}
}
