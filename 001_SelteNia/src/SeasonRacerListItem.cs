/*
 * Shows a racer's points for each of 7 weeks, filling only weeks that are over. Cells are
 * zero-based, while PointsForWeek takes a one-based week.
 */
using TMPro;
public class SeasonRacerListItem : BaseRacerListItem {
	public TMP_Text[] Weeks;

	protected override void LoadStats() {
		for (var i = 0; i < 7; i++) {
			// Example: if CurrentWeek is 2 and unfinished, cells 0 and 1 show weeks 1 and 2. If
			// that week is finished, cell 2 shows week 3 as well.
			if (i < Campaign.Current.CurrentWeek || i == Campaign.Current.CurrentWeek && Campaign.Current.IsWeekFinished) {
				Weeks[i].SetText("{0} pts", racer.PointsForWeek(i + 1));
			} else {
				Weeks[i].SetText("");
			}
		}
	}
}
