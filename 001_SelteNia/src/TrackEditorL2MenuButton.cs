/*
 * Hooks a button to its own message so it fills and shows, or clears and hides, the shared
 * second-level toolbar, and records itself as the last selected button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrackEditorL2MenuButton : MonoBehaviour
{
	public static TrackEditorL2MenuButton LastSelected;
	public string Message;
	public List<TrackMenuItemData> MenuItems;

	private void ToggleL2Toolbar(bool editorActive)
	{
		// whatever we're supposed to do, we need the toolbar itself first
		ToolbarL2.Instance.gameObject.SetActive(true);

		ToolbarL2.Instance.ClearItems();
		if (editorActive == true)
		{
			ToolbarL2.Instance.SetItems(MenuItems);
		}

		ToolbarL2.Instance.gameObject.SetActive(editorActive);

		LastSelected = this;
	}

	/// <summary>
	/// Subscribes again by hand, for when Message is set after the component was enabled; an empty
	/// Message only logs a warning.
	/// </summary>
	public void SubscribeAction()
	{
		OnEnable();
	}

	private void OnEnable()
	{
		if (string.IsNullOrEmpty(Message))
		{
			Debug.LogWarning("Trying to subscribe empty message");
			return;
		}

		Msg.SubscribeBool(Message, ToggleL2Toolbar);
	}

	private void OnDisable()
	{
		Msg.UnsubscribeBool(Message, ToggleL2Toolbar);
	}
}
