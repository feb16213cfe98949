/*
 * Binds a TextMeshPro input field to a named string setting, optionally filling the field on Start
 * and showing the title as the placeholder. Every text change writes the setting and saves the
 * configuration, so each keystroke triggers a save.
 */
using TMPro;
using UnityEngine;

public class SettingConfigInputField : MonoBehaviour
{
	public TMP_InputField InputField;
	public TMP_Text Placeholder;
	public string SettingTitle;
	public string SettingName;
	public bool LoadOnStart;
	private void Start()
	{
		if (LoadOnStart)
		{
			InputField.text = ConfigurationState.GetStringValueByName(SettingName);
		}

		Placeholder.text = SettingTitle;
	}

	private void OnTextChanged(string newText)
	{
		ConfigurationState.SetStringValueByName(SettingName, newText);
		ConfigurationState.SaveState();
	}

	private void OnEnable()
	{
		InputField.onValueChanged.AddListener(OnTextChanged);
	}

	private void OnDisable()
	{
		InputField.onValueChanged.RemoveListener(OnTextChanged);
	}
}
