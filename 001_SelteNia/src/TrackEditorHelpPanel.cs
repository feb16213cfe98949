/*
 * Shows a scrollable list of editor controls in a panel whose CanvasGroup serves as the visibility
 * switch. A boolean help message either starts Show, which builds one TrackEditorHelpItem per Help
 * entry under Container, or stops it and calls Hide. Hide destroys those items and makes the group
 * invisible and click-through. A menu-back message also calls Hide. Start fetches the CanvasGroup
 * and hides the panel, so Show and Hide rely on Start having run.
 */
using System.Collections;
using System.Collections.Specialized;
using UnityEngine;
using UnityEngine.UI;

public class TrackEditorHelpPanel : MonoBehaviour
{
	private CanvasGroup cg;
	public TrackEditorHelpItem Prefab;
	public Transform Container;
	public ScrollRect Scroll;
	public Scrollbar Scrollbar;

	private bool isControllerInUse => InputUtils.IsControllerInUse;

	/// <summary>
	/// Builds a new OrderedDictionary on every read and picks the mouse-and-keyboard list or the
	/// controller list by the current input device. OrderedDictionary keeps insertion order, so
	/// rows appear in the order written. Texts in braces such as {Action.Undo} are passed to Load
	/// as they stand.
	/// </summary>
	private OrderedDictionary Help
	{
		get
		{
			if (!isControllerInUse)
			{
				return new OrderedDictionary
				{
					{ "UNDO", "<b>Ctrl + Z</b> / <i>File > Undo</i>" },
					{ "REDO", "Ctrl + R / <i>File > Redo</i>" },
					{ "PAN VIEW", "<b>{Action.HorizontalPan} / {Action.VerticalPan}</b> / <b>Right Click</b> or <b>Middle Click</b> and drag mouse" },
					{ "PAN VIEW FASTER", "<b>Shift</b> + <b>WASD</b>" },
					{ "ZOOM VIEW", "Mouse wheel" },
					{ "QUICK COPY OBJECT", "<b>{Action.CopyModifier}</b> + <b>Left Click</b>" },
					{ "QUICK DELETE OBJECT", "<b>{Action.DeleteModifier}</b> + <b>Left Click</b> (you can drag over objects to mass-delete)" },
					{ "CONNECT TRACK INTO A LOOP", "<i>Edit Track > Open / Close</i>" },
					{ "ROTATE OBJECT BEFORE PLACEMENT", "Up / Down Arrow" },
					{ "ROTATE PLACED OBJECT", "<i>Edit Objects > Rotate</i>, then <b>Left Click</b> and drag mouse up / down" },
					{ "ROTATE OBJECT WITH PRECISION", "Hold <b>Shift</b> while rotating" },
					{ "TOGGLE ALL UI", "<b>F9</b> (works everywhere, not just in Track Editor)" },
					{ "MAKE TRACK ELIGIBLE FOR LEADERBOARDS", "Share track on Steam Workshop" },
					{ "SHARE TRACK ON STEAM WORKSHOP", "<i>File > Upload To Workshop</i>" },
					{ "EXIT THE EDITOR", "<i>File > Exit</i>" },
				};
			}

			return new OrderedDictionary
			{
				{ "UNDO", "{Action.Undo}" },
				{ "REDO", "{Action.Redo}" },
				{ "PAN", "{Action.HorizontalPan} / {Action.VerticalPan}" },
				{ "ZOOM VIEW", "{Action.EditorZoom}" },
				{ "CONNECT TRACK INTO A LOOP", "<i>Edit Track > Open / Close</i>" },
				{ "ROTATE OBJECT BEFORE PLACEMENT", "{Action.RotateObject}" },
				{ "ROTATE PLACED OBJECT", "<i>Edit Objects > Rotate</i>, then <b>{Action.PlaceObject}</b> or {Action.RotateObject}" },
				{ "QUICK COPY OBJECT", "<b>{Action.CopyModifier}</b> + <b>{Action.PlaceObject}</b>" },
				{ "QUICK DELETE OBJECT", "<b>{Action.DeleteModifier}</b> + <b>{Action.PlaceObject}</b> (you can drag over objects to mass-delete)" },
				{ "MAKE TRACK ELIGIBLE FOR LEADERBOARDS", "Share track on Steam Workshop" },
				{ "SHARE TRACK ON STEAM WORKSHOP", "<i>File > Upload To Workshop</i>" },
				{ "EXIT THE EDITOR", "<i>File > Exit</i>" },
			};
		}
	}

	void Start()
	{
		this.cg = GetComponent<CanvasGroup>();
		Hide();
	}

	IEnumerator Show()
	{
		IDictionaryEnumerator ie = Help.GetEnumerator();

		while (ie.MoveNext())
		{
			var item = GameObject.Instantiate<TrackEditorHelpItem>(Prefab, Container);
			// Resets each new row to unit scale, whatever scale the prefab carries.
			item.transform.localScale = Vector3.one;
			item.Load((string)ie.Key, (string)ie.Value);
		}
		
		this.cg.alpha = 1;
		this.cg.interactable = true;
		this.cg.blocksRaycasts = true;

		// Waits one frame so the new rows are laid out before the scroll position is set; a
		// vertical normalized position of 1 is the top of a ScrollRect.
		yield return null;

		Scrollbar.enabled = true;
		Scroll.verticalNormalizedPosition = 1; // scroll up
	}

	void Hide()
	{
		// Destroy is deferred to the end of the frame, so the rows still exist for the rest of
		// this frame.
		foreach(var go in Container.GetComponentsInChildren<TrackEditorHelpItem>())
		{
			GameObject.Destroy(go.gameObject);
		}

		cg.alpha = 0;
		cg.interactable = false;
		cg.blocksRaycasts = false;
	}

	private void OnHelpToggle(bool isOn)
	{
		if (isOn == true)
		{
			StartCoroutine(Show());
		}
		else
		{
			// Stops a Show that is still waiting for its frame, so it cannot re-enable the
			// scrollbar or scroll a panel that is being hidden.
			StopAllCoroutines();
			Hide();
		}
	}

	private void OnEnable()
	{
		Msg.SubscribeBool(Msg.ED_TRACK_EDITOR_HELP, OnHelpToggle);
		Msg.Subscribe(Msg.ON_MENU_BACK, Hide);
	}

	private void OnDisable()
	{
		StopAllCoroutines();
		Msg.UnsubscribeBool(Msg.ED_TRACK_EDITOR_HELP, OnHelpToggle);
		Msg.Unsubscribe(Msg.ON_MENU_BACK, Hide);
	}
}
