/*
 * Shows a status canvas for Steam leaderboard uploads and custom Steam messages, driven by Msg
 * events that are subscribed in OnEnable and removed in OnDisable. An upload start shows the
 * canvas. A success shows a result line and hides the canvas 3 real-time seconds later. A failure
 * schedules a flush retry through Reflush while SteamLeaderboards still has calls left. Start
 * destroys the object when Steam isn't initialized and otherwise starts hidden.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

public class SteamLoaderUI : MonoBehaviour
{
    public TMP_Text LoadingText;

	[SerializeField]
    private Canvas canvas;
    /// <summary>
    /// Seconds shown in the failure text; set back to 2 on success and in Start, raised by one in
    /// each Reflush.
    /// </summary>
    private int retryDelay = 2;
    /// <summary>
    /// Counts failures; only Start resets it, so a success does not clear it.
    /// </summary>
    private int retryCount = 0;
	/// <summary>
	/// Only OnCustomMsg stores and stops this handle; the other handlers use StopAllCoroutines
	/// instead.
	/// </summary>
	private IEnumerator hideCoroutine;

	private void OnStartUpload(string score) {
		StopAllCoroutines();
		// Shows calls used rather than calls left: with 7 remaining this reads 3/10.
		LoadingText.SetText(string.Format("Updating leaderboard score ({0}/10 API calls / 10 min)\n{1}", 10 - SteamLeaderboards.CallsRemainingFor10Minutes, score));
        Show();
    }

    private void OnOKUpload(string score)
    {        
        retryDelay = 2;
		StopAllCoroutines();
		LoadingText.SetText(string.Format("Successfully updated leaderboard ({0}/10 API calls / 10 min)\n{1}", 10 - SteamLeaderboards.CallsRemainingFor10Minutes, score));
		StartCoroutine(HideAsync());
	}

	IEnumerator HideAsync() {
		yield return new WaitForSecondsRealtime(3f);
		Hide();		
	}

	private void OnCustomMsg(string msg) {
		if (hideCoroutine != null) {
			StopCoroutine(hideCoroutine);
		}
		LoadingText.SetText(string.Format(msg));
		Show();
		hideCoroutine = HideAsync();
		StartCoroutine(hideCoroutine);
	}

	private void OnFailUpload(string score) {
		StopAllCoroutines();
		int itersLeft = SteamLeaderboards.CallsRemainingFor10Minutes;
		// Post-increment: the first failure (count 0) shows no text, and each later failure shows
		// the retry line and hides after 3 s.
		if (retryCount++ > 0) {
			LoadingText.SetText(string.Format("Coul not update leaderboard, will retry in {2}s ({0}/10 API calls / 10 min)\n{1}", 10 - itersLeft, score, retryDelay));
			StartCoroutine(HideAsync());
		}
		// Retries only while the 10-minute call budget has calls left; at 0 the failure stays
		// unretried.
		if (itersLeft > 0) {
			Debug.LogWarningFormat("Failed uploading score, making retry #{0}", retryCount);
			StartCoroutine(Reflush());
		}
	}

	IEnumerator Reflush() {
		yield return new WaitForSecondsRealtime(2f);
		retryDelay++;
		SteamLeaderboards.FlushScores();
	}

	// Start is called before the first frame update
	void Start()
    {
        if (!SteamManager.Initialized) {
            // Destroy takes effect at the end of the frame, so the lines below still run once.
            Destroy(this.gameObject);
        }
		retryDelay = 2;
		retryCount = 0;
		Hide();
    }

	private void OnRetry() {
		if (SteamLeaderboards.CallsRemainingFor10Minutes > 0) {
			SteamLeaderboards.FlushScores();
		}
		Hide();
	}

	private void OnEnable() {
		Msg.Subscribe("msg.on_steam_start_upload_score", OnStartUpload);
		Msg.Subscribe("msg.on_steam_ok_upload_score", OnOKUpload);
		Msg.Subscribe("msg.on_steam_fail_upload_score", OnFailUpload);
		Msg.Subscribe("msg.on_steam_custom_msg", OnCustomMsg);
	}

	private void OnDisable() {
		// Stops pending hides and retries so none fire while disabled.
		CancelInvoke();
		StopAllCoroutines();
		Msg.Unsubscribe("msg.on_steam_start_upload_score", OnStartUpload);
		Msg.Unsubscribe("msg.on_steam_ok_upload_score", OnOKUpload);
		Msg.Unsubscribe("msg.on_steam_fail_upload_score", OnFailUpload);
		Msg.Unsubscribe("msg.on_steam_custom_msg", OnCustomMsg);
	}

	private void Show()
	{
		canvas.enabled = true;
	}

	private void Hide()
	{
		canvas.enabled = false;
	}
}
