/*
 * Lets a controller leave a focused TMP input field. Rewired events from player 0 on the up, left
 * and right actions invoke the field's onEndEdit, and a coroutine then selects the neighbouring
 * selectable above or below. Presses within DeselectDelay seconds of the field being selected are
 * ignored. The handler sets wantsToGoUp before raising onEndEdit, and the coroutine reads it a
 * frame later. Any onEndEdit, including one the field raises itself, reuses the last stored
 * direction.
 */
using System.Collections;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ControllerInputField : MonoBehaviour
{
	private const float DeselectDelay = 0.05f;

	private TMP_InputField inputField;
	private Player player;
	private bool wantsToGoUp;
	private float selectedAtTime;
	public bool isDialogue;

	private void Start()
	{
		inputField = GetComponent<TMP_InputField>();
		inputField.onSelect.AddListener(SetSelectedAtTime);
		inputField.onEndEdit.AddListener(SelectOnEndEdit);
	}

	private void SetSelectedAtTime(string a)
	{
		selectedAtTime = Time.unscaledTime;
	}

	private void SelectOnEndEdit(string a)
	{
		StartCoroutine(DoSelectOnEndEdit());
	}

	/// <summary>
	/// Waits one frame after the edit ends, then picks the neighbour up or down from wantsToGoUp.
	/// Nothing is selected when there is no neighbour.
	/// </summary>
	private IEnumerator DoSelectOnEndEdit()
	{
		yield return null;

		Selectable next = null;
		if (wantsToGoUp)
		{
			next = inputField.FindSelectableOnUp();
		}
		else
		{
			next = inputField.FindSelectableOnDown();
		}

		if (next != null)
		{
			GameInput.UINavigationCrutch.SelectIfNotSelected(next, isDialogue);
		}
	}

	/// <summary>
	/// True only when the field exists, is interactable, is active in the hierarchy and has focus.
	/// Both handlers do nothing otherwise.
	/// </summary>
	private bool isFocused
	{
		get
		{
			if (inputField == null)
				return false;

			if (!inputField.interactable)
				return false;

			if (!gameObject.activeInHierarchy)
				return false;

			if (!inputField.isFocused)
				return false;

			return true;
		}
	}

	private void EndEditUp(InputActionEventData data)
	{
		if (!isFocused)
			return;

		// Uses unscaled time, so the delay still runs at timeScale 0. For example, a press 0.03 s
		// after selection is dropped.
		if (Time.unscaledTime - selectedAtTime < DeselectDelay)
			return;

		wantsToGoUp = true;
		inputField.onEndEdit.Invoke(inputField.text);
	}

	private void EndEdit(InputActionEventData data)
	{
		if (!isFocused)
			return;

		if (Time.unscaledTime - selectedAtTime < DeselectDelay)
			return;

		wantsToGoUp = false;
		inputField.onEndEdit.Invoke(inputField.text);
	}

	/// <summary>
	/// The four delegates added here must be removed in OnDisable with exactly the same arguments,
	/// so edit both lists together.
	/// </summary>
	private void OnEnable()
	{
		player = ReInput.players.GetPlayer(0);
		player.AddInputEventDelegate(EndEditUp, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int) Actions.UIUp);
		player.AddInputEventDelegate(EndEdit, UpdateLoopType.Update, (InputActionEventType) 19, (int) Actions.UIUp);
		player.AddInputEventDelegate(EndEdit, UpdateLoopType.Update, (InputActionEventType) 4, (int) Actions.UILeft);
		player.AddInputEventDelegate(EndEdit, UpdateLoopType.Update, (InputActionEventType) 4, (int) Actions.UIRight);
	}

	private void OnDisable()
	{
		player?.RemoveInputEventDelegate(EndEditUp, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int) Actions.UIUp);
		player?.RemoveInputEventDelegate(EndEdit, UpdateLoopType.Update, (InputActionEventType) 19, (int) Actions.UIUp);
		player?.RemoveInputEventDelegate(EndEdit, UpdateLoopType.Update, (InputActionEventType) 4, (int) Actions.UILeft);
		player?.RemoveInputEventDelegate(EndEdit, UpdateLoopType.Update, (InputActionEventType) 4, (int) Actions.UIRight);
	}
}
