// Stand-in for the Realistic Engine Sound asset's turbo add-on (the asset is not available here): a plain
// component with the settings the game sets; no sound is made.
using UnityEngine;
using UnityEngine.Audio;

public class TurboCharger : MonoBehaviour
{
    public AudioMixerGroup MixerGroup;
    public float masterVolume = 1f;
    public float dopplerAmount = 1f;
    public AudioClip turboLoopClip;
    public AudioClip[] longShotClips = new AudioClip[0];

    public void Initialize(RealisticEngineSound engineSound) { }
}
