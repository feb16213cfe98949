// Stand-in for UnityEngine.SceneManagement (the Unity engine is not available here). Scenes are engine data and are not written:
// loading a scene changes the active scene's name, destroys the objects not kept by DontDestroyOnLoad and fires sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly string sceneName;
        internal Scene(string name) { sceneName = name; }
        public string name => sceneName;
        public override string ToString() => sceneName;
    }

    public static class SceneManager
    {
        internal static string activeSceneName = "Boot";
        static readonly List<(string name, AsyncOperation op)> pending = new List<(string, AsyncOperation)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(activeSceneName);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) Engine.DestroyScene(sceneName);
            activeSceneName = sceneName;
            Time.levelLoadTime = Time.time;
            sceneLoaded?.Invoke(GetActiveScene(), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, op));
            if (pending.Count == 1) Engine.frameEndHooks.Add(ProcessPending);
            return op;
        }

        static void ProcessPending()
        {
            foreach (var p in pending.ToArray())
            {
                if (!p.op.allowSceneActivation) continue;
                pending.Remove(p);
                LoadScene(p.name, LoadSceneMode.Single);
                p.op.Complete();
            }
            if (pending.Count == 0) Engine.frameEndHooks.Remove(ProcessPending);
        }

        internal static void Reset()
        {
            activeSceneName = "Boot";
            pending.Clear();
            sceneLoaded = null;
        }
    }
}
