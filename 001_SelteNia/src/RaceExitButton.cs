/*
 * Runs the end-race button. A click, optionally after a confirmation dialog, reaches OnAct, which
 * works once per instance: it cancels the countdown, resets the time scale, picks the next scene
 * and menu from runtime flags, saves state and posts the scene switch message. DisableButton
 * starts a 30 second lock that Update counts down on the label and ends by calling EnableButton.
 */
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RaceExitButton : MonoBehaviour {
    public bool IsConfirmable;
    /// <summary>
    /// -1 marks that no lock is running; DisableButton only then starts the 30 s countdown.
    /// </summary>
    private float remainingLockTime = -1;

    private bool isExhausted;
    private Button btn;
    private TMP_Text text;
    private bool isDisabled;

    public bool IsDisabled => isDisabled;

    public bool Interactable => btn.interactable;

    private void Awake() {
        btn = GetComponent<Button>();
        btn.onClick.AddListener(Act);

        text = GetComponentInChildren<TMP_Text>();
    }

    private void Act() {
        if (IsConfirmable) {
            var confirmText = "Are you sure?";
            // The dialog's result argument is ignored, and its callback always proceeds to OnAct.
            DialogInput.Instance.ShowConfirmationDialog(confirmText, _ => OnAct());
        } else OnAct();
    }

    private void Update() {
        if (!isDisabled) return;

        // While locked, anything that turns the button back on is undone every frame.
        if (btn.interactable) {
            Debug.LogWarning("Race exit button was reenabled! disabling again");
            btn.interactable = false;
        }

        if (!btn.interactable && remainingLockTime > 0) {
            remainingLockTime -= Time.deltaTime;
            // Resetting to -1 lets the next DisableButton start a fresh 30 seconds. With 0.5 s
            // left, a 0.6 s frame gives -0.1, which ends the lock.
            if (remainingLockTime <= 0) {
                remainingLockTime = -1;
                EnableButton();
            }
            else text.SetText("WAITING ({0}s)", remainingLockTime);
        }
    }

    public void DisableButton() {
        // A lock that is already counting keeps its remaining time, so calling again with 12 s
        // left leaves it at 12.
        if (Mathf.Approximately(remainingLockTime, -1)) {
            remainingLockTime = 30;
        }
        
        btn.interactable = false;
        isDisabled = true;
        text.SetText("WAITING ({0}s)", remainingLockTime);
    }

    public void EnableButton() {
        isDisabled = false;
        btn.interactable = true;
        text.SetText("END RACE");

        // Selecting the button gives it focus for navigation without a pointer.
        btn.Select();
    }

    public void OnAct() {
        if (!btn.interactable) return;

        // isExhausted is never cleared here, so a second exit on the same instance is refused.
        if (isExhausted) {
            Debug.LogWarning("Tryign to exit race twice!");
            return;
        }

        RaceCountdownTimer.Instance.CancelCountdown();

        isExhausted = true;

        Time.timeScale = ConfigurationState.TimeScale;


        // This stays the scene for the LastSelectedTrack and menu-stack branches, which only set
        // the menu.
        var switchToScene = "QuickRaceSetup";

        // If we are campaign, clear the stack and exit to campaign menu
        if (GameRuntime.GetBool(Const.CampaignMode, false)) {
            Msg.Trigger("msg.on_exit_campaign_race");
            MenuSwitch.MenuStack.Clear();

            switchToScene = "Campaign";
        }
        // Race is quickrace and we aren't coming from another menu
        else if (GameRuntime.GetBool(Const.QuickRaceWasNull) || QuickRace.Current == null) {

            // Race is daily challenge
            if (GameRuntime.GetBool(Const.DailyChallenge)) {
                switchToScene = "MainMenu";
                MenuSwitch.SwitchToMenu = "Daily Challenge Menu";
            } else {
                // Race is specific track
                var leaderboardScene = GameRuntime.GetString(Const.LeaderboardScene);

                if (!string.IsNullOrWhiteSpace(leaderboardScene)) {
                    switchToScene = leaderboardScene;
                    MenuSwitch.SwitchToMenu = "Track Leaderboard Menu";
                } else {

                    // Race is generic quickrace
                    switchToScene = "MainMenu";
                    MenuSwitch.SwitchToMenu = "Quick Race Setup Menu";
                }
            }
        } else if (GameRuntime.GetString(Const.LastSelectedTrack) != null) {
            MenuSwitch.SwitchToMenu = "Track Leaderboard Menu";
        } else if (MenuSwitch.MenuStack.Count > 0) {
            // Returns to the menu on top of the stack.
            MenuSwitch.SwitchToMenu = MenuSwitch.MenuStack.Pop();
        }

        

        // These steps run after the destination is chosen, and the scene switch message goes last.
        ConfigurationState.SaveState();
        RaceTracker.Instance.SetHighScore(false);

        GameRuntime.RemoveObject<LeaderboardEntry_t>(Const.CurrentLeaderboardEntry);
        Msg.Trigger("msg.on_switch_scene", switchToScene);
    }
}
