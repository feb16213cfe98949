// The start: does the engine's part for the boot scene (BootScene) and runs frames until the main menu has loaded.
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

        Console.WriteLine("Loaded: {0} factory cars, {1} custom cars, {2} paint jobs, {3} tracks ({4} custom), {5} avatars",
            CachedResources.AllFactoryCars.Count, CachedResources.CustomCarCount, CachedResources.AllPaintJobNames.Count,
            CachedResources.AllTrackNames.Count, CachedResources.CustomTrackCount, CachedResources.AllAvatarNames.Count);
        Console.WriteLine("Active scene: " + SceneManager.GetActiveScene().name);
        return loaded ? 0 : 1;
    }
}
