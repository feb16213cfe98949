/*
 * Fills one achievement entry from an Achievement. It picks the locked or unlocked icon and
 * background by matching the Id against a serialized name list, and shows the unlock date or hides
 * it. It masks the title and description of a hidden achievement that is still locked. It shows
 * the share of players who earned it unless percentages are skipped.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class AchievementView : MonoBehaviour
{
	public Image Background;
	public Image AchievementImage;
	public Sprite LockedBGSprite;
	public Sprite UnlockedBGSprite;
	public Sprite LockedSprite;
	public Sprite UnlockedSprite;
	public TMP_Text TitleText;
	public TMP_Text DescText;
	public TMP_Text AchievedByPctText;
	public TMP_Text AchievedAtText;

	[SerializeField]
	string[] achievementNames = default;
	[SerializeField]
	Sprite[] achievementSprites = default;
	[SerializeField] Sprite[] achievementSpritesUnachieved = default;

	public void Initialize(Achievement achievement)
	{
		if (achievement.IsAchieved)
		{
			this.SetAchievementSprite(achievement.Id, true);
			AchievedAtText.SetText($"Achieved on {AchievedAt(achievement).ToShortDateString()}");
		}
		else
		{
			this.SetAchievementSprite(achievement.Id , false);
			AchievedAtText.gameObject.SetActive(false);
		}

		// Title and description show once the achievement is earned, or when Hidden is the string
		// "0". Any other Hidden value on a locked achievement shows a placeholder.
		if (achievement.IsAchieved || achievement.Hidden == "0")
		{
			TitleText.SetText(achievement.Name);
			DescText.SetText(achievement.Description);
		}
		else
		{
			TitleText.SetText("HIDDEN ACHIEVEMENT");
			DescText.SetText("");
		}

		if (achievement.SkipPercentages)
		{
			AchievedByPctText.gameObject.SetActive(false);
		}
		else
		{
			// In TMP's SetText format, {0:1} prints the value with one decimal place, so 12.34
			// shows as "Achieved by 12.3%".
			AchievedByPctText.SetText("Achieved by {0:1}%",
			achievement.AchievedPercent);
		}
	}

	/// <summary>
	/// Finds achName's index in achievementNames and uses that index in both sprite arrays, so the
	/// three arrays must stay in matching order. If no name matches, neither image changes.
	/// </summary>
	private void SetAchievementSprite(string achName, bool isAchieved)
	{
		for (var i = 0; i < achievementNames.Length; i++)
		{
			if (achName == achievementNames[i])
			{
				if (isAchieved)
				{
					AchievementImage.sprite = achievementSprites[i];
					Background.sprite = UnlockedBGSprite;
				}
				else
				{
					AchievementImage.sprite = achievementSpritesUnachieved[i];
					Background.sprite = LockedBGSprite;
				}
				return;
			}
		}
	}

	/// <summary>
	/// UnlockTime is read as seconds since the Unix epoch in UTC and then converted to local time.
	/// For example, 86400 gives 2 January 1970 UTC.
	/// </summary>
	DateTime AchievedAt(Achievement a)
	{
		var date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		return date.AddSeconds(a.UnlockTime).ToLocalTime();
	}
}
