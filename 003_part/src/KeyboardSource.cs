/*
 * Turns per-key keyboard events into Rewired button values, keeping a separate set of key states
 * for each update loop the setting enables. ApplyKeyEvent maps each event to one or two
 * UnityEngine key codes through FillKeyCodes and applies it to every buffer. UpdateInputData
 * copies the buffer of the loop last chosen by SetUpdateLoop into the data updater. Focus,
 * editor-pause and update-ended events from ReInput clear or refresh the buffers. All buffer
 * access goes through one lock, and Dispose must be called to remove the event subscriptions added
 * by the constructor.
 */
using System;
using Rewired;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;
using Rewired.Interfaces;
using Rewired.Data.Mapping;
using UnityEngine;

/// <summary>
/// Position i in Consts._keyboardKeyValues is button i here: it indexes keyDown and
/// pressedThisFrame, the data updater's buttonValues and the element id in the controller map, so
/// these must stay in one order.
/// </summary>
internal class KeyboardSource : System.IDisposable, Rewired.Interfaces.IUnifiedKeyboardSource {
    private Rewired.UpdateLoopType currentUpdateLoop;
    /// <summary>
    /// Buffers keyed by the integer value of an UpdateLoopType; loops over bufferCount read them by
    /// insertion position, not by key.
    /// </summary>
    private Rewired.Utils.Classes.Data.IndexedDictionary<int, KeyboardSource.KeyStateBuffer> buffers = 
        new IndexedDictionary<int, KeyboardSource.KeyStateBuffer>();
    /// <summary>
    /// Buffer that UpdateInputData reads; it starts as the first buffer created and changes only in
    /// SetUpdateLoop.
    /// </summary>
    private KeyboardSource.KeyStateBuffer currentBuffer;
    /// <summary>
    /// Set once in the constructor to the number of buffers added, and used as the bound when
    /// walking buffers by position.
    /// </summary>
    private readonly int bufferCount;
    private Rewired.HardwareControllerMap_Game controllerMap;
    private readonly object lockObject = new object();
    /// <summary>
    /// Cached result of ReInput.IsInputAllowed, refreshed on loop change, focus change and editor
    /// pause; while false, ApplyKeyEvent drops every event.
    /// </summary>
    private bool inputAllowed;
    private bool disposed;

    /// <summary>
    /// Maps a UnityEngine key code value to its button index, or -1 for values not in the key list.
    /// </summary>
    private static readonly int[] keyIndexByKeyCode;
    private static readonly int maxKeyValue;
    /// <summary>
    /// Key codes chosen by the character the active layout gives the virtual key; FillKeyCodes
    /// checks this before its virtual-key switch.
    /// </summary>
    private static System.Collections.Generic.Dictionary<uint, UnityEngine.KeyCode> keyCodesByCharacter;

    /// <summary>
    /// Builds the lookup tables once; the array is sized by the largest key value so a key code can
    /// index it directly.
    /// </summary>
    static KeyboardSource() {
        keyCodesByCharacter = new System.Collections.Generic.Dictionary<uint, UnityEngine.KeyCode>();
        keyCodesByCharacter.Add(59u, UnityEngine.KeyCode.Semicolon);
        keyCodesByCharacter.Add(47u, UnityEngine.KeyCode.Slash);
        keyCodesByCharacter.Add(96u, UnityEngine.KeyCode.BackQuote);
        keyCodesByCharacter.Add(91u, UnityEngine.KeyCode.LeftBracket);
        keyCodesByCharacter.Add(92u, UnityEngine.KeyCode.Backslash);
        keyCodesByCharacter.Add(93u, UnityEngine.KeyCode.RightBracket);
        keyCodesByCharacter.Add(39u, UnityEngine.KeyCode.Quote);

        // First pass finds the largest key value; second pass records each value's position. With
        // values {8, 9, 13} the array has length 14, with 8→0, 9→1, 13→2 and every other slot -1.
        int[] values = Rewired.Consts._keyboardKeyValues;
        int count = values.Length;
        for(int h = 0; h < count; h++) {
            if(values[h] > maxKeyValue) {
                maxKeyValue = values[h];
            }
        }
        keyIndexByKeyCode = new int[maxKeyValue + 1];
        // The -1 fill marks key codes that have no button.
        Rewired.Utils.ArrayTools.Fill<int>(keyIndexByKeyCode, -1);
        for(int i = 0; i < count; i++) {
            keyIndexByKeyCode[values[i]] = i;
        }
    }

