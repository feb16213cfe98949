/*
 * A free camera for one player that freezes the game and lets them pan, rotate, zoom and change
 * time speed. OnPhotoMode runs on "msg.on_camera_photo_mode". It saves the camera pose and
 * viewport, switches input to the Photo category, disables CameraFollow and binds Rewired
 * handlers. OnExitPhotoMode undoes those steps and also runs on race end. The handlers only change
 * the transform, the orthographic size, or the shared fields timeScale and motionSpeedAdjustment.
 * Update copies timeScale into Time.timeScale each frame while the mode is on. Each bound handler
 * does nothing while TutorialPanel is visible.
 */
using Rewired;
using Steamworks;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

public sealed class CameraPhotoMode : MonoBehaviour
{
    /// <summary>
    /// Multiplier on move, rotate, zoom and time-scale rates; OnMotionSpeed keeps it between 0.5
    /// and 5.
    /// </summary>
    private float motionSpeedAdjustment = 1f;
    private Camera cam;
    private CameraFollow cFollow;
    private Player input;
    private bool isPhotoMode;
    /// <summary>
    /// Set only when delegates were actually added, so UnbindInput removes them at most once even
    /// when OnDisable follows an exit.
    /// </summary>
    private bool inputBound;
    /// <summary>
    /// Photo-mode time speed that Update pushes into Time.timeScale; it is zero on entry.
    /// </summary>
    private float timeScale;
    private const float MotionSpeed = 1f;
    private const float RotationSpeed = 30f;
    private const float ZoomSpeed = 0.5f;
    private const float TimeSpeed = 0.5f;
    private Transform AudioListener; //Camera AudioListener in this GameObject
    /// <summary>
    /// These three are captured on entry and written back by OnExitPhotoMode.
    /// </summary>
    private Rect originalCamRect;
    private Vector3 enterPosition;
    private Quaternion enterRotation;
    /// <summary>
    /// Limits the Steam restart attempt in OnScreenshot to once per component instance.
    /// </summary>
    private bool isApiRestartAttempted;

    private float deltaTime
    {
        get
        {
            // Uses unscaled time because Time.timeScale is zero in photo mode, then applies the
            // configured game speed. For example, a 0.02 s frame with TimeScale 1 gives 0.02.
            return Time.unscaledDeltaTime * ConfigurationState.TimeScale;
        }
    }

