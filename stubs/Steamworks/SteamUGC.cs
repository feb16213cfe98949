// Stand-in for Steamworks.NET's SteamUGC (the Steam Workshop is not available here): the items that this run creates
// are kept in memory; a submitted item's content folder is copied to <persistentDataPath>/workshop/<id>, which is
// then its install folder, and the owner is subscribed to it. Queries return these items.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUGC
    {
        const int PageSize = 50;

        class Item
        {
            public ulong id;
            public ulong owner;
            public string title = "", description = "", tags = "", metadata = "", preview = "";
            public ERemoteStoragePublishedFileVisibility visibility;
            public bool subscribed;
            public uint updated;
            public string Folder => Application.persistentDataPath + "/workshop/" + id;
        }

        class Update
        {
            public Item item;
            public string title, description, tags, metadata, preview, content;
            public ERemoteStoragePublishedFileVisibility? visibility;
        }

        class Query
        {
            public List<Item> matches;
            public uint page = 1;
            public string search;
            public List<Item> results;
        }

        static readonly List<Item> items = new List<Item>();
        static readonly Dictionary<ulong, Update> updates = new Dictionary<ulong, Update>();
        static readonly Dictionary<ulong, Query> queries = new Dictionary<ulong, Query>();
        static ulong lastId, lastHandle;

        static SteamUGC() { Host.OnReset += () => { items.Clear(); updates.Clear(); queries.Clear(); lastId = lastHandle = 0; }; }

        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
        {
            var item = new Item { id = ++lastId, owner = SteamUser.GetSteamID().m_SteamID };
            items.Add(item);
            return SteamDispatch.Call(new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(item.id) });
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
        {
            Item item = Find(nPublishedFileID);
            if (item == null) return new UGCUpdateHandle_t(ulong.MaxValue);
            updates[++lastHandle] = new Update { item = item };
            return new UGCUpdateHandle_t(lastHandle);
        }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) => Edit(handle, u => u.title = pchTitle);
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) => Edit(handle, u => u.description = pchDescription);
        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) => Edit(updateHandle, u => u.tags = string.Join(",", pTags ?? new string[0]));
        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) => Edit(handle, u => u.visibility = eVisibility);
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) => Edit(handle, u => u.content = pszContentFolder);
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) => Edit(handle, u => u.preview = pszPreviewFile);
        public static bool SetItemMetadata(UGCUpdateHandle_t handle, string pchMetaData) => Edit(handle, u => u.metadata = pchMetaData);

        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
        {
            if (!updates.Remove(handle.m_UGCUpdateHandle, out Update u)) return SteamDispatch.Call(new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultFail });
            if (u.content != null && !Directory.Exists(u.content)) return SteamDispatch.Call(new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultFileNotFound });

            Item item = u.item;
            if (u.content != null)
            {
                if (Directory.Exists(item.Folder)) Directory.Delete(item.Folder, true);
                CopyFolder(u.content, item.Folder);
            }
            item.title = u.title ?? item.title;
            item.description = u.description ?? item.description;
            item.tags = u.tags ?? item.tags;
            item.metadata = u.metadata ?? item.metadata;
            item.preview = u.preview ?? item.preview;
            item.visibility = u.visibility ?? item.visibility;
            item.updated = SteamUtils.GetServerRealTime();
            item.subscribed = true;
            return SteamDispatch.Call(new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultOK });
        }

        public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t unAccountID, EUserUGCList eListType, EUGCMatchingUGCType eMatchingUGCType, EUserUGCListSortOrder eSortOrder, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
        {
            if (unPage == 0) return UGCQueryHandle_t.Invalid;
            List<Item> owned = items.Where(i => new CSteamID(i.owner).GetAccountID().m_AccountID == unAccountID.m_AccountID).Reverse().ToList();
            return NewQuery(new Query { matches = owned, page = unPage });
        }

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs)
        {
            if (pvecPublishedFileID == null) return UGCQueryHandle_t.Invalid;
            List<Item> found = pvecPublishedFileID.Take((int)unNumPublishedFileIDs).Select(Find).Where(i => i != null).ToList();
            return NewQuery(new Query { matches = found });
        }

        public static bool SetSearchText(UGCQueryHandle_t handle, string pSearchText)
        {
            if (!queries.TryGetValue(handle.m_UGCQueryHandle, out Query q)) return false;
            q.search = pSearchText;
            return true;
        }

        public static bool SetAllowCachedResponse(UGCQueryHandle_t handle, uint unMaxAgeSeconds) => queries.ContainsKey(handle.m_UGCQueryHandle);

        public static bool SetReturnMetadata(UGCQueryHandle_t handle, bool bReturnMetadata) => queries.ContainsKey(handle.m_UGCQueryHandle);

        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
        {
            if (!queries.TryGetValue(handle.m_UGCQueryHandle, out Query q))
                return SteamDispatch.Call(new SteamUGCQueryCompleted_t { m_handle = handle, m_eResult = EResult.k_EResultFail });
            List<Item> matching = string.IsNullOrEmpty(q.search)
                ? q.matches
                : q.matches.Where(i => i.title.IndexOf(q.search, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            q.results = matching.Skip((int)(q.page - 1) * PageSize).Take(PageSize).ToList();
            return SteamDispatch.Call(new SteamUGCQueryCompleted_t
            {
                m_handle = handle,
                m_eResult = EResult.k_EResultOK,
                m_unNumResultsReturned = (uint)q.results.Count,
                m_unTotalMatchingResults = (uint)matching.Count
            });
        }

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            pDetails = default;
            if (!queries.TryGetValue(handle.m_UGCQueryHandle, out Query q) || q.results == null || index >= q.results.Count) return false;
            Item item = q.results[(int)index];
            pDetails = new SteamUGCDetails_t
            {
                m_nPublishedFileId = new PublishedFileId_t(item.id),
                m_rgchTitle = item.title,
                m_rgchDescription = item.description,
                m_rgchTags = item.tags,
                m_pchFileName = "",
                m_ulSteamIDOwner = item.owner
            };
            return true;
        }

        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle) => queries.Remove(handle.m_UGCQueryHandle);

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            List<Item> subscribed = items.Where(i => i.subscribed).Take((int)Math.Min(cMaxEntries, (uint)(pvecPublishedFileID?.Length ?? 0))).ToList();
            for (int i = 0; i < subscribed.Count; i++) pvecPublishedFileID[i] = new PublishedFileId_t(subscribed[i].id);
            return (uint)subscribed.Count;
        }

        public static SteamAPICall_t UnsubscribeItem(PublishedFileId_t nPublishedFileID)
        {
            Item item = Find(nPublishedFileID);
            if (item != null) item.subscribed = false;
            return SteamDispatch.Call(new RemoteStorageUnsubscribePublishedFileResult_t { m_eResult = item != null ? EResult.k_EResultOK : EResult.k_EResultFileNotFound });
        }

        public static uint GetItemState(PublishedFileId_t nPublishedFileID)
        {
            Item item = Find(nPublishedFileID);
            EItemState state = 0;
            if (item != null && item.subscribed) state |= EItemState.k_EItemStateSubscribed;
            if (item != null && Directory.Exists(item.Folder)) state |= EItemState.k_EItemStateInstalled;
            return (uint)state;
        }

        // The install folder is the item's only copy: a missing one comes back empty.
        public static bool DownloadItem(PublishedFileId_t nPublishedFileID, bool bHighPriority)
        {
            Item item = Find(nPublishedFileID);
            if (item == null) return false;
            Directory.CreateDirectory(item.Folder);
            SteamDispatch.Post(new DownloadItemResult_t { m_nPublishedFileId = nPublishedFileID, m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool GetItemDownloadInfo(PublishedFileId_t nPublishedFileID, out ulong punBytesDownloaded, out ulong punBytesTotal)
        {
            Item item = Find(nPublishedFileID);
            punBytesDownloaded = punBytesTotal = item != null ? FolderSize(item.Folder) : 0;
            return item != null;
        }

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            Item item = Find(nPublishedFileID);
            bool installed = item != null && Directory.Exists(item.Folder);
            punSizeOnDisk = installed ? FolderSize(item.Folder) : 0;
            pchFolder = installed ? item.Folder : "";
            punTimeStamp = installed ? item.updated : 0;
            return installed;
        }

        public static SteamAPICall_t StartPlaytimeTracking(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) =>
            SteamDispatch.Call(new StartPlaytimeTrackingResult_t { m_eResult = EResult.k_EResultOK });

        public static SteamAPICall_t StopPlaytimeTrackingForAllItems() =>
            SteamDispatch.Call(new StopPlaytimeTrackingResult_t { m_eResult = EResult.k_EResultOK });

        static Item Find(PublishedFileId_t id) => items.Find(i => i.id == id.m_PublishedFileId);

        static bool Edit(UGCUpdateHandle_t handle, Action<Update> edit)
        {
            if (!updates.TryGetValue(handle.m_UGCUpdateHandle, out Update u)) return false;
            edit(u);
            return true;
        }

        static UGCQueryHandle_t NewQuery(Query q)
        {
            queries[++lastHandle] = q;
            return new UGCQueryHandle_t(lastHandle);
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from)) CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        static ulong FolderSize(string folder) =>
            Directory.Exists(folder) ? (ulong)Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : 0;
    }
}
