// The start: does the engine's part for the boot scene (BootScene), runs frames until the main menu has loaded and shows
// a notice that then comes up.
using System;
using UnityEngine.SceneManagement;

public static class Program
{
    public const string MainMenuScene = "MainMenu";

    public static int Main(string[] args)
    {
        Host.Reset();
        BootScene.Load();
        bool loaded = Host.RunUntil(() => SceneManager.GetActiveScene().name == MainMenuScene, 6000);
        // The main menu, once ready, takes the loading screen away; a notice that waited for it (the reset after a version
        // change) shows then.
        LoadingScreen.Instance.FadeOutIfNecessary();
        if (Host.RunUntil(() => DialogInput.Instance.IsVisible, 600))
            Console.WriteLine("Dialog: " + DialogInput.Instance.HeaderText.text);

        Console.WriteLine("Loaded: {0} factory cars, {1} custom cars, {2} paint jobs, {3} tracks ({4} custom), {5} avatars",
            CachedResources.AllFactoryCars.Count, CachedResources.CustomCarCount, CachedResources.AllPaintJobNames.Count,
            CachedResources.AllTrackNames.Count, CachedResources.CustomTrackCount, CachedResources.AllAvatarNames.Count);
        Console.WriteLine("Active scene: " + SceneManager.GetActiveScene().name);
        return loaded ? 0 : 1;
    }
}
