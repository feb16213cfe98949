/*
 * Keeps long-lived player progression in a static ProgressionState, saved as zipped JSON under the
 * persistent data path. The first instance survives scene loads and loads the state in Awake; any
 * later instance destroys itself. After loading, an outdated input or config version starts a
 * coroutine on that instance. The coroutine restores defaults once no loading screen or dialog is
 * showing, then stamps the current version and saves. The static helpers change the state and save
 * it immediately.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using Rewired;
using UnityEngine;

public class Progression : MonoBehaviour
{
    private static Progression instance;
    public static ProgressionState State;
    
    static string SaveFile()
    {
        return string.Format("{0}/Data/Saves/Progression.dat", Application.persistentDataPath);
    }
    
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            // instance is set first, so HandleReset, which LoadState reaches, can start its
            // coroutines on it.
            LoadState();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public static void SynchronizeWith(CampaignState state)
    {
        // here we can optionally reject or use data from loaded campaign
        if (state.HumanRacerCount > 0)
        {
            // Max throws on an empty sequence, hence the count check. The stored level only ever
            // rises.
            var max = state.HumanRacers.Max(r => r.Level);

            if (max > State.MaxRacerLevel)
            {
                State.MaxRacerLevel = max;
                SaveState();
            }
        }
    }

    public static void LoadState()
    {
        if (File.Exists(SaveFile()))
        {
            try
            {
                State = JsonUtility.FromJson<ProgressionState>(FileUtils.ReadTextZipped(SaveFile()));
                HandleReset();
            }
            catch (Exception e)
            {
                // An unreadable file falls back to a fresh state with current versions, so no
                // reset coroutine runs; the next save overwrites the file.
                Debug.LogErrorFormat("Could not load json from state file: {0}", e.Message);
                Debug.LogException(e);
                State = new ProgressionState();
                State.SetCurrentInputVersion();
                State.SetCurrentConfigVersion();
            }
        }

        if (State == null)
        {
            State = new ProgressionState();
            State.SetCurrentInputVersion();
            State.SetCurrentConfigVersion();
        }

        // Configuration loads whether or not a progression file existed.
        ConfigurationState.LoadState();
    }

    public static void Reset()
    {
        FileUtils.ClearDirectory(Application.persistentDataPath + "/Data/Saves");
        State = new ProgressionState();
        State.SetCurrentInputVersion();
        State.SetCurrentConfigVersion();
        SaveState();
    }

    static void HandleReset()
    {
        // If LoadState is called with no live instance, the version checks are skipped, because
        // the coroutines need a MonoBehaviour to run on.
        if (instance == null || State == null)
        {
            return;
        }
        if (!State.VerifyInputVersion())
        {
            instance.StartCoroutine(instance.ResetInput());
        }

        if (!State.VerifyConfigVersion())
        {
            instance.StartCoroutine(instance.ResetConfig());
        }
    }

    public static void MarkTutorialAsSeen(TutorialItemId tutorialItemId)
    {
        // The Contains check keeps duplicates out and avoids a save when nothing changed.
        if (!State.SeenTutorials.Contains(tutorialItemId))
        {
            State.SeenTutorials.Add(tutorialItemId);
            SaveState();
        }
    }

    public static bool ShouldShow(TutorialItemId itemId)
    {
        if (ConfigurationState.ShowTutorials == 0)
        {
            return false;
        }

        return !IsTutorialSeen(itemId);
    }

    public static bool IsTutorialSeen(TutorialItemId tutorialItemId)
    {
        return State.SeenTutorials.Contains(tutorialItemId);
    }

    public static void ResetTutorials()
    {
        State.SeenTutorials.Clear();
        SaveState();
    }

    IEnumerator ResetInput()
    {
        yield return new WaitForSecondsRealtime(1f);
        while (CachedResources.IsLoading || LoadingScreen.Instance.IsVisible || DialogInput.Instance.IsVisible)
        {
            yield return new WaitForSecondsRealtime(1f);
        }
        yield return new WaitForSecondsRealtime(1f);
        
        var players = ReInput.players.Players;
        for (int i = 0; i < players.Count; i++)
        {
            Player p = players[i];
            p.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
            p.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
            p.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
        }
        
        DialogInput.Instance.ShowInformationDialog("Game input structure was changed by developer, and your input mappings were reset to defaults. You can change them in \"Settings\" > \"Input\". Sorry for the inconvenience!");
        
        // The version is stamped only after the notice is shown, so quitting earlier repeats the
        // reset on the next launch.
        State.SetCurrentInputVersion();
        SaveState();
    }

    IEnumerator ResetConfig()
    {
        // Settings are reset at once; only the version stamp and the notice wait for loading and
        // dialogs to clear.
        ConfigurationState.ResetToDefaults();
        
        while (CachedResources.IsLoading || LoadingScreen.Instance.IsVisible || DialogInput.Instance.IsVisible)
        {
            yield return new WaitForSecondsRealtime(1f);
        }
        yield return new WaitForSecondsRealtime(1f);

        State.SetCurrentConfigVersion();
        SaveState();
        
        DialogInput.Instance.ShowInformationDialog("Game configuration structure was changed by developer, your settings were reset to defaults. Sorry for the inconvenience!");
    }

    public static void SaveState()
    {
        // While a factory reset is pending, nothing is written, so deleted saves are not
        // recreated.
        if (FactoryResetButton.IsDeletePending)
        {
            return;
        }
        if (State != null)
        {
            // ToFileTime counts 100-nanosecond ticks since 1601 UTC.
            State.UpdatedAt = DateTime.Now.ToFileTime();
            FileUtils.WriteTextZipped(SaveFile(), JsonUtility.ToJson(State));
            Debug.LogFormat("Written save file: {0}", SaveFile());
        }
    }
}
