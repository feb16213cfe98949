using System;
using Rewired;
using Rewired.Utils.Classes.Utility;

/// <summary>
/// Owns the single background thread that polls joysticks at the configured refresh rate;
/// Initialize and Deinitialize bracket its lifetime.
/// </summary>
internal static class InputThreadManager {

    private static int _joystickRefreshRate;
    private static ThreadHelper _instance;
    public static ThreadHelper InputThread { get { return _instance; } }
    public static ThreadHelper ActiveInputThread { get { return _instance; } }

    public static void Initialize() {
        // The rate is cached here so OnUpdateStarted can detect later changes and push only real
        // differences to the thread.
        _joystickRefreshRate = ReInput.configVars.GetPlatformVar_joystickRefreshRate();

        // Calling Initialize twice throws rather than leaking a second running thread, but the
        // rate above has already been overwritten by then.
        if(_instance != null) throw new Exception("Input Thread Manager is already initialized.");
        _instance = ThreadHelper.CreateFixedTimeStep(_joystickRefreshRate, false, 0);
        _instance.Start(true);
        ReInput.UpdateStartedEvent += OnUpdateStarted;
    }

    private static void OnUpdateStarted(UpdateLoopType updateLoop) {
        // Only the Update loop checks, so the rate is read at most once per frame, not once per
        // loop type.
        if(updateLoop != UpdateLoopType.Update) return;
        int joystickRefreshRate = ReInput.configVars.GetPlatformVar_joystickRefreshRate();
        if(_joystickRefreshRate != joystickRefreshRate) {
            _joystickRefreshRate = joystickRefreshRate;
            _instance.fixedTimeStepFPS = joystickRefreshRate;
        }
    }

    public static void Deinitialize() {
        // Unsubscribe first so no update callback touches the thread while it is being torn down.
        ReInput.UpdateStartedEvent -= OnUpdateStarted;
        if(_instance != null) {
            // Queued actions drain before Dispose so work already posted to the thread still runs.
            _instance.WaitForActionQueueToFinish();
            _instance.Dispose();
            _instance = null;
        }
    }
}
