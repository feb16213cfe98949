/*
 * Shows a racer's times for the five stages of the current week. A negative time leaves its cell
 * blank.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class SeasonWeekRacerListItem : BaseRacerListItem {
	public TMP_Text[] Stages;

	protected override void LoadStats() {
		var vals = racer.StageTimesFor(Campaign.Current.CurrentWeek);
		for (var i = 0; i < 5; i++) {
			if (vals[i] < 0) {
				Stages[i].SetText("");
			} else {
				Stages[i].SetText("{0:2}s", vals[i]);
			}
		}
	}
}