    /// <summary>
    /// Creates one key-state buffer per update loop the setting enables, then caches the
    /// input-allowed state and subscribes to ReInput events.
    /// </summary>
    public KeyboardSource(Rewired.Config.UpdateLoopSetting updateLoopSetting) {
        // The pooled temporary list holds the loop types only while the buffers are built; the
        // finally block returns it to the pool even if building throws.
        Rewired.Utils.TempListPool.TList<Rewired.UpdateLoopType> tempList = Rewired.Utils.TempListPool.GetTList<Rewired.UpdateLoopType>(3);
        try {
            var loopTypes = tempList.list;
            EnumConverter.ToUpdateLoopTypes(updateLoopSetting, loopTypes);
            for(int i = 0; i < loopTypes.Count; i++) {
                var mls = new KeyboardSource.KeyStateBuffer();
                buffers.Add((int)loopTypes[i], mls);
                // The first loop type added becomes the current buffer until SetUpdateLoop picks
                // another.
                if(currentBuffer == null) {
                    currentBuffer = mls;
                }
                bufferCount++;
            }
        } finally {
            tempList.Dispose();
        }

        inputAllowed = ReInput.IsInputAllowed(ControllerType.Keyboard);
        // These subscriptions stay until ReleaseResources removes them.
        ReInput.ApplicationFocusChangedEvent += OnApplicationFocusChanged;
        ReInput.EditorPauseChangedEvent += OnEditorPauseChanged;
        ReInput.UpdateEndedEvent += OnUpdateEnded;
    }

    /// <summary>
    /// Points UpdateInputData at the buffer of the given loop; the buffer is looked up only when
    /// the loop changes, while the input-allowed state is refreshed on every call.
    /// </summary>
    public void SetUpdateLoop(Rewired.UpdateLoopType f) {
        if(f != currentUpdateLoop) {
            currentUpdateLoop = f;
            currentBuffer = buffers.GetValue((int)f);
        }
        inputAllowed = ReInput.IsInputAllowed(ControllerType.Keyboard);
    }

    /// <summary>
    /// Applies one key event to every buffer, so each update loop keeps its own presses and clears
    /// them on its own schedule.
    /// </summary>
    public void ApplyKeyEvent(KeyboardInputEvent f) {
        // The check runs outside the lock, so an event can be dropped on a stale value until the
        // next refresh.
        if(!inputAllowed) return;
        // The lock keeps event application from interleaving with ResetAll, Refresh and
        // WriteButtonValues, and covers the static code buffer each KeyStateBuffer shares.
        lock(lockObject) {
            for(int i = 0; i < bufferCount; i++) {
                buffers[i].ProcessKeyEvent(f);
            }
        }
    }

    /// <summary>
    /// Any pause change, on or off, clears every held and latched key.
    /// </summary>
    public void OnPauseChanged(bool f) {
        ResetAll();
    }

    /// <summary>
    /// Key releases that come while input is not allowed are dropped by ApplyKeyEvent, so on losing
    /// focus the buffers are cleared; otherwise keys held at that moment would stay down.
    /// </summary>
    private void OnApplicationFocusChanged(bool f) {
        inputAllowed = ReInput.IsInputAllowed(ControllerType.Keyboard);
        if(!f && !inputAllowed) {
            ResetAll();
        }
    }

    /// <summary>
    /// Clears keys only when the editor is pausing outside edit mode; unpausing keeps the current
    /// state.
    /// </summary>
    private void OnEditorPauseChanged(bool f) {
        inputAllowed = ReInput.IsInputAllowed(ControllerType.Keyboard);
        if(!ReInput.isRunningInEditMode && f) {
            ResetAll();
        }
    }

    /// <summary>
    /// At the end of a loop's update, clears that loop's latched presses if its buffer has not
    /// already done so this frame.
    /// </summary>
    private void OnUpdateEnded(Rewired.UpdateLoopType f) {
        lock(lockObject) {
            buffers.GetValue((int)f).Refresh();
        }
    }

