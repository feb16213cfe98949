// Stand-in for the Realistic Engine Sound asset's muffler add-on (the asset is not available here): a plain
// component with the settings the game sets and the fire callbacks it registers; no sound is made.
using System;
using UnityEngine;
using UnityEngine.Audio;

public class Muffler : MonoBehaviour
{
    public AudioMixerGroup MixerGroup;
    public float masterVolume = 1f;
    public float dopplerAmount = 1f;
    public AudioClip onClip;

    public RealisticEngineSound EngineSound { get; private set; }
    public Action<float> OnFireOn { get; private set; }
    public Action<float> OnFireOff { get; private set; }

    public void Initialize(RealisticEngineSound engineSound) { EngineSound = engineSound; }

    public void AddFireCallbacks(Action<float> onFireOn, Action<float> onFireOff)
    {
        OnFireOn += onFireOn;
        OnFireOff += onFireOff;
    }
}
