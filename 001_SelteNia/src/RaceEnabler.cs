/*
 * Launches one race component once resources have finished loading. On the first Update after
 * loading ends, it disables itself, chooses a race type from GameRuntime flags and
 * QuickRace.Current, adds that component, and initializes and launches it. Once the track is no
 * longer generating or loading and the road colliders are updated, it turns off the garbage
 * collector and automatic transform sync for the race. It turns both back on when destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;
using static RaceMode;

public class RaceEnabler : MonoBehaviour
{
    BaseRace selectedRace;
    /// <summary>
    /// Keeps the race from launching a second time if the component is enabled again.
    /// </summary>
    bool launched;

    /// <summary>
    /// Priority is random race, then career, then saved custom race, then the demo menu's example
    /// race; with none of these it falls back to a random race.
    /// </summary>
    private void PrepareMode()
    {
        if (GameRuntime.GetBool(Const.RandomRace))
        {
            // In a random race, the weapons flag wins over the time attack flag.
            if (GameRuntime.GetBool(Const.RandomRaceUseWeapons))
            {
                ConfigurationState.RaceModeType = RaceModeType.CarBattle;
            }
            else if (GameRuntime.GetBool(Const.RandomRaceIsTimeAttack))
            {
                ConfigurationState.RaceModeType = RaceModeType.TimeAttack;
            }
            else
            {
                ConfigurationState.RaceModeType = RaceModeType.Race;
            }

            selectedRace = gameObject.AddComponent<RandomRace>();
        }
        else if (GameRuntime.GetBool(Const.CareerRace))
        {
            ConfigurationState.RaceModeType = RaceModeType.Race;
            selectedRace = gameObject.AddComponent<CampaignRace>();
        }
        else if (QuickRace.Current != null)
        {
            // The custom race uses the mode saved in its setup.
            ConfigurationState.RaceModeType = QuickRace.Current.Mode;
            selectedRace = gameObject.AddComponent<CustomRace>();
        }
        else if (GameRuntime.GetInt(Const.Override_PLAYER_COUNT) > 0)
        {
            // The demo menu's example race, asked for by its player count.
            selectedRace = gameObject.AddComponent<DemoExampleRace>();
        }
        else
        {
            ConfigurationState.RaceModeType = RaceModeType.Race;
            Debug.LogWarning("Fallback to Random race - no appropriate race mode!");
            selectedRace = gameObject.AddComponent<RandomRace>();
        }

        Debug.LogWarningFormat("Chosen race mode: {0}", ConfigurationState.RaceModeType);
    }

    void Update()
    {
        if (CachedResources.IsLoading || launched)
        {
            return;
        }

        // Disabling the component stops further Update calls, so the launch below runs once.
        enabled = false;
        launched = true;

        PrepareMode();
        selectedRace.Initialize();
        selectedRace.LaunchRace();

        // allow a few frames to do its disco thing for spawning, sorting and stuff
        StartCoroutine(TuneWhenReady());
    }

    IEnumerator TuneWhenReady()
    {
        // Polls every 0.2 seconds of real time, so the wait still advances when the time scale is
        // zero.
        yield return new WaitForSecondsRealtime(0.2f);
        while (GenerateTrack.IsGeneratingOrLoading || !RoadCreator.ColliderPiecesUpdated)
        {
            yield return new WaitForSecondsRealtime(0.2f);
        }

        Tune();
    }

    void OnDestroy()
    {
        StopAllCoroutines();
        CancelInvoke();
        // Restores both settings even if Tune never ran.
        Detune();
    }

    void Tune()
    {
        // With collection disabled, no garbage is collected, so managed memory grows until Detune
        // turns collection back on.
        GarbageCollector.GCMode = GarbageCollector.Mode.Disabled;
        Physics.autoSyncTransforms = false;
    }

    void Detune()
    {
        GarbageCollector.GCMode = GarbageCollector.Mode.Enabled;
        Physics.autoSyncTransforms = true;
    }
}
