global using System;
global using System.Collections.Generic;
global using System.IO;
global using System.Linq;
global using System.Reflection;
global using SelteNia;
global using TMPro;
global using UnityEngine;
global using UnityEngine.EventSystems;
global using UnityEngine.SceneManagement;
global using UnityEngine.UI;
global using Xunit;
global using static Scenes;
global using Object = UnityEngine.Object;
using System.Collections;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Base of the tests: each test starts as a new process of the game would, with a fresh GAME_DATA_DIR, a reset engine
/// stand-in and the game's static state as a start leaves it; the log is kept, and no frame may end in an exception.
public abstract class GameTest : IDisposable
{
    protected readonly string DataDir;
    /// The log, a line an entry: "Type: message" (and the stack of an exception).
    protected readonly List<string> Log = new List<string>();

    /// The settings as a start has them, before any test changed them.
    static readonly Dictionary<FieldInfo, object> DefaultSettings = typeof(ConfigurationState).GetFields(BindingFlags.Static | BindingFlags.Public)
        .Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => Copy(f.GetValue(null)));

    static object Copy(object v) => v is Array a ? a.Clone() : v;

    protected GameTest()
    {
        DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
        Environment.SetEnvironmentVariable("STEAM_RUNNING", null);
        NewProcess();
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string message, string stack, LogType type) => Log.Add(type + ": " + message + (type == LogType.Exception ? "\n" + stack : ""));

    /// A restart: the engine reset, and the game's statics as a new process has them.
    protected static void NewProcess()
    {
        Host.Reset();
        foreach (Type t in new[] { typeof(GameRuntime), typeof(Msg), typeof(SteamLeaderboards), typeof(SteamMods) })
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                object v = f.GetValue(null);
                if (v is Array a) Array.Clear(a, 0, a.Length);
                else if (v is bool) f.SetValue(null, false);
                else v?.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(v, null);
            }
        foreach (var setting in DefaultSettings) setting.Key.SetValue(null, Copy(setting.Value));
        (QuickRace.Current, Progression.State, Racer.Player, Racer.Selected, AvatarCard.Selected) = (null, null, null, null, null);
        (SwitchableMenu.Current, TutorialPanel.IsVisible, EditorAction.Current, RaceTrackCard.Selected) = (null, false, null, null);
        (MenuDemoLogic.IsRunning, DemoLogic.IsRunning, CampaignCarCard.Selected, CarUpgradeButton.Current) = (false, false, null, null);
        MenuSwitch.MenuStack.Clear();
        Campaign.Unload();
    }

    public virtual void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Host.Reset();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
        string[] exceptions = Log.Where(l => l.StartsWith("Exception")).ToArray();
        Assert.True(exceptions.Length == 0, string.Join("\n", exceptions.Take(3)));
    }
}
