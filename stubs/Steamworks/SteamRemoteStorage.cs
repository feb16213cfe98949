// Stand-in for Steamworks.NET's SteamRemoteStorage (the Steam client is not available here): the cloud is kept in
// memory for the run; a shared file gets a UGC handle that holds a copy of its bytes and can be downloaded again.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamRemoteStorage
    {
        static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        static readonly Dictionary<ulong, (string name, byte[] data)> shared = new Dictionary<ulong, (string, byte[])>();
        static ulong lastHandle;

        static SteamRemoteStorage() { Host.OnReset += () => { files.Clear(); shared.Clear(); lastHandle = 0; }; }

        public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData)
        {
            bool ok = !string.IsNullOrEmpty(pchFile) && pvData != null && cubData <= pvData.Length;
            if (ok) files[pchFile] = pvData.AsSpan(0, (int)cubData).ToArray();
            return SteamDispatch.Call(new RemoteStorageFileWriteAsyncComplete_t { m_eResult = ok ? EResult.k_EResultOK : EResult.k_EResultFail });
        }

        public static SteamAPICall_t FileShare(string pchFile)
        {
            var result = new RemoteStorageFileShareResult_t { m_eResult = EResult.k_EResultFileNotFound, m_hFile = UGCHandle_t.Invalid };
            if (pchFile != null && files.TryGetValue(pchFile, out byte[] data))
            {
                shared[++lastHandle] = (pchFile, data);
                result.m_eResult = EResult.k_EResultOK;
                result.m_hFile = new UGCHandle_t(lastHandle);
            }
            return SteamDispatch.Call(result);
        }

        // A file that another user shared.
        internal static UGCHandle_t Share(string name, byte[] data)
        {
            shared[++lastHandle] = (name, data);
            return new UGCHandle_t(lastHandle);
        }

        public static SteamAPICall_t UGCDownload(UGCHandle_t hContent, uint unPriority)
        {
            var result = new RemoteStorageDownloadUGCResult_t { m_eResult = EResult.k_EResultFileNotFound, m_hFile = hContent, m_pchFileName = "" };
            if (shared.TryGetValue(hContent.m_UGCHandle, out var file))
            {
                result.m_eResult = EResult.k_EResultOK;
                result.m_nSizeInBytes = file.data.Length;
                result.m_pchFileName = file.name;
            }
            return SteamDispatch.Call(result);
        }

        public static int UGCRead(UGCHandle_t hContent, byte[] pvData, int cubDataToRead, uint cOffset, EUGCReadAction eAction)
        {
            if (!shared.TryGetValue(hContent.m_UGCHandle, out var file) || pvData == null || cOffset > file.data.Length) return 0;
            int count = Math.Min(Math.Min(cubDataToRead, pvData.Length), file.data.Length - (int)cOffset);
            if (count <= 0) return 0;
            Array.Copy(file.data, (int)cOffset, pvData, 0, count);
            return count;
        }
    }
}
