/*
 * Wraps Steam remote storage calls. Each method starts an async Steam API call, binds a CallResult
 * handler to it and passes both to SteamTools. SteamTools runs a coroutine that polls every 0.05
 * real seconds and cancels the handler if it is still pending after 10 seconds. An upload can
 * chain into a share, whose result goes to the caller's callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Steamworks;
using UnityEngine;

public static class SteamStorage {
    public static void UploadFile(string fileName, byte[] fileContent, bool shareFile, Action<RemoteStorageFileShareResult_t,bool> shareCallback) {
        var apiCall = SteamRemoteStorage.FileWriteAsync(fileName, fileContent, (uint)fileContent.Length);

        var cr = new CallResult<RemoteStorageFileWriteAsyncComplete_t>();

        // Only an OK result leads to sharing; on any other result, or when shareFile is false,
        // shareCallback is never invoked.
        cr.Set(apiCall, (callRes, isFailure) => {
            Debug.LogFormat("Upload file result: {0}. Is failure: {1}", callRes.m_eResult, isFailure);
            if (callRes.m_eResult == EResult.k_EResultOK) {
                Debug.LogFormat("File uploaded: {0}", fileName);
                if (shareFile) {
                    ShareFile(fileName, shareCallback);
                }
            }
        });
        SteamTools.TrackApiCallStatus(apiCall, cr, "RemoteStorageWriteAsyncComplete");
    }

    public static void ShareFile(string fileName, Action<RemoteStorageFileShareResult_t, bool> callback) {
        var apiCall = SteamRemoteStorage.FileShare(fileName);
        var cr = new CallResult<RemoteStorageFileShareResult_t>();
        Debug.LogFormat("Sharing file: {0}", fileName);
        cr.Set(apiCall, (callRes, isFailure) => {
            Debug.LogFormat("Share file result: {0}. Is failure: {1}, shared file handle: {2}", callRes.m_eResult, isFailure, callRes.m_hFile.m_UGCHandle);
            // The callback gets the result even on failure, so callers check isFailure and
            // m_eResult themselves; a null callback is allowed.
            callback?.Invoke(callRes, isFailure);
        });
        SteamTools.TrackApiCallStatus(apiCall, cr, "RemoteStorageFileShareResult");
    }

    public static void DownloadFileHandle(UGCHandle_t handle, Action<byte[],bool> callback) {
        var apiCall = SteamRemoteStorage.UGCDownload(handle, 0);
        var cr = new CallResult<RemoteStorageDownloadUGCResult_t>();

        cr.Set(apiCall, (callRes, isFail) => {
            // On failure the callback receives a null array with the failure flag set.
            if (isFail || callRes.m_eResult != EResult.k_EResultOK) {
                Debug.LogErrorFormat("Could not download steam file handle: {0}. fail: {1}", callRes.m_eResult, isFail);
                callback(null, true);
                return;
            }

            var fileContent = new byte[callRes.m_nSizeInBytes];
            // The buffer is sized from the reported file size and filled by one read from offset
            // 0; the callback gets the whole buffer whatever bytesRead is.
            var bytesRead = SteamRemoteStorage.UGCRead(callRes.m_hFile, fileContent, (int)callRes.m_nSizeInBytes, 0, EUGCReadAction.k_EUGCRead_ContinueReadingUntilFinished);
            Debug.LogFormat("Got downloaded file from handle: {0}, size: {1}", callRes.m_pchFileName, bytesRead);
            callback(fileContent, false);
        });
        SteamTools.TrackApiCallStatus(apiCall, cr, "RemoteStorageDownloadUGCResult");
    }
}

public static class SteamTools {
    public static void TrackApiCallStatus<T>(SteamAPICall_t call, CallResult<T> cr, string callName) {
        // Without a SteamStats instance no coroutine starts, so the call is neither tracked nor
        // cancelled here.
        SteamStats.Instance?.StartCoroutine(AsyncTrackApiCallStatus(call, cr, callName, 10));
    }

    public static IEnumerator AsyncTrackApiCallStatus<T>(SteamAPICall_t call, CallResult<T> cr, string callName, float timeout = 10) {
        var timeStart = Time.realtimeSinceStartup;
        bool isIoError = false;

        // Phase one polls until Steam marks the call complete; an I/O failure ends tracking
        // without cancelling the handler.
        while (!SteamUtils.IsAPICallCompleted(call, out isIoError)) {
            if (isIoError) {
                var reason = SteamUtils.GetAPICallFailureReason(call);
                Debug.LogErrorFormat("MOD: Steam API Call failed: {0}: Reason: {1}: {2} (Cr active: {3})",
                    call.m_SteamAPICall, reason, callName, cr.IsActive());
                yield break;
            }

            if (IsTimedOut(timeStart, timeout, callName)) {
                Debug.LogErrorFormat("MOD: Canceling incomplete timed out api call after {0:0}s: {1}", timeout, callName);
                cr.Cancel();
                yield break;
            }
            yield return pause;
        }

        // Phase two waits until the CallResult has dispatched its handler; the timeout still
        // counts from the start of phase one.
        while (cr.IsActive()) {
            if (IsTimedOut(timeStart, timeout, callName)) {
                Debug.LogErrorFormat("MOD: Canceling completed but active timed out api call after {0:0}s: {1}", timeout, callName);
                cr.Cancel();
                yield break;
            }
            yield return pause;
        }
    }

    /// <summary>
    /// One instance is shared by every tracking coroutine.
    /// </summary>
    private static readonly WaitForSecondsRealtime pause = new WaitForSecondsRealtime(0.05f);

    private static bool IsTimedOut(float timeStart, float timeout, string callName) {
        // Uses unscaled real time, so pausing or scaling game time does not delay the timeout; a
        // timeout is logged here and again by the caller.
        var isTimedOut = Time.realtimeSinceStartup - timeStart > timeout;
        if (isTimedOut) {
            Debug.LogErrorFormat("API call timed out: {0} ({1:0}s)", callName, timeout);
        }

        return isTimedOut;
    }
}
