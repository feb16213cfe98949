/*
 * Routes Windows messages from a hidden message window into managed events for device arrival,
 * device removal and window focus changes. The constructor creates or reuses a static message
 * window, binds its window procedure to WndProc, and then registers that window for USB
 * device-interface notifications. When Rewired reports an editor platform, it also installs a
 * WindowsHook whose messages go to OnHookMessage. WndProc forwards each message to
 * OnWindowMessage, which raises DeviceArrived or DeviceRemoved for device-change messages sent to
 * this window, and DeviceEventReceived for focus messages. Disposal unregisters notifications and,
 * when the hook is in use, releases the hook and the shared window.
 */
using System;
using System.Runtime.InteropServices;
using Rewired;
using Rewired.Platforms;

/// <summary>
/// Listens for Windows device notifications through a hidden message window.
/// </summary>
internal class DeviceNotificationListener : IDisposable {
    #region Disposable

    #region IDisposable Members

    /// <summary>
    /// Disposes of the listener and releases its resources.
    /// </summary>
    public void Dispose() {
        // Runs the shared cleanup with disposing true, then suppresses the finalizer so cleanup is
        // not repeated from the destructor.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Destructor.
    /// </summary>
    ~DeviceNotificationListener() {
        Dispose(false);
    }

    /// <summary>
    /// Disposes of the listener and releases its resources.
    /// </summary>
    /// <param name='disposing'>Should pass true if called from Dispose(). false if called from the destructor.</param>
    private void Dispose(bool disposing) {
        // The disposed flag turns every call after the first into a no-op, whether it comes from
        // Dispose, OnDestroy or the finalizer.
        if(disposed) return;
        UnregisterDeviceNotifications();
        // The static message window is disposed and cleared only when the hook is in use;
        // otherwise it stays, and a later instance reuses it through CreateMessageWindow.
        if(useWindowHook) {
            if(_Hook != null) _Hook.Dispose();
            if(_MessageWindow != null) {
                _MessageWindow.Dispose();
                _MessageWindow = null;
            }
        }
        disposed = true;
    }

    #endregion

    private void UnregisterDeviceNotifications() { WindowsRawInputObserver.UnregisterNotification(); }
    /// <summary>
    /// Must run after CreateMessageWindow has set _WindowHandle, because that handle is the
    /// notification recipient.
    /// </summary>
    private void RegisterDeviceNotifications() { WindowsRawInputObserver.RegisterNotification(_WindowHandle); }

    #endregion

    #region Public Members

    /// <summary>
    /// Called whenever any device is connected.
    /// </summary>
    public event Action<EventArgs> DeviceArrived {
        // Handlers are stored in the cached delegate fields, which the message handlers invoke
        // directly after a null check.
        add { DeviceConnectedCached += value; }
        remove { DeviceConnectedCached -= value; }
    }

    /// <summary>
    /// Called whenever any device is disconnected.
    /// </summary>
    public event Action<EventArgs> DeviceRemoved {
        add { DeviceDisconnectedCached += value; }
        remove { DeviceDisconnectedCached -= value; }
    }

    /// <summary>
    /// Called whenever the window gains or loses focus.
    /// </summary>
    public event Action<NativePointer, DeviceEventKind> DeviceEventReceived {
        add { MessageReceivedCached += value; }
        remove { MessageReceivedCached -= value; }
    }

    /// <summary>
    /// The hidden message window handle
    /// </summary>
    public IntPtr WindowHandle { get { return _WindowHandle; } }

    #endregion

    #region Private Fields

    private Action<EventArgs> DeviceConnectedCached;
    private Action<EventArgs> DeviceDisconnectedCached;
    private Action<NativePointer, DeviceEventKind> MessageReceivedCached;
    private IntPtr _WindowHandle;

    private readonly bool useWindowHook;
    /// <summary>
    /// Static, so all instances share one window, and CreateMessageWindow rebinds its procedure to
    /// the most recently constructed instance.
    /// </summary>
    private static MessageWindow _MessageWindow;
    private WindowsHook _Hook;
    private bool disposed;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public DeviceNotificationListener() {
        // The hook is used only when Rewired reports an editor platform, and this flag also
        // decides whether Dispose tears down the shared window.
        useWindowHook = ReInput.editorPlatform != EditorPlatform.None;
        try {
            CreateWindow();
        } catch {
            // Cleans up whatever setup succeeded, then rethrows the original exception; disposal
            // tolerates a null hook and skips unregistering when no notification handle exists.
            OnDestroy();
            throw;
        }
    }

    #endregion

    public void OnDestroy() {
        Dispose();
    }

    #region Private Methods

    /// <summary>
    /// The order matters: the window must exist before registration, and the hook is installed last
    /// with OnHookMessage as its callback.
    /// </summary>
    private void CreateWindow() {
        CreateMessageWindow();
        RegisterDeviceNotifications();
        if(useWindowHook) {
            _Hook = new WindowsHook();
            _Hook.InstallHook(new Action<PointerValue, NativePointer, uint, IntPtr>(OnHookMessage), true);
        }
    }

    private void CreateMessageWindow() {
        // On first use, the window is created with WndProc as its procedure, and a zero handle
        // means creation failed.
        if(_MessageWindow == null) {
            _MessageWindow = new MessageWindow("RewiredWDMWindow", true, new MessageWindow.WindowProcDelegate(WndProc));
            if(_MessageWindow.NekyQKjDLibNvibYpfyatkHsNYS == IntPtr.Zero) {
                throw new Exception("Error creating window.");
            }
        } else {
            // On reuse, the existing window must still have a nonzero handle; its procedure is
            // then replaced with this instance's WndProc so messages reach this listener.
            if(_MessageWindow.NekyQKjDLibNvibYpfyatkHsNYS == IntPtr.Zero) throw new Exception("Message window has invalid handle.");
            _MessageWindow.CkwlHiMxJtCYjlGoxPFFdRIXvtd(new MessageWindow.WindowProcDelegate(WndProc));
        }
        _WindowHandle = _MessageWindow.NekyQKjDLibNvibYpfyatkHsNYS;
    }

    private void OnWindowMessage(PointerValue lParam, NativePointer wParam, uint code, IntPtr inputWindowHandle) {
        switch(code) {
            case 537: { // WM_DEVICECHANGE
                int i = wParam.AsInt32();
                // Device-change messages addressed to any other window are ignored.
                if(inputWindowHandle != _WindowHandle) return;
                // Only two wParam values raise events: 0x8000 invokes the connected handlers and
                // 0x8004 the disconnected ones, both with a null argument, and other values are
                // dropped.
                switch(i) {
                    case 0x8000: // DBT_DEVICEARRIVAL
                        if(DeviceConnectedCached != null) DeviceConnectedCached(null);
                        break;
                    case 0x8004: // DBT_DEVICEREMOVECOMPLETE
                        if(DeviceDisconnectedCached != null) DeviceDisconnectedCached(null);
                        break;
                }
                break;
            }
            case 7: // WM_SETFOCUS
            case 8: { // WM_KILLFOCUS
                // wParam is passed through unchanged, and the event kind is derived from the
                // message code by ControllerNameFormatter.
                if(MessageReceivedCached != null) MessageReceivedCached(wParam, ControllerNameFormatter.IzvXuIvaBEMiRzvxAqooelJmRUA(code));
                break;
            }
        }
    }

    private void OnHookMessage(PointerValue lParam, NativePointer wParam, uint code, IntPtr inputWindowHandle) {
        // Only code 8 is forwarded from the hook, so other hooked messages are dropped.
        if(code == 8 && MessageReceivedCached != null) { // WM_KILLFOCUS
            MessageReceivedCached(wParam, ControllerNameFormatter.IzvXuIvaBEMiRzvxAqooelJmRUA(code));
        }
    }

    private IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam) {
        // lParam and wParam are wrapped and swapped into OnWindowMessage's parameter order, with
        // the window handle last; every message returns zero.
        OnWindowMessage((PointerValue)lParam, (NativePointer)wParam, msg, hWnd);
        return IntPtr.Zero;
    }

