/*
 * Queues Steam leaderboard scores and uploads them under a budget of ten calls per rolling ten
 * minutes. Lap times also get a compressed ghost replay attached, and other players' names are
 * gathered from global leaderboards to name racers. Scores enter through EnqueueScore, either
 * directly or through the Write*Entry methods, which also store a ghost under the key
 * "leaderboard-score". Each FlushScores call, which callers must repeat, uploads at most one
 * lowest-kept and one highest-kept score through cached leaderboard handles, re-enqueueing any
 * that fail. After a lap-time upload, UploadGhostAndNotify decides whether to attach the ghost and
 * may post the result to Discord. All state is static and shared by every caller and Steam
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using SelteNia;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

#pragma warning disable CS1591

public static class SteamLeaderboards
{
	/// <summary>
	/// Size of the rolling call budget; CallTimes is indexed up to this bound, so it needs at least
	/// this many slots.
	/// </summary>
	const int MAX_CALLS_PER_10_MINUTES = 10;

	/// <summary>
	/// Handles found or created by name, so later reads and writes skip the Steam lookup. Entries
	/// are added only on a successful find and never removed.
	/// </summary>
	static Dictionary<string, SteamLeaderboard_t> leadCache = new Dictionary<string, SteamLeaderboard_t>();
	/// <summary>
	/// Maps persona name to Steam id for every user seen in a loaded global leaderboard or passed
	/// to AddKnownUser; the first id stored for a name is kept.
	/// </summary>
	static Dictionary<string, CSteamID> steamNameIds = new Dictionary<string, CSteamID>();

	/// <summary>
	/// Persona names from global leaderboards, excluding the local player's. GetLeaderboardNames
	/// and GetOneLeaderboardName draw from this pool.
	/// </summary>
	static ISet<string> knownGlobalLeaderboardEntries = new HashSet<string>();

	/// <summary>
	/// Pending scores where smaller is better (lap times in milliseconds). EnqueueScore merges
	/// scores, so each leaderboard has at most one pending score.
	/// </summary>
	static Dictionary<string, int> UnflushedScoresKeepLowest = new Dictionary<string, int>();
	static Dictionary<string, int> UnflushedScoresKeepHighest = new Dictionary<string, int>();

	/// <summary>
	/// Ghosts waiting to be attached, keyed "leaderboardName-scoreMs", so a ghost only matches the
	/// exact score it was recorded with.
	/// </summary>
	static Dictionary<string, GhostData> UnflushedScoreGhosts = new Dictionary<string, GhostData>();

	/// <summary>
	/// Times from realtimeSinceStartup of recent upload attempts; a 0 marks a free slot.
	/// </summary>
	static float[] CallTimes = new float[10];
	/// <summary>
	/// Set before the loop starts, so a second run of the coroutine during the first one's waits
	/// does nothing. It is never reset, so the names are not loaded again later.
	/// </summary>
	static bool prepareWasCalledAlready = false;

	public static int KnownUserCount { get { return steamNameIds.Count; } }

	/// <summary>
	/// Coroutine that requests entries 0 to 30 of each starting board. The requests go out one
	/// every ten seconds, so a full pass takes about forty seconds, and the names arrive later in
	/// Steam callbacks.
	/// </summary>
	public static IEnumerator PrepareLeaderboardNames()
	{
		// Once any name has arrived there is nothing more to load.
		if (knownGlobalLeaderboardEntries.Count > 0)
		{
			yield break;
		}

		if (prepareWasCalledAlready)
		{
			yield break;
		}
		if (!SteamManager.Initialized)
		{
			yield break;
		}
		prepareWasCalledAlready = true;

		// The local player's name, used below to keep them out of the pool.
		string me = SteamFriends.GetPersonaName();

		// Queue is the list of leaderboards to load.
		List<string> startingLeaderboards = new List<string>() { "People Hit", "Max Racer Level", "KM Driven", "Campaign Podium Finishes" };

		// Ordering by a fresh random key for each element shuffles the boards, so their load order
		// differs between runs.
		var leadQ = new Queue<string>(startingLeaderboards.OrderBy(r => UnityEngine.Random.value).ToList());
		while (leadQ.Count > 0)
		{
			// The explicit range 0 to 30 bypasses the default range in LoadLeaderboardEntries.
			LoadNumericLeaderboardEntries(leadQ.Dequeue(), true, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, (List<LeaderboardEntry_t> entries) =>
			{
				for (int i = 0; i < entries.Count; i++)
				{
					var e = entries[i];
					var username = SteamFriends.GetFriendPersonaName(e.m_steamIDUser);
					if (!steamNameIds.ContainsKey(username))
					{
						steamNameIds.Add(username, e.m_steamIDUser);
					}
					if (username != me)
					{
						knownGlobalLeaderboardEntries.Add(username);
					}
				}

			}, 0, 30);
			// The wait uses real time, so it still finishes when the game's time scale is changed.
			yield return new WaitForSecondsRealtime(10.0f);
		}
	}

	public static void AddKnownUser(string username, CSteamID id)
	{
		if (!steamNameIds.ContainsKey(username))
		{
			steamNameIds.Add(username, id);
		}
	}

	/// <summary>
	/// Walks a shuffled copy of the pool and takes up to amount names not in exclude. For example,
	/// with the pool {A, B, C}, exclude {B} and amount 5, it returns A and C in random order. It
	/// returns fewer names, or none, when the pool runs out.
	/// </summary>
	public static List<string> GetLeaderboardNames(int amount, List<string> exclude)
	{
		var candidates = new List<string>();
		if (knownGlobalLeaderboardEntries.Count == 0)
		{
			return candidates;
		}
		var q = new Queue<string>(knownGlobalLeaderboardEntries.OrderBy(r => UnityEngine.Random.value));
		while (q.Count > 0 && candidates.Count < amount)
		{
			string user = q.Dequeue();
			if ( ! exclude.Contains(user))
			{
				candidates.Add(user);
			}
		}
		return candidates;
	}

	/// <summary>
	/// Resolves the board as descending numeric before downloading. If the find fails, callback is
	/// never invoked, so callers must not wait on it.
	/// </summary>
	public static void LoadNumericLeaderboardEntries(string leadname, bool global, ELeaderboardDataRequest requestType, Action<List<LeaderboardEntry_t>> callback, int rangeStart = -1, int rangeEnd = -1)
	{
		FindOrCreateDescendingNumericLeaderboard(leadname, (SteamLeaderboard_t res, bool failure) =>
		{
			if (failure)
			{
				UnityEngine.Debug.LogWarningFormat("Could not load leaderboard: {0}", leadname);
				return;
			}

			LoadLeaderboardEntries(leadname, res, global, requestType, callback, rangeStart, rangeEnd);
		});
	}

	/// <summary>
	/// Returns -1 when stats are missing, in which case both score queues are dropped. Otherwise it
	/// returns how many scores are still queued, or 0 after an exception. For example, with 3 lap
	/// times and 2 other scores queued and 5 calls left, one of each is uploaded and it returns 3.
	/// </summary>
	public static int FlushScores()
	{
		if (!SteamStats.Instance.IsStatsReceived)
		{
			UnityEngine.Debug.LogError("Will not flush scores, because steam stats are not received.");
			Msg.Trigger("msg.on_steam_custom_msg", "Will not upload Steam Leaderboard scores, Steam connection is not working. If you are using Steam, try to restart the game.");
			UnflushedScoresKeepHighest.Clear();
			UnflushedScoresKeepLowest.Clear();
			return -1;
		}

		try
		{
			var now = Time.realtimeSinceStartup;
			// Slots older than ten minutes are freed before counting, so the budget reflects the
			// rolling window.
			RemoveOldCallTimes(now);
			var callsLeft = CallsRemainingFor10Minutes;
			var lowPrioRemaining = UnflushedScoresKeepLowest.Count;
			var highPrioRemaining = UnflushedScoresKeepHighest.Count;
			if (lowPrioRemaining > 0 || highPrioRemaining > 0)
			{
				UnityEngine.Debug.LogFormat("Flush scores: {0} track times {1} others. Remaining api calls: {2} / 10", lowPrioRemaining, highPrioRemaining, callsLeft);
			}

			if (callsLeft == 0)
			{
				UnityEngine.Debug.LogWarningFormat("Cannot flush scores, API calls are exhausted for now. High priority queue: {0}, Normal queue: {1}", highPrioRemaining, lowPrioRemaining);
				return lowPrioRemaining + highPrioRemaining;
			}

			// The lowest-kept queue (lap times) is served first. Each upload takes one budget slot
			// through AddCallTime in TryToFlushScore.
			if (lowPrioRemaining > 0)
			{
				// Dictionary enumeration order is not guaranteed, so any queued leaderboard may be
				// chosen.
				var nextScore = UnflushedScoresKeepLowest.First();
				TryToFlushScore(nextScore.Key, nextScore.Value, false, now);
				lowPrioRemaining--;
				callsLeft--;
			}

			// The highest-kept queue only gets a turn if budget remains. For example, with 1 call
			// left and both queues non-empty, only the lap time is sent.
			if (callsLeft > 0 && highPrioRemaining > 0)
			{
				var nextScore = UnflushedScoresKeepHighest.First();
				TryToFlushScore(nextScore.Key, nextScore.Value, true, now);
				highPrioRemaining--;
			}
			// The count comes from local decrements, so a score that later fails and is
			// re-enqueued is not reflected here.
			return lowPrioRemaining + highPrioRemaining;
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogErrorFormat("Exception when trying to flush steam scores: {0}", ex.Message);
			UnityEngine.Debug.LogError(ex);
			return 0;
		}
	}

	/// <summary>
	/// Returns null for an empty pool; otherwise RandomFrom picks a name from an array copy of the
	/// pool.
	/// </summary>
	public static string GetOneLeaderboardName()
	{
		if (knownGlobalLeaderboardEntries.Count == 0)
		{
			return null;
		}
		return knownGlobalLeaderboardEntries.ToArray().RandomFrom();
	}

	/// <summary>
	/// Leaves r.Name unchanged when no name outside otherNames is available.
	/// </summary>
	public static void SetRacerName(Racer r, List<string> otherNames)
	{
		var leaderboardNames = GetLeaderboardNames(1, otherNames);
		string name = null;
		if (leaderboardNames.Count > 0)
		{
			name = leaderboardNames[0];
		}
		if (name != null)
		{
			r.Name = name;
		}
	}

	#region Steam wrappers

	/// <summary>
	/// On a cache hit the callback runs synchronously with failure set to false; otherwise it runs
	/// when Steam delivers the result. On a cache hit, sortMethod and displayType are not used.
	/// </summary>
	static void FindOrCreateLeaderboard(string leaderboardName, ELeaderboardSortMethod sortMethod, ELeaderboardDisplayType displayType, Action<SteamLeaderboard_t, bool> callback)
	{
		if (leadCache.ContainsKey(leaderboardName))
		{
			callback(leadCache[leaderboardName], false);
			return;
		}

		SteamAPICall_t handle = SteamUserStats.FindOrCreateLeaderboard(leaderboardName,
			sortMethod,
			displayType);

		var callResult = new CallResult<LeaderboardFindResult_t>();

		// Steam reports a missing board through m_bLeaderboardFound = 0 even when its I/O failure
		// flag is false, so that case is turned into a failure here.
		callResult.Set(handle, (LeaderboardFindResult_t res, bool failure) =>
		{
			// If it doesn't exist, it fails (with false false). The doc is wrong.
			if (res.m_bLeaderboardFound == 0) // 0 if not found
			{
				failure = true;
			}
			if (failure)
			{
				UnityEngine.Debug.LogWarningFormat("Failed finding or creating leaderboaard: {0}", failure);
			}
			else
			{
				// Two finds for the same name issued before either returns both reach this point;
				// the second one only logs.
				if (leadCache.ContainsKey(leaderboardName))
				{
					// This should not happen, but just in case.
					UnityEngine.Debug.LogWarningFormat("Tried to freshly cache leaderboard {0}, but it was already in cache!", leaderboardName);
				}
				else {
					leadCache.Add(leaderboardName, res.m_hSteamLeaderboard);
				}
			}
			// On failure the callback still receives whatever handle Steam returned, so callers
			// must check failure before using it.
			callback(res.m_hSteamLeaderboard, failure);
		});

		SteamTools.TrackApiCallStatus<LeaderboardFindResult_t>(handle, callResult, "LeaderboardFindResult");
	}

	/// <summary>
	/// Stores the time in the first free slot. If all slots are busy the call goes unrecorded and
	/// only a warning is logged.
	/// </summary>
	static void AddCallTime(float time)
	{
		for (int i = 0; i < MAX_CALLS_PER_10_MINUTES; i++)
		{
			if (CallTimes[i] == 0)
			{
				CallTimes[i] = time;
				return;
			}
		}
		UnityEngine.Debug.LogWarningFormat("Could not add call time, all {0} slots used up!", MAX_CALLS_PER_10_MINUTES);
	}

	/// <summary>
	/// A slot is freed only when more than 600 seconds have passed. For example, a call at 100 s is
	/// freed at 701 s but still counted at exactly 700 s.
	/// </summary>
	static void RemoveOldCallTimes(float now)
	{
		for (int i = 0; i < MAX_CALLS_PER_10_MINUTES; i++)
		{
			float time = CallTimes[i];
			if (time != 0 && time + 600f < now)
			{
				UnityEngine.Debug.LogFormat("Removing old call time: {0}. Now {1}. Diff {2}", time, now, now - time);
				CallTimes[i] = 0;
			}
		}
	}

	/// <summary>
	/// Counts free slots only; stale times count as used until RemoveOldCallTimes clears them, so
	/// call that first, as FlushScores does.
	/// </summary>
	public static int CallsRemainingFor10Minutes
	{
		get
		{
			var callsRemaining = 0;
			for (int i = 0; i < MAX_CALLS_PER_10_MINUTES; i++)
			{
				if (CallTimes[i] == 0)
				{
					callsRemaining += 1;
				}
			}
			return callsRemaining;
		}
	}

	// For track laps
	static void FindOrCreateTrackLeaderboard(string leaderboardName, Action<SteamLeaderboard_t, bool> callback)
	{
		// Ascending sort with millisecond display, so lower lap times rank higher.
		var sortMethod = ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending;
		var displayType = ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds;

		FindOrCreateLeaderboard(leaderboardName, sortMethod, displayType, callback);
	}

	// For numbers
	static void FindOrCreateDescendingNumericLeaderboard(string leaderboardName, Action<SteamLeaderboard_t, bool> callback)
	{
		// Descending sort with a plain number display, so higher values rank higher.
		var sortMethod = ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending;
		var displayType = ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric;

		FindOrCreateLeaderboard(leaderboardName, sortMethod, displayType, callback);
	}

	/// <summary>
	/// The slot is recorded and the score removed from its queue before the asynchronous write, so
	/// later flushes don't send it again while it is in flight. On failure the score is
	/// re-enqueued, where it merges with any newer score by min or max. Only lap times raise
	/// messages.
	/// </summary>
	static void TryToFlushScore(string leaderboard, int score, bool keepHighest, float now)
	{
		UnityEngine.Debug.LogFormat("Trying to flush the score: {0} for leaderboard: {1}", score, leaderboard);
		// Treats the score as milliseconds for display; for example, 83456 becomes "83.46s /
		// name".
		string scoreDebugString = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}s / {1}", (score / 1000.0f), leaderboard);
		if ( ! keepHighest)
		{
			Msg.Trigger("msg.on_steam_start_upload_score", scoreDebugString);
		}
		AddCallTime(now);
		UnqueueScore(leaderboard, score, keepHighest);

		WriteLeaderboardEntry(leaderboard, score, keepHighest, () =>
		{
			if ( ! keepHighest)
			{
				Msg.Trigger("msg.on_steam_ok_upload_score", scoreDebugString);
			}
		}, () =>
		{
			UnityEngine.Debug.LogFormat("Reenqueueing score that failed to write: {0} -> {1} (keep highest: {2})", leaderboard, score, keepHighest);
			EnqueueScore(leaderboard, score, keepHighest);
			if ( ! keepHighest)
			{
				Msg.Trigger("msg.on_steam_fail_upload_score", scoreDebugString);
			}
		});
	}

	/// <summary>
	/// Removes whatever score is pending for the leaderboard; the score argument is only logged.
	/// </summary>
	public static void UnqueueScore(string leaderboard, int score, bool keepHighest = true)
	{
		var queueToDelete = keepHighest ? UnflushedScoresKeepHighest : UnflushedScoresKeepLowest;
		if (queueToDelete.ContainsKey(leaderboard))
		{
			queueToDelete.Remove(leaderboard);
			if (keepHighest)
			{
				UnityEngine.Debug.LogFormat("Unqueued flushed score: {0} / {1}", leaderboard, score);
			}
			else
			{
				UnityEngine.Debug.LogFormat("Unqueued flushed score: {0} / {1:0.00}s", leaderboard, score / 1000.0f);
			}
		}
		else
		{
			UnityEngine.Debug.LogWarningFormat("Cannot unqueue flushed score, it was not in scores queue! {0} / {1}", leaderboard, score);
		}
	}

	/// <summary>
	/// keepHighest selects a descending numeric board and a plain upload. Otherwise it selects an
	/// ascending millisecond board, with ghost handling after the upload.
	/// </summary>
	static void WriteLeaderboardEntry(string leaderboardName, int score, bool keepHighest, Action successCallback, Action failureCallback)
	{
		if (keepHighest)
		{
			FindOrCreateDescendingNumericLeaderboard(leaderboardName, (SteamLeaderboard_t res, bool failure) =>
			{
				if (failure)
				{
					UnityEngine.Debug.LogWarningFormat("Could not load non-track leaderboard: {0}", leaderboardName);
					failureCallback();
					return;
				}

				WriteLeaderboardScore(leaderboardName, res, score, false, successCallback, failureCallback);
			});
		}
		else
		{
			FindOrCreateTrackLeaderboard(leaderboardName, (SteamLeaderboard_t res, bool failure) =>
			{
				if (failure)
				{
					UnityEngine.Debug.LogWarningFormat("Could not load track leaderboard: {0}", leaderboardName);
					failureCallback();
					return;
				}

				WriteLeaderboardScore(leaderboardName, res, score, true, successCallback, failureCallback);
			});
		}
	}

	/// <summary>
	/// Lap times under 1000 ms return before either callback runs. They were already unqueued, so
	/// they are neither retried nor reported. KeepBest makes Steam retain whichever of the old and
	/// new scores ranks better on the board.
	/// </summary>
	static void WriteLeaderboardScore(string leaderboardName, SteamLeaderboard_t leaderboard, int score, bool isMilliseconds, Action successCallback, Action failureCallback)
	{
		if (isMilliseconds && score < 1000)
		{
			UnityEngine.Debug.LogWarningFormat("Skipping write of score: {0} on LB: {1} - too low!", score, leaderboardName);
			return;
		}

		UnityEngine.Debug.LogFormat("Will begin writing score to {0}: {1}", leaderboardName, score);
		SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore(leaderboard,
			ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest,
			score,
			null,
			0);

		var callResult = new CallResult<LeaderboardScoreUploaded_t>();

		callResult.Set(handle, (LeaderboardScoreUploaded_t scoreRes, bool failure2) =>
		{
			if (failure2)
			{
				UnityEngine.Debug.LogWarningFormat("Could not write leaderboard score!: {0}", leaderboardName);
				failureCallback();
			}
			else
			{
				// The success callback runs before ghost handling, so the upload message comes
				// before any ghost messages.
				successCallback();

				if (isMilliseconds)
				{
					// Only upload ghost data for lap times
					UploadGhostAndNotify(scoreRes, leaderboardName, score);
				}
			}
		});
		SteamTools.TrackApiCallStatus<LeaderboardScoreUploaded_t>(handle, callResult, "LeaderboardScoreUploaded");
	}

	static void LoadLeaderboardEntries(string leadname, SteamLeaderboard_t leaderboard, bool global, ELeaderboardDataRequest requestType, Action<List<LeaderboardEntry_t>> callback, int rangeStart = -1, int rangeEnd = -1)
	{
		// When both bounds are -1, global requests use entries 0 to 100 and others use -2 to 2
		// around the user. Explicit bounds from the caller pass through unchanged.
		if (rangeStart == -1 && rangeEnd == -1)
		{
			rangeStart = global ? 0 : -2; // Contrary to doc, which says that SteamUserStats.DownloadLeaderboardEntries global entries can be gotten with -2 as the start index
			rangeEnd = global ? 100 : 2;
		}

		SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(leaderboard,
			requestType,
			rangeStart,
			rangeEnd);

		var callResult = new CallResult<LeaderboardScoresDownloaded_t>();
		callResult.Set(handle, (LeaderboardScoresDownloaded_t downloaded, bool failure2) =>
		{
			// A failure is only logged; the callback is still invoked, possibly with an empty
			// list.
			if (failure2)
			{
				UnityEngine.Debug.LogWarningFormat("Could not download scores for leaderboard: {0}", leadname);
			}

			var entries = new List<LeaderboardEntry_t>();
			int x;
			LeaderboardEntry_t e = default(LeaderboardEntry_t);
			for (x = 0; x < downloaded.m_cEntryCount; x++)
			{
				// Entries that cannot be read are skipped, so the list can be shorter than
				// m_cEntryCount.
				if (SteamUserStats.GetDownloadedLeaderboardEntry(downloaded.m_hSteamLeaderboardEntries, x, out e, null, 0))
				{
					entries.Add(e);
				}
			}
			// Exceptions thrown by the callback are caught and logged here, so they do not escape
			// this Steam result handler.
			try
			{
				callback(entries);
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogErrorFormat("Exception while trying to invoke callback: {0}", ex.Message);
				Debug.LogException(ex);
			}
		});
		SteamTools.TrackApiCallStatus<LeaderboardScoresDownloaded_t>(handle, callResult, "LeaderboardScoresDownloaded_" + leadname);
	}

	#endregion Steam wrappers

	/// <summary>
	/// Steam can report neither a score change nor a rank change even for a new best. In that case
	/// the user's own entry is downloaded again (around-user, range 0 to 0) and compared with the
	/// submitted score before deciding on the ghost.
	/// </summary>
	static void UploadGhostAndNotify(LeaderboardScoreUploaded_t scoreRes, string leaderboardName, int score)
	{
		if (scoreRes.m_bSuccess == 0)
		{
			// Score was rejected
			UnityEngine.Debug.LogErrorFormat("Score was rejected: Sucess: {0}, Rank new: {1}, Rank prev: {2}, Score: {3}, Changed: {4}",
				scoreRes.m_bSuccess,
				scoreRes.m_nGlobalRankNew,
				scoreRes.m_nGlobalRankPrevious,
				scoreRes.m_nScore,
				scoreRes.m_bScoreChanged);
			Msg.Trigger("msg.on_steam_custom_msg", "Steam rejected your score for this leaderboard");
			return;
		}

		// Any score change or rank movement counts as a new best. For example, rank 5 → 3 is true
		// even if m_bScoreChanged is 0.
		var isBest = scoreRes.m_bScoreChanged == 1 || scoreRes.m_nGlobalRankPrevious != scoreRes.m_nGlobalRankNew;

		var ghostMessage = "Uploading ghost replay";

		if ( ! isBest)
		{
			// Can happen both if score is not improved, but also if ScoreChanged and RankChanged flags are both false
			LoadLeaderboardEntries(leaderboardName,
				scoreRes.m_hSteamLeaderboard,
				true, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser,
				(List<LeaderboardEntry_t> entries) =>
				{
					if (entries.Count > 0)
					{
						var firstEntry = entries[0];
						if (firstEntry.m_steamIDUser != SteamUser.GetSteamID())
						{
							UnityEngine.Debug.LogErrorFormat("Got user score when doublechecking failed upload, but seems id's not match! Score: {0}, Id: {1}. Rank {2}", firstEntry.m_nScore, firstEntry.m_steamIDUser, firstEntry.m_nGlobalRank);
						}
						else
						{
							// We're the first place entry, and it's the same user id. This should really be the score we just wrote. We sometimes get wrongly back the flag m_bScoreChanged = false, and m_bGlobalRankChanged = false
							// So let's doublecheck if the score is really the same as the one we submitted! (And update ghost data if completely missing.)
							var shouldUploadGhost = true;
							// The board is ascending, so a stored score at or above the submitted
							// one means ours is at least as good. For example, stored 61000 and
							// submitted 60500 counts as new.
							if (firstEntry.m_nScore >= score) // Do we possibly have a worse lap time saved on the leaderboards?
							{
								UnityEngine.Debug.LogFormat("After rechecking score appears to be new after all! This: {0}, Existing {1}", score, firstEntry.m_nScore);
								// We are actually the best! update them, since they were wrong
								scoreRes.m_nGlobalRankNew = firstEntry.m_nGlobalRank;
								scoreRes.m_bScoreChanged = 1;
								scoreRes.m_nGlobalRankPrevious = firstEntry.m_nGlobalRank;
								NotifyOnDiscord(leaderboardName, scoreRes, score);
							}
							else
							{
								// Not even best on the leaderboard, so why attach ghost?
								var ghostKey = string.Format("{0}-{1}", leaderboardName, score);
								// If the board entry already has attached content the local ghost
								// is discarded; otherwise it is uploaded anyway to fill the gap.
								if (firstEntry.m_hUGC != UGCHandle_t.Invalid)
								{
									UnityEngine.Debug.LogFormat("Will not attach ghost, as leaderboard score didn't improve: {0} > {1}", score, firstEntry.m_nScore);
									shouldUploadGhost = false;
									ghostMessage = "Your existing leaderboard score was not improved";
									UnflushedScoreGhosts.Remove(ghostKey);
								}
								else
								{
									ghostMessage = "Your existing leaderboard score was not improved, but ghost data was missing. Uploading current ghost.";
								}
							}
							UploadOrRemoveGhost(shouldUploadGhost, ghostMessage, leaderboardName, scoreRes.m_hSteamLeaderboard, score);
						}
					}
					else
					{
						// With no entry returned, nothing is uploaded or removed, and the ghost
						// stays in UnflushedScoreGhosts.
						UnityEngine.Debug.LogErrorFormat("Failed retrieving just uploaded score from {0} (empty list)", leaderboardName);
					}
				}, 0, 0);
		}
		else
		{
			UploadOrRemoveGhost(true, ghostMessage, leaderboardName, scoreRes.m_hSteamLeaderboard, score);
			NotifyOnDiscord(leaderboardName, scoreRes, score);
		}
	}

	/// <summary>
	/// Shows the message in every case. The key must match the format used by the Write*Entry
	/// methods; if no ghost is stored under it, the method only logs.
	/// </summary>
	static void UploadOrRemoveGhost(bool upload, string message, string leaderboardName, SteamLeaderboard_t leaderboard, int score)
	{
		var ghostKey = string.Format("{0}-{1}", leaderboardName, score);
		Msg.Trigger("msg.on_steam_custom_msg", message);
		if (UnflushedScoreGhosts.ContainsKey(ghostKey))
		{
			if (upload)
			{
				FlushScoreGhost(ghostKey, leaderboard);
			}
			else
			{
				UnityEngine.Debug.LogFormat("Discarding unuploaded ghost: {0}", ghostKey);
				UnflushedScoreGhosts.Remove(ghostKey);
			}
		}
		else
		{
			UnityEngine.Debug.LogWarningFormat("No unflushed ghost data for key: {0}. Keys: {1}", ghostKey, string.Join(", ", UnflushedScoreGhosts.Keys.ToList().ToArray()));
		}
	}

	/// <summary>
	/// Posts only for best results: names starting with "Daily" take the first branch, and parsable
	/// track names take the second. Posting needs ConfigurationState.PostToDiscord == 1; otherwise
	/// the message JSON is logged.
	/// </summary>
	static void NotifyOnDiscord(string leaderboardName, LeaderboardScoreUploaded_t scoreRes, int score)
	{
		var isBest = scoreRes.m_bScoreChanged == 1 || scoreRes.m_nGlobalRankPrevious != scoreRes.m_nGlobalRankNew;

		TrackData track = null;
		CarSO car = null;
		if (isBest && leaderboardName.StartsWith("Daily"))
		{
			var myRank = scoreRes.m_nGlobalRankNew;
			string scoreStr = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}s", (score / 1000.0f));
			string day;
			if (ParseDailyLeaderboardName(leaderboardName, out day))
			{
				// Sets the rank text to "new" when there was no previous rank (0) and to "improved
				// time" when the rank is unchanged. Otherwise it shows the old rank: previous 12
				// and new 7 gives "was **12**", with asterisks as Discord bold.
				var rankDiff = scoreRes.m_nGlobalRankPrevious - scoreRes.m_nGlobalRankNew;
				string rankDiffStr = string.Format("was **{0}**", scoreRes.m_nGlobalRankPrevious);
				if (scoreRes.m_nGlobalRankPrevious == 0)
				{
					rankDiffStr = "new";
				}
				else if (rankDiff == 0)
				{
					rankDiffStr = "improved time";
				}
				string url = "https://discordapp.com/api/webhooks/DAILY_WEBHOOK_ID/DAILY_WEBHOOK_TOKEN";
				WebUtils.DiscordMessage m = new WebUtils.DiscordMessage()
				{
					content = string.Format("{0}: **{1}**\nGlobal Rank: **{2}** ({3})", day, scoreStr, myRank, rankDiffStr),
					username = SteamFriends.GetPersonaName()
				};
				if (ConfigurationState.PostToDiscord == 1)
				{
					// SteamStats.Instance hosts the coroutine because a static class cannot start
					// one.
					SteamStats.Instance.StartCoroutine(WebUtils.PostToDiscord(url, m));
				}
				else
				{
					Debug.LogFormat("Would post to discord, but disabled: {0}", JsonUtility.ToJson(m));
				}
			}
		}
		else if (isBest && ParseTrackLeaderboardName(leaderboardName, out track, out car))
		{
			var myRank = scoreRes.m_nGlobalRankNew;
			string scoreStr = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}s", (score / 1000.0f));
			string url = "https://discordapp.com/api/webhooks/TRACK_WEBHOOK_ID/TRACK_WEBHOOK_TOKEN";
			// Display names come from the parsed track and car, with workshop items labelled as
			// such.
			string trackStr = CachedResources.IsTrackWorkshop(track.Title) ? track.Title + " (Workshop)" : track.Title;
			string carStr = CachedResources.IsCarWorkshop(car.Model) ? car.Model + " (Workshop)" : car.Model;

			var rankDiff = scoreRes.m_nGlobalRankPrevious - scoreRes.m_nGlobalRankNew;
			string rankDiffStr = string.Format("was **{0}**", scoreRes.m_nGlobalRankPrevious);
			if (scoreRes.m_nGlobalRankPrevious == 0)
			{
				rankDiffStr = "new";
			}
			else if (rankDiff == 0)
			{
				rankDiffStr = "improved time";
			}

			WebUtils.DiscordMessage m = new WebUtils.DiscordMessage()
			{
				content = string.Format("{0} / {1}: **{2}**\nGlobal Rank: **{3}** ({4})", trackStr, carStr, scoreStr, myRank, rankDiffStr),
				username = SteamFriends.GetPersonaName()
			};
			if (ConfigurationState.PostToDiscord == 1)
			{
				SteamStats.Instance.StartCoroutine(WebUtils.PostToDiscord(url, m));
			}
			else
			{
				Debug.LogFormat("Would post to discord, but disabled: {0}", JsonUtility.ToJson(m));
			}
		}
	}

	/// <summary>
	/// Removes the key even when the ghost is null or blank, so each key is tried once. The indexer
	/// needs the key to exist; UploadOrRemoveGhost checks this before calling.
	/// </summary>
	static void FlushScoreGhost(string ghostKey, SteamLeaderboard_t leaderboard)
	{
		var ghostData = UnflushedScoreGhosts[ghostKey];
		if (ghostData != null && ! ghostData.IsBlank)
		{
			UnityEngine.Debug.LogFormat("Will flush score ghost: {0}: {1}", ghostKey, ghostData.FileName);
			FlushLeaderboardGhost(leaderboard, ghostData);
		}
		else
		{
			UnityEngine.Debug.LogWarningFormat("Trying to flush null or blank score ghost: {0}: Null: {1}, Blank: {2}", ghostKey, (ghostData == null), ghostData?.IsBlank);
		}
		UnflushedScoreGhosts.Remove(ghostKey);
	}

	/// <summary>
	/// Two asynchronous steps: the JSON is compressed with the Zip extension and uploaded to Steam
	/// remote storage. The file is attached to the leaderboard entry only after an OK upload
	/// result.
	/// </summary>
	static void FlushLeaderboardGhost(SteamLeaderboard_t leaderboard, GhostData ghostData)
	{
		string ghostFileName = ghostData.FileName;
		string json = JsonUtility.ToJson(ghostData);
		byte[] gzJson = json.Zip();

		SteamStorage.UploadFile(ghostFileName, gzJson, true/* In memory so can close after*/, (RemoteStorageFileShareResult_t res, bool isFail) =>
		{
			if ( ! isFail && res.m_eResult == EResult.k_EResultOK)
			{
				SteamAPICall_t handle = SteamUserStats.AttachLeaderboardUGC(
					leaderboard,
					res.m_hFile);

				var callResult = new CallResult<LeaderboardUGCSet_t>();
				callResult.Set(handle, (LeaderboardUGCSet_t res2, bool isFail2) =>
				{
					if (!isFail2 && res2.m_eResult == EResult.k_EResultOK)
					{
						UnityEngine.Debug.LogFormat("Uploaded ghost {0} to leaderboard: {1}", ghostFileName, res2.m_hSteamLeaderboard.m_SteamLeaderboard);
						Msg.Trigger("msg.on_steam_custom_msg", string.Format("Successfully uploaded ghost data for leaderboard entry: {0}", ghostFileName));
					}
					else
					{
						Msg.Trigger("msg.on_steam_custom_msg", string.Format("Could not upload ghost data for leaderboard entry: {0} ({1})", ghostFileName, res2.m_eResult));
						UnityEngine.Debug.LogErrorFormat("Failed updating ghost {0} to leaderboard: {1}, res: {2}, isfail: {3}", ghostFileName, res2.m_hSteamLeaderboard.m_SteamLeaderboard, res2.m_eResult, isFail2);
					}
				});
				SteamTools.TrackApiCallStatus<LeaderboardUGCSet_t>(handle, callResult, "LeaderboardUGCSet");
			}
			else
			{
				UnityEngine.Debug.LogErrorFormat("Could not upload leaderboard ghost: {0} (fail: {1})", res.m_eResult, isFail);
			}
		});
	}

	public static void WriteDailyLeaderboardEntry(string leadname, float bestLap, GhostData bestGhost)
	{
		if (!SteamManager.Initialized || !SteamStats.Instance.IsStatsReceived)
		{
			Msg.Trigger("msg.on_steam_custom_msg", "Will not upload score to daily leaderboard, Steam connection is not working. If you are using Steam, try restarting the game.");
			return;
		}
		// Seconds become whole milliseconds; for example, 62.3456 becomes RoundToInt(62345.6) =
		// 62346.
		int bestLapInt = Mathf.RoundToInt(bestLap * 1000);

		// The ghost is stored before the score is queued, so it is present when the upload
		// completes. A later ghost with the same key replaces the earlier one.
		if (bestGhost != null && ! bestGhost.IsBlank)
		{
			var ghostKey = string.Format("{0}-{1}", leadname, bestLapInt);
			if (UnflushedScoreGhosts.ContainsKey(ghostKey))
			{
				UnflushedScoreGhosts[ghostKey] = bestGhost;
			}
			else
			{
				UnflushedScoreGhosts.Add(ghostKey, bestGhost);
			}
		}
		else
		{
			UnityEngine.Debug.LogWarningFormat("BestGhost null or blank?: {0}, {1}", bestGhost == null, bestGhost?.IsBlank);
		}

		EnqueueScore(leadname, bestLapInt, false/* Keep lowest*/);
	}

	/// <summary>
	/// Same flow as WriteDailyLeaderboardEntry. It returns the board name used, or null when Steam
	/// is not ready.
	/// </summary>
	public static string WriteTrackLeaderboardEntry(TrackData td, CarSO car, float bestLap, GhostData bestGhost)
	{
		if (!SteamManager.Initialized || !SteamStats.Instance.IsStatsReceived)
		{
			Msg.Trigger("msg.on_steam_custom_msg", "Will not upload score to leaderboard, Steam connection is not working. If you are using Steam, try restarting the game.");
			return null;
		}
		string leadname = TrackLeaderboardName(td, car);

		int bestLapInt = Mathf.RoundToInt(bestLap * 1000);

		if (bestGhost != null && ! bestGhost.IsBlank)
		{
			var ghostKey = string.Format("{0}-{1}", leadname, bestLapInt);
			if (UnflushedScoreGhosts.ContainsKey(ghostKey))
			{
				UnflushedScoreGhosts[ghostKey] = bestGhost;
			}
			else
			{
				UnflushedScoreGhosts.Add(ghostKey, bestGhost);
			}
		}
		else
		{
			UnityEngine.Debug.LogWarningFormat("BestGhost null or blank?: {0}, {1}", bestGhost == null, bestGhost?.IsBlank);
		}

		EnqueueScore(leadname, bestLapInt, false/* Keep lowest*/);

		return leadname;
	}

	/// <summary>
	/// Keeps the better of the queued and new scores. For highest-kept, queued 40 and new 35 keeps
	/// 40; for lowest-kept, queued 61000 and new 60500 keeps 60500. A ghost stored for the score
	/// that is dropped stays under its own key.
	/// </summary>
	public static void EnqueueScore(string leaderboard, int score, bool keepHighest = true)
	{
		var queueToModify = keepHighest ? UnflushedScoresKeepHighest : UnflushedScoresKeepLowest;
		if (queueToModify.ContainsKey(leaderboard))
		{
			var oldScore = queueToModify[leaderboard];
			if (keepHighest)
			{
				queueToModify[leaderboard] = Mathf.Max(oldScore, score);
			}
			else
			{
				queueToModify[leaderboard] = Mathf.Min(oldScore, score);
			}
			UnityEngine.Debug.LogFormat("Rewriting unflushed score: {0} -> {1}", leaderboard, queueToModify[leaderboard]);
		}
		else
		{
			queueToModify.Add(leaderboard, score);
			UnityEngine.Debug.LogFormat("Adding new unflushed score: {0} -> {1}", leaderboard, queueToModify[leaderboard]);
		}
	}

	/// <summary>
	/// Uses the ascending millisecond settings. If the find fails, callback is never invoked.
	/// </summary>
	public static void LoadDailyLeaderboardEntries(
		string day,
		bool global,
		ELeaderboardDataRequest requestType,
		Action<List<LeaderboardEntry_t>> callback,
		int rangeStart = -1,
		int rangeEnd = -1)
	{
		var leadname = DailyLeaderboardName(day);
		FindOrCreateTrackLeaderboard(leadname, (SteamLeaderboard_t res, bool failure) =>
		{
			if (failure)
			{
				UnityEngine.Debug.LogWarningFormat("Could not load daily leaderboard: {0}", leadname);
				return;
			}

			LoadLeaderboardEntries(leadname, res, global,
				requestType, callback, rangeStart, rangeEnd);
		});
	}

	/// <summary>
	/// Same as the daily loader, but the board name is derived from track and car.
	/// </summary>
	public static void LoadTrackLeaderboardEntries(
		TrackData td,
		CarSO car,
		bool global,
		ELeaderboardDataRequest requestType,
		Action<List<LeaderboardEntry_t>> callback,
		int rangeStart = -1,
		int rangeEnd = -1)
	{
		var leadname = TrackLeaderboardName(td, car);
		FindOrCreateTrackLeaderboard(leadname, (SteamLeaderboard_t res, bool failure) =>
		{
			if (failure)
			{
				UnityEngine.Debug.LogWarningFormat("Could not load leaderboard: {0}", leadname);
				return;
			}

			LoadLeaderboardEntries(leadname, res, global,
				requestType, callback, rangeStart, rangeEnd);
		});
	}

	/// <summary>
	/// Builds "T:track:car", using workshop ids when they are above zero. Titles are cut to 29
	/// characters and the whole name to 64. For example, the title "Harbor Loop" with the model "
	/// GT " gives "T:Harbor Loop:GT".
	/// </summary>
	public static string TrackLeaderboardName(TrackData td, CarSO car)
	{
		string trackName;
		if (td.WorkshopId > 0)
		{
			trackName = td.WorkshopId.ToString();
		}
		else
		{
			trackName = td.Title;
			if (trackName.Length > 29)
			{
				trackName = trackName.Substring(0, 29);
			}
		}

		string carName;
		if (car.WorkshopId > 0)
		{
			carName = car.WorkshopId.ToString();
		}
		else
		{
			carName = car.Model.Trim();
			if (carName.Length > 29)
			{
				carName = carName.Substring(0, 29);
			}
		}

		string lb = string.Format("T:{0}:{1}", trackName, carName);
		if (lb.Length > 64)
		{
			return lb.Substring(0, 64);
		}
		return lb;

	}

	public static string DailyLeaderboardName(string day)
	{
		return string.Format("Daily:{0}", day);
	}

	/// <summary>
	/// Succeeds only for exactly two ':'-separated parts, the first being "Daily"; "Daily:X" yields
	/// "X". A day containing ':' fails.
	/// </summary>
	public static bool ParseDailyLeaderboardName(string leadName, out string day)
	{
		day = null;
		var split = leadName.Trim().Split(':');
		if (split[0] != "Daily" || split.Length != 2)
		{
			UnityEngine.Debug.LogWarningFormat("Cannot parse invalid daily leaderboard name: {0}", leadName);
			return false;
		}
		day = split[1];
		return true;
	}

	/// <summary>
	/// Each part is matched first as a title or model prefix, since names are truncated to 29
	/// characters, then as a workshop id through ParseUint. A title containing ':' produces more
	/// than three parts and fails, and both track and car must resolve for true.
	/// </summary>
	public static bool ParseTrackLeaderboardName(string leadName, out TrackData track, out CarSO car)
	{
		track = null;
		car = null;
		var split = leadName.Trim().Split(':');
		if (split[0] != "T" || split.Length != 3)
		{
			UnityEngine.Debug.LogWarningFormat("Cannot parse invalid track leaderboard name: {0}", leadName);
			return false;
		}

		track = CachedResources.FindTrackByTitleStart(split[1]);
		if (track == null)
		{
			track = CachedResources.FindTrackByWorkshopId(split[1].ParseUint());
		}

		car = CachedResources.FindCarByModelNameStart(split[2]);
		if (car == null)
		{
			car = CachedResources.FindCarByWorkshopId(split[2].ParseUint());
		}

		if (car != null && track != null)
		{
			return true;
		}
		return false;
	}
}
