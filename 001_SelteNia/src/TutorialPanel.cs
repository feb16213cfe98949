/*
 * Displays multi-page tutorials and decides when automatic ones may appear. Two messages drive it.
 * on_tutorial_show, raised by the ShowTutorial coroutine, passes several filters and then queues
 * the item on the available panel or shows it directly. on_tutorial_show_on_demand shows the item
 * at once. TutorialShow loads the item, resets to page 0 and marks it seen; ShowTutorialItem and
 * ShowPanel fill the page and fade it in. Got-it steps through pages until the last, then fades
 * out, and DisableInteraction hides everything. The static IsVisible and lastTutorialDisplayedAt
 * are shared with the coroutine.
 */
using System.Collections;
using System.Linq;
using SelteNia;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TutorialPanel : MonoBehaviour
{
	public static bool IsVisible = false;
	[SerializeField] GameObject[] disableWhenHidden = default;
	/// <summary>
	/// Applies only when Const.Editor is set and is counted through the TutorialsDisplayed runtime
	/// parameter.
	/// </summary>
	const int MaxTutorialsPerRace = 1;
	const float MinTimeBetweenTutorials = 120f;
	TutorialItemSO[] tutorialItems;
	CanvasGroup cg;
	int pageCount = 1;
	[SerializeField] TutorialAvailablePanel availablePanel = default;

	public RectTransform OverlayImage;
	public TMP_Text HeaderText;
	public TMP_Text WallOfText;
	public Image TutorialImage;

	public Button GotItButton;
	public Button BackButton;
	public TMP_Text GotItButtonText;
	public Button SkipTutorialsButton;

	public GameObject[] AllowedButtons;

	TutorialItemSO currentItem;
	int currentPage;
	bool isOnDemand;
	bool wasTutorialDisplayedRecently = false;

	/// <summary>
	/// Starting at -100 blocks tutorials only for the first 20 s: -100 &lt; t - 120 holds once t is
	/// above 20.
	/// </summary>
	static float lastTutorialDisplayedAt = -100f;

	static bool CanDisplayTutorial => lastTutorialDisplayedAt < Time.time - MinTimeBetweenTutorials
	                                  && !IsVisible;

	/// <summary>
	/// Stops for episodes above 1 and waits out the loading screen. It repeats the delay until no
	/// tutorial is visible, and in editor mode also waits out the cooldown. It then waits while the
	/// briefing or pause is up, and finally broadcasts the id.
	/// </summary>
	public static IEnumerator ShowTutorial(TutorialItemId id, float delay = 0f,
		bool realtimeDelay = true)
	{
		if (GameRuntime.GetInt(Const.Episode) > 1)
			yield break;

		while (LoadingScreen.Instance.IsVisible)
			yield return new WaitForSecondsRealtime(1.0f);

		while (true)
		{
			if (realtimeDelay)
				yield return new WaitForSecondsRealtime(delay);
			else
				yield return new WaitForSeconds(delay);

			if (!IsVisible)
				break;
		}

		if (GameRuntime.GetBool(Const.Editor))
		{
			// Polls every 120 to 121 s, because Random.value lies between 0 and 1.
			while (!CanDisplayTutorial || IsVisible)
			{
				Debug.LogFormat("Waiting to display the tutorial {0:0.000} / {1:0.000}", lastTutorialDisplayedAt, Time.time);
				yield return new WaitForSecondsRealtime(MinTimeBetweenTutorials + Random.value);
			}
		}

		while (MissionBriefingPanel.IsVisible || GameRuntime.GetBool(Const.Paused))
			yield return new WaitForSecondsRealtime(1.0f);

		Msg.Trigger("msg.on_tutorial_show", (int) id);
	}

	void Awake()
	{
		tutorialItems = Resources.LoadAll<TutorialItemSO>("Tutorial");
		cg = this.GetComponent<CanvasGroup>();
		GotItButton.onClick.AddListener(GotItClicked);
		BackButton.onClick.AddListener(BackButtonClicked);
		SkipTutorialsButton.onClick.AddListener(SkipTutorialsClicked);

		foreach (var go in this.disableWhenHidden)
			go.SetActive(false);
		cg.alpha = 0;
		cg.interactable = false;
		cg.blocksRaycasts = false;
	}

	/// <summary>
	/// Turns off automatic tutorials in saved settings and jumps to the last page so GotItClicked
	/// closes the panel. If a player car exists, it then shows a message saying where tutorials can
	/// be found.
	/// </summary>
	void SkipTutorialsClicked()
	{
		ConfigurationState.ShowTutorials = 0;
		ConfigurationState.SaveState();
		currentPage = pageCount - 1;
		GotItClicked();

		var carMessage = Car.PlayerCars.FirstOrDefault();
		if (carMessage != null)
		{
			Msg.Trigger("msg.on_slow_hud_message",
				carMessage.gameObject, "You can find tutorials in \"ABOUT\" > \"HOW TO PLAY\"");
		}
	}

	void GotItClicked()
	{
		if (isLastPage)
		{
			// Restarts the cooldown when closing begins. DisableInteraction sets it again when the
			// fade ends.
			lastTutorialDisplayedAt = Time.time;
			LeanTween.cancel(this.gameObject);
			// The fade length is divided by TimeScale and ignores Time.timeScale. For example,
			// TimeScale 2 gives a 0.25 s fade.
			LeanTween.value(this.gameObject, 1, 0, 0.5f / ConfigurationState.TimeScale)
				.setIgnoreTimeScale(true)
				.setEaseOutCubic()
				.setOnUpdate(UpdateAlpha)
				.setOnComplete(DisableInteraction);
		}
		else
		{
			currentPage++;
			ShowTutorialItem();
		}
	}

	void BackButtonClicked()
	{
		// Only reachable past the first page, because HandleButtons hides Back on page 0.
		currentPage--;
		ShowTutorialItem();
	}

	/// <summary>
	/// While the panel is visible and the cursor is hidden, keeps controller focus on one of
	/// AllowedButtons, falling back to Got-it.
	/// </summary>
	void LateUpdate()
	{
		var currentlySelected = GameInput.UINavigationCrutch.CurrentlySelected;

		if (IsVisible && !Cursor.visible)
		{
			if (currentlySelected == null ||
			    !AllowedButtons.Contains(currentlySelected))
			{
				GameInput.UINavigationCrutch.SelectIfNotSelected(
					this.GotItButton, isDialogue: true);
			}
		}
	}

	void HandleButtons()
	{
		GotItButton.enabled = true;
		SkipTutorialsButton.enabled = true;
		BackButton.gameObject.SetActive(!isFirstPage);
		BackButton.enabled = !isFirstPage;
		GotItButtonText.SetText(gotItButtonCurrentText);
		WireButtonNavigation();
	}

	private void WireButtonNavigation()
	{
		var gotItNav = new UnityEngine.UI.Navigation();
		var skipNav = new UnityEngine.UI.Navigation();
		var backNav = new UnityEngine.UI.Navigation();
		// Explicit mode makes only the links set here work. With Back enabled, it sits between
		// Got-it and Skip; otherwise Got-it links straight to Skip.
		backNav.mode = gotItNav.mode = skipNav.mode = UnityEngine.UI.Navigation.Mode.Explicit;

		if(BackButton.enabled)
		{
			gotItNav.selectOnRight = BackButton;
			backNav.selectOnLeft = GotItButton;
			backNav.selectOnRight = SkipTutorialsButton;
			skipNav.selectOnLeft = BackButton;

		}
		else
		{
			gotItNav.selectOnRight = SkipTutorialsButton;
			skipNav.selectOnLeft = GotItButton;
		}

		GotItButton.navigation = gotItNav;
		SkipTutorialsButton.navigation = skipNav;

		GameInput.UINavigationCrutch.SelectIfNotSelected(
					this.GotItButton, isDialogue: true);
	}

	void OnTutorialShowOnDemand(int tutorialItemId)
	{
		isOnDemand = true;
		var itemId = (TutorialItemId) tutorialItemId;
		TutorialShow(itemId);
	}

	/// <summary>
	/// Filters run in order: episode above 1, tutorials off in settings, already seen, and then the
	/// per-race cap in editor mode. The cap is counted before the item actually shows.
	/// </summary>
	void OnTutorialShow(int tutorialItemId)
	{
		isOnDemand = false;
		var isInEditor = GameRuntime.GetBool(Const.Editor);
		if (GameRuntime.GetInt(Const.Episode) > 1)
			return;

		if (ConfigurationState.ShowTutorials == 0)
			return;

		var itemId = (TutorialItemId) tutorialItemId;
		if (Progression.IsTutorialSeen(itemId))
			return;

		if (isInEditor)
		{
			var tutorialsDisplayed = GameRuntime.GetInt(Const.TutorialsDisplayed);
			if (tutorialsDisplayed >= MaxTutorialsPerRace)
				return;
			GameRuntime.SetParam(Const.TutorialsDisplayed, tutorialsDisplayed + 1);
		}

		if (availablePanel != null)
		{
			// Outside editor mode, items are queued regardless of the cooldown. In editor mode, an
			// item blocked by the cooldown is dropped.
			if (!isInEditor || CanDisplayTutorial)
			{
				availablePanel.Enqueue(itemId);
			}
		}
		else
		{
			TutorialShow(itemId);
		}
	}

	void TutorialShow(TutorialItemId itemId)
	{
		// The overlay covers 1.5 times the screen with a 1920×1080 minimum, then scales by
		// UIScale. For example, 1280×720 gives 1920×1080 before scaling.
		OverlayImage.sizeDelta = new Vector2(
			Mathf.Max(Screen.width * 1.5f, 1920),
			Mathf.Max(Screen.height * 1.5f, 1080)) * ConfigurationState.UIScale;

		currentItem = tutorialItems.FirstOrDefault(i => i.Id == itemId);
		// When Const.Game is set, only items flagged IsForEditor are shown.
		if (GameRuntime.GetBool(Const.Game) && currentItem && !currentItem.IsForEditor)
		{
			return;
		}

		if (currentItem)
		{
			if (!isOnDemand)
			{
				// Automatic requests allow one optional tutorial per panel instance, while
				// required ones always pass. On-demand requests skip this check and leave the flag
				// alone.
				if (!currentItem.IsRequired && wasTutorialDisplayedRecently)
					return;

				wasTutorialDisplayedRecently = true;
			}

			IsVisible = true;
			currentPage = 0;

			GotItButton.gameObject.SetActive(true);
			SkipTutorialsButton.gameObject.SetActive(true);
			ShowTutorialItem();

			Progression.MarkTutorialAsSeen(itemId);
		}
		else
		{
			Debug.LogErrorFormat("Could not find the tutorial item for: {0}", itemId);
		}
	}

	void ShowTutorialItem()
	{
		// Header is passed as the argument array, so {0} takes Header[0]. pageCount comes from
		// Header's length, so WallOfText and TutorialImage need at least that many entries.
		HeaderText.SetText(string.Format("TUTORIAL - {0}", currentItem.Header));
		pageCount = currentItem.Header.Length;
		WallOfText.SetText(TextUtils.FillInActionButtons(currentItem.WallOfText[currentPage]));
		TutorialImage.sprite = currentItem.TutorialImage[currentPage];
		ShowPanel();
	}

	void ShowPanel()
	{
		foreach (var go in this.disableWhenHidden)
			go.SetActive(true);

		IsVisible = true;
		cg.blocksRaycasts = true;
		HandleButtons();

		if (pageCount > 1)
			GotItButtonText.SetText(gotItButtonCurrentText);

		LeanTween.cancel(this.gameObject);
		// When the panel is already fully shown, as when paging, the fade is skipped and input is
		// enabled at once.
		if (cg.alpha > 0.99f)
		{
			MakeInteractable();
			return;
		}

		LeanTween.value(this.gameObject, 0, 1, 0.5f / ConfigurationState.TimeScale)
			.setIgnoreTimeScale(true)
			.setEaseOutCubic()
			.setOnUpdate(UpdateAlpha)
			.setOnComplete(MakeInteractable);
	}

	void UpdateAlpha(float v)
	{
		cg.alpha = v;
	}

	/// <summary>
	/// Runs at the end of the fade-out. It clears IsVisible, so a waiting ShowTutorial coroutine
	/// can continue, and restarts the cooldown.
	/// </summary>
	void DisableInteraction()
	{
		foreach (var go in this.disableWhenHidden)
			go.SetActive(false);

		IsVisible = false;

		lastTutorialDisplayedAt = Time.time;

		BackButton.gameObject.SetActive(false);
		GotItButton.gameObject.SetActive(false);
		SkipTutorialsButton.gameObject.SetActive(false);

		cg.interactable = false;
		cg.blocksRaycasts = false;
	}

	void MakeInteractable()
	{
		cg.interactable = true;
		cg.blocksRaycasts = true;
		GotItButton.enabled = true;
		SkipTutorialsButton.enabled = true;
		// In editor mode, switches input to the Menu category, hides the pause panel and freezes
		// time with timeScale 0.
		if (GameRuntime.GetBool(Const.Editor))
		{
			Msg.Trigger("msg.on_input_activate_cat", "Menu");
			Msg.Trigger("msg.on_hide_pause_panel");
			Time.timeScale = 0;
		}

		GameInput.UINavigationCrutch.SelectIfNotSelected(
			this.GotItButton, isDialogue: true);
	}

	void OnEnable()
	{
		Msg.Subscribe("msg.on_tutorial_show", OnTutorialShow);
		Msg.Subscribe("msg.on_tutorial_show_on_demand", OnTutorialShowOnDemand);
	}
	void OnDisable()
	{
		StopAllCoroutines();
		CancelInvoke();
		Msg.Unsubscribe("msg.on_tutorial_show", OnTutorialShow);
		Msg.Unsubscribe("msg.on_tutorial_show_on_demand", OnTutorialShowOnDemand);
	}

	string gotItButtonCurrentText => isLastPage ? "CLOSE" : "NEXT";
	/// <summary>
	/// True when currentPage is pageCount - 1. For example, with 3 pages, page index 2 shows CLOSE.
	/// </summary>
	bool isLastPage => pageCount == currentPage + 1;
	bool isFirstPage => currentPage == 0;
}
