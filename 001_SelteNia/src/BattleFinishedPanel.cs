/*
 * Battle-mode results panel that starts hidden and is driven only by messages. Start makes the
 * CanvasGroup invisible and click-through, disables every child button and deactivates the extra
 * objects. On the race-end message it refreshes the rankings view, shows the panel and then calls
 * the complete-finish step straight away. That step records campaign final results, enables the
 * exit button and switches the garbage collector on. Deactivating the object unsubscribes from all
 * messages and clears the results-visible flag.
 */
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;
using TMPro;
using SelteNia;
using GameInput;

[DisallowMultipleComponent]
public class BattleFinishedPanel : MonoBehaviour
{
    CanvasGroup cg;
    public CameraFollow[] Cameras;
    public RaceExitButton ExitButton;
    public TMP_Text ExitButtonText;
    public BattleRankingsView RankingsView;
    public ScrollRect Scroll;
    [SerializeField] GameObject[] enableWhenShowing;

    /// <summary>
    /// Set only in OnRaceEndCompletely; while it is false, a campaign exit after the end message
    /// counts as a soft exit with forced final results.
    /// </summary>
    bool raceFinishedCompletely = false;
    /// <summary>
    /// Set by the first race-end message; until then a campaign exit does nothing here.
    /// </summary>
    bool anybodyHasFinished = false;

	void Start()
	{
        cg = GetComponent<CanvasGroup>();
		Cameras = FindObjectsOfType<CameraFollow>();
        cg.alpha = 0f;
        cg.blocksRaycasts = false;

        var buttons = GetComponentsInChildren<Button>();
        foreach(var b in buttons)
		{
            b.interactable = false;
        }
        foreach(var go in enableWhenShowing)
		{
            go.SetActive(false);
        }
	}

    /// <summary>
    /// Runs on race start; switching the object off fires OnDisable, so the panel stops listening
    /// for every message in non-battle modes.
    /// </summary>
    void DisableIfWrongMode() { if (!RaceMode.IsBattle) gameObject.SetActive(false); }

    void OnRaceEnd()
    {
        anybodyHasFinished = true;
        RankingsView.UpdateRankings();
        // The button is disabled here, but OnRaceEndCompletely runs later in this same method and
        // enables it again.
        if (!raceFinishedCompletely && GameRuntime.GetBool(Const.IsCampaignMode, false))
            ExitButton.DisableButton();
        Show();
        OnRaceEndCompletely();
    }

    void OnExitCampaignRace()
	{
        // All three conditions must hold: the race-end message has arrived, the complete-finish
        // step has not run, and campaign mode is on. Then the final results are computed with
        // forceFinish set.
        if (anybodyHasFinished && !raceFinishedCompletely && GameRuntime.GetBool(Const.IsCampaignMode))
		{
            GameRuntime.SetParam(Const.IsCampaignSoftExit, true);
            RankingsView.SetFinalResults(true);
        }
	}

    void OnRaceEndCompletely()
    {
        Debug.LogWarning("Race ended completely");
        if (GameRuntime.GetBool(Const.IsCampaignMode, false))
		{
            GameRuntime.SetParam(Const.IsCampaignSoftExit, true);
            RankingsView.SetFinalResults(false);
        }
        raceFinishedCompletely = true;
        ExitButton.EnableButton();
        // Sets Unity's garbage collector mode to Enabled once results are final.
        GarbageCollector.GCMode = GarbageCollector.Mode.Enabled;
    }

    void Show()
    {
        foreach (var go in enableWhenShowing)
            go.SetActive(true);
        // Alpha above 0.1 means the panel is already showing. Repeat calls still reactivate the
        // extra objects but skip the input switch and button setup.
        if (cg.alpha > 0.1f)
            return;
        GameRuntime.SetParam(Const.IsResultsScreenVisible, true);
        // Moves input to the Menu category and turns off the Race and Pedestrian categories, so
        // driving controls stop while results are shown.
        Msg.Trigger("msg.on_input_activate_cat", "Menu");
        Msg.Trigger("msg.on_input_deactivate_cat", "Race");
        Msg.Trigger("msg.on_input_deactivate_cat", "Pedestrian");

        var buttons = GetComponentsInChildren<Button>();
        foreach (var b in buttons)
        {
            b.interactable = true;
        }
        cg.alpha = 1f;
        cg.blocksRaycasts = true;

        // In VR mode the cursor is shown instead of moving UI selection to the exit button.
        if (GameRuntime.GetBool(Const.IsVRMode))
            Cursor.visible = true;
        else
            SelectExitButton();

        ConfigurationState.SaveCameras();

        // A normalized vertical position of 1 scrolls the rankings list to the top.
        Scroll.verticalNormalizedPosition = 1f;
    }

    void ExitPanel()
	{
        // Does nothing unless the panel is more than half visible.
        if (cg.alpha > 0.5f)
            ExitButton.OnAct();
    }

    void SelectExitButton()
    {
        // Selection moves only when the exit button is interactable, so a disabled button never
        // takes focus.
        if(ExitButton.Interactable)
        GameInput.UINavigationCrutch.SelectIfNotSelected(ExitButton.gameObject, false);
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_race_end", OnRaceEnd);
        Msg.Subscribe("msg.on_menu_back", SelectExitButton);
        Msg.Subscribe("msg.on_exit_campaign_race", OnExitCampaignRace);
        Msg.Subscribe("msg.on_race_start", DisableIfWrongMode);
    }

    void OnDisable()
    {
        // Cancels pending invokes and coroutines and marks the results screen hidden before
        // unsubscribing.
        CancelInvoke();
        StopAllCoroutines();
        GameRuntime.SetParam(Const.IsResultsScreenVisible, false);

        Msg.Unsubscribe("msg.on_race_end", OnRaceEnd);
        Msg.Unsubscribe("msg.on_menu_back", SelectExitButton);
        Msg.Unsubscribe("msg.on_exit_campaign_race", OnExitCampaignRace);
        Msg.Unsubscribe("msg.on_race_start", DisableIfWrongMode);
    }
}
