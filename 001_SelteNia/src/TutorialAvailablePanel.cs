/*
 * Shows a sliding character with a chat bubble that offers queued tutorials and opens one on
 * request. Items enter a queue without duplicates. While the panel is hidden, Update shows it on
 * every tenth frame if anything is queued, and the bubble appears once the slide-in finishes. A
 * left click, the ShowTutorial action or, in racing mode, the pause or menu-back messages dequeue
 * the next item and broadcast it. Any other click, or the bubble's ten-second timer, clears the
 * queue. Visibility is read from the canvas groups' alpha, and a static instance backs IsVisible
 * and Skip.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

public class TutorialAvailablePanel : MonoBehaviour, IPointerClickHandler
{
	[SerializeField] GameObject[] disableWhenHidden = default;
	/// <summary>
	/// Used as a frame divisor in Update, not as seconds: the queue is checked only when the frame
	/// count is a multiple of 10.
	/// </summary>
	const int AutoHideTime = 10;
	float hideChatBubbleAfter = -1;
	static TutorialAvailablePanel instance;
	[SerializeField] RandomKittyMotion motion = default;
	[SerializeField] string[] tutorialAvailableLines = default;
	[SerializeField] TMPro.TMP_Text text = default;
	[SerializeField] CanvasGroup cg = default;
	[SerializeField] CanvasGroup chatBubbleCg = default;
	[SerializeField] bool isRacing = default;

	public static bool IsVisible => instance != null && instance.isShowing;
	/// <summary>
	/// Visible means alpha above 0.01, so a panel partway through a fade still counts as showing.
	/// </summary>
	bool isShowing => cg.alpha > 0.01f;
	bool isShowingChatBubble => chatBubbleCg.alpha > 0.99f;
	Player player = null;

	Queue<TutorialItemId> tutorialQueue = new Queue<TutorialItemId>();
	TutorialItemId currentTutorial = TutorialItemId.NONE;

	void Awake()
	{
		this.Hide();
		this.HideChatBubble();
	}

	/// <summary>
	/// Goes through the last enabled panel. Call it only while a panel is enabled, because
	/// OnDisable sets instance to null.
	/// </summary>
	public static void Skip()
	{
		instance.SkipTutorial();
	}

	public void Enqueue(TutorialItemId itemId)
	{
		if (!tutorialQueue.Contains(itemId))
			tutorialQueue.Enqueue(itemId);
	}

	void Hide()
	{
		foreach (var g in disableWhenHidden)
			g.SetActive(false);
		cg.alpha = 0;
		cg.interactable = false;
		cg.blocksRaycasts = false;
	}

	void ShowTutorial(InputActionEventData a)
	{
		DoShowTutorial();
	}

	void DoShowTutorialOnPause(string a)
	{
		DoShowTutorial();
	}

	/// <summary>
	/// Does nothing while TutorialPanel is open, the queue is empty or the game is paused.
	/// Otherwise it takes the oldest item and broadcasts it for TutorialPanel to show on demand. It
	/// remembers the item so HideChatBubble marks it seen, then slides out after a random 0.2–0.5 s
	/// and hides.
	/// </summary>
	void DoShowTutorial()
	{
		if (TutorialPanel.IsVisible)
			return;
		if (tutorialQueue.Count < 1)
			return;
		if (GameRuntime.GetBool(Const.Paused))
			return;
		var itemId = tutorialQueue.Dequeue();
		Msg.Trigger("msg.on_tutorial_show_on_demand", (int)itemId);
		currentTutorial = itemId;
		HideChatBubble();
		motion.SlideOut(Random.Range(0.2f, 0.5f), Hide);
	}

	/// <summary>
	/// Drops every queued item, not only the one on offer. It returns early on an empty queue, so a
	/// hidden panel is not slid out again.
	/// </summary>
	void SkipTutorial()
	{
		if (tutorialQueue.Count < 1)
			return;
		tutorialQueue.Clear();
		HideChatBubble();
		motion.SlideOut(Random.Range(0.5f, 1f), Hide);
	}

	void Update()
	{
		// The countdown runs only while the bubble is fully opaque. It uses scaled deltaTime, so
		// it stops while timeScale is 0.
		if (isShowingChatBubble)
		{
			hideChatBubbleAfter -= Time.deltaTime;
			if (hideChatBubbleAfter <= 0)
			{
				SkipTutorial();
			}
		}

		if (isShowing)
			return;
		if (Time.frameCount % AutoHideTime != 0)
			return;
		if (tutorialQueue.Count > 0)
			Show();
	}

	void Show()
	{
		cg.alpha = 1;
		cg.interactable = true;
		cg.blocksRaycasts = true;

		foreach (var g in disableWhenHidden)
			g.SetActive(true);

		// Picks a random line, swaps the action placeholder in racing mode, then fills in the
		// button names.
		text.text = TextUtils.FillInActionButtons(
			this.ReplaceShowTutorialAction(Arrays.RandomFrom(tutorialAvailableLines)));
		// The bubble and its 10 s timer start only after the 0.1 s slide-in completes.
		motion.SlideIn(0.1f).setOnComplete(ShowChatBubble);
	}

	string ReplaceShowTutorialAction(string text)
	{
		if (!isRacing)
			return text;
		return text?.Replace("{Action.ShowTutorial}", "{Action.Pause}");
	}

	void ShowChatBubble()
	{
		hideChatBubbleAfter = 10f;
		chatBubbleCg.alpha = 1;
		chatBubbleCg.interactable = true;
		chatBubbleCg.blocksRaycasts = true;
	}

	/// <summary>
	/// With clear set to false, as in OnMenuChanging, the bubble hides without marking the current
	/// tutorial as seen.
	/// </summary>
	void HideChatBubble(bool clear = true)
	{
		chatBubbleCg.alpha = 0;
		chatBubbleCg.interactable = false;
		chatBubbleCg.blocksRaycasts = false;
		if (clear && currentTutorial != TutorialItemId.NONE)
			Progression.MarkTutorialAsSeen(currentTutorial);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Null event data counts as a non-left click and skips the tutorials.
		if (eventData != null && eventData.button == PointerEventData.InputButton.Left)
			DoShowTutorial();
		else
			SkipTutorial();
	}

	void OnMenuChanging()
	{
		tutorialQueue.Clear();
		HideChatBubble(false);
		motion.SlideOut(0.1f, Hide);
	}

	/// <summary>
	/// Racing mode listens for the pause-panel, photo-mode and menu-back messages. Otherwise the
	/// panel listens for the ShowTutorial button and menu changes. OnDisable removes the same set
	/// for the same mode.
	/// </summary>
	void OnEnable()
	{
		instance = this;

		if (isRacing)
		{
			Msg.Subscribe("msg.on_show_pause_panel", DoShowTutorialOnPause);
			Msg.Subscribe("msg.on_camera_photo_mode", this.OnMenuChanging);
			Msg.Subscribe("msg.on_menu_back", this.DoShowTutorial);
		}
		else
		{
			if (this.player == null)
				player = ReInput.players.GetPlayer(0);
			player.AddInputEventDelegate(ShowTutorial,
				UpdateLoopType.Update,
				InputActionEventType.ButtonJustPressed,
				(int)Actions.ShowTutorial);
			Msg.Subscribe("msg.on_menu_changing", this.OnMenuChanging);
		}
	}

	void OnDisable()
	{
		StopAllCoroutines();
		CancelInvoke();
		instance = null;

		if (isRacing)
		{
			Msg.Unsubscribe("msg.on_show_pause_panel", DoShowTutorialOnPause);
			Msg.Unsubscribe("msg.on_menu_back", this.DoShowTutorial);
			Msg.Unsubscribe("msg.on_camera_photo_mode", this.OnMenuChanging);
		}
		else
		{
			player.RemoveInputEventDelegate(ShowTutorial,
				UpdateLoopType.Update,
				InputActionEventType.ButtonJustPressed,
				(int)Actions.ShowTutorial);
			Msg.Unsubscribe("msg.on_menu_changing", this.OnMenuChanging);
		}
	}
}
