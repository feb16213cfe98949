/*
 * Central audio hub kept as one persistent instance. Its static helpers spawn pooled sources from
 * two prefabs for one-shots placed in the world, while a shared PreviewSource plays mission,
 * preview and voice sounds. Awake must run before any static call, since every helper reads
 * Instance, and it also preloads both pools. A pooled source returns itself to the pool once its
 * clip stops, so each helper spawns a source and starts playback in the same call. Coroutine
 * previews run on this component and stop when it is disabled.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using Random = UnityEngine.Random;

public class AudioResources : MonoBehaviour
{
    public static AudioResources Instance;

    public PoolableAudioSource propsAudioSourcePrefab;

    public PoolableAudioSource pedAudioSourcePrefab;

    public AudioSource PreviewSource;

    public AudioClip[] CrowdLoops;

    public AudioClip[] Explosions;

    public AudioClip NitroClip;
    public AudioClip NitroClickClip;

    public AudioClip VoiceClip;
    public AudioClip VoicePreviewClip;

    public AudioClip MissionPassFx;
    public AudioClip MissionFailFx;

    public AudioClip HudClip;
    public AudioClip HudImportantClip;

    private AudioClip PersonVoice(float pitch)
    {
        return VoiceClip;
    }

    /// <summary>
    /// Inverts and scales the pitch linearly: 0 gives 1.375, 0.5 gives 1.0 and 1 gives 0.625.
    /// </summary>
    private float PersonPitch(float pitch)
    {
        return 1.375f - (pitch * 0.75f);
    }

    public AudioClip RandomCrowdLoop()
    {
        return CrowdLoops[Random.Range(0, CrowdLoops.Length)];
    }

    public static void PlayPedestrianEffect(AudioClip clip, Vector3 position, float volume = 1f)
    {
        var audioSource = AudioSourcePool.Spawn(Instance.pedAudioSourcePrefab, position).Audio;
        audioSource.volume = volume;
        audioSource.PlayOneShot(clip);
    }

    public static void PlayEffect(AudioClip clip, Vector3 position, float volume = 1f)
    {
        var audioSource = AudioSourcePool.Spawn(Instance.propsAudioSourcePrefab, position).Audio;
        audioSource.volume = volume;
        audioSource.PlayOneShot(clip);
    }

    public static void PlayEffectFollow(AudioClip clip, Transform target, float volume = 1f)
    {
        // The source starts at the target's current position and follows it each frame until the
        // target is destroyed or playback ends.
        PoolableAudioSource effect = AudioSourcePool.Spawn(Instance.propsAudioSourcePrefab, target.position);
        effect.SetTarget(target);
        var audioSource = effect.Audio;
        audioSource.volume = volume;
        audioSource.PlayOneShot(clip);
    }

    public static void PlayMissionEffect(bool pass)
    {
        if (pass)
        {
            PlayPreview(Instance.MissionPassFx);
            return;
        }
        else
        {
            PlayPreview(Instance.MissionFailFx);
            return;
        }
    }

    /// <summary>
    /// The pooled source calls onEndPlay once, when playback stops. The returned source is already
    /// playing and goes back to the pool by itself.
    /// </summary>
    public static PoolableAudioSource PlayEffect(AudioClip clip, Vector3 position, float volume, Action onEndPlay)
    {
        PoolableAudioSource effect = AudioSourcePool.Spawn(Instance.propsAudioSourcePrefab, position);
        var audioSource = effect.Audio;

        audioSource.volume = volume;
        effect.SetCallback(onEndPlay);
        audioSource.PlayOneShot(clip);

        return effect;
    }

    public static void PlayExplosion(Vector3 position)
    {
        var audioSource = AudioSourcePool.Spawn(Instance.propsAudioSourcePrefab, position).Audio;
        var explosion = Arrays.RandomFrom(Instance.Explosions);
        audioSource.volume = 1f;
        audioSource.PlayOneShot(explosion);
    }

    public static void PlayPreview(AudioClip clip)
    {
        // Stopping first cuts off any earlier preview, and the pitch reset undoes the pitch set by
        // PlayVoice.
        Instance.PreviewSource.Stop();
        Instance.PreviewSource.pitch = 1.0f;
        Instance.PreviewSource.PlayOneShot(clip);
    }

    public static void PlayVoice(float pitch)
    {
        // Each call adds a random offset of up to 0.05 either way, so a pitch of 0.5 plays between
        // 0.95 and 1.05.
        Instance.PreviewSource.pitch = Instance.PersonPitch(pitch) + Random.Range(-0.05f, 0.05f);
        Instance.PreviewSource.PlayOneShot(Instance.PersonVoice(pitch));
    }

    /// <summary>
    /// The caller must start this as a coroutine. The integer Random.Range excludes its upper
    /// bound, so 5 to 9 clips play 0.1 s apart in real time, unaffected by Time.timeScale.
    /// </summary>
    public static IEnumerator PlayVoicePreview(float pitch)
    {
        var amount = Random.Range(5, 10);
        for (var i = 0; i < amount; ++i)
        {
            Instance.PreviewSource.pitch = Instance.PersonPitch(pitch) + Random.Range(-0.05f, 0.05f);
            Instance.PreviewSource.PlayOneShot(Instance.VoicePreviewClip);
            yield return new WaitForSecondsRealtime(0.1f);
        }
    }

    public static void PlayPreview(AudioClip clip, float delay, float killAfter)
    {
        Instance.StartCoroutine(Instance.PlayDelayed(clip, delay, killAfter));
    }

    public static void PlayHudMessage(bool isImportant)
    {
        // Plays through the menu sound source, so HUD messages don't interrupt a preview on
        // PreviewSource.
        MenuSounds.Instance.MenuSoundSource.PlayOneShot(isImportant ? Instance.HudImportantClip : Instance.HudClip);
    }

    /// <summary>
    /// Unscaled waits still elapse while the game is paused. The final Stop cuts the clip off after
    /// killAfter seconds, even if the clip is longer.
    /// </summary>
    private IEnumerator PlayDelayed(AudioClip clip, float delay, float killAfter)
    {
        yield return new WaitForSecondsRealtime(delay);
        PreviewSource.Stop();
        Instance.PreviewSource.pitch = 1.0f;
        PreviewSource.PlayOneShot(clip);
        yield return new WaitForSecondsRealtime(killAfter);
        PreviewSource.Stop();
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Instance is assigned first because preloaded sources are parented to
            // Instance.transform. Being children of this object also keeps them alive across scene
            // loads.
            CreateEffectPool();

            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A later copy removes itself, so the first instance stays the only one.
            Destroy(gameObject);
        }
    }

    private void CreateEffectPool()
    {
        AudioSourcePool.Preload(propsAudioSourcePrefab, 16);
        AudioSourcePool.Preload(pedAudioSourcePrefab, 16);
    }

    private void OnDisable()
    {
        CancelInvoke();
        StopAllCoroutines();
    }
}
