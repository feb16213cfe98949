/*
 * Manages the game's Steam Workshop items through Steamworks UGC calls: publishing a folder as a
 * new or existing item, unsubscribing, play-time tracking, and downloading and loading every
 * subscribed item. Each asynchronous call is wrapped in a CallResult whose delegate runs when
 * Steam answers, and is registered with SteamTools.TrackApiCallStatus. Publishing runs
 * FindUsersItemByTitle, then CreateItem when no exact title match exists, then UpdateItem.
 * DownloadSubscribed fills DownloadQueue. The ProcessPendingDownloads coroutine first loads
 * details into SubscribedItems, then downloads queued items one at a time and hands each to
 * CachedResources by its tag. User-facing status goes out as Msg events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Steamworks;
using UnityEngine;

public static class SteamMods
{
	public static readonly AppId_t WorkshopAppId = new AppId_t(926860);
	/// <summary>
	/// Details by file id, filled by the details query in ProcessPendingDownloads, cleared by
	/// DownloadSubscribed, and trimmed by both unsubscribe methods.
	/// </summary>
	private static Dictionary<PublishedFileId_t, SteamUGCDetails_t> SubscribedItems = new Dictionary<PublishedFileId_t, SteamUGCDetails_t>();
	/// <summary>
	/// Ids read in DownloadSubscribed and consumed in order by ProcessPendingDownloads.
	/// </summary>
	private static Queue<PublishedFileId_t> DownloadQueue = new Queue<PublishedFileId_t>();

	/// <summary>
	/// True from DownloadSubscribed until the download coroutine ends, or at once false when there
	/// are no subscriptions.
	/// </summary>
	public static bool IsDownloading { get; private set; }

	public static List<SteamUGCDetails_t> GetSubscribedItems()
	{
		// Returns a new list, so changing it does not alter SubscribedItems.
		return new List<SteamUGCDetails_t>(SubscribedItems.Values);
	}

	public static void Unsubscribe(SteamUGCDetails_t mod)
	{
		// The entry is removed before Steam answers, so a failed unsubscribe still drops it
		// locally; the failure only produces a message.
		SubscribedItems.Remove(mod.m_nPublishedFileId);
		var res = SteamUGC.UnsubscribeItem(mod.m_nPublishedFileId);
		CallResult<RemoteStorageUnsubscribePublishedFileResult_t> cb = new CallResult<RemoteStorageUnsubscribePublishedFileResult_t>();
		cb.Set(res, delegate(RemoteStorageUnsubscribePublishedFileResult_t callResult, bool isFail) {
			if (isFail || callResult.m_eResult != EResult.k_EResultOK)
			{
				Msg.Trigger("msg.on_steam_custom_msg", String.Format("Failed to unsubscribe from mod {0}: {1}", mod.m_rgchTitle, callResult.m_eResult));
			}
		});
		SteamTools.TrackApiCallStatus(res, cb, "UnsubscribeItem_" + mod.m_rgchTitle);
	}

	/// <summary>
	/// Same as Unsubscribe but keyed by id and only logging, whatever the result.
	/// </summary>
	public static void UnsubscribeSilent(PublishedFileId_t mod) {
		SubscribedItems.Remove(mod);
		var res = SteamUGC.UnsubscribeItem(mod);
		CallResult<RemoteStorageUnsubscribePublishedFileResult_t> cb = new CallResult<RemoteStorageUnsubscribePublishedFileResult_t>();
		cb.Set(res, delegate(RemoteStorageUnsubscribePublishedFileResult_t callResult, bool isFail) {
			Debug.LogFormat("Unsubscribed silently from: {0}", mod.m_PublishedFileId);
		});
		SteamTools.TrackApiCallStatus(res, cb, "UnsubscribeItem_" + mod.m_PublishedFileId);
	}

	/// <summary>
	/// Builds a webhook message with the title, the tags joined by ", " and the item URL, sent
	/// under the user's Steam persona name. It is posted only when ConfigurationState.PostToDiscord
	/// is 1, as a coroutine hosted on SteamStats.Instance because a static class cannot run one;
	/// otherwise the JSON is just logged.
	/// </summary>
	private static void PostToDiscord(string modUrl, string workshopTitle, string[] tags) {
		var url = "https://discordapp.com/api/webhooks/YOUR_WEBHOOK_ID/YOUR_WEBHOOK_TOKEN";
		var data = new WebUtils.DiscordMessage {
			content = String.Format("New Workshop Item: **{0}** *({1})*: {2}", workshopTitle, String.Join(", ", tags), modUrl),
			username = SteamFriends.GetPersonaName(),
		};
		
		if (ConfigurationState.PostToDiscord == 1) {
			SteamStats.Instance.StartCoroutine(WebUtils.PostToDiscord(url, data));
			return;
		} else {
			Debug.LogFormat("Would post to discord, but disabled: {0}", JsonUtility.ToJson(data));
		}
	}

	public static void CreateOrUpdateItem(string directory, string previewFilePath, string workshopTitle, string workshopDesc, string metadata, string[] tags)
	{
		Debug.LogFormat("MOD: Creating or updating item: {0} at {1}. Thread: {2}", workshopTitle, directory, Thread.CurrentThread);

		// This delegate only runs after a successful query, because FindUsersItemByTitle returns
		// without calling it on an invalid handle or a failed result.
		FindUsersItemByTitle(workshopTitle, delegate(SteamUGCQueryCompleted_t findItemRes, bool isFail) {
			Debug.LogFormat("MOD: Got find item result: {0} (res: {1})", findItemRes.m_unTotalMatchingResults, findItemRes.m_eResult);

			SteamUGCDetails_t modDetails;
			// Search text can match loosely, so only the first result is taken and its title is
			// compared exactly. A search for "Race" that returns "Race 2" creates a new item
			// instead of overwriting it.
			if (findItemRes.m_unTotalMatchingResults > 0)
			{
				Debug.LogFormat("MOD: Found item {0} in user's workshop", workshopTitle);
				// If the first result can't be read, the user gets a message and nothing is
				// created or updated.
				if (SteamUGC.GetQueryUGCResult(findItemRes.m_handle, 0, out modDetails))
				{
					Debug.LogFormat("MOD: Item details: {0}, {1}", modDetails.m_pchFileName, modDetails.m_rgchTitle);

					if (modDetails.m_rgchTitle == workshopTitle)
					{
						UpdateItem(modDetails.m_nPublishedFileId, directory, previewFilePath, workshopTitle, workshopDesc, tags, false, metadata);
					}
					else
					{
						Debug.LogFormat("MOD: Did not find item {0} in user's workshop", workshopTitle);
						CreateItem(directory, previewFilePath, workshopTitle, workshopDesc, tags, metadata);
					}
				}
				else
				{
					Debug.LogWarningFormat("MOD: Found item, got results back, but UGC query failed!");
					Msg.Trigger("msg.on_steam_custom_msg", String.Format("Failed uploading your mod: {0}", workshopTitle));
				}
			}
			else
			{
				Debug.LogFormat("MOD: Did not find item {0} in user's workshop", workshopTitle);
				CreateItem(directory, previewFilePath, workshopTitle, workshopDesc, tags, metadata);
			}
		});
	}

	private static void CreateItem(string directory, string previewFilePath, string workshopTitle, string workshopDesc, string[] tags, string metadata)
	{
		// Creates an empty community item; its content, title and tags are only set by the
		// UpdateItem call in the success branch.
		var res = SteamUGC.CreateItem(WorkshopAppId, EWorkshopFileType.k_EWorkshopFileTypeCommunity);
		CallResult<CreateItemResult_t> cb = new CallResult<CreateItemResult_t>();

		cb.Set(res, delegate(CreateItemResult_t callRes, bool isFail)
		{
			Debug.LogFormat("MOD: Got response from create item result: {0} (is fail {1})", callRes.m_eResult, isFail);
			// Checked before the result, so when the legal agreement is pending nothing is
			// uploaded even if the result is OK.
			if (callRes.m_bUserNeedsToAcceptWorkshopLegalAgreement)
			{
				Msg.Trigger("msg.on_steam_custom_msg", String.Format("You need to accept updated Steam Workshop Legal Agrement. Will open link in browser."));
				Application.OpenURL("https://steamcommunity.com/workshop/workshoplegalagreement/");
			}
			else if (isFail || callRes.m_eResult != EResult.k_EResultOK)
			{
				Msg.Trigger("msg.on_steam_custom_msg", String.Format("Failed creating Steam Workshop item. Result: {0}", callRes.m_eResult));
			}
			else
			{
				UpdateItem(callRes.m_nPublishedFileId, directory, previewFilePath, workshopTitle, workshopDesc, tags, true, metadata);
			}
		});

		SteamTools.TrackApiCallStatus(res, cb, "CreateItem");
	}

	/// <summary>
	/// Tracks play time for the first len ids of mods.
	/// </summary>
	public static void StartTrackingModUseTime(PublishedFileId_t[] mods, uint len) {
		var res = SteamUGC.StartPlaytimeTracking(mods, len);
		CallResult<StartPlaytimeTrackingResult_t> cb = new CallResult<StartPlaytimeTrackingResult_t>();
		cb.Set(res, delegate(StartPlaytimeTrackingResult_t callRes, bool isFail) {
			Debug.LogFormat("Started tracking mod usage: {0}", callRes.m_eResult);
		});
		SteamTools.TrackApiCallStatus(res, cb, "StartModTimeTracking");
	}

	public static void StopTrackingModUseTime() {
		// Does nothing when Steam isn't initialized.
		if (!SteamManager.Initialized) {
			return;
		}
		var res = SteamUGC.StopPlaytimeTrackingForAllItems();
		CallResult<StopPlaytimeTrackingResult_t> cb = new CallResult<StopPlaytimeTrackingResult_t>();

		cb.Set(res, delegate(StopPlaytimeTrackingResult_t callRes, bool isFail) {
			Debug.LogFormat("Stopped tracking all mod usage: {0}", callRes.m_eResult);
		});

		SteamTools.TrackApiCallStatus(res, cb, "StopModTimeTracking");
	}

	private static void UpdateItem(PublishedFileId_t fileId, string fileFolder, string previewFilePath, string workshopTitle, string workshopDesc, string[] tags, bool isCreated, string metadata)
	{
		Debug.LogFormat("MOD: Updating item: {0}", workshopTitle);
		// The handle collects every setting below; nothing reaches Steam until SubmitItemUpdate,
		// so all Set calls must come before it.
		var updateHandle = SteamUGC.StartItemUpdate(WorkshopAppId, fileId);
		SteamUGC.SetItemTitle(updateHandle, workshopTitle);
		SteamUGC.SetItemDescription(updateHandle, workshopDesc);
		SteamUGC.SetItemTags(updateHandle, tags);
		// Every upload, new or updated, is made public.
		SteamUGC.SetItemVisibility(updateHandle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
		SteamUGC.SetItemContent(updateHandle, fileFolder);
		SteamUGC.SetItemPreview(updateHandle, previewFilePath);
		SteamUGC.SetItemMetadata(updateHandle, metadata);

		// isCreated is true only when called from CreateItem; the verb serves as both the change
		// note and the success message.
		var verb = isCreated ? "created" : "updated";
		var res = SteamUGC.SubmitItemUpdate(updateHandle, String.Format("Item {0} in game", verb));
		CallResult<SubmitItemUpdateResult_t> cb = new CallResult<SubmitItemUpdateResult_t>();
		// Shown when the submit is sent, before any result arrives.
		Msg.Trigger("msg.on_steam_custom_msg", String.Format("Uploading Steam Workshop item: {0}", workshopTitle));
		cb.Set(res, delegate(SubmitItemUpdateResult_t callRes, bool isFail)
		{
			if (isFail || callRes.m_eResult != EResult.k_EResultOK)
			{
				Msg.Trigger("msg.on_steam_custom_msg", String.Format("Failed uploading Steam Workshop item: {0}. Status: {1}", workshopTitle, callRes.m_eResult));
			}
			else
			{
				Msg.Trigger("msg.on_steam_custom_msg", String.Format("Successfully {1} Steam Workshop item: {0}", workshopTitle, verb));
				var modUrl = GetModUrl(fileId);
				// On success the item page opens in the browser, and only a newly created item is
				// posted by PostToDiscord.
				Application.OpenURL(modUrl);
				if (isCreated) {
					PostToDiscord(modUrl, workshopTitle, tags);
				}
			}
		});

		SteamTools.TrackApiCallStatus(res, cb, "Update Item");
	}

	public static string GetModUrl(PublishedFileId_t file) {
		return "https://steamcommunity.com/sharedfiles/filedetails/?id="+file.m_PublishedFileId+"";
	}

	public static void FindUsersItemByTitle(string title, Action<SteamUGCQueryCompleted_t, bool> resultCB)
	{
		// Lists the current user's published items for this game's workshop, newest first, page 1.
		var qhandle = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), EUserUGCList.k_EUserUGCList_Published, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderDesc, SteamStats.AppId, WorkshopAppId, 1);
		SteamUGC.SetSearchText(qhandle, title);
		// Passing 0 refuses cached responses, so the query reflects Steam's current data.
		SteamUGC.SetAllowCachedResponse(qhandle, 0);
		// An invalid handle logs and returns without calling resultCB.
		if (qhandle == UGCQueryHandle_t.Invalid)
		{
			Debug.LogErrorFormat("MOD: UGC query handle is invalid");
			return;
		}
		var res = SteamUGC.SendQueryUGCRequest(qhandle);
		CallResult<SteamUGCQueryCompleted_t> cb = new CallResult<SteamUGCQueryCompleted_t>();

		cb.Set(res, delegate (SteamUGCQueryCompleted_t callRes, bool isFail)
		{
			// On failure the error is logged and resultCB is not called.
			if (isFail || callRes.m_eResult != EResult.k_EResultOK)
			{
				Debug.LogErrorFormat("MOD: Could not query data, result is failure: {0}, {1}", isFail, callRes.m_eResult);
				return;
			}
			resultCB(callRes, isFail);
			// The handle is released right after resultCB returns, so resultCB must read its
			// results with GetQueryUGCResult before returning.
			SteamUGC.ReleaseQueryUGCRequest(callRes.m_handle);
		});

		SteamTools.TrackApiCallStatus(res, cb, "Find Users Item");
	}

	public static void DownloadSubscribed()
	{
		IsDownloading = true;
		Msg.Trigger("msg.on_loading_detail", "Checking subscribed mods");
		// Clears local state and previously loaded workshop resources so the reload starts from
		// nothing.
		SubscribedItems.Clear();
		DownloadQueue.Clear();
		CachedResources.ClearWorkshop();
        // At most 1024 subscribed ids are read; itemCount tells how many entries are filled.
        var itemPages = new PublishedFileId_t[1024];
		var itemCount = SteamUGC.GetSubscribedItems(itemPages, 1024);
		
		for (int i = 0; i < itemCount; i++)
		{
			var item = itemPages[i];
            DownloadQueue.Enqueue(item);
		}

        if (itemCount > 0)
		{
			// Runs on SteamStats.Instance because a static class cannot host coroutines; only the
			// first itemCount entries of the array are queried.
			SteamStats.Instance.StartCoroutine(ProcessPendingDownloads(itemPages, itemCount));
		}
        else
		{
			IsDownloading = false;
		}
    }

    static IEnumerator ProcessPendingDownloads(PublishedFileId_t[] publishedFiles, uint length)
    {
        var itemsRequestHandle = SteamUGC.CreateQueryUGCDetailsRequest(publishedFiles, length);
		// Requests metadata and refuses cached data, so details match the current workshop state.
		SteamUGC.SetReturnMetadata(itemsRequestHandle, true);
		SteamUGC.SetAllowCachedResponse(itemsRequestHandle, 0);
		var getDetailsAPICall = SteamUGC.SendQueryUGCRequest(itemsRequestHandle);

		var getDetailsAPICallResult = new CallResult<SteamUGCQueryCompleted_t>();

		getDetailsAPICallResult.Set(getDetailsAPICall, delegate(SteamUGCQueryCompleted_t callRes, bool isFail)
		{
			if (isFail || callRes.m_eResult != EResult.k_EResultOK)
			{
				Debug.LogErrorFormat("Could not download published file data: {0} (fail: {1})", callRes.m_eResult, isFail);
			}
			else
			{
				for (uint i = 0; i < callRes.m_unNumResultsReturned; i++)
				{
					SteamUGCDetails_t details;
					
					if (SteamUGC.GetQueryUGCResult(callRes.m_handle, i, out details))
					{
						// Adds the entry or overwrites it, so duplicate ids leave one entry.
						if (SubscribedItems.ContainsKey(details.m_nPublishedFileId))
						{
							SubscribedItems[details.m_nPublishedFileId] = details;
						}
						else
						{
							SubscribedItems.Add(details.m_nPublishedFileId, details);	
						}
					}
					else
					{
						Debug.LogErrorFormat("Could not get query ugc result on item: {0}", i);
					}
				}
			}
		});

        // Waits for the details query; on failure SubscribedItems stays empty and items without
        // details are shown by id.
        while (getDetailsAPICallResult.IsActive())
            yield return new WaitForSeconds(0.05f);

		// Collects failures from both DownloadItem returning false and a non-OK
		// DownloadItemResult_t.
		var failedDownloads = new HashSet<PublishedFileId_t>();
		// Registered before any DownloadItem call so no result is missed; it hears results for
		// every item and is unregistered once the queue is empty.
		var downloadResultCallback = Callback<DownloadItemResult_t>.Create(delegate(DownloadItemResult_t dlRes) {
			if (dlRes.m_eResult != EResult.k_EResultOK)
			{
				failedDownloads.Add(dlRes.m_nPublishedFileId);
			}
		});
		

		while (DownloadQueue.Count > 0) {
			var item = DownloadQueue.Dequeue();
            var itemState = (EItemState) SteamUGC.GetItemState(item);
			// Legacy-format items are unsubscribed and skipped without loading.
			if ((itemState & EItemState.k_EItemStateLegacyItem) != 0) {
				Msg.Trigger("msg.on_steam_custom_msg", String.Format("Unsubscribing legacy workshop item: {0}", SubscribedItems.ContainsKey(item) ? SubscribedItems[item].m_pchFileName : item.m_PublishedFileId.ToString()));
				UnsubscribeSilent(item);
				continue;
			}
			// A download starts only when the item needs an update or isn't installed; already
			// current items go straight to processing.
			if ((itemState & EItemState.k_EItemStateNeedsUpdate) != 0 || (itemState & EItemState.k_EItemStateInstalled) == 0)
			{
				if (!SteamUGC.DownloadItem(item, false))
				{
					failedDownloads.Add(item);
				}
			}

			// Polls every 0.1 s until installed and up to date, or until Steam reports the download
			// failed; there is no timeout, so a stalled download blocks every later item.
			while (!failedDownloads.Contains(item) && ((itemState & EItemState.k_EItemStateNeedsUpdate) != 0 || (itemState & EItemState.k_EItemStateInstalled) == 0))
			{
				UInt64 bytesDl, bytesTotal;
				// Progress names the item by title when its details loaded, otherwise by numeric
				// id.
				if (SteamUGC.GetItemDownloadInfo(item, out bytesDl, out bytesTotal))
				{
					Msg.Trigger("msg.on_loading_detail", String.Format("Downloading mod: {0} ({1}/{2} bytes)", SubscribedItems.ContainsKey(item) ? SubscribedItems[item].m_rgchTitle : item.m_PublishedFileId.ToString(), bytesDl, bytesTotal));
				}
				else
				{
					Debug.LogErrorFormat("Could not get item download info! {0}", item.m_PublishedFileId);
				}

				// The state is read again each pass; the loop ends once the item is installed
				// without the needs-update flag.
				itemState = (EItemState)SteamUGC.GetItemState(item);
				yield return new WaitForSeconds(0.1f);
			}

			if (failedDownloads.Contains(item))
			{
				Debug.LogErrorFormat("Failed downloading mod: {0}", item.m_PublishedFileId);
				continue;
			}

			// An exception while loading one mod is logged and the loop moves on to the next item.
			try
			{
				ProcessDownloadedItem(item);
			}
            catch (Exception e)
            {
				Debug.LogErrorFormat("Failed processing mod: {0}: {1}", item.m_PublishedFileId, e.Message);
				Debug.LogException(e);
			}
			// A short yield between items spreads loading over several frames.
			yield return new WaitForSeconds(0.01f);
		}
		downloadResultCallback.Unregister();
		IsDownloading = false;
	}

	static void ProcessDownloadedItem(PublishedFileId_t item) {
		// Items whose details failed to load are logged and skipped here.
		if (!SubscribedItems.ContainsKey(item)) {
			Debug.LogErrorFormat("ProcesDownloadedItem is trying an item which is not in SubscribedItems list! {0}. Available: {1}", item.m_PublishedFileId, String.Join(", ", SubscribedItems.Keys.Select(i => i.m_PublishedFileId.ToString()).ToArray()));
			return;
		}
		
		UInt64 folderSizeOnDisk;
		string itemDir;
		UInt32 folderTimestampEpoch;
		// Gives the install folder, read with a limit of 1024 characters.
		if (SteamUGC.GetItemInstallInfo(item, out folderSizeOnDisk, out itemDir, 1024, out folderTimestampEpoch))
		{
			var itemDetails = SubscribedItems[item];

			// Only the start of the tag string counts: tags beginning with Track load as a track
			// even if Car appears later, and any other prefix gets the item unsubscribed.
			if (itemDetails.m_rgchTags.StartsWith("Track"))
			{
				CachedResources.LoadWorkshopTrack(itemDetails, itemDir);
			}
			else if (itemDetails.m_rgchTags.StartsWith("Car"))
			{
				CachedResources.LoadWorkshopCar(itemDetails, itemDir);
			}
			else
			{
                Debug.LogWarningFormat("Unsubscribing unknown item: {0}", itemDetails.m_rgchTitle);
                UnsubscribeSilent(item);
			}
			
			Msg.Trigger("msg.on_loading_detail", String.Format("Loaded mod: {0}", itemDetails.m_rgchTitle));
		}
		else
		{
			Debug.LogErrorFormat("MOD: Failed downloading: {0} ({1})", itemDir, item.m_PublishedFileId);
		}
	}
}
