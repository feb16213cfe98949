/*
 * Shows the five stage cards of the current campaign week. The first Refresh builds the cards and
 * links each to its neighbours. Later refreshes keep the cards and reload each one's stage, one
 * per frame. The selection helpers find the card for the campaign's current stage, skipping any
 * card that is still generating.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class SeasonWeekRaceList : MonoBehaviour {
	public Transform Container;
	public CampaignTrackCard CampaignTrackCardPrefab;
	bool initialized;
	public void Refresh() {
		if (!initialized) {
			AddStages();
		} else {
			StartCoroutine(ReloadStages());
		}
	}

	void AddStages() {
		Cleanup();
		var week = Campaign.Current.CurrentWeek;
		CampaignTrackCard prevCard = null;
		// Stages are numbered 1 to 5. The previous and next links let each card reach its
		// neighbours.
		for (var i = 1; i <= 5; i++) {
			var st = Campaign.Current.GetStage(week, i);
			var card = AddStage(st, week, i);
			if (prevCard != null) {
				card.PreviousCard = prevCard;
				prevCard.NextCard = card;
			}
			prevCard = card;
		}
		initialized = true;
	}

	CampaignTrackCard AddStage(CampaignStage st, int week, int stageNum) {
		// A stage marked as existing is set to not existing when Campaign.StageExists says
		// otherwise, before the card loads it.
		if (st.Exists && !Campaign.StageExists(week, stageNum)) {
			st.Exists = false;
		}
		var item = Instantiate(CampaignTrackCardPrefab);
		item.transform.SetParent(Container);
		item.transform.localScale = Vector3.one;
		item.Load(st);
		return item;
	}

	public IEnumerator ReloadStages() {
		var week = Campaign.Current.CurrentWeek;
		foreach (var card in Container.GetComponentsInChildren<CampaignTrackCard>()) {
			yield return null;
			// Each card looks up its stage by the number it already holds, so the card order and
			// links stay the same.
			var st = Campaign.Current.GetStage(week, card.Stage.StageNumber);
			if (st.Exists && !Campaign.StageExists(week, card.Stage.StageNumber)) {
				st.Exists = false;
			}
			card.Load(st);
		}
	}

	public void SelectCurrentStage() {
		foreach (var card in Container.GetComponentsInChildren<CampaignTrackCard>()) {
			if (!card.IsGenerating && card.Stage?.StageNumber == Campaign.Current.CurrentStage) {
				card.SelectAsButton();
				break;
			}
		}
	}

	public GameObject CurrentStageButton() {
		foreach (var card in Container.GetComponentsInChildren<CampaignTrackCard>()) {
			// Returns the current stage's button only while it is interactable. If no card
			// matches, it returns null.
			if (!card.IsGenerating && card.Stage?.StageNumber == Campaign.Current?.CurrentStage && card.Btn.interactable) {
				return card.Btn.gameObject;
			}
		}
		return null;
	}

	void Cleanup() {
		foreach (var li in Container.GetComponentsInChildren<CampaignTrackCard>()) {
			li.StopAllCoroutines(); // just in case we're generating at the same time as changing scenes ¯\_(ツ)_/¯
			Destroy(li.gameObject);
		}
	}
}
