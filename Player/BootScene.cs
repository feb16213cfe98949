// What the boot scene holds (scenes are engine data and are not written): its objects and their serialized fields, set
// before the objects wake, as the engine does when it loads a scene. No logic of the game's own lives here.
using System.Reflection;
using SelteNia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class BootScene
{
    /// Creates the boot scene's objects; KickstartScene starts on the next frame.
    public static void Load()
    {
        // The loading screen keeps itself across scene loads, and with it the menu sounds and the scene switcher.
        GameObject loading = Root("Loading Screen");
        GameObject canvas = Node("Canvas", loading);
        canvas.AddComponent<Canvas>();
        var screen = loading.AddComponent<LoadingScreen>();
        screen.cg = canvas.AddComponent<CanvasGroup>();
        SetField(screen, "canvas", canvas.GetComponent<Canvas>());
        screen.LoadingText = Node("Tip", canvas).AddComponent<TextMeshProUGUI>();
        screen.LoadingDetailText = Node("Detail", canvas).AddComponent<TextMeshProUGUI>();
        Node("Progress", canvas).AddComponent<Slider>();
        screen.AnimatedLoadingScreens = new[] { Node("Animation A", canvas), Node("Animation B", canvas) };
        var sounds = loading.AddComponent<MenuSounds>();
        sounds.MenuSoundSource = loading.AddComponent<AudioSource>();
        loading.AddComponent<SceneSwitch>();
        loading.SetActive(true);

        // The modal dialog, kept across scene loads.
        GameObject dialogRoot = Root("Dialog");
        var dialog = dialogRoot.AddComponent<DialogInput>();
        dialog.Window = Node("Window", dialogRoot);
        dialog.HeaderText = Node("Header", dialog.Window).AddComponent<TextMeshProUGUI>();
        dialog.InputField = Node("Input", dialog.Window).AddComponent<TMP_InputField>();
        dialog.InputPlaceholder = Node("Placeholder", dialog.InputField.gameObject).AddComponent<TextMeshProUGUI>();
        dialog.AvatarImage = Node("Avatar", dialog.Window).AddComponent<Image>();
        dialog.BtnOk = Node("OK", dialog.Window).AddComponent<Button>();
        dialog.BtnCancel = Node("Cancel", dialog.Window).AddComponent<Button>();
        dialogRoot.SetActive(true);

        // The progression (the resets after a version change run on it) and the menu music, each keeping itself across
        // scene loads; the music's tracks are silent clips of a few minutes.
        Root("Progression").AddComponent<Progression>().gameObject.SetActive(true);
        GameObject musicRoot = Root("Menu Music");
        musicRoot.AddComponent<AudioSource>();
        var music = musicRoot.AddComponent<MenuMusic>();
        (music.MenuTracks, music.DrivingTracks, music.TrackEditorTracks) = (Tracks("Menu"), Tracks("Driving"), Tracks("Track Editor"));
        (music.CutsceneNames, music.CutsceneTracks) = (new string[0], new AudioClip[0]);
        musicRoot.SetActive(true);

        // The resource cache with the factory cars and paint jobs that the scene references.
        GameObject cacheRoot = Root("Cached Resources");
        var cache = cacheRoot.AddComponent<CachedResources>();
        CarSO[] cars = Resources.LoadAll<CarSO>("Cars");
        SetField(cache, "FactoryCars", cars);
        SetField(cache, "DemoRaceCars", cars);
        SetField(cache, "FactoryPaintJobs", Resources.LoadAll<Sprite>("PaintJobs"));
        cacheRoot.SetActive(true);

        new GameObject("Kickstart").AddComponent<KickstartScene>();
    }

    /// A scene root, built inactive so that its objects' fields are set before they wake.
    static GameObject Root(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        return go;
    }

    static AudioClip[] Tracks(string name) => new[] { AudioClip.Create(name, 44100 * 180, 2, 44100, false) };

    static GameObject Node(string name, GameObject parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static void SetField(object target, string name, object value) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}
