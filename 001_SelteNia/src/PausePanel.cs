/*
 * Runs the pause menu. A show message freezes time, opens the menu input category, frees the
 * cursor and saves camera and campaign state. Hide or back messages close the settings submenu
 * first if it is open, and otherwise hide the panel. Hiding does not restore the time scale at
 * once: it raises a target scale, and Update ramps Time.timeScale back up in real time. Short
 * cooldowns between showing and hiding keep one input from toggling the panel twice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Rewired;
using UnityEngine.Scripting;

public class PausePanel : MonoBehaviour {
    /// <summary>
    /// The target that Update eases Time.timeScale toward; Show sets it to 0 and ForceHide sets it
    /// to the configured scale.
    /// </summary>
    private float wantTimeScale = ConfigurationState.TimeScale;
    [SerializeField] GameObject[] disableWhenHidden = null;

    public TMP_Text TitleText;
    public TMP_Text TipText;
    public CameraFollow[] Cameras;

    public Button SettingsButton;
    public StandaloneMenu SettingsMenu;
    public Button ContinueButton;

    /// <summary>
    /// Unscaled-time gates: each show or hide blocks the opposite action for 0.1 s.
    /// </summary>
    float canHideAfter;
    float canShowAfter;
    bool isVisible;
    bool isRaceEnded;
    bool isAudioMenuVisible;
    /// <summary>
    /// Counts pauses for this panel; after more than five pauses in time attack, the speed-up ramp
    /// is skipped.
    /// </summary>
    int timesPaused;

    CanvasGroup cg;

    void Start() {
        Cameras = FindObjectsOfType<CameraFollow>();
        cg = GetComponent<CanvasGroup>();

        SettingsButton.onClick.AddListener(ShowSettingsMenu);
        // The panel starts hidden, which also locks the cursor and turns garbage collection off
        // for gameplay.
        ForceHide();
    }

    void ShowSettingsMenu() {
        isAudioMenuVisible = true;
        // The pause panel fades out and stops taking input while the settings menu, which receives
        // this canvas group, is open.
        cg.interactable = false;
        cg.alpha = 0;
        SettingsMenu.Show(cg);
    }

    void RaceEnded() {
        isRaceEnded = true;
    }

    public void Show(string pausedBy) {
            if (isVisible) return;

            if (isRaceEnded || TutorialPanel.IsVisible || MissionBriefingPanel.IsVisible) return;

            if (canShowAfter > Time.unscaledTime) {
                Debug.Log("Cannot show pause panel yet, too soon!");
                return;
            }

            timesPaused++;

            Msg.Trigger("msg.on_input_activate_cat", "Menu");
            canHideAfter = Time.unscaledTime + 0.1f;

            TitleText.SetText("Paused by " + pausedBy);
            TipText.SetText(RandomText.Tip);

            for (int i = 0; i < disableWhenHidden.Length; i++) {
                disableWhenHidden[i].SetActive(true);
            }

            var buttons = GetComponentsInChildren<Button>();
            for (int i = 0; i < buttons.Length; i++) {
                buttons[i].interactable = true;
            }

            // A mouse or keyboard player gets an unlocked cursor; a joystick player keeps the
            // lock.
            if (ReInput.controllers.GetLastActiveControllerType() != ControllerType.Joystick) {
                Cursor.lockState = CursorLockMode.None;
            }
            Time.timeScale = 0;
            wantTimeScale = 0;
            cg.alpha = 1;
            isVisible = true;
            cg.blocksRaycasts = true;

            Msg.Trigger("msg.on_pause");

            var uiButtons = GetComponentsInChildren<Button>();
            for (int i = 0; i < uiButtons.Length; i++) {
                uiButtons[i].interactable = true;
            }

            if (GameRuntime.GetBool(Const.UI_CURSOR)) Cursor.visible = true;

            ConfigurationState.SaveCameras();

            if (GameRuntime.GetBool(Const.IS_CAMPAIGN)) Campaign.SaveState();

            // Garbage collection is enabled only while paused; ForceHide disables it again.
            GarbageCollector.GCMode = GarbageCollector.Mode.Enabled;

            // Selection waits 0.05 s of real time because scaled time is frozen at this point.
            StartCoroutine(SelectContinueButton());
    }

    IEnumerator SelectContinueButton() {
        yield return new WaitForSecondsRealtime(0.05f);
        Msg.Trigger("msg.on_input_activate_cat", "Menu");
        GameInput.UINavigationCrutch.SelectIfNotSelected(ContinueButton, false);
    }

    public void Hide() {
        if (TutorialPanel.IsVisible)
            if (!GameRuntime.GetBool(Const.TUTORIAL_ALLOW_PAUSE)) return;
            
        if (!isVisible) return;


        if (Time.unscaledTime < canHideAfter) {
            Debug.LogFormat("Calling hide on pause panel too soon!");
            return;
        }

        // The show cooldown starts even if the checks below then refuse to hide.
        canShowAfter = Time.unscaledTime + 0.1f;

        if (isRaceEnded || TutorialPanel.IsVisible) return;

        // When the settings submenu is open, back closes only the submenu; a second back hides the
        // panel.
        if (isAudioMenuVisible) {
            isAudioMenuVisible = false;
            cg.interactable = true;
            SettingsMenu.Hide();
            return;
        }

        ForceHide();     
    }

    void ForceHide() {
        StopCoroutine("SelectContinueButton");
        for (int i = 0; i < disableWhenHidden.Length; i++) {
            disableWhenHidden[i].SetActive(false);
        }

        var buttons = GetComponentsInChildren<Button>();
        for (int i = 0; i < buttons.Length; i++) {
            buttons[i].interactable = false;
        }

        wantTimeScale = ConfigurationState.TimeScale;
        cg.alpha = 0;
        isVisible = false;
        cg.blocksRaycasts = false;

        Msg.Trigger("msg.on_unpause");
        
        var uiButtons = GetComponentsInChildren<Button>();
        for (int i = 0; i < uiButtons.Length; i++) {
            uiButtons[i].interactable = false;
        }

        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;

        GarbageCollector.GCMode = GarbageCollector.Mode.Disabled;

        Msg.Trigger("msg.on_input_deactivate_cat", "Menu");
    }

    void Update() {
        var fn = ConfigurationState.TimeScale;
        // While the tutorial allows pausing, this component never restores the time scale itself.
        if (GameRuntime.GetBool(Const.TUTORIAL_ALLOW_PAUSE)) return;

        if (!TutorialPanel.IsVisible && Time.timeScale < wantTimeScale) {
            if (timesPaused > 5 && RaceMode.IsTimeAttack) {
                Time.timeScale = fn;
                return;
            }

            // From 0, the ramp takes about 3 s of real time to reach full speed: at a configured
            // scale of 1, each real second adds 0.33.
            Time.timeScale += Time.unscaledDeltaTime * 0.33f * fn;
            if (Time.timeScale > fn) Time.timeScale = fn;
            
        }
    }

    void OnEnable() {
        Msg.Subscribe<string>("msg.on_show_pause_panel", Show);
        Msg.Subscribe("msg.on_race_end", RaceEnded);
        Msg.Subscribe("msg.on_hide_pause_panel", Hide);
        Msg.Subscribe("msg.on_menu_back", Hide);
    }

    void OnDisable() {
        StopAllCoroutines();
        CancelInvoke();

        Msg.Unsubscribe<string>("msg.on_show_pause_panel", Show);
        Msg.Unsubscribe("msg.on_race_end", RaceEnded);
        Msg.Unsubscribe("msg.on_hide_pause_panel", Hide);
        Msg.Unsubscribe("msg.on_menu_back", Hide);
    }

    void OnDestroy() {
        // Without this, destroying the panel while paused or mid-ramp would leave the reduced time
        // scale in place.
        Time.timeScale = ConfigurationState.TimeScale;
    }

}
