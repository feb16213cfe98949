/*
 * A text field with a title. It broadcasts every edit as TriggerMessage when that is set, and
 * takes new text from SetValueMessage when that is set.
 */
using TMPro;
using UnityEngine;

public class TextInputField : MonoBehaviour
{
	public TMP_Text TitleText;
	public TMP_InputField InputField;
	public string SettingTitle;
	public string TriggerMessage;
	public string SetValueMessage;
	private void Start()
	{
		TitleText.SetText(SettingTitle);
	}

	private void OnSetValue(string val)
	{
		InputField.text = val;
	}

	private void OnValueChanged(string value)
	{
		if (!string.IsNullOrEmpty(TriggerMessage))
		{
			Msg.Trigger(TriggerMessage, value);
		}
	}

	private void OnEnable()
	{
		InputField.onValueChanged.AddListener(OnValueChanged);
		if (!string.IsNullOrWhiteSpace(SetValueMessage))
		{
			// Subscribe and unsubscribe use the same whitespace test, so they always pair up.
			Msg.Subscribe(SetValueMessage, OnSetValue);
		}
	}

	private void OnDisable()
	{
		InputField.onValueChanged.RemoveListener(OnValueChanged);
		if (!string.IsNullOrWhiteSpace(SetValueMessage))
		{
			Msg.Unsubscribe(SetValueMessage, OnSetValue);
		}
	}
}
