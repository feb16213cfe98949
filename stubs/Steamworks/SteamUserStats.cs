// Stand-in for Steamworks.NET's SteamUserStats (the Steam client is not available here): stats and achievements are
// kept in memory for the run and read back; leaderboards keep the uploaded scores and return them ranked. Only the
// local user posts (other players' scores are set up by the host), and the user has no friends, so the friends list
// holds the user alone.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamUserStats
    {
        class Board { public string name; public ELeaderboardSortMethod sort; public List<LeaderboardEntry_t> entries = new List<LeaderboardEntry_t>(); }

        static readonly Dictionary<string, int> intStats = new Dictionary<string, int>();
        static readonly Dictionary<string, float> floatStats = new Dictionary<string, float>();
        static readonly Dictionary<string, uint> unlocked = new Dictionary<string, uint>();
        static readonly List<Board> boards = new List<Board>();
        static readonly Dictionary<ulong, LeaderboardEntry_t[]> downloads = new Dictionary<ulong, LeaderboardEntry_t[]>();
        static ulong lastDownload;

        static SteamUserStats()
        {
            Host.OnReset += () =>
            {
                intStats.Clear(); floatStats.Clear(); unlocked.Clear(); boards.Clear(); downloads.Clear();
                lastDownload = 0;
            };
        }

        public static bool RequestCurrentStats()
        {
            SteamDispatch.Post(new UserStatsReceived_t { m_nGameID = (ulong)new CGameID(SteamUtils.GetAppID()), m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            intStats.TryGetValue(pchName ?? "", out pData);
            return pchName != null;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            floatStats.TryGetValue(pchName ?? "", out pData);
            return pchName != null;
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (pchName == null) return false;
            intStats[pchName] = nData;
            return true;
        }

        public static bool SetStat(string pchName, float fData)
        {
            if (pchName == null) return false;
            floatStats[pchName] = fData;
            return true;
        }

        public static bool StoreStats() => true;

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            intStats.Clear();
            floatStats.Clear();
            if (bAchievementsToo) unlocked.Clear();
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (pchName == null) return false;
            if (!unlocked.ContainsKey(pchName)) unlocked[pchName] = SteamUtils.GetServerRealTime();
            return true;
        }

        public static bool GetAchievementAndUnlockTime(string pchName, out bool pbAchieved, out uint punUnlockTime)
        {
            pbAchieved = unlocked.TryGetValue(pchName ?? "", out punUnlockTime);
            return pchName != null;
        }

        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            switch (pchKey)
            {
                case "name": return pchName ?? "";
                case "hidden": return "0";
                default: return "";
            }
        }

        public static SteamAPICall_t RequestGlobalAchievementPercentages() =>
            SteamDispatch.Call(new GlobalAchievementPercentagesReady_t { m_eResult = EResult.k_EResultOK });

        public static bool GetAchievementAchievedPercent(string pchName, out float pflPercent)
        {
            pflPercent = pchName != null && unlocked.ContainsKey(pchName) ? 100f : 0f;
            return pchName != null;
        }

        public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
        {
            if (string.IsNullOrEmpty(pchLeaderboardName)) return SteamDispatch.Call(new LeaderboardFindResult_t());
            int index = boards.FindIndex(b => b.name == pchLeaderboardName);
            if (index < 0)
            {
                boards.Add(new Board { name = pchLeaderboardName, sort = eLeaderboardSortMethod });
                index = boards.Count - 1;
            }
            return SteamDispatch.Call(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t((ulong)index + 1), m_bLeaderboardFound = 1 });
        }

        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            var result = new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore };
            Board board = Find(hSteamLeaderboard);
            if (board == null) return SteamDispatch.Call(result);

            CSteamID me = SteamUser.GetSteamID();
            int index = board.entries.FindIndex(e => e.m_steamIDUser == me);
            result.m_nGlobalRankPrevious = index + 1;
            bool changed;
            if (index < 0)
            {
                board.entries.Add(new LeaderboardEntry_t { m_steamIDUser = me, m_nScore = nScore, m_hUGC = UGCHandle_t.Invalid });
                changed = true;
            }
            else
            {
                LeaderboardEntry_t entry = board.entries[index];
                changed = eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest
                    ? Better(board, nScore, entry.m_nScore)
                    : nScore != entry.m_nScore;
                if (changed)
                {
                    board.entries.RemoveAt(index);
                    entry.m_nScore = nScore;
                    board.entries.Add(entry);
                }
            }
            if (changed) Rank(board);
            result.m_bSuccess = 1;
            result.m_bScoreChanged = (byte)(changed ? 1 : 0);
            result.m_nGlobalRankNew = board.entries.FindIndex(e => e.m_steamIDUser == me) + 1;
            return SteamDispatch.Call(result);
        }

        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            Board board = Find(hSteamLeaderboard);
            if (board == null) return SteamDispatch.Call(new LeaderboardScoresDownloaded_t { m_hSteamLeaderboard = hSteamLeaderboard }, true);

            CSteamID me = SteamUser.GetSteamID();
            int myRank = board.entries.FindIndex(e => e.m_steamIDUser == me) + 1;
            LeaderboardEntry_t[] entries = board.entries.Where(e =>
            {
                switch (eLeaderboardDataRequest)
                {
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
                        return e.m_nGlobalRank >= nRangeStart && e.m_nGlobalRank <= nRangeEnd;
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
                        return myRank > 0 && e.m_nGlobalRank >= myRank + nRangeStart && e.m_nGlobalRank <= myRank + nRangeEnd;
                    default:
                        return e.m_steamIDUser == me;
                }
            }).ToArray();
            downloads[++lastDownload] = entries;
            return SteamDispatch.Call(new LeaderboardScoresDownloaded_t
            {
                m_hSteamLeaderboard = hSteamLeaderboard,
                m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(lastDownload),
                m_cEntryCount = entries.Length
            });
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = default;
            if (!downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out LeaderboardEntry_t[] entries) || index < 0 || index >= entries.Length) return false;
            pLeaderboardEntry = entries[index];
            return true;
        }

        public static SteamAPICall_t AttachLeaderboardUGC(SteamLeaderboard_t hSteamLeaderboard, UGCHandle_t hUGC)
        {
            var result = new LeaderboardUGCSet_t { m_hSteamLeaderboard = hSteamLeaderboard, m_eResult = EResult.k_EResultFail };
            Board board = Find(hSteamLeaderboard);
            CSteamID me = SteamUser.GetSteamID();
            int index = board == null ? -1 : board.entries.FindIndex(e => e.m_steamIDUser == me);
            if (index >= 0)
            {
                LeaderboardEntry_t entry = board.entries[index];
                entry.m_hUGC = hUGC;
                board.entries[index] = entry;
                result.m_eResult = EResult.k_EResultOK;
            }
            return SteamDispatch.Call(result);
        }

        // Another player's score on a board, as Steam's servers would hold it (for the host to set up); the board is
        // created when no one has asked for it yet.
        internal static void AddOtherScore(string name, ELeaderboardSortMethod sort, CSteamID user, int score, UGCHandle_t ugc)
        {
            Board board = boards.Find(b => b.name == name);
            if (board == null) boards.Add(board = new Board { name = name, sort = sort });
            board.entries.RemoveAll(e => e.m_steamIDUser == user);
            board.entries.Add(new LeaderboardEntry_t { m_steamIDUser = user, m_nScore = score, m_hUGC = ugc });
            Rank(board);
        }

        static Board Find(SteamLeaderboard_t handle)
        {
            ulong index = handle.m_SteamLeaderboard;
            return index >= 1 && index <= (ulong)boards.Count ? boards[(int)index - 1] : null;
        }

        static bool Better(Board board, int score, int than) =>
            board.sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? score < than : score > than;

        // Best first; an equal score keeps the earlier upload ahead (a changed entry was moved to the end first).
        static void Rank(Board board)
        {
            List<LeaderboardEntry_t> sorted = board.sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending
                ? board.entries.OrderBy(e => e.m_nScore).ToList()
                : board.entries.OrderByDescending(e => e.m_nScore).ToList();
            board.entries.Clear();
            for (int i = 0; i < sorted.Count; i++)
            {
                LeaderboardEntry_t entry = sorted[i];
                entry.m_nGlobalRank = i + 1;
                board.entries.Add(entry);
            }
        }
    }
}
