/*
 * Shows a help row: key text, plus value text with action buttons filled in.
 */
using TMPro;
using UnityEngine;

public class TrackEditorHelpItem : MonoBehaviour {
	public TMP_Text Label;
	public TMP_Text Value;

	public void Load(string key, string value)
	{
		Label.SetText(key);
		Value.SetText(TextUtils.FillInActionButtons(value));
	}
}
