/*
 * Shows a racer's mission briefing and holds time at zero until it is confirmed. LoadRacer must
 * run first: it loads the mission, registers the confirm listener and starts the countdown that
 * Update runs. The static visiblePanels counts open panels across all instances. When the last one
 * closes, time speed is restored, Menu input is deactivated and the cursor is hidden.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MissionBriefingPanel : MonoBehaviour
{
    public TMP_Text ChallengeDescription;
    public TMP_Text ChallengeReward;
    public TMP_Text ChallengePenalty;
    public TMP_Text ChallengeTip;
    public GameObject ChallengeDriftCondition;
    public CanvasGroup CanvasGroup;
    Mission mission;
    /// <summary>
    /// A 3-second countdown in unscaled time, multiplied by the configured speed.
    /// </summary>
    float timeTillCanSwitchOff = 3.0f;
    static int visiblePanels;
    /// <summary>
    /// Other code can check this to see whether any briefing is still open.
    /// </summary>
    public static bool IsVisible { get { return visiblePanels > 0; } }
    bool run;
    bool keepTimeStopped;
    public TMP_Text ConfirmButtonText;
    public Button ConfirmButton;
    bool isClosing;

    public void LoadRacer(Racer racer)
    {
        CanvasGroup.alpha = 0f;
        mission = racer.Mission;

        // A racer with no mission never increments the count; the panel is disabled under
        // temporary disable and destroyed otherwise.
        if (mission == null)
        {
            if (GameRuntime.GetBool(Const.IsTemporaryDisable))
            {
                enabled = false;
                return;
            }

            Destroy(gameObject);
            return;
        }

        ConfirmButton.onClick.AddListener(OnClose);
        visiblePanels++;
        ConfirmButton.interactable = false;
        run = true;
    }
    void OnClose()
    {
        // isClosing ensures that OnClose and OnDestroy together decrement the count at most once
        // per panel.
        if (isClosing)
        {
            return;
        }
        run = false;
        keepTimeStopped = false;
        isClosing = true;
        visiblePanels--;
        // Destroy takes effect after this frame; the later OnDestroy sees isClosing and skips its
        // own decrement.
        Destroy(gameObject);
        if (visiblePanels < 1)
        {
            Time.timeScale = ConfigurationState.TimeScale;
            Msg.Trigger("msg.on_input_deactivate_cat", "Menu");
            Cursor.visible = false;
        }
    }

    void OnDestroy()
    {
        // Releases this panel's count when it is destroyed without being confirmed.
        if (mission != null && !isClosing)
        {
            isClosing = true;
            visiblePanels--;
        }
    }

    void SetTexts()
    {
        ChallengeDescription.SetText(mission.Description);

        if (mission.HasReward)
        {
            ChallengeReward.SetText("ON SUCCESS: " + mission.RewardShortText);
        }
        else
        {
            ChallengeReward.transform.parent.gameObject.SetActive(false);
        }

        if (mission.HasPunishment)
        {
            ChallengePenalty.SetText("ON FAILURE: " + mission.PunishmentShortText);
        }
        else
        {
            ChallengePenalty.transform.parent.gameObject.SetActive(false);
        }

        ChallengeTip.SetText("TIP: " + mission.Tip);
        ChallengeDriftCondition.SetActive(mission.InDrift);
    }

    void Update()
    {
        // The countdown runs only while loading and tutorials are hidden and the description has
        // text. Time, Menu input and the texts are reapplied every frame.
        if (run && !LoadingScreen.Instance.IsVisible && !TutorialPanel.IsVisible && !string.IsNullOrWhiteSpace(mission.Description))
        {
            Time.timeScale = 0f;
            float dt = Time.unscaledDeltaTime * ConfigurationState.TimeScale;
            // Fades in at ten times the frame time, so it reaches full opacity in about 0.1 s at
            // speed 1.
            CanvasGroup.alpha = Mathf.Clamp01(CanvasGroup.alpha + dt * 10f);
            timeTillCanSwitchOff -= dt;
            Msg.Trigger("msg.on_input_activate_cat", "Menu");
            SetTexts();

            if (timeTillCanSwitchOff <= 0f)
            {
                ConfirmButtonText.SetText("CONFIRM");
                run = false;
                keepTimeStopped = true;
                ConfirmButton.interactable = true;
                if (GameRuntime.GetBool(Const.Mobile))
                {
                    Cursor.visible = true;
                }
                else
                {
                    GameInput.UINavigationCrutch.SelectIfNotSelected(ConfirmButton, true);
                }
            }
            else
            {
                // The label rounds up, so 2.3 s left shows "CONFIRM (3)".
                ConfirmButtonText.SetText("CONFIRM ({0:0})", Mathf.CeilToInt(timeTillCanSwitchOff));
            }
        }

        // After the countdown, time stays frozen every frame until OnClose clears this flag.
        if (keepTimeStopped)
        {
            Time.timeScale = 0f;
        }
    }
}
