/*
 * Shows a racer's numbered icon. It adds a skill readout and tooltip for AI racers, and a player
 * tooltip for humans.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class PlayerIcon : MonoBehaviour {
	public Image Icon;
	public TMP_Text SkillText;
	public WithTooltip Tooltip;
	public Sprite[] PlayerIcons;
	public void Load(Racer racer) {
		// PlayerNumber is used directly as an index, so it must be within PlayerIcons.
		Icon.sprite = PlayerIcons[racer.PlayerNumber];
		SkillText.gameObject.SetActive(!racer.IsHuman);
		if (racer.IsHuman) {
			Tooltip.Tooltip = $"Player {racer.PlayerNumber}";
		} else {
			// AiSkill is scaled to a percentage with no decimals. Example: 0.734 becomes "73".
			SkillText.SetText("{0:0}", racer.AiSkill * 100);
			Tooltip.Tooltip = $"AI Skill: {(racer.AiSkill * 100f):0}%";
		}
	}
}