    /// <summary>
    /// Clears held and latched state in every buffer.
    /// </summary>
    private void ResetAll() {
        lock(lockObject) {
            for(int i = 0; i < bufferCount; i++) {
                buffers[i].ResetState();
            }
        }
    }

    public Rewired.InputSource InputSource {
        get { return (Rewired.InputSource)5; }
    }

    /// <summary>
    /// The map is built on first access and cached.
    /// </summary>
    public Rewired.HardwareControllerMap_Game ControllerMap {
        get {
            if(controllerMap == null) {
                controllerMap = CreateControllerMap();
            }
            return controllerMap;
        }
    }

    /// <summary>
    /// Copies the current loop's key states into the updater and may clear that buffer's latched
    /// presses.
    /// </summary>
    public void UpdateInputData(Rewired.ControllerDataUpdater dataUpdater) {
        lock(lockObject) {
            currentBuffer.WriteButtonValues(dataUpdater);
        }
    }

    /// <summary>
    /// Builds a keyboard map of 132 buttons and no axes; element ids run 0 to 131, and each element
    /// takes its name from Consts.keyboardKeyNames at the same index.
    /// </summary>
    private static Rewired.HardwareControllerMap_Game CreateControllerMap() {
        var elements = new Rewired.ControllerElementIdentifier[132];
        for(int i = 0; i < elements.Length; i++) {
            elements[i] = new Rewired.ControllerElementIdentifier(i, Rewired.Consts.keyboardKeyNames[i], Rewired.Consts.keyboardKeyNames[i], string.Empty, ControllerElementType.Button, true);
        }
        // Identity table: entry i holds element id i.
        var elementIndexTable = new int[132];
        for(int i = 0; i < 132; i++) {
            elementIndexTable[i] = elements[i].id;
        }
        // One default button info per button, to match the element array's length.
        var buttonInfos = new Rewired.Data.Mapping.HardwareButtonInfo[132];
        for(int i = 0; i < 132; i++) {
            buttonInfos[i] = new Rewired.Data.Mapping.HardwareButtonInfo();
        }
        return new Rewired.HardwareControllerMap_Game(
            "Keyboard",
            new Rewired.HardwareControllerMapIdentifier(),
            elements,
            elementIndexTable,
            new int[0],
            new Rewired.AxisCalibrationData[0],
            new Rewired.AxisRange[0],
            new Rewired.Data.Mapping.HardwareAxisInfo[0],
            buttonInfos,
            null
        );
    }

