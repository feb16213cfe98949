// Stand-in for the Steamworks.NET enums (the Steam client is not available here): the members that the game names,
// plus the few results and states that the in-memory client reports.
using System;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultFileNotFound = 9 }

    public enum ESteamAPICallFailure { k_ESteamAPICallFailureNone = -1, k_ESteamAPICallFailureInvalidHandle = 2 }

    public enum ELeaderboardDataRequest { k_ELeaderboardDataRequestGlobal = 0, k_ELeaderboardDataRequestGlobalAroundUser = 1, k_ELeaderboardDataRequestFriends = 2 }

    public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodAscending = 1, k_ELeaderboardSortMethodDescending = 2 }

    public enum ELeaderboardDisplayType { k_ELeaderboardDisplayTypeNumeric = 1, k_ELeaderboardDisplayTypeTimeMilliSeconds = 3 }

    public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodKeepBest = 1 }

    [Flags]
    public enum EItemState { k_EItemStateSubscribed = 1, k_EItemStateLegacyItem = 2, k_EItemStateInstalled = 4, k_EItemStateNeedsUpdate = 8 }

    public enum EWorkshopFileType { k_EWorkshopFileTypeCommunity = 0 }

    public enum ERemoteStoragePublishedFileVisibility { k_ERemoteStoragePublishedFileVisibilityPublic = 0 }

    public enum EUserUGCList { k_EUserUGCList_Published = 0 }

    public enum EUGCMatchingUGCType { k_EUGCMatchingUGCType_Items = 0 }

    public enum EUserUGCListSortOrder { k_EUserUGCListSortOrder_CreationOrderDesc = 0 }

    public enum EUGCReadAction { k_EUGCRead_ContinueReadingUntilFinished = 0 }
}
