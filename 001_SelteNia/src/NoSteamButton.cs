/*
 * Decides once whether to show a button that toggles NoSteamPanel. The button starts invisible and
 * disabled. Update returns early until a decision is made. Without an initialized Steam, it shows
 * the button at once. Otherwise it waits for resource loading to finish and for stats to arrive or
 * be marked broken, then waits 3 more seconds. It then shows the button only if fewer than 5 users
 * are known and more than 7 days have passed, and otherwise deactivates itself.
 */
using UnityEngine;
using UnityEngine.UI;
public class NoSteamButton : MonoBehaviour {
	public GameObject NoSteamPanel;
	CanvasGroup cg;
	Button btn;
	float timeTillVerify = 3;
	bool verified;

	private void Start() {
		cg = GetComponent<CanvasGroup>();
		btn = GetComponent<Button>();
		cg.alpha = 0f;
		btn.interactable = false;
		NoSteamPanel.SetActive(false);
	}

	private void Update() {
		if (verified) {
			return;
		}
		if (!SteamManager.Initialized) {
			verified = true;
			ShowNoSteam();
			return;
		}
		if (CachedResources.IsLoading || (!SteamStats.Instance.IsStatsReceived && !SteamStats.Instance.SteamIsBroken)) {
			return;
		}
		if (timeTillVerify > 0) {
			// The 3 second countdown starts only after loading and stats are settled, so it
			// measures time after readiness and not since Start.
			timeTillVerify -= Time.deltaTime;
			return;
		}
		verified = true;
		if (SteamLeaderboards.KnownUserCount < 5 && MiscUtils.DaysSinceLaunch > 7) {
			ShowNoSteam();
		} else {
			gameObject.SetActive(false);
		}
	}

	private void ShowNoSteam() {
		// The listener is added only here. Because verified is set before each call, it is
		// registered at most once.
		btn.onClick.AddListener(OnClick);
		btn.interactable = true;
		cg.alpha = 1f;
	}

	void OnClick() {
		bool showing = NoSteamPanel.activeSelf;
		WithTooltip.EnsureNoTooltip();
		NoSteamPanel.SetActive(!showing);
	}
}