    /// <summary>
    /// Key state for one update loop: keyDown holds whether each button is down now, and
    /// pressedThisFrame latches buttons that went down since the last clear.
    /// </summary>
    private class KeyStateBuffer {
        /// <summary>
        /// Shared by all buffers as scratch for FillKeyCodes; two slots cover RMenu, which writes
        /// two key codes.
        /// </summary>
        private static readonly UnityEngine.KeyCode[] keyCodeBuffer = new UnityEngine.KeyCode[2];
        private bool[] keyDown;
        private bool[] pressedThisFrame;
        /// <summary>
        /// Value of ReInput.absFrame at the last clear of pressedThisFrame, so it is cleared at
        /// most once per frame.
        /// </summary>
        private uint lastClearFrame;
        public KeyStateBuffer() {
            keyDown = new bool[132];
            pressedThisFrame = new bool[132];
        }
        /// <summary>
        /// Maps the event to key codes and sets each matching button down for Pressed or Held and
        /// up for any other state.
        /// </summary>
        public void ProcessKeyEvent(KeyboardInputEvent f) {
            int i = FillKeyCodes(f, keyCodeBuffer);
            for(int j = 0; j < i; j++) {
                int o = (int)keyCodeBuffer[j];
                // Drops codes outside the lookup array; a key FillKeyCodes does not list gives a
                // count of zero and changes nothing.
                if(o < 0 || o >= KeyboardSource.keyIndexByKeyCode.Length) continue;
                bool down;
                switch(f.State) {
                    case KeyEventKind.Pressed:
                    case KeyEventKind.Held:
                        down = true;
                        break;
                    default:
                        down = false;
                        break;
                }
                int p = KeyboardSource.keyIndexByKeyCode[o];
                bool q = keyDown[p];
                keyDown[p] = down;
                // Latches only an up-to-down change, so repeated Held events do not set it again.
                if(!q && down) {
                    pressedThisFrame[p] = true;
                }
            }
        }
        /// <summary>
        /// Writes each button as down when held or when pressed since the last clear. With a press
        /// and release both before the write in frame 10, keyDown is false but the latch is true,
        /// so the button reads down once; the clear that follows sets lastClearFrame to 10.
        /// </summary>
        public void WriteButtonValues(Rewired.ControllerDataUpdater f) {
            var buttons = f.buttonValues;
            for(int i = 0; i < 132; i++) {
                buttons[i] = keyDown[i] || pressedThisFrame[i];
            }
            // Clearing after the write means a press that arrives after the first write of a frame
            // stays latched until the next frame's write reads it.
            ClearPressedIfNewFrame();
        }
        /// <summary>
        /// Called at update end so latched presses go away even in a frame where this buffer is
        /// never written.
        /// </summary>
        public void Refresh() {
            ClearPressedIfNewFrame();
        }
        private void ClearPressedIfNewFrame() {
            // Clears only the first time it is called in a given absFrame; later calls in that
            // frame do nothing.
            if(lastClearFrame == Rewired.ReInput.absFrame) return;
            System.Array.Clear(pressedThisFrame, 0, 132);
            lastClearFrame = Rewired.ReInput.absFrame;
        }
        /// <summary>
        /// Unlike the per-frame clear, this also drops held keys and does not touch lastClearFrame.
        /// </summary>
        public void ResetState() {
            System.Array.Clear(keyDown, 0, 132);
            System.Array.Clear(pressedThisFrame, 0, 132);
        }
    }

    /// <summary>
    /// Finalizer path: only removes the event handlers if Dispose has not already done so.
    /// </summary>
    ~KeyboardSource() {
        ReleaseResources(false);
    }

