/*
 * Shows a racer's profile. Load always refreshes cash, deceased state, medals, level, XP and
 * standing. It reloads the avatar, icon, name and results chart only when the racer changes or
 * force is set. The chart plots the last ResultCount results, with position on the Y axis.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class RacerProfileBox : MonoBehaviour {
	public TMP_Text Name;
	public TMP_Text CashText;
	public PlayerIcon PlayerIcon;
	public Image AvatarImage;
	public Image DeceasedImage;
	public TMP_Text[] MedalCountText;
	public TMP_Text PointsText;
	public Slider XPSlider;
	public TMP_Text LevelNumberText;
	public TMP_Text LevelPointsText;
	public TMP_Text LevelTitleText;
	public InteractiveChart.Chart ResultChart;
	public int ResultCount;
	Racer racer;

	public void Load(Racer r, bool force = false) {
		LoadXPAndPoints(r);
		CashText.SetText("${0}", r.UsableCash);
		DeceasedImage.gameObject.SetActive(r.IsDead);
		// The racer field remembers the last racer shown, so a repeat Load with the same racer
		// skips the heavier avatar and chart work.
		if (!force && r == racer) {
			return;
		}
		racer = r;
		AvatarImage.sprite = CachedResources.LoadAvatar(r.Avatar, false);
		PlayerIcon.Load(r);
		Name.SetText(r.Name);
		LoadResults();
	}

	void LoadXPAndPoints(Racer racer) {
		var pos = racer.Positions;
		for (var i = 0; i < 3; i++) {
			// Reads Positions at indexes 1 to 3 as the counts for first, second and third place,
			// so Positions needs at least four entries.
			MedalCountText[i].SetText(pos[i + 1].ToString());
		}
		LevelNumberText.SetText(racer.Level.ToString());
		// Example: XP 150 with XPNextLevel 600 puts the slider at 0.25.
		XPSlider.value = Mathf.InverseLerp(0, racer.XPNextLevel, racer.XP);
		LevelTitleText.SetText(racer.LevelTitle);
		LevelPointsText.SetText($"{TextUtils.XP(racer.XP)}/{TextUtils.XP(racer.XPNextLevel)} XP");
		// The standing is shown only once the racer has points. Otherwise it shows a dash.
		if (racer.PointsTotal > 0) {
			PointsText.SetText($"{TextUtils.Position(Campaign.Current.RacerPosition(racer))} ({racer.PointsTotal} pts)");
		} else {
			PointsText.SetText("- (0 pts)");
		}
	}

	void LoadResults() {
		var results = racer.GetLastResults(ResultCount, Campaign.Current.CurrentStageIndex);
		var points = new List<InteractiveChart.ChartPoint>();
		for (var i = 0; i < results.Count; i++) {
			var r = results[i];
			var pt = new InteractiveChart.ChartPoint();
			// A result from stage 1 starts a new week, so it draws a labelled bar at that point.
			if (r.StageNum == 1) {
				pt.AddBar = true;
				pt.BarLabel = "Week " + r.Week;
			}
			pt.X = i;
			// A position of 0 is plotted as last place, using the racer count. The tooltip still
			// formats the raw position.
			if (r.Position == 0) {
				pt.Y = Campaign.Current.RacerCount;
			} else {
				pt.Y = r.Position;
			}
			// Stage 5 is labelled "Special" instead of by its number.
			if (r.StageNum == 5) {
				pt.PointLabel = "Special";
			} else {
				pt.PointLabel = "Stage " + r.StageNum;
			}
			pt.Tooltip = $"{TextUtils.Position(r.Position)} - {r.Points} pts";
			points.Add(pt);
		}
		ResultChart.Graph(points);
	}
}
