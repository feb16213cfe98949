/*
 * Represents one menu panel that MenuSwitch turns on and off. Switching on fades the CanvasGroup
 * in and slides the panel to x 0 with LeanTween, then unlocks controls and selects FirstToSelect
 * when the slide completes. Switching off fades and slides the panel to an off-screen x, then
 * locks controls and disables a nested canvas. The static Current holds the menu last switched on,
 * and the isBeingSwitchedOn/Off flags let one switch interrupt the opposite switch in progress.
 * Subscribers receive their switch-in and switch-out callbacks one frame later through coroutines.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class SwitchableMenu : MonoBehaviour
{
#region Fields
	public bool DisableBackNavigation;
	public static SwitchableMenu Current;
	public GameObject[] HideWhenThisMenuIsVisible = new GameObject[0];

	private RectTransform rekt;
	/// <summary>
	/// Overwritten in Awake with twice the screen width to the left, e.g. -3840 on a
	/// 1920-pixel-wide screen.
	/// </summary>
	private float hiddenAnchorX = -10000;

	public bool SkipAutoSelect;
	public bool DisableChildrenWhenHidden;
	public string MenuName;
	public MenuObject FirstToSelect;
	private Canvas myCanvas;
	[SerializeField]
	private MenuObject firstToSelectInDemo;

	private CanvasGroup cg;
	public Func<GameObject> SelectFunction;
	public bool IsStacking;
	/// <summary>
	/// Transitions last 0.5 seconds divided by TimeScale, e.g. 0.25 s at a TimeScale of 2. The
	/// tweens ignore Unity's time scale, so this division is the only scaling.
	/// </summary>
	private float transitionTime => 0.5f / ConfigurationState.TimeScale;

	private bool isBeingSwitchedOn;
	private bool isBeingSwitchedOff;

	private Action onSwitchedIn;
	private Action onSwitchedOut;
#endregion

	public GameObject SelectGameObject()
	{
		// Returns null when no SelectFunction is set.
		return SelectFunction != null ? SelectFunction() : null;
	}

#region Unity events
	private void Awake()
	{
		myCanvas = GetComponentInParent<Canvas>();
		hiddenAnchorX = Screen.width * -2.0f;
		cg = GetComponent<CanvasGroup>();
		rekt = GetComponent<RectTransform>();

		PositionOnScreen();
	}

	private void Start()
	{
		DisableControls();
		cg.alpha = 0;
	}
#endregion

	private void PositionOnScreen()
	{
		// Stretches the rect to fill its parent with no offset; hiding later changes only
		// anchoredPosition.x.
		rekt.anchorMin = Vector2.zero;
		rekt.anchorMax = Vector2.one;
		rekt.sizeDelta = Vector2.zero;
		rekt.anchoredPosition = Vector2.zero;
	}

	public void SwitchOn()
	{
		isBeingSwitchedOn = true;
		Current = this;
		myCanvas.enabled = true;

		// Cancels any fade or slide still running on this object, so the new tweens start from the
		// current alpha and x.
		LeanTween.cancel(gameObject);

		if (DisableChildrenWhenHidden)
		{
			// Reactivates the direct children that DisableChildren turned off.
			foreach (Transform t in transform)
			{
				if (t != transform)
					t.gameObject.SetActive(true);
			}
		}

		// skip unlocking and enable controls right away in case its being switched off
		// otherwise they will be re-enabled with delay by the enabling animation OnComplete callback
		if (isBeingSwitchedOff)
		{
			isBeingSwitchedOff = false;
			EnableControls();
		}

		// Starting from the current alpha and position lets an interrupted switch-off reverse
		// smoothly instead of jumping.
		LeanTween.value(gameObject, cg.alpha, 1, transitionTime)
				 .setEaseInOutSine()
				 .setIgnoreTimeScale(true)
				 .setOnUpdate(UpdateCanvasAlpha);
		LeanTween.value(gameObject, rekt.anchoredPosition.x, 0, transitionTime)
				 .setEaseInOutSine()
				 .setIgnoreTimeScale(true)
				 .setOnUpdate(UpdateAnchoredPosition)
				 .setOnComplete(EnableControls);

		SwitchedIn();
	}

	public void SwitchOff(bool isTargetStacking)
	{
		// Set before the checks, so a SwitchOn arriving mid-animation knows to enable controls
		// immediately.
		isBeingSwitchedOff = true;

		SwitchedOut();

		LeanTween.cancel(gameObject);

		// A menu that is already invisible, or still being switched on, is snapped off-screen and
		// locked at once instead of animated. The cancelled switch-on never runs its
		// EnableControls.
		if (Mathf.Approximately(cg.alpha, 0.0f) || isBeingSwitchedOn)
		{
			isBeingSwitchedOn = false;
			DisableControls();
			UpdateAnchoredPosition(hiddenAnchorX);
			return;
		}
		else if (isTargetStacking && !IsStacking)
		{
			isBeingSwitchedOff = false;
			DisableControls();
			return;
		}

		LeanTween.value(gameObject, cg.alpha, 0, transitionTime)
				 .setEaseInOutSine()
				 .setIgnoreTimeScale(true)
				 .setOnUpdate(UpdateCanvasAlpha);

		LeanTween.value(gameObject, rekt.anchoredPosition.x, hiddenAnchorX, transitionTime)
				 .setEaseInOutSine()
				 .setIgnoreTimeScale(true)
				 .setOnUpdate(UpdateAnchoredPosition)
				 .setOnComplete(DisableControls);
	}

	/// <summary>
	/// Deactivates every listed object; UnhideWhatIsNeeded reverses this when MenuSwitch moves to
	/// another menu.
	/// </summary>
	public void HideWhatIsNeeded()
	{
		for (int i = 0; i < HideWhenThisMenuIsVisible.Length; i++)
			HideWhenThisMenuIsVisible[i].gameObject.SetActive(false);
	}

	public void UnhideWhatIsNeeded()
	{
		for (int i = 0; i < HideWhenThisMenuIsVisible.Length; i++)
			HideWhenThisMenuIsVisible[i].gameObject.SetActive(true);
	}

	private void UpdateCanvasAlpha(float value) => cg.alpha = value;

	private void UpdateAnchoredPosition(float value)
	{
		var aux = rekt.anchoredPosition;
		rekt.anchoredPosition = new Vector2(value, aux.y);
	}

	public void LockControls(bool doLock)
	{
		// While the runtime lock flag is set, LockControls(false) does nothing; locking always
		// proceeds.
		if (!doLock && GameRuntime.GetBool(Const.MENU_LOCK_CONTROLS, false))
		{
			Debug.LogWarning("Trying to unlock menu controls while they are locked in runtime", gameObject);
			return;
		}

		cg.blocksRaycasts = !doLock;
		cg.interactable = !doLock;

		if (doLock)
		{
			// Locking visits only active children, while unlocking also includes inactive ones
			// through the true argument.
			foreach (var menuObject in GetComponentsInChildren<MenuObject>())
				menuObject.DisableInteraction();
		}
		else
		{
			cg.blocksRaycasts = true;
			cg.interactable = true;
			var menuObjects = GetComponentsInChildren<MenuObject>(true);
			foreach (var menuObject in menuObjects)
				menuObject.RestoreInteraction();
		}
	}
#region Menu Animation
	private void DisableControls()
	{
		// A root canvas stays enabled; only nested canvases are turned off.
		if (!myCanvas.isRootCanvas)
			myCanvas.enabled = false;

		// Cleared here because the switch-off has finished, whether by animation or at once.
		isBeingSwitchedOff = false;

		LockControls(true);

		if (DisableChildrenWhenHidden)
			StartCoroutine(DisableChildren());
	}

	private IEnumerator DisableChildren()
	{
		// wait one update to not risk disabling currently enabling menu
		yield return null;

		// If SwitchOn ran during the one-frame wait, it enabled the canvas, so the children are
		// left active.
		if (myCanvas.enabled)
			yield break;

		foreach (Transform t in transform)
		{
			if (t != transform)
				t.gameObject.SetActive(false);
		}
	}

	private void EnableControls()
	{
		isBeingSwitchedOn = false;

		LockControls(false);

		// In demo mode, controls unlock but nothing is auto-selected.
		if (GameRuntime.GetBool(Const.DEMO_MENU))
			return;

		if (FirstToSelect != null)
		{
			// Sets the EventSystem's default selection and also selects the object now, unless it
			// is already selected.
			EventSystem.current.firstSelectedGameObject = FirstToSelect.gameObject;
			GameInput.UINavigationCrutch.SelectIfNotSelected(FirstToSelect.gameObject, false);
		}
	}
#endregion

	public void OnSwitchedIn(Action inAct)
	{
		// Holds one callback only: a new call replaces the previous one, and null clears it.
		onSwitchedIn = inAct;
	}

	public void OnSwitchedOut(Action outAct)
	{
		onSwitchedOut = outAct;
	}

	public void SwitchedIn()
	{
		StartCoroutine(AsyncOnSwitchedIn());
	}

	private IEnumerator AsyncOnSwitchedIn()
	{
		// Waiting one frame delivers the callback after the current frame's switching work has
		// run.
		yield return null;
		if (onSwitchedIn != null)
		{
			onSwitchedIn();
			yield return null;
		}
	}

	public void SwitchedOut()
	{
		StartCoroutine(AsyncOnSwitchedOut());
	}

	private IEnumerator AsyncOnSwitchedOut()
	{
		yield return null;
		if (onSwitchedOut != null)
		{
			onSwitchedOut();
			yield return null;
		}
	}

	private void OnDisable()
	{
		CancelInvoke();
		// Stopping coroutines here also drops pending switch callbacks and child disabling when
		// the menu is disabled before they run.
		StopAllCoroutines();
	}
}
