/*
 * A button that cycles the campaign difficulty through four levels and stores the index as a
 * runtime parameter. It shows a lock icon when the player's highest racer level is below that
 * level's requirement, and Validate rejects a locked choice with a shaking dialog.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CampaignDifficultyToggler : MonoBehaviour
{
	public static readonly string[] DifficultyTitles = new[]
	{"EASY", "NORMAL", "HARD", "HARDCORE"};

	public TMP_Text DifficultyText = null;
	public Image LockIcon = null;
	public int[] LevelRequirements = null;

	int currentValue;

	bool isAvailable =>
		LevelRequirements[currentValue] <= Progression.State.MaxRacerLevel;

	/// <summary>
	/// Starts at 0 and then toggles once, so the first difficulty shown is index 1 (NORMAL).
	/// </summary>
	void Start()
	{
		currentValue = 0;
		ToggleDifficulty();
		this.GetComponent<Button>().onClick.AddListener(ToggleDifficulty);
	}

	void SetText()
	{
		DifficultyText.SetText(DifficultyTitles[currentValue]);
		LockIcon.gameObject.SetActive(!isAvailable);
	}

	void ToggleDifficulty()
	{
		// Wraps 3 back to 0. LevelRequirements needs at least four entries because isAvailable
		// indexes it with this value.
		currentValue = (currentValue + 1) % 4;
		GameRuntime.SetParam(Const.CampaignDifficulty, currentValue);
		SetText();
	}

	public bool Validate()
	{
		if (!isAvailable)
		{
			DialogInput.Instance
				.ShowInformationDialog(
					"The level of difficulty you have selected is locked. Play in a lower difficulty first to unlock it!");
			DialogInput.Instance.Shake();
			return false;
		}

		return true;
	}
}
