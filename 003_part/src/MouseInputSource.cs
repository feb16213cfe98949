/*
 * Turns raw mouse input events into per-update-loop mouse state: axis deltas, wheel and five
 * buttons. The constructor builds one LoopMouseState per update loop in the configured setting and
 * subscribes to focus, editor-pause and update-end events. DispatchEvent feeds each incoming event
 * to every loop's state under a shared lock. SwitchUpdateLoop picks which loop's state
 * UpdateInputData reads, and OnUpdateEnded clears that loop's per-frame values. A RefreshThrottle
 * shared by all loop states periodically re-reads whether the system has swapped the primary and
 * secondary mouse buttons.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Rewired;
using Rewired.Config;
using Rewired.Interfaces;
using Rewired.Data.Mapping;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;
using UnityEngine;
using WindowRect = IntQuad;

internal class MouseInputSource : IDisposable, IUnifiedMouseSource {

    private UpdateLoopType currentUpdateLoop;
    /// <summary>
    /// Keyed by the update loop's integer value; the per-loop loops in DispatchEvent and
    /// ResetAllStates instead index it by position from 0 to stateCount - 1.
    /// </summary>
    private IndexedDictionary<int, LoopMouseState> loopStates;
    /// <summary>
    /// Starts as the first loop's state so UpdateInputData has a target before any SwitchUpdateLoop
    /// call.
    /// </summary>
    private LoopMouseState currentState;
    private readonly int stateCount;
    private HardwareControllerMap_Game controllerMap;
    private RefreshThrottle refreshThrottle;
    private bool inputAllowed;
    private bool disposed;
    /// <summary>
    /// Serializes event application, frame-end clearing, resets and reads of loop state.
    /// </summary>
    private readonly object lockObject = new object();
    
    public MouseInputSource(UpdateLoopSetting updateLoopSetting) {
        loopStates = new IndexedDictionary<int, LoopMouseState>();
        refreshThrottle = new RefreshThrottle(true, 2f);
        // The pooled list is returned when the using block ends, so only the states built from it
        // outlive it.
        using(TempListPool.TList<UpdateLoopType> tempList = TempListPool.GetTList<UpdateLoopType>(3)) {
            List<UpdateLoopType> updateLoops = tempList.list;
            EnumConverter.ToUpdateLoopTypes(updateLoopSetting, updateLoops);
            for(int i = 0; i < updateLoops.Count; i++) {
                var state = new LoopMouseState(refreshThrottle); loopStates.Add((int)updateLoops[i], state);
                if(currentState == null) { currentState = state; }
                stateCount++;
            }
        }
        inputAllowed = ReInput.IsInputAllowed(ControllerType.Mouse);
        ReInput.ApplicationFocusChangedEvent += OnApplicationFocusChanged;
        ThreadSafeUnityInput.mouse.Monitor(true);
        ReInput.EditorPauseChangedEvent += OnEditorPauseChanged;
        ReInput.UpdateEndedEvent += OnUpdateEnded;
    }

    /// <summary>
    /// The state is looked up only when the loop changes; the throttle check and input-allowed
    /// refresh run on every call.
    /// </summary>
    public void SwitchUpdateLoop(UpdateLoopType updateLoop) {
        if(updateLoop != currentUpdateLoop) {
            currentUpdateLoop = updateLoop;
            currentState = loopStates.GetValue((int)updateLoop);
        }
        refreshThrottle.RefreshIfDue();
        inputAllowed = ReInput.IsInputAllowed(ControllerType.Mouse);
    }

    public void DispatchEvent(HidInputEvent inputEvent) {
        // Checked before taking the lock, so events arriving while input is disallowed are dropped
        // and never reach any loop state.
        if(!inputAllowed) { return; }
        lock(lockObject) {
            // Every loop state receives every event, so each loop accumulates the same input and
            // clears it on its own frame end.
            for(int i = 0; i < stateCount; i++) {
                loopStates[i].ApplyEvent(inputEvent);
            }
        }
    }

    public void OnPauseChanged(bool value) {
        ResetAllStates();
    }

    private void OnApplicationFocusChanged(bool value) {
        inputAllowed = ReInput.IsInputAllowed(ControllerType.Mouse);
        // Only losing focus while input is disallowed clears state; regaining focus just refreshes
        // the flag.
        if(!value && !inputAllowed) { ResetAllStates(); }
    }

    private void OnEditorPauseChanged(bool value) {
        inputAllowed = ReInput.IsInputAllowed(ControllerType.Mouse);
        // In edit mode the allowed flag is still refreshed, but pausing never clears state.
        if(!ReInput.isRunningInEditMode) {
            if(value) { ResetAllStates(); }
        }
    }

    private void OnUpdateEnded(UpdateLoopType updateLoop) {
        lock(lockObject) {
            // Clears only the loop that just finished its update, leaving the other loops'
            // accumulated deltas for their own reads.
            loopStates.GetValue((int)updateLoop).EndFrame();
        }
    }

    private void ResetAllStates() {
        lock(lockObject) {
            for(int i = 0; i < stateCount; i++) {
                loopStates[i].ResetState();
            }
        }
    }

    public InputSource SourceType { get { return (InputSource)5; } }
    /// <summary>
    /// Built lazily on first access and cached for later calls.
    /// </summary>
    public HardwareControllerMap_Game ControllerMap { get { if(controllerMap == null) { controllerMap = CreateControllerMap(); } return controllerMap; } }
    public int ButtonCount { get { return 5; } }
    public int AxisCount { get { return 3; } }
    public Vector2 MousePosition { get { return ThreadSafeUnityInput.mouse.mousePosition; } }

    public void UpdateInputData(ControllerDataUpdater dataUpdater) {
        lock(lockObject) {
            currentState.WriteToUpdater(dataUpdater);
        }
    }

    private HardwareControllerMap_Game CreateControllerMap() {
        // The element count comes from the name list, and the id loops below read indexes 0 to 7,
        // so that list needs at least eight entries.
        ControllerElementIdentifier[] elements = new ControllerElementIdentifier[Consts.rawInputUnifiedMouseElementNames.Count];
        for(int i = 0; i < elements.Length; i++) {
            // Indexes 0 to 2 become axes and every later index a button, matching AxisCount and
            // ButtonCount.
            ControllerElementType elementType = i >= 3 ? ControllerElementType.Button : ControllerElementType.Axis;
            elements[i] = new ControllerElementIdentifier(
                Consts.rawInputUnifiedMouseElementIdentifierIds[i],
                Consts.rawInputUnifiedMouseElementNames[i],
                i < Consts.rawInputUnifiedMouseAxisPositiveNames.Count ? Consts.rawInputUnifiedMouseAxisPositiveNames[i] : string.Empty,
                i < Consts.rawInputUnifiedMouseAxisNegativeNames.Count ? Consts.rawInputUnifiedMouseAxisNegativeNames[i] : string.Empty,
                elementType,
                true
            );
        }
        var buttonIds = new int[5];
        var axisIds = new int[3];
        for(int i = 0; i < 3; i++) {
            axisIds[i] = elements[i].id;
        }
        for(int i = 0; i < 5; i++) {
            buttonIds[i] = elements[i + 3].id;
        }
        var calibrations = new AxisCalibrationData[3];
        var ranges = new AxisRange[3];
        var axisInfos = new HardwareAxisInfo[3];
        for(int i = 0; i < 3; i++) {
            calibrations[i] = AxisCalibrationData.Raw;
            ranges[i] = AxisRange.Full;
            axisInfos[i] = new HardwareAxisInfo(AxisCoordinateMode.Relative, false, SpecialAxisType.None);
        }
        var buttonInfos = new HardwareButtonInfo[5];
        for(int i = 0; i < 5; i++) { buttonInfos[i] = new HardwareButtonInfo(); }
        return new HardwareControllerMap_Game(
            "Mouse",
            default(HardwareControllerMapIdentifier),
            elements,
            buttonIds,
            axisIds,
            calibrations,
            ranges,
            axisInfos,
            buttonInfos,
            null
        );
    }

    public void Dispose() {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The finalizer path unsubscribes events but skips stopping the mouse monitor, following the
    /// usual dispose pattern of not touching other managed objects then.
    /// </summary>
    ~MouseInputSource() {
        ReleaseResources(false);
    }

    protected virtual void ReleaseResources(bool disposing) {
        // Makes repeated Dispose calls, or a finalizer after Dispose, do nothing.
        if(disposed) { return; }
        ReInput.ApplicationFocusChangedEvent -= OnApplicationFocusChanged;
        ReInput.EditorPauseChangedEvent -= OnEditorPauseChanged;
        ReInput.UpdateEndedEvent -= OnUpdateEnded;
        if(disposing) { ThreadSafeUnityInput.mouse.Monitor(false); }
        disposed = true;
    }

    private class LoopMouseState {
        
        public uint rawX;
        public uint rawY;
        public HidReportType phase;
        public float deltaX;
        public float deltaY;
        public float wheel;
        public float horizontalWheel;
        private bool[] buttonHeld;
        private bool[] buttonPressed;
        private MouseInputSource.RefreshThrottle refreshThrottle;
        private uint lastFrame;
        
        public LoopMouseState(MouseInputSource.RefreshThrottle windowsPrefs) {
            refreshThrottle = windowsPrefs;
            buttonHeld = new bool[5];
            buttonPressed = new bool[5];
        }
        
        /// <summary>
        /// Button flags update held and pressed states, position fields are copied raw, deltas are
        /// either replaced or accumulated depending on the report type, and wheel values are added
        /// up as whole steps.
        /// </summary>
        public void ApplyEvent(HidInputEvent inputEvent) {
            HidDeviceInfo flags = inputEvent.Device;
            if(flags != 0) {
                // When the foreground window is the active window and the cursor is over its frame
                // or title bar, left and right down bits are stripped so those clicks never
                // register as presses; the up bits are kept so releases still go through.
                if((flags & HidDeviceInfo.LeftButtonDown) != 0 || (flags & HidDeviceInfo.RightButtonDown) != 0) {
                    IntPtr activeWindow = NativeWindowMethods.GetActiveWindowHandle();
                    if(NativeWindowMethods.GetForegroundWindow() == activeWindow && IsCursorOverNonClientArea(activeWindow)) {
                        flags &= ~HidDeviceInfo.LeftButtonDown;
                        flags &= ~HidDeviceInfo.RightButtonDown;
                    }
                }
                int buttonFlags = (int)flags;
                // With swapped system buttons, the first flag pair drives button 1 and the second
                // drives button 0.
                if(refreshThrottle.Enabled && refreshThrottle.ButtonsSwapped) {
                    UpdateButton(1, buttonFlags, 1, 2);
                    UpdateButton(0, buttonFlags, 4, 8);
                } else {
                    UpdateButton(0, buttonFlags, 1, 2);
                    UpdateButton(1, buttonFlags, 4, 8);
                }
                UpdateButton(2, buttonFlags, 16, 32);
                UpdateButton(3, buttonFlags, 64, 128);
                UpdateButton(4, buttonFlags, 256, 512);
            }
            rawX = inputEvent.Usage;
            rawY = inputEvent.RawData;
            phase = inputEvent.ReportType;
            // A nonzero report type overwrites the deltas; type zero accumulates them at half
            // scale with Y inverted, e.g. Value 4 and Flags 6 add 2 to deltaX and -3 to deltaY.
            if(phase != 0) {
                deltaX = inputEvent.Value;
                deltaY = inputEvent.Flags;
            } else {
                deltaX += inputEvent.Value * 0.5f;
                deltaY += inputEvent.Flags * 0.5f * -1.0f;
            }
            if(inputEvent.UsagePage != 0) {
                // Amounts of 120 or more become whole steps by integer division (240 gives 2);
                // smaller nonzero amounts count as one step in their direction (-50 gives -1).
                int wheelDelta = MathTools.Abs(inputEvent.UsagePage) < 120 ? MathTools.Sign(inputEvent.UsagePage) : inputEvent.UsagePage / 120;
                if((flags & HidDeviceInfo.Wheel) != 0) {
                    wheel += wheelDelta;
                } else if((flags & (HidDeviceInfo)2048) != 0) {
                    horizontalWheel += wheelDelta;
                }
            }
        }
        
        public void WriteToUpdater(ControllerDataUpdater dataUpdater) {
            float[] axisValues = dataUpdater.axisValues;
            axisValues[0] = deltaX;
            axisValues[1] = deltaY;
            axisValues[2] = wheel;
            bool[] buttonValues = dataUpdater.buttonValues;
            // A button counts as down if it is held or was pressed at any point this frame, so a
            // press and release within one frame still reports one down frame.
            for(int i = 0; i < 5; i++) { buttonValues[i] = (buttonHeld[i] || buttonPressed[i]); }
            // Clears after writing, so a second read in the same frame still sees the values and
            // the next frame starts from zero.
            ClearIfNewFrame();
        }
        
        public void EndFrame() {
            ClearIfNewFrame();
        }
        
        private void ClearIfNewFrame() {
            // Keyed on the absolute frame counter, so EndFrame and WriteToUpdater calls in the
            // same frame clear at most once.
            if(lastFrame != ReInput.absFrame) {
                deltaX = 0.0f;
                deltaY = 0.0f;
                wheel = 0.0f;
                horizontalWheel = 0.0f;
                Array.Clear(buttonPressed, 0, 5);
                lastFrame = ReInput.absFrame;
            }
        }
        
        /// <summary>
        /// Unlike the per-frame clear, this also drops held buttons, so a button held through a
        /// pause or focus loss must be pressed again.
        /// </summary>
        public void ResetState() {
            deltaX = 0.0f;
            deltaY = 0.0f;
            rawY = 0;
            phase = HidReportType.Absolute;
            wheel = 0.0f;
            horizontalWheel = 0.0f;
            Array.Clear(buttonHeld, 0, 5);
            Array.Clear(buttonPressed, 0, 5);
        }
        
        private enum ButtonState { None, Pressed, Released }
        
        /// <summary>
        /// Down and up bits both set in one event cancel out; for example val 3 with flags 1 and 2
        /// gives None, val 1 gives Pressed, val 2 gives Released.
        /// </summary>
        private ButtonState GetButtonState(int val, int flag, int flagUp) {
            if((val & flag) == flag) { return (val & flagUp) == flagUp ? ButtonState.None : ButtonState.Pressed; }
            return (val & flagUp) == flagUp ? ButtonState.Released : ButtonState.None;
        }
        
        private void UpdateButton(int buttonIndex, int flags, int flagDown, int flagUp) {
            ButtonState buttonFlagState = GetButtonState(flags, flagDown, flagUp);
            // Held changes only on a transition, so repeated Pressed or Released reports leave it
            // as is.
            if(!buttonHeld[buttonIndex]) {
                if(buttonFlagState == ButtonState.Pressed) { buttonHeld[buttonIndex] = true; }
            } else {
                if(buttonFlagState == ButtonState.Released) { buttonHeld[buttonIndex] = false; }
            }
            if(buttonFlagState == ButtonState.Pressed) { buttonPressed[buttonIndex] = true; }
        }
        
        /// <summary>
        /// Returns true only when the cursor lies within the window rectangle but outside the
        /// client area, that is over the frame or title bar; if any native query fails or no input
        /// desktop can be opened, it returns false.
        /// </summary>
        private static bool IsCursorOverNonClientArea(IntPtr win) {
            IntPtr inputDesktop = NativeWindowMethods.OpenInputDesktop(0, false, 0);
            if(inputDesktop == IntPtr.Zero) { return false; }
            CloseDesktop(inputDesktop);
            ClientPoint clientOrigin;
            if(!NativeWindowMethods.ClientToScreen(win, out clientOrigin)) return false;
            ClientPoint cursor;
            if(!NativeWindowMethods.GetCursorPos(out cursor)) { return false; }
            WindowRect clientRect;
            if(!NativeWindowMethods.GetClientRect(win, out clientRect)) return false;
            // Puts the cursor into client coordinates by subtracting the client origin on screen,
            // so it can be compared with the client size.
            int posDx = cursor.X - clientOrigin.X, posDy = cursor.Y - clientOrigin.Y;
            if(posDx >= 0 && posDy >= 0 && posDx <= clientRect.Right && posDy <= clientRect.Bottom) { return false; }
            WindowRect windowRect;
            if(!NativeWindowMethods.GetWindowRect(win, out windowRect)) return false;
            if(cursor.X < windowRect.Left || cursor.X > windowRect.Right) { return false; }
            if(cursor.Y < windowRect.Top) { return false; }
            return cursor.Y <= windowRect.Bottom;
        }

        [DllImport("user32.dll")]
        private static extern bool CloseDesktop(IntPtr hDesktop);
        
    }
    
    private class RefreshThrottle {
        
        private bool enabled;
        private bool buttonsSwapped;
        private readonly float refreshInterval;
        private float nextRefreshTime;

        public bool Enabled { get { return enabled; } }

        public bool ButtonsSwapped { get { return buttonsSwapped; } }
        
        /// <summary>
        /// Refresh(false) reads the swap setting once and leaves nextRefreshTime at 0, so the first
        /// RefreshIfDue call refreshes again as soon as realTime is at least 0.
        /// </summary>
        public RefreshThrottle(bool enabled, float refreshInterval) {
            this.enabled = enabled;
            this.refreshInterval = refreshInterval;
            Refresh(false);
        }
        
        public void RefreshIfDue() {
            if(!enabled) { return; }
            if(ReInput.realTime >= nextRefreshTime) { Refresh(true); }
        }
        
        private void Refresh(bool probeForNewInfo) {
            // A nonzero SM_SWAPBUTTON system metric means the primary and secondary mouse buttons
            // are swapped.
            buttonsSwapped = NativeWindowMethods.GetSystemMetrics(NativeConstants.SM_SWAPBUTTON) > 0;
            // The next refresh is scheduled only when called from RefreshIfDue, so the swap
            // setting is read again at most once per interval.
            if(probeForNewInfo) { nextRefreshTime = ReInput.realTime + refreshInterval; }
        }
        
    }
    
}
