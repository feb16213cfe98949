/*
 * Plays dialogue cutscenes over a named background, with a curtain that fades in and out. `Show`
 * stores a cutscene and a target scene in static fields and switches to this menu, and
 * `OnSwitchedIn` consumes them. With nothing pending, it plays each living human racer's mission
 * cutscene in turn. When `ShowCutscenes` is 0, `Show` goes straight to the target scene or the
 * Campaign Main Menu. `OnEndDialog`, reached on finish or skip, logs analytics and leaves to
 * `targetScene` or the Campaign Main Menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class CutsceneMenu : BaseMenu 
{
	/// <summary>
	/// These are static so `Show` can run without an instance and the values last until the menu
	/// switches in.
	/// </summary>
	static ICutscene pendingCutscene;
	ICutscene currentlyShowing;

	public AnimatedLoadingScreen[] BackgroundScenes;
	public string[] BackgroundSceneNames;
	public CanvasGroup Curtain;

	float timeRunning = 0;
	string targetScene;
	static string pendingSwitch;

	public Button SkipButton;
	public DialogBox DialogBox;
	public Image RacerImage;
	public RectTransform BackdropContainer;

	static public void Show (ICutscene cutscene, string switchToSceneAfter = null)
	{
		if (ConfigurationState.ShowCutscenes == 0)
		{
			if (!string.IsNullOrWhiteSpace(switchToSceneAfter))
				Msg.Trigger("msg.on_switch_scene", switchToSceneAfter);
			else
				Msg.Trigger("msg.on_switch_menu", "Campaign Main Menu");
			return;
		}
		CutsceneMenu.pendingCutscene = cutscene;
		CutsceneMenu.pendingSwitch = switchToSceneAfter;
		Msg.Trigger ("msg.on_switch_menu", "Cutscene Menu");
	}

	public void SetBackgroundScene (string bgname)
	{
		MenuMusic.Instance.PlayForCutscene(bgname);
		bool found = false;
		// `BackgroundScenes` and `BackgroundSceneNames` are matched by index, and the loop runs
		// over the names' length. Only the matching scene is enabled; an unknown name disables all
		// scenes and logs an error.
		for (int c = 0; c < BackgroundSceneNames.Length; c++)
		{
			if (bgname == BackgroundSceneNames [c])
			{
				found = true;
				BackgroundScenes [c].gameObject.SetActive (true);
			}
			else 
			{
				BackgroundScenes [c].gameObject.SetActive (false);
			}
		}
		if (!found)
		{
			Debug.LogErrorFormat ("Could not switcdh cutscene background to {0}, it's not in CutsceneMenu list!", bgname);
		}
	}

    private void LogAnalyticsEvent(string ev)
    {
        if (ConfigurationState.ShowCutscenes == 0)
        {
            return;
        }
        // Analytics failures are logged here and not rethrown, so the cutscene carries on.
        try
        {
            string cutsceneType = "Undefined";
            if (currentlyShowing != null)
            {
                cutsceneType = currentlyShowing.GetType().ToString();
            }
            Dictionary<string, object> evparams = new Dictionary<string, object>
            {
                { "cutscene", cutsceneType },
                { "time_running", timeRunning },
            };
            MiscUtils.LogAnalyticsEvent(ev, evparams);
        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("Exception while loggin analytics event in cutscene: {0}", e.Message);
            Debug.LogError(e);
        }
    }

    void Start()
	{
		SkipButton.onClick.AddListener (OnSkipDialog);
		SkipButton.gameObject.SetActive (false);
	}

	protected override void OnSwitchedIn()
	{
		timeRunning = 0;
		Curtain.alpha = 1f;
		BackdropContainer.gameObject.SetActive(true);
		RacerImage.gameObject.SetActive(false);
		foreach (AnimatedLoadingScreen scene in BackgroundScenes)
			scene.gameObject.SetActive (false);
		if (CutsceneMenu.pendingCutscene != null)
		{
			StartCoroutine (ShowCutscene (CutsceneMenu.pendingCutscene, pendingSwitch));
			CutsceneMenu.pendingCutscene = null;
            CutsceneMenu.pendingSwitch = null;
		}
		else 
		{
			StartCoroutine (RunMissionCutscenes());
		}
        Msg.Trigger("msg.on_discord_activity", "In Campaign", "Watching a Cutscene");
    }

	IEnumerator ShowCutscene (ICutscene cutscene, string exitToScene = null, bool isLastCutscene = true)
	{
		// With any `ShowCutscenes` value other than 1, the dialogue is still created but no
		// background or playback runs, and the ending follows at once.
		if (ConfigurationState.ShowCutscenes == 1)
			yield return new WaitForSecondsRealtime (0.5f);
		targetScene = exitToScene;
		string spriteId = cutscene.CreateDialogue (DialogBox);
		currentlyShowing = cutscene;
        timeRunning = 0;
        LogAnalyticsEvent("Cutscene Start");
        if (ConfigurationState.ShowCutscenes == 1)
		{
            if (MenuDemoLogic.IsRunning)
            {
                Msg.Trigger("msg.on_menu_demo_stop");
            }
            SetBackgroundScene(spriteId);
			// The steps run in order: fade the curtain out, play the dialogue, then fade it back
			// to opaque.
			yield return PullCurtainAlpha (1f, 0f);
			yield return DialogBox.Play (this);
			yield return PullCurtainAlpha (0f, 1f);
		}
		// this is the LAST cutscene, end.
		if (isLastCutscene)
			OnEndDialog (false);
	}

	/// <summary>
	/// Alpha changes by unscaled frame time times `TimeScale`, so a full fade takes about one
	/// second at `TimeScale` 1. The curtain stops blocking input while it fades away and blocks
	/// again only once it is opaque.
	/// </summary>
	IEnumerator PullCurtainAlpha(float from, float to)
	{
		Curtain.alpha = from;
		if (from > to) 
		{
			Curtain.interactable = false;
			Curtain.blocksRaycasts = false;
			while (Curtain.alpha > to)
			{
				Curtain.alpha -= Time.unscaledDeltaTime * ConfigurationState.TimeScale;
				yield return null;
			}	
		}
		else
		{
			while (Curtain.alpha < to)
			{
				Curtain.alpha += Time.unscaledDeltaTime * ConfigurationState.TimeScale;
				yield return null;
			}	
			Curtain.interactable = true;
			Curtain.blocksRaycasts = true;
		}
	}

	void ShowRacerAvatarIfNeeded(Racer racer)
	{
		// The avatar is shown only with more than one human racer, to mark whose mission is
		// playing.
		if (Campaign.Current.HumanRacerCount > 1)
		{
			RacerImage.gameObject.SetActive(true);
			RacerImage.sprite = CachedResources.LoadAvatar(racer.Avatar);
		}
		else
		{
			RacerImage.gameObject.SetActive(false);
		}
	}

	private IEnumerator RunMissionCutscenes ()
	{
		// Dead racers, non-human racers and racers without a mission are skipped. `targetScene` is
		// set first, so an empty list still ends into QuickRace.
		Racer[] racersWithMission = Campaign.Current.Racers.Where(r => !r.IsDead && r.IsHuman && r.Mission != null).ToArray();
		targetScene = "QuickRace";
		for (int a = 0; a < racersWithMission.Length; a++)
		{
			Racer r = racersWithMission[a];
			ShowRacerAvatarIfNeeded(r);
			// Only the final cutscene passes `true` as the last argument, so the earlier ones do
			// not end the menu.
			yield return ShowCutscene (r.Mission.Cutscene, "QuickRace", a == racersWithMission.Length - 1);
		}
		OnEndDialog (false);
	}

	void FixedUpdate()
	{
		// The time is counted in fixed steps, reset at each cutscene start, and sent with every
		// analytics event.
		timeRunning += Time.fixedDeltaTime;
	}

	protected override void OnSwitchedOut()
	{
		Curtain.alpha = 1f;
		DialogBox.StopAllCoroutines ();
		DialogBox.ClearPendingDialogs ();
		BackdropContainer.gameObject.SetActive(false);
	}

	void OnSkipDialog ()
	{
		OnEndDialog (true);
	}

	void OnBack()
	{
		// Back input only reveals the skip button; it does not leave the cutscene.
		SkipButton.gameObject.SetActive(true);
		GameInput.UINavigationCrutch.SelectIfNotSelected(SkipButton);
	}

	void OnEndDialog (bool wasSkipped)
    {
        SkipButton.gameObject.SetActive(false);
        // Coroutines are stopped before the switched-in check, so a late call still halts
        // playback.
        StopAllCoroutines ();
		DialogBox.StopAllCoroutines ();
		if (!IsSwitchedIn)
		{
			return; 
		}
        if (wasSkipped)
        {
            LogAnalyticsEvent("Cutscene Skip");
        }
        else
        {
            LogAnalyticsEvent("Cutscene Watched");
        }
        if (!string.IsNullOrWhiteSpace(targetScene))
		{
			SwitchToScene (targetScene);
			return;
		}
		// The menu demo starts only when no campaign is being generated.
		if (!GameRuntime.GetBool(Const.GENERATING_CAMPAIGN))
		{
            Debug.Log("Starting menu demo after cutscene");
            Msg.Trigger("msg.on_menu_demo_start");
		}
        else
        {
            Debug.Log("Switching out of cutscene, but campaign still generating");
        }
		SwitchToMenu("Campaign Main Menu");
	}

	private void OnEnable()
	{
		SubscribeMenuEvents();
		Msg.Subscribe("msg.on_menu_back", OnBack);
	}

	private void OnDisable()
	{
		StopAllCoroutines();
		CancelInvoke();
		UnsubscribeMenuEvents();
		Msg.Unsubscribe("msg.on_menu_back", OnBack);
	}
}