    #endregion

    /// <summary>
    /// This static state is shared by all listeners, so only one notification handle is held at a
    /// time and each new registration overwrites it.
    /// </summary>
    private static class WindowsRawInputObserver {
        private static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030"); // USB device.
        private static IntPtr deviceNotificationHandle = IntPtr.Zero;
        private static bool registered;

        [DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, Int32 flags);

        [DllImport("user32.dll", SetLastError = false, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern bool UnregisterDeviceNotification(IntPtr handle);

        public static void RegisterNotification(IntPtr windowHandle) {
            DeviceBroadcastInterface devBroadcastDeviceInterface = new DeviceBroadcastInterface();
            devBroadcastDeviceInterface.DeviceType = 5;
            devBroadcastDeviceInterface.Reserved = 0;
            devBroadcastDeviceInterface.ClassGuid = GUID_DEVINTERFACE_USB_DEVICE;
            devBroadcastDeviceInterface.Flags = 0;
            // Size is set last, from the marshalled size of the sequential struct, so the native
            // call receives the full filter length.
            devBroadcastDeviceInterface.Size = Marshal.SizeOf(devBroadcastDeviceInterface);

            IntPtr devBroadcastDeviceInterfaceIntPtr = Marshal.AllocHGlobal(devBroadcastDeviceInterface.Size);
            // The struct is copied into unmanaged memory because the native call takes a pointer
            // to the filter.
            Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceIntPtr, true);
            deviceNotificationHandle = RegisterDeviceNotification(windowHandle, devBroadcastDeviceInterfaceIntPtr, 0); // DEVICE_NOTIFY_WINDOW_HANDLE
            registered = true;
        }

        public static void UnregisterNotification() {
            // Does nothing if no handle was ever obtained, for example when registration returned
            // zero or never ran.
            if(deviceNotificationHandle == IntPtr.Zero) return;
            UnregisterDeviceNotification(deviceNotificationHandle);
            registered = false;
        }

        /// <summary>
        /// Sequential layout keeps these fields in declaration order in native memory, which is the
        /// layout the filter pointer passes to the native call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DeviceBroadcastInterface {
            internal int Size;
            internal int DeviceType;
            internal int Reserved;
            internal Guid ClassGuid;
            internal short Flags;
        }
    }
}
