using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Persistent scene loader: "msg.on_switch_scene" with a scene name shows the loading screen and
/// loads the scene asynchronously, feeding the progress bar. The loaded scene's own code fades the
/// loading screen out once it is ready.
/// </summary>
public class SceneSwitch : MonoBehaviour
{
    static SceneSwitch instance;

    public static string CurrentScene => SceneManager.GetActiveScene().name;

    void Awake()
    {
        // Only the first instance survives scene loads, so a switch is never handled twice.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
            Destroy(gameObject);
    }

    void OnSwitchScene(string sceneName)
    {
        Debug.LogFormat("Switching scene: {0} -> {1}", CurrentScene, sceneName);
        LoadingScreen.Instance.ShowNow();
        LoadingScreen.Instance.Progress = 0f;
        StartCoroutine(LoadSceneAsync(sceneName));
    }

    IEnumerator LoadSceneAsync(string sceneName)
    {
        var op = SceneManager.LoadSceneAsync(sceneName);
        while (!op.isDone)
        {
            LoadingScreen.Instance.Progress = op.progress;
            yield return null;
        }
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_switch_scene", new UnityAction<string>(OnSwitchScene));
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_switch_scene", new UnityAction<string>(OnSwitchScene));
    }
}
