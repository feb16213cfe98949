// Stand-in for the Realistic Engine Sound asset's muffler add-on (the asset is not available here): a plain
// component with the settings the game sets; no sound is made and no fire callback is called.
using System;
using UnityEngine;
using UnityEngine.Audio;

public class Muffler : MonoBehaviour
{
    public AudioMixerGroup MixerGroup;
    public float masterVolume = 1f;
    public float dopplerAmount = 1f;
    public AudioClip onClip;

    public void Initialize(RealisticEngineSound engineSound) { }

    public void AddFireCallbacks(Action<float> onFireOn, Action<float> onFireOff) { }
}