    // Use this for initialization
    private void Start()
    {
        cFollow = GetComponent<CameraFollow>();
        cam = GetComponent<Camera>();
        AudioListener audioListener = GetComponentInChildren<AudioListener>();
        if (audioListener != null)
        {
            AudioListener = audioListener.transform;
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // While a tutorial is shown, the photo time scale is forced to zero whether or not photo
        // mode is on, and Time.timeScale is left untouched.
        if (TutorialPanel.IsVisible)
        {
            timeScale = 0f;
            return;
        }

        if (!isPhotoMode)
        {
            return;
        }

        // Rewritten every frame so changes made by OnTimeScale and OnToggleTime take effect.
        Time.timeScale = timeScale;
    }

    private void OnPhotoMode()
    {
        if (TutorialPanel.IsVisible)
        {
            return;
        }

        // The viewport is stored before the player check, so OnToggleUI and OnExitPhotoMode
        // restore the rect from the latest entry attempt.
        originalCamRect = cam.rect;

        // Only a camera whose ForPlayer is 1 or lower enters photo mode.
        if (cFollow.ForPlayer > 1)
        {
            return;
        }

        enterPosition = transform.position;
        enterRotation = transform.rotation;
        GameRuntime.SetParam(Const.Photo, true);
        Msg.Trigger("msg.on_input_activate_cat", "Photo");
        Msg.Trigger("msg.on_input_deactivate_cat", "Race");
        Msg.Trigger("msg.on_input_deactivate_cat", "Pedestrian");
        Msg.Trigger("msg.on_input_deactivate_cat", "Menu"); //this prevents waypoint/ability activation
        isPhotoMode = true;
        cFollow.enabled = false;
        // Both the field and the engine value start at zero, so the scene is frozen until the
        // player raises the time scale.
        Time.timeScale = timeScale = 0f;

        // If the target has no player input, BindInput returns without setting inputBound and no
        // controls respond.
        input = cFollow.Target.GetPlayerInput;

        if (TutorialAvailablePanel.IsVisible)
        {
            TutorialAvailablePanel.Skip();
        }

        Msg.Trigger("msg.on_hide_pause_panel");
        BindInput();
        Notify("Entering photo mode");
    }

    private void BindInput()
    {
        if (input == null)
        {
            return;
        }

        inputBound = true;

        Debug.LogFormat("Binding Input: {0}", input);
        // Axis handlers fire every frame the axis is non-zero and once more when it returns to
        // rest; the button handlers below fire on release.
        input.AddInputEventDelegate(OnMoveHorizontal, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive, 28);
        input.AddInputEventDelegate(OnMoveVertical, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive, 29);
        input.AddInputEventDelegate(OnRotate, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive, 31);
        input.AddInputEventDelegate(OnZoom, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive, 30);
        input.AddInputEventDelegate(OnTimeScale, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive, 34);
        input.AddInputEventDelegate(OnMotionSpeed, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive, 37);
        input.AddInputEventDelegate(OnExit, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, 36);
        input.AddInputEventDelegate(OnScreenshot, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, 32);
        input.AddInputEventDelegate(OnToggleUI, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, 35);
        input.AddInputEventDelegate(OnToggleTime, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, 33);
    }

    private void OnMotionSpeed(InputActionEventData data)
    {
        if (TutorialPanel.IsVisible)
        {
            return;
        }

        // The change is proportional to the current value, so the speed grows or shrinks
        // geometrically. For example, 1.0 with axis 1 and deltaTime 0.02 becomes 1.02.
        motionSpeedAdjustment = Mathf.Clamp(motionSpeedAdjustment + motionSpeedAdjustment * data.GetAxis() * deltaTime, 0.5f, 5f);
        Notify(string.Format(CultureInfo.InvariantCulture, "Motion speed adjustment: {0:0.00}x", motionSpeedAdjustment));
    }

    private void OnTimeScale(InputActionEventData data)
    {
        if (TutorialPanel.IsVisible)
        {
            return;
        }

        // For example, timeScale 0 with axis 1, adjustment 1 and deltaTime 0.1 becomes 0.05;
        // Clamp01 keeps the result between 0 and 1.
        timeScale = Mathf.Clamp01(timeScale + data.GetAxis() * TimeSpeed * motionSpeedAdjustment * deltaTime);
        Notify(string.Format(CultureInfo.InvariantCulture, "Time scale: {0:0.00}x", timeScale));
    }

    private void Notify(string message)
    {
        Msg.Trigger("msg.on_steam_custom_msg", message);
    }

    private void OnToggleTime(InputActionEventData data)
    {
        if (TutorialPanel.IsVisible)
        {
            return;
        }

        // Below half the configured speed jumps to full speed, otherwise to a stop. With TimeScale
        // 1, 0.3 becomes 1 and 0.7 becomes 0.
        if (timeScale < ConfigurationState.TimeScale * 0.5f)
        {
            timeScale = ConfigurationState.TimeScale;
        }
        else
        {
            timeScale = 0f;
        }

        Notify(string.Format(CultureInfo.InvariantCulture, "Time scale: {0:0.00}x", timeScale));
    }

    private void OnToggleUI(InputActionEventData data)
    {
        if (TutorialPanel.IsVisible)
        {
            return;
        }

        // IsHidden is read before the toggle message is sent. Hiding the UI widens this camera to
        // the full screen and disables the cameras of other players; showing it restores the saved
        // rect and re-enables them.
        if (!HideWholeUI.IsHidden)
        {
            cam.rect = new Rect(0, 0, 1, 1);

            foreach (CameraFollow item in RaceCameras.Instance.Cameras)
            {
                if (item.ForPlayer > 1)
                {
                    item.Cam.enabled = false;
                }
            }
        }
        else
        {
            cam.rect = originalCamRect;

            foreach (CameraFollow item in RaceCameras.Instance.Cameras)
            {
                if (item.ForPlayer > 1)
                {
                    item.Cam.enabled = true;
                }
            }
        }

        Msg.Trigger("msg.on_toggle_whole_ui");
    }

    private void OnScreenshot(InputActionEventData data)
    {
        if (TutorialPanel.IsVisible)
        {
            return;
        }

        Debug.LogWarning("Triggering Steam screenshot");

        // When Steam is up but the overlay is off, one RestartAppIfNecessary call is made before
        // the overlay check below.
        if (SteamManager.Initialized && !SteamUtils.IsOverlayEnabled() && !isApiRestartAttempted)
        {
            isApiRestartAttempted = true;
            Debug.LogWarningFormat("Trying to recover from not-loaded overlay");
            SteamAPI.RestartAppIfNecessary(SteamStats.AppId);
        }

        // Without the overlay, a hidden UI is brought back and a notice is posted instead of a
        // screenshot.
        if (SteamManager.Initialized && SteamUtils.IsOverlayEnabled())
        {
            SteamScreenshots.TriggerScreenshot();
        }
        else
        {
            if (HideWholeUI.IsHidden)
            {
                Msg.Trigger("msg.on_toggle_whole_ui");
            }

            Notify("Run the game through Steam Client to take a photo. You can use desktop screenshot software if you don't use Steam.");
        }
    }

    private void OnExit(InputActionEventData data)
    {
        OnExitPhotoMode();
    }

    private void OnZoom(InputActionEventData data)
    {
        if (TutorialPanel.IsVisible)
        {
            return;
        }

        float axis = data.GetAxis();
        // The step scales with the current size, so zoom is relative. For example, size 10 with
        // axis 1, deltaTime 0.1, ZoomSpeed 0.5 and adjustment 1 gives 0.5, so the size becomes
        // 9.5, within the 1 to 500 range.
        float newValue = axis * deltaTime * ZoomSpeed * motionSpeedAdjustment * cam.orthographicSize;
        cam.orthographicSize = Mathf.Clamp(cam.orthographicSize - newValue, 1f, 500f);
        //AudioListener only needed here because many effects spam close to the listener which is super annoying, but only visually
        if (AudioListener != null)
        {
            // The listener moves back as the view widens; size 40 puts it at z -5.
            AudioListener.position = new Vector3(transform.position.x, transform.position.y, -cam.orthographicSize / 8f);
        }
    }

    private void OnRotate(InputActionEventData data)
    {
        if (TutorialPanel.IsVisible)
        {
            return;
        }

        // Only the z angle changes, at 30 degrees per second times the motion multiplier.
        transform.localRotation = Quaternion.Euler(0f, 0f, transform.localEulerAngles.z - data.GetAxis() * deltaTime * RotationSpeed * motionSpeedAdjustment);
    }

    private void OnMoveHorizontal(InputActionEventData data)
    {
        if (TutorialPanel.IsVisible)
        {
            return;
        }

        // Movement follows the camera's own right axis and scales with orthographicSize, so the
        // pan covers the same share of the screen at any zoom.
        transform.Translate(transform.right * data.GetAxis() * deltaTime * MotionSpeed * motionSpeedAdjustment * cam.orthographicSize, Space.World);
    }

    private void OnMoveVertical(InputActionEventData data)
    {
        if (TutorialPanel.IsVisible)
        {
            return;
        }

        transform.Translate(transform.up * data.GetAxis() * deltaTime * MotionSpeed * motionSpeedAdjustment * cam.orthographicSize, Space.World);
    }

    private float DeadZone(float value)
    {
        if (Mathf.Abs(value) < 0.5f)
        {
            return 0;
        }
        return value;
    }
    private float DeadZone(float value, out bool changed)
    {
        if (Mathf.Abs(value) < 0.2f)
        {
            changed = false;
            return 0;
        }
        changed = true;
        return value;
    }

    private void UnbindInput()
    {
        if (!inputBound)
        {
            return;
        }

        // The flag is cleared before the null check, so a bound-then-lost input is not retried.
        inputBound = false;

        if (input == null)
        {
            return;
        }

        input.RemoveInputEventDelegate(OnMoveHorizontal);
        input.RemoveInputEventDelegate(OnMoveVertical);
        input.RemoveInputEventDelegate(OnRotate);
        input.RemoveInputEventDelegate(OnZoom);
        input.RemoveInputEventDelegate(OnTimeScale);
        input.RemoveInputEventDelegate(OnMotionSpeed);
        input.RemoveInputEventDelegate(OnExit);
        input.RemoveInputEventDelegate(OnScreenshot);
        input.RemoveInputEventDelegate(OnToggleUI);
        input.RemoveInputEventDelegate(OnToggleTime);
    }

    private void OnExitPhotoMode()
    {
        if (TutorialPanel.IsVisible)
        {
            return;
        }

        if (!isPhotoMode)
        {
            return;
        }

        if (cFollow.ForPlayer > 1)
        {
            return;
        }

        // Every race camera is re-enabled, including those OnToggleUI turned off.
        foreach (CameraFollow item in RaceCameras.Instance.Cameras)
        {
            item.Cam.enabled = true;
        }

        cam.rect = originalCamRect;

        transform.position = enterPosition;
        transform.rotation = enterRotation;
        isPhotoMode = false;
        GameRuntime.SetParam(Const.Photo, false);

        // Restores the UI if the player left it hidden.
        if (HideWholeUI.IsHidden)
        {
            Msg.Trigger("msg.on_toggle_whole_ui");
        }

        UnbindInput();
        Msg.Trigger("msg.on_input_deactivate_cat", "Photo");

        // Input returns to Race for a car target and to Pedestrian otherwise.
        if (cFollow.Target.IsForACar)
        {
            Msg.Trigger("msg.on_input_activate_cat", "Race");
        }
        else
        {
            Msg.Trigger("msg.on_input_activate_cat", "Pedestrian");
        }

        cFollow.enabled = true;
        cFollow.RestoreRaceCamera();
        // The game stays frozen after exit; with isPhotoMode false, Update no longer writes
        // Time.timeScale.
        Time.timeScale = 0f;
        Notify("Exiting photo mode");
    }

    private void OnEnable()
    {
        // OnPhotoMode and OnExitPhotoMode are reachable only through these subscriptions while the
        // component is enabled.
        Msg.Subscribe("msg.on_camera_photo_mode", OnPhotoMode);
        Msg.Subscribe("msg.on_race_end", OnExitPhotoMode);
    }

    private void OnDisable()
    {
        // Removes the Rewired delegates before unsubscribing, so no handler outlives the
        // component.
        UnbindInput();
        Msg.Unsubscribe("msg.on_camera_photo_mode", OnPhotoMode);
        Msg.Unsubscribe("msg.on_race_end", OnExitPhotoMode);
    }
}
