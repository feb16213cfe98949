// The start: does the engine's part for the boot scene and runs it.
using System;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        Host.Reset();
        Host.RunFrames(1);
        Console.WriteLine("Active scene: " + SceneManager.GetActiveScene().name);
        return 0;
    }
}