    public void Dispose() {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Removes the three ReInput handlers the constructor added; the disposed flag makes later
    /// calls no-ops.
    /// </summary>
    protected virtual void ReleaseResources(bool f) {
        if(disposed) return;
        ReInput.ApplicationFocusChangedEvent -= OnApplicationFocusChanged;
        ReInput.EditorPauseChangedEvent -= OnEditorPauseChanged;
        ReInput.UpdateEndedEvent -= OnUpdateEnded;
        disposed = true;
    }

    /// <summary>
    /// Writes the UnityEngine key codes for one event into g and returns how many: zero for
    /// unlisted keys, two for RMenu, otherwise one. g must hold at least two entries.
    /// </summary>
    public static int FillKeyCodes(KeyboardInputEvent f, UnityEngine.KeyCode[] g) {
        int i = 0;
        KeyCode2 key = f.Key;
        switch(key) {
            case KeyCode2.Shift:
                // The generic Shift, Control and Menu keys are split into left and right forms: a
                // make code of 54 picks RShiftKey, and the flag bit tested for Control and Menu
                // picks the right-hand form.
                key = f.MakeCode == 54 ? KeyCode2.RShiftKey : KeyCode2.LShiftKey;
                break;
            case KeyCode2.Control:
                key = ((int)f.ScanCodeFlags & 2) != 0 ? KeyCode2.RControlKey : KeyCode2.LControlKey;
                break;
            case KeyCode2.Menu:
                key = ((int)f.ScanCodeFlags & 2) != 0 ? KeyCode2.RMenu : KeyCode2.LMenu;
                break;
        }
        // The character comes from the event's raw key, not from the left/right form chosen above.
        uint character = NativeWindowMethods.MapVirtualKeyW((uint)f.Key, NativeConstants.MAPVK_VK_TO_CHAR);
        // A character in the table decides the result alone, so the switch below is skipped.
        if(keyCodesByCharacter.ContainsKey(character)) {
            g[i++] = keyCodesByCharacter[character];
            return i;
        }
        // Switches on the key after the left/right split, so only the split forms of Shift,
        // Control and Menu reach a case.
        switch(key) {
            case KeyCode2.None:
                g[i++] = UnityEngine.KeyCode.None;
                break;
            case KeyCode2.Back:
                g[i++] = UnityEngine.KeyCode.Backspace;
                break;
            case KeyCode2.Tab:
                g[i++] = UnityEngine.KeyCode.Tab;
                break;
            case KeyCode2.Clear:
                g[i++] = UnityEngine.KeyCode.Clear;
                break;
            case KeyCode2.Return:
                // The same flag bit used for the right Control and Menu keys sends Return to
                // KeypadEnter when set.
                if(((int)f.ScanCodeFlags & 2) == 0) {
                    g[i++] = UnityEngine.KeyCode.Return;
                } else {
                    g[i++] = UnityEngine.KeyCode.KeypadEnter;
                }
                break;
            case KeyCode2.Pause:
                g[i++] = UnityEngine.KeyCode.Pause;
                break;
            case KeyCode2.Capital:
                g[i++] = UnityEngine.KeyCode.CapsLock;
                break;
            case KeyCode2.Escape:
                g[i++] = UnityEngine.KeyCode.Escape;
                break;
            case KeyCode2.Space:
                g[i++] = UnityEngine.KeyCode.Space;
                break;
            case KeyCode2.Prior:
                g[i++] = UnityEngine.KeyCode.PageUp;
                break;
            case KeyCode2.Next:
                g[i++] = UnityEngine.KeyCode.PageDown;
                break;
            case KeyCode2.End:
                g[i++] = UnityEngine.KeyCode.End;
                break;
            case KeyCode2.Home:
                g[i++] = UnityEngine.KeyCode.Home;
                break;
            case KeyCode2.Left:
                g[i++] = UnityEngine.KeyCode.LeftArrow;
                break;
            case KeyCode2.Up:
                g[i++] = UnityEngine.KeyCode.UpArrow;
                break;
            case KeyCode2.Right:
                g[i++] = UnityEngine.KeyCode.RightArrow;
                break;
            case KeyCode2.Down:
                g[i++] = UnityEngine.KeyCode.DownArrow;
                break;
            case KeyCode2.Snapshot:
                g[i++] = UnityEngine.KeyCode.Print;
                break;
            case KeyCode2.Insert:
                g[i++] = UnityEngine.KeyCode.Insert;
                break;
            case KeyCode2.Delete:
                g[i++] = UnityEngine.KeyCode.Delete;
                break;
            case KeyCode2.Help:
                g[i++] = UnityEngine.KeyCode.Help;
                break;
            case KeyCode2.D0:
                g[i++] = UnityEngine.KeyCode.Alpha0;
                break;
            case KeyCode2.D1:
                g[i++] = UnityEngine.KeyCode.Alpha1;
                break;
            case KeyCode2.D2:
                g[i++] = UnityEngine.KeyCode.Alpha2;
                break;
            case KeyCode2.D3:
                g[i++] = UnityEngine.KeyCode.Alpha3;
                break;
            case KeyCode2.D4:
                g[i++] = UnityEngine.KeyCode.Alpha4;
                break;
            case KeyCode2.D5:
                g[i++] = UnityEngine.KeyCode.Alpha5;
                break;
            case KeyCode2.D6:
                g[i++] = UnityEngine.KeyCode.Alpha6;
                break;
            case KeyCode2.D7:
                g[i++] = UnityEngine.KeyCode.Alpha7;
                break;
            case KeyCode2.D8:
                g[i++] = UnityEngine.KeyCode.Alpha8;
                break;
            case KeyCode2.D9:
                g[i++] = UnityEngine.KeyCode.Alpha9;
                break;
            case KeyCode2.A:
                g[i++] = UnityEngine.KeyCode.A;
                break;
            case KeyCode2.B:
                g[i++] = UnityEngine.KeyCode.B;
                break;
            case KeyCode2.C:
                g[i++] = UnityEngine.KeyCode.C;
                break;
            case KeyCode2.D:
                g[i++] = UnityEngine.KeyCode.D;
                break;
            case KeyCode2.E:
                g[i++] = UnityEngine.KeyCode.E;
                break;
            case KeyCode2.F:
                g[i++] = UnityEngine.KeyCode.F;
                break;
            case KeyCode2.G:
                g[i++] = UnityEngine.KeyCode.G;
                break;
            case KeyCode2.H:
                g[i++] = UnityEngine.KeyCode.H;
                break;
            case KeyCode2.I:
                g[i++] = UnityEngine.KeyCode.I;
                break;
            case KeyCode2.J:
                g[i++] = UnityEngine.KeyCode.J;
                break;
            case KeyCode2.K:
                g[i++] = UnityEngine.KeyCode.K;
                break;
            case KeyCode2.L:
                g[i++] = UnityEngine.KeyCode.L;
                break;
            case KeyCode2.M:
                g[i++] = UnityEngine.KeyCode.M;
                break;
            case KeyCode2.N:
                g[i++] = UnityEngine.KeyCode.N;
                break;
            case KeyCode2.O:
                g[i++] = UnityEngine.KeyCode.O;
                break;
            case KeyCode2.P:
                g[i++] = UnityEngine.KeyCode.P;
                break;
            case KeyCode2.Q:
                g[i++] = UnityEngine.KeyCode.Q;
                break;
            case KeyCode2.R:
                g[i++] = UnityEngine.KeyCode.R;
                break;
            case KeyCode2.S:
                g[i++] = UnityEngine.KeyCode.S;
                break;
            case KeyCode2.T:
                g[i++] = UnityEngine.KeyCode.T;
                break;
            case KeyCode2.U:
                g[i++] = UnityEngine.KeyCode.U;
                break;
            case KeyCode2.V:
                g[i++] = UnityEngine.KeyCode.V;
                break;
            case KeyCode2.W:
                g[i++] = UnityEngine.KeyCode.W;
                break;
            case KeyCode2.X:
                g[i++] = UnityEngine.KeyCode.X;
                break;
            case KeyCode2.Y:
                g[i++] = UnityEngine.KeyCode.Y;
                break;
            case KeyCode2.Z:
                g[i++] = UnityEngine.KeyCode.Z;
                break;
            case KeyCode2.LWin:
                g[i++] = UnityEngine.KeyCode.LeftCommand;
                break;
            case KeyCode2.RWin:
                g[i++] = UnityEngine.KeyCode.RightCommand;
                break;
            case KeyCode2.Apps:
                g[i++] = UnityEngine.KeyCode.Menu;
                break;
            case KeyCode2.NumPad0:
                g[i++] = UnityEngine.KeyCode.Keypad0;
                break;
            case KeyCode2.NumPad1:
                g[i++] = UnityEngine.KeyCode.Keypad1;
                break;
            case KeyCode2.NumPad2:
                g[i++] = UnityEngine.KeyCode.Keypad2;
                break;
            case KeyCode2.NumPad3:
                g[i++] = UnityEngine.KeyCode.Keypad3;
                break;
            case KeyCode2.NumPad4:
                g[i++] = UnityEngine.KeyCode.Keypad4;
                break;
            case KeyCode2.NumPad5:
                g[i++] = UnityEngine.KeyCode.Keypad5;
                break;
            case KeyCode2.NumPad6:
                g[i++] = UnityEngine.KeyCode.Keypad6;
                break;
            case KeyCode2.NumPad7:
                g[i++] = UnityEngine.KeyCode.Keypad7;
                break;
            case KeyCode2.NumPad8:
                g[i++] = UnityEngine.KeyCode.Keypad8;
                break;
            case KeyCode2.NumPad9:
                g[i++] = UnityEngine.KeyCode.Keypad9;
                break;
            case KeyCode2.Multiply:
                g[i++] = UnityEngine.KeyCode.KeypadMultiply;
                break;
            case KeyCode2.Add:
                g[i++] = UnityEngine.KeyCode.KeypadPlus;
                break;
            case KeyCode2.Subtract:
                g[i++] = UnityEngine.KeyCode.KeypadMinus;
                break;
            case KeyCode2.Decimal:
                g[i++] = UnityEngine.KeyCode.KeypadPeriod;
                break;
            case KeyCode2.Divide:
                g[i++] = UnityEngine.KeyCode.KeypadDivide;
                break;
            case KeyCode2.F1:
                g[i++] = UnityEngine.KeyCode.F1;
                break;
            case KeyCode2.F2:
                g[i++] = UnityEngine.KeyCode.F2;
                break;
            case KeyCode2.F3:
                g[i++] = UnityEngine.KeyCode.F3;
                break;
            case KeyCode2.F4:
                g[i++] = UnityEngine.KeyCode.F4;
                break;
            case KeyCode2.F5:
                g[i++] = UnityEngine.KeyCode.F5;
                break;
            case KeyCode2.F6:
                g[i++] = UnityEngine.KeyCode.F6;
                break;
            case KeyCode2.F7:
                g[i++] = UnityEngine.KeyCode.F7;
                break;
            case KeyCode2.F8:
                g[i++] = UnityEngine.KeyCode.F8;
                break;
            case KeyCode2.F9:
                g[i++] = UnityEngine.KeyCode.F9;
                break;
            case KeyCode2.F10:
                g[i++] = UnityEngine.KeyCode.F10;
                break;
            case KeyCode2.F11:
                g[i++] = UnityEngine.KeyCode.F11;
                break;
            case KeyCode2.F12:
                g[i++] = UnityEngine.KeyCode.F12;
                break;
            case KeyCode2.F13:
                g[i++] = UnityEngine.KeyCode.F13;
                break;
            case KeyCode2.F14:
                g[i++] = UnityEngine.KeyCode.F14;
                break;
            case KeyCode2.F15:
                g[i++] = UnityEngine.KeyCode.F15;
                break;
            case KeyCode2.NumLock:
                g[i++] = UnityEngine.KeyCode.Numlock;
                break;
            case KeyCode2.Scroll:
                g[i++] = UnityEngine.KeyCode.ScrollLock;
                break;
            case KeyCode2.LShiftKey:
                g[i++] = UnityEngine.KeyCode.LeftShift;
                break;
            case KeyCode2.RShiftKey:
                g[i++] = UnityEngine.KeyCode.RightShift;
                break;
            case KeyCode2.LControlKey:
                g[i++] = UnityEngine.KeyCode.LeftControl;
                break;
            case KeyCode2.RControlKey:
                g[i++] = UnityEngine.KeyCode.RightControl;
                break;
            case KeyCode2.LMenu:
                g[i++] = UnityEngine.KeyCode.LeftAlt;
                break;
            // Right Menu sets both AltGr and RightAlt, so either binding sees the key.
            case KeyCode2.RMenu:
                g[i++] = UnityEngine.KeyCode.AltGr;
                g[i++] = UnityEngine.KeyCode.RightAlt;
                break;
            case KeyCode2.Oem1:
                g[i++] = UnityEngine.KeyCode.Semicolon;
                break;
            case KeyCode2.OemPlus:
                g[i++] = UnityEngine.KeyCode.Equals;
                break;
            case KeyCode2.OemComma:
                g[i++] = UnityEngine.KeyCode.Comma;
                break;
            case KeyCode2.OemMinus:
                g[i++] = UnityEngine.KeyCode.Minus;
                break;
            case KeyCode2.OemPeriod:
                g[i++] = UnityEngine.KeyCode.Period;
                break;
            case KeyCode2.Oem2:
                g[i++] = UnityEngine.KeyCode.Slash;
                break;
            case KeyCode2.Oem3:
                g[i++] = UnityEngine.KeyCode.BackQuote;
                break;
            case KeyCode2.Oem4:
                g[i++] = UnityEngine.KeyCode.LeftBracket;
                break;
            case KeyCode2.Oem5:
                g[i++] = UnityEngine.KeyCode.Backslash;
                break;
            case KeyCode2.Oem6:
                g[i++] = UnityEngine.KeyCode.RightBracket;
                break;
            case KeyCode2.Oem7:
                g[i++] = UnityEngine.KeyCode.Quote;
                break;
            // Oem8 gives BackQuote, the same code as Oem3, so both keys drive one button.
            case KeyCode2.Oem8:
                g[i++] = UnityEngine.KeyCode.BackQuote;
                break;
        }
        // Keys with no case fall through with nothing written, so the count stays zero.
        return i;
    }
}
