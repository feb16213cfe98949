/*
 * Shows the campaign lineup and fills it with random opponents up to the target count. Each time
 * the menu is switched in, it clears the selection and refreshes. A refresh creates any missing
 * racers, saves the state, then destroys the rows and rebuilds one per racer. The same refresh
 * runs when a row broadcasts a list update while the menu is enabled. BeginSeason locks in the
 * lineup, buys a first car for every AI racer and moves to the dashboard.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class RacerListMenu : BaseMenu {
	public Transform Container;
	public TMP_Text RacerCount;
	public RacerListItem RacerListItemPrefab;
	public Button BeginSeasonButton;

	protected override void OnSwitchedIn() {
		Racer.Selected = null;
		Refresh();
	}

	void Start() {
		BeginSeasonButton.onClick.AddListener(BeginSeason);
	}

	/// <summary>
	/// Renumbers players before marking the racers as selected. Only non-human racers get a car
	/// bought here.
	/// </summary>
	void BeginSeason() {
		Campaign.Current.CompactPlayerNumbers();
		Campaign.Current.IsRacersSelected = true;
		foreach (var r in Campaign.Current.Racers) {
			if (!r.IsHuman) {
				RacerAI.BuyFirstCar(r);
			}
		}
		Msg.Trigger("msg.on_switch_menu", "Campaign Dashboard Menu");
		Progression.MarkTutorialAsSeen(TutorialItemId.CAMPAIGN_SEASON_LINEUP);
	}

	void Refresh() {
		EnsureOpponents();
		AddRacers();
	}

	void EnsureOpponents() {
		var target = Campaign.TargetRacerCount;
		// The leaderboard names are fetched only when racers are missing. The while loop below
		// runs only in that case, so lbNames is always set whenever it is read.
		var needed = target - Campaign.Current.RacerCount;
		Queue<string> lbNames = null;
		if (needed > 0) {
			var taken = Campaign.Current.Racers.Select(r => r.Name).ToList();
			lbNames = new Queue<string>(SteamLeaderboards.GetLeaderboardNames(needed, taken));
		}
		while (Campaign.Current.RacerCount < target) {
			string forceName = null;
			// Each new racer has about a 50% chance of taking the next leaderboard name while
			// names remain. Otherwise it gets a generated name.
			if (lbNames.Count > 0 && UnityEngine.Random.value > 0.5f) {
				forceName = lbNames.Dequeue();
			}
			// Anonymous avatars are allowed only after the first season.
			Campaign.Current.AddRacer(RandomRacer(Campaign.Current.CurrentSeason > 1, forceName));
		}
		Campaign.SaveState();
	}

	Racer RandomRacer(bool allowAnon, string forceName = null) {
		var r = Racer.RandomOpponent;
		r.Avatar = RandomUnusedAvatar(allowAnon);
		// For avatar names ending in "F", a voice pitch above 0.5 is redrawn from 0 to 0.5. The
		// same suffix also decides the flag passed to FullName.
		if (r.Avatar.EndsWith("F") && r.VoicePitch > 0.5f) {
			r.VoicePitch = UnityEngine.Random.Range(0, 0.50f);
		}
		if (!string.IsNullOrWhiteSpace(forceName)) {
			r.Name = forceName;
		} else {
			r.Name = RandomText.FullName(!r.Avatar.EndsWith("F"));
		}
		// prog is measured before the new racer is added, so racers added earlier get higher
		// skill. Example: with a target of 10 and 1 racer, prog is 0.1, so skill is Difficulty
		// plus 0 to 0.33. With 8 racers, prog is 0.8, so skill is Difficulty minus 0.25 to 0.1.
		var prog = Mathf.InverseLerp(0, Campaign.TargetRacerCount, Campaign.Current.RacerCount);
		if (prog < 0.2f) {
			r.AiSkill = Mathf.Clamp01(Campaign.Current.Difficulty + UnityEngine.Random.Range(0f, 0.33f));
		} else if (prog < 0.7f) {
			r.AiSkill = Mathf.Clamp01(Campaign.Current.Difficulty + UnityEngine.Random.Range(-0.15f, 0.05f));
		} else {
			r.AiSkill = Mathf.Clamp01(Campaign.Current.Difficulty + UnityEngine.Random.Range(-0.25f, -0.1f));
		}
		// Keeps skill off the exact ends of its range. At or below 0.01 it becomes 0.03 to 0.07,
		// and above 0.99 it becomes 0.95 to 1.
		if (r.AiSkill <= 0.01f) {
			r.AiSkill = UnityEngine.Random.Range(0.03f, 0.07f);
		} else if (r.AiSkill > 0.99f) {
			r.AiSkill = UnityEngine.Random.Range(0.95f, 1f);
		}
		return r;
	}

	string RandomUnusedAvatar(bool allowAnon) {
		var all = CachedResources.AllAvatarNames;
		if (!allowAnon) {
			all = all.Where(n => !n.Contains("Anon")).ToList();
		}
		var taken = Campaign.Current.TakenAvatars;
		// When the pool is no bigger than the taken list, any avatar containing "Anon" is
		// returned. It may already be taken.
		if (all.Count <= taken.Count) {
			// kind of handling edge-case here, but we'll grab an anon account instead
			var anon = CachedResources.AllAvatarNames.Where(n => n.Contains("Anon")).ToList();
			return anon[UnityEngine.Random.Range(0, anon.Count)];
		}
		var unused = all.Where(n => !taken.Contains(n)).ToArray();
		return unused[UnityEngine.Random.Range(0, unused.Length)];
	}

	void AddRacers() {
		// Old rows are destroyed before new ones are made. Destroy takes effect at the end of the
		// frame.
		Cleanup();
		var racers = Campaign.Current.Racers;
		foreach (var r in racers) {
			var item = Instantiate(RacerListItemPrefab);
			item.transform.SetParent(Container);
			// The scale is reset to 1 after parenting, so the row keeps a unit scale inside
			// Container.
			item.transform.localScale = Vector3.one;
			item.Load(r);
		}
		RacerCount.SetText(racers.Count().ToString());
	}

	void Cleanup() {
		foreach (var li in Container.GetComponentsInChildren<RacerListItem>()) {
			Destroy(li.gameObject);
		}
	}

	private void OnEnable() {
		// The list-update subscription exists only while the menu is enabled. OnDisable removes it
		// again.
		SubscribeMenuEvents();
		Msg.Subscribe("msg.on_campaign_racer_list_update", Refresh);
	}

	private void OnDisable() {
		UnsubscribeMenuEvents();
		Msg.Unsubscribe("msg.on_campaign_racer_list_update", Refresh);
	}
}
