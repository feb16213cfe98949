// Stand-in for the parts of Rewired.ReInput that its platform input managers use (the Rewired input library is not
// available here): the clock and frame, the configuration, and the update events (Rewired's update is once a frame, in
// the Update loop; focus and editor-pause changes never happen here), and the start of the Windows platform.
using System;
using System.Runtime.InteropServices;
using Rewired.Data;
using Rewired.Platforms;
using UnityEngine;

namespace Rewired
{
    public static partial class ReInput
    {
        public static float realTime => Time.realtimeSinceStartup;
        public static uint absFrame => (uint)Time.frameCount;
        public static UpdateLoopType currentUpdateLoop => UpdateLoopType.Update;
        public static bool isRunningInEditMode => false;
        public static EditorPlatform editorPlatform => EditorPlatform.None;
        public static Platform currentPlatform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? Platform.Windows : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? Platform.OSX : Platform.Linux;
        public static ConfigVars configVars => UserData.ConfigVars;
        public static UserData UserData { get; private set; }

        public static event Action<UpdateLoopType> UpdateStartedEvent;
        public static event Action<UpdateLoopType> UpdateEndedEvent;
        public static event Action<bool> ApplicationFocusChangedEvent { add { } remove { } }
        public static event Action<bool> EditorPauseChangedEvent { add { } remove { } }

        public static bool IsInputAllowed(ControllerType controllerType) => true;

        static void ResetPlatform()
        {
            UserData = new UserData();
            UpdateStartedEvent = UpdateEndedEvent = null;
            WindowsPlatform.Reset();
        }
    }
}

namespace Rewired.Data
{
    public sealed class UserData
    {
        public ConfigVars ConfigVars { get; } = new ConfigVars();
    }

    public sealed class ConfigVars
    {
        public Config.UpdateLoopSetting updateLoop = Config.UpdateLoopSetting.Update;
        public int joystickRefreshRate = 240;

        public int GetPlatformVar_joystickRefreshRate() => joystickRefreshRate;
    }
}

namespace Rewired.Config
{
    [Flags]
    public enum UpdateLoopSetting { None = 0, Update = 1, FixedUpdate = 2, OnGUI = 4 }
}
