// Stand-in for Rewired starting its Windows platform (the Rewired input library is not available here). On Windows,
// at its first update, Rewired starts its platform back-end (003_part, which sits in the game's assembly and is found
// by its types, as Rewired finds its platform library): the input thread, the device-change listener, the joystick
// manager (given the update loop, no XInput back-end, the listener's window, a lookup of unknown-controller hardware
// maps and the joystick-id counter), and the unified keyboard and mouse sources, which the keyboard and mouse then read.
// Each update drives the joystick manager and reads each connected joystick's data (axes "Axis 1".., buttons
// "Button 1"..); a joystick it connects is plugged into the first player without one, and unplugged when it disconnects.
// Host.Reset stops it all. On other platforms none of these Windows calls are made.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rewired.Config;
using Rewired.Data.Mapping;
using Rewired.Interfaces;
using Rewired.Platforms;

namespace Rewired
{
    static class WindowsPlatform
    {
        static Type threadManager;
        static PlatformInputManager joystickManager;
        static IDisposable listener, keyboard, mouse;
        // Rewired joystick id -> its player, its joystick and the manager's controller
        static readonly Dictionary<int, (int player, Joystick joystick, BridgedController controller)> joysticks =
            new Dictionary<int, (int, Joystick, BridgedController)>();
        static int nextJoystickId;

        internal static void Reset()
        {
            Stop();
            if (ReInput.currentPlatform == Platform.Windows) ReInput.UpdateStartedEvent += StartOnce;
        }

        static void StartOnce(UpdateLoopType updateLoop)
        {
            ReInput.UpdateStartedEvent -= StartOnce;
            Type[] types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).ToArray();
            Type joystickType = types.FirstOrDefault(t => t.IsSubclassOf(typeof(PlatformInputManager)) && !t.IsAbstract);
            threadManager = types.FirstOrDefault(t => t.Name == "InputThreadManager");
            if (joystickType == null || threadManager == null) return;
            UpdateLoopSetting loops = ReInput.configVars.updateLoop;

            // The joystick sources subscribe to the input thread when they are made, so it runs first.
            threadManager.GetMethod("Initialize", BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
            // The listener needs a message window, which the window stand-in never gets: without it the devices are
            // still polled, but changes are not announced.
            Type listenerType = types.First(t => t.Name == "DeviceNotificationListener");
            try { listener = (IDisposable)Activator.CreateInstance(listenerType); }
            catch (TargetInvocationException e) { UnityEngine.Debug.LogWarning("Rewired: no device notifications: " + e.InnerException?.Message); }
            IntPtr window = listener != null ? (IntPtr)listenerType.GetProperty("WindowHandle").GetValue(listener) : IntPtr.Zero;
            Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> hardwareMap = info => new HardwareJoystickMap_InputManager
            {
                axisCount = info.hardwareAxisCount,
                buttonCount = info.hardwareButtonCount + info.hardwareHatCount * 8,
                isUnknownController = true,
                map = new HardwareJoystickMap.Platform_DirectInput_Base()
            };
            Func<int> newJoystickId = () => nextJoystickId++;
            joystickManager = (PlatformInputManager)Activator.CreateInstance(joystickType, loops, false, window, hardwareMap, newJoystickId);
            joystickManager.HandDeviceEventsTo(OnJoystickConnected, OnJoystickDisconnected);
            joystickManager.Initialize();
            if (listener != null)
            {
                listenerType.GetEvent("DeviceArrived").AddEventHandler(listener, new Action<EventArgs>(_ => joystickManager.SystemDeviceConnected()));
                listenerType.GetEvent("DeviceRemoved").AddEventHandler(listener, new Action<EventArgs>(_ => joystickManager.SystemDeviceDisconnected()));
            }
            keyboard = (IDisposable)Activator.CreateInstance(types.First(t => typeof(IUnifiedKeyboardSource).IsAssignableFrom(t) && !t.IsInterface), loops);
            mouse = (IDisposable)Activator.CreateInstance(types.First(t => typeof(IUnifiedMouseSource).IsAssignableFrom(t) && !t.IsInterface), loops);
            ReInput.controllers.Keyboard.source = (IUnifiedKeyboardSource)keyboard;
            ReInput.controllers.Mouse.source = (IUnifiedMouseSource)mouse;
            ReInput.UpdateStartedEvent += Update;
        }

        static Type[] Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        static void Update(UpdateLoopType updateLoop)
        {
            joystickManager.Update(updateLoop);
            foreach ((int _, Joystick joystick, BridgedController controller) in joysticks.Values)
            {
                var data = new ControllerDataUpdater(controller.axisCount, controller.buttonCount);
                joystickManager.UpdateControllerData((int)controller.sourceJoystick.systemId, data);
                joystick.values.Clear();
                for (int i = 0; i < data.axisCount; i++) joystick.values["Axis " + (i + 1)] = data.axisValues[i];
                for (int i = 0; i < data.buttonCount; i++) joystick.values["Button " + (i + 1)] = data.buttonValues[i] ? 1f : 0f;
            }
        }

        static void OnJoystickConnected(BridgedController controller)
        {
            Player player = ReInput.players.Players.FirstOrDefault(p => p.controllers.joystickCount == 0) ?? ReInput.players.GetPlayer(0);
            int playerId = ReInput.players.Players.IndexOf(player);
            joysticks[controller.sourceJoystick.rewiredId] = (playerId, ReInput.ConnectJoystick(playerId, controller.productName), controller);
        }

        static void OnJoystickDisconnected(ControllerDisconnectedEventArgs args)
        {
            if (!joysticks.TryGetValue(args.joystickId, out var joystick)) return;
            joysticks.Remove(args.joystickId);
            ReInput.DisconnectJoystick(joystick.player, joystick.joystick);
        }

        static void Stop()
        {
            ReInput.UpdateStartedEvent -= StartOnce;
            ReInput.UpdateStartedEvent -= Update;
            joystickManager?.OnDestroy();
            listener?.Dispose();
            keyboard?.Dispose();
            mouse?.Dispose();
            threadManager?.GetMethod("Deinitialize", BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
            joystickManager = null;
            listener = keyboard = mouse = null;
            threadManager = null;
            joysticks.Clear();
            nextJoystickId = 0;
        }
    }
}
