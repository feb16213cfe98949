/*
 * Restores exposed mixer parameters from PlayerPrefs on start, and saves or resets them when the
 * matching messages arrive. Each name in PersistedValues is stored under "Settings.Audio." plus
 * that name, and its default is the entry at the same index in Defaults.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class AudioVolumeMemory : MonoBehaviour
{
    public AudioMixer Mixer;
    public string[] PersistedValues;
    public float[] Defaults;

    private void Start()
    {
        LoadVolumes();
    }

    private void LoadVolumes()
    {
        int i = 0;
        // Defaults is read by position, so it needs an entry for every persisted name.
        foreach (var val in PersistedValues)
        {
            Mixer.SetFloat(val, PlayerPrefs.GetFloat("Settings.Audio." + val, Defaults[i]));
            ++i;
        }
        // call this to make sure it applies vol mult
        Msg.Trigger("msg.on_volume_changed");
    }

    private void SaveVolumes()
    {
        foreach (var val in PersistedValues)
        {
            float valRef = 1.0f;
            Mixer.GetFloat(val, out valRef);
            PlayerPrefs.SetFloat("Settings.Audio." + val, valRef);
        }
    }

    private void ResetVolumes()
    {
        int i = 0;
        foreach (var val in PersistedValues)
        {
            Mixer.SetFloat(val, Defaults[i]);
            ++i;
        }
        // call this to make sure it applies vol mult
        Msg.Trigger("msg.on_volume_changed");
        // Saving right after applying the defaults makes the reset last past the next launch.
        SaveVolumes();
    }

    private void OnEnable()
    {
        Msg.Subscribe("msg.on_reset_volumes", ResetVolumes);
        Msg.Subscribe("msg.on_save_volumes", SaveVolumes);
    }

    private void OnDisable()
    {
        Msg.Unsubscribe("msg.on_reset_volumes", ResetVolumes);
        Msg.Unsubscribe("msg.on_save_volumes", SaveVolumes);
    }
}
