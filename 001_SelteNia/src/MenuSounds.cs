using UnityEngine;

/// <summary>
/// Plays the UI sounds through one shared source. The loading screen clears Ready while it shows,
/// so buttons selected during a load stay silent.
/// </summary>
public class MenuSounds : MonoBehaviour
{
    public static MenuSounds Instance;

    public AudioSource MenuSoundSource;
    public AudioClip UIOkClip;
    public AudioClip UIHoverClip;
    public AudioClip UICancelClip;

    public bool Ready { get; set; } = true;

    void Awake()
    {
        Instance = this;
        if (MenuSoundSource == null)
            MenuSoundSource = GetComponent<AudioSource>();
    }

    public static void PlayUIOk()
    {
        Play(Instance != null ? Instance.UIOkClip : null);
    }

    public static void PlayUIHover()
    {
        Play(Instance != null ? Instance.UIHoverClip : null);
    }

    public static void PlayUICancel()
    {
        Play(Instance != null ? Instance.UICancelClip : null);
    }

    static void Play(AudioClip clip)
    {
        if (Instance == null || !Instance.Ready || Instance.MenuSoundSource == null || clip == null)
            return;
        Instance.MenuSoundSource.PlayOneShot(clip);
    }
}
