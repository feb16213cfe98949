// Stand-in for the Realistic Engine Sound asset's engine component (the asset is not available here): a plain
// component that keeps the settings the game sets on it; no sound is made.
using UnityEngine;
using UnityEngine.Audio;

public class RealisticEngineSound : MonoBehaviour
{
    public enum GasPedalValue { Simulated, NotSimulated, Constant }

    public AudioMixerGroup MixerGroup;
    public float masterVolume = 1f;
    public float minDistance = 1f;
    public float maxDistance = 50f;
    public float dopplerAmount = 1f;
    public float optimisationLevel;
    public bool enableReverseGear = true;
    public bool useRPMLimit = true;
    public float maxRPMLimit = 7000f;
    public GasPedalValue gasPedalValueSetting = GasPedalValue.Simulated;
    public float gasPedalSimSpeed = 1f;

    public float carCurrentSpeed;
    public float engineCurrentRPM;
    public float gasPedalValue;
    public bool gasPedalPressing;
    public bool isReversing;
    public bool isShifting;

    public AudioClip highOnClip;
    public AudioClip maxRPMClip;

    public bool IsInitialized { get; private set; }

    public void Initialize() { IsInitialized = true; }
}
