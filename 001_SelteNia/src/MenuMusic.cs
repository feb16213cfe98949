/*
 * Plays background music from one persistent instance. It picks a random clip from the track list
 * for the current mode (track editor, driving or menu), and each mode uses its own mixer group. On
 * each scene load it detects the mode again and switches tracks only when the mode has changed. A
 * track change requested while the loading screen is visible is kept in changePending and retried
 * from Update. Update also restarts playback after a track ends and handles F7 (toggle pause) and
 * F8 (skip to a new track).
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class MenuMusic : MonoBehaviour
{
    public bool IsForDemo = false;

    public static MenuMusic Instance;
    private AudioSource Music;
    public AudioMixerGroup MenuMusicMixer;
    public AudioMixerGroup TrackEditorMusicMixer;
    public AudioMixerGroup RaceMusicMixer;
    private bool changePending = false;
    private bool isDriving = false;
    private bool isInTrackEditor = false;
    public AudioClip[] MenuTracks;
    public AudioClip[] DrivingTracks;
    public AudioClip[] TrackEditorTracks;
    public AudioClip[] CutsceneTracks;
    public string[] CutsceneNames;
    private float volBeforeFadeOut;
    private bool forceStop = false;
    private void Awake()
    {
        if (IsForDemo)
        {
            // Removes only this component; its game object and AudioSource stay.
            DestroyImmediate(this);
            return;
        }
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
        Music = GetComponent<AudioSource>();
    }

    private void Start()
    {
        if (!Music.isPlaying)
        {
            PlayRandomTrack();
        }
    }

    /// <summary>
    /// CutsceneNames and CutsceneTracks are parallel arrays matched by index. An unknown name
    /// leaves the current music as it is, and a cutscene track that is already playing is not
    /// restarted.
    /// </summary>
    public void PlayForCutscene(string cutName)
    {
        for (var i = 0; i < CutsceneNames.Length; i++)
        {
            if (cutName != CutsceneNames[i])
            {
                continue;
            }
            Music.outputAudioMixerGroup = this.MenuMusicMixer;
            var track = CutsceneTracks[i];
            if (Music.isPlaying && Music.clip == track)
            {
                break;
            }
            Music.clip = track;
            Music.Play();
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F7))
        {
            forceStop = !forceStop;
        }

        // While forceStop is set the music is paused on every frame. Clearing it resumes the
        // paused clip.
        if (forceStop)
        {
            if (Music.isPlaying)
            {
                Music.Pause();
            }
        }
        else
        {
            if (!Music.isPlaying)
            {
                Music.UnPause();
            }
        }

        if (Input.GetKeyDown(KeyCode.F8))
        {
            forceStop = false;
            PlayRandomTrack();
            return;
        }

        // cant play anything when its supposed to stop
        if (forceStop)
        {
            return;
        }

        // A finished track is checked for only every tenth frame, but a pending change is retried
        // on every frame until the loading screen hides.
        if (changePending || Time.frameCount % 10 == 0 && !Music.isPlaying)
        {
            PlayRandomTrack();
        }
    }

    private void PlayRandomTrack()
    {
        if (LoadingScreen.Instance.IsVisible)
        {
            changePending = true;
            return;
        }

        changePending = false;

        // If both flags are set, the editor wins over driving.
        if (isInTrackEditor)
        {
            Music.outputAudioMixerGroup = this.TrackEditorMusicMixer;
            Music.clip = TrackEditorTracks[Random.Range(0, TrackEditorTracks.Length)];
        }
        else if (isDriving)
        {
            Music.outputAudioMixerGroup = this.RaceMusicMixer;
            Music.clip = DrivingTracks[Random.Range(0, DrivingTracks.Length)];
        }
        else
        {
            Music.outputAudioMixerGroup = this.MenuMusicMixer;
            Music.clip = MenuTracks[Random.Range(0, MenuTracks.Length)];
        }

        Music.Play();
    }

    public void FadeOut()
    {
        // The tween is bound to this game object, so OnPlayMode's cancel can stop it. Volume goes
        // back to 1 on the next scene load.
        LeanTween.value(gameObject, Music.volume, 0f, 0.3f).setOnUpdate(AudioTo).setOnComplete(StopPlaying);
    }

    private void AudioTo(float val)
    {
        Music.volume = val;
    }

    private void StopPlaying()
    {
        Music.Stop();
    }

    private void OnPlayMode(bool isPlaying)
    {
        if (!isInTrackEditor)
        {
            return;
        }
        if (isPlaying)
        {
            LeanTween.cancel(gameObject);
            // In play mode the editor music drops to 0.3 volume over 0.3 s, and it returns to full
            // volume when play mode ends.
            LeanTween.value(Music.volume, 0.3f, 0.3f).setOnUpdate(AudioTo);
        }
        else
        {
            LeanTween.cancel(gameObject);
            LeanTween.value(Music.volume, 1f, 0.3f).setOnUpdate(AudioTo);
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (Music == null)
        {
            Music = GetComponent<AudioSource>();
        }

        Music.volume = 1f;

        // Either editor in the scene counts as editor mode. Going from the menu to a race sets
        // isDrive, so a driving track starts, while moving between two race scenes keeps the
        // current track playing.
        bool isEditor = FindObjectOfType<TrackEditor>() != null || FindObjectOfType<CarEditor>() != null;
        bool isDrive = GameRuntime.GetBool(Const.IsDriving, false);

        if (isEditor != isInTrackEditor || isDrive != isDriving)
        {
            isDriving = isDrive;
            isInTrackEditor = isEditor;
            // Setting the flag first keeps the change pending if PlayRandomTrack defers because
            // the loading screen is up.
            changePending = true;
            PlayRandomTrack();
        }
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        Msg.SubscribeBool("msg.on_play_mode", OnPlayMode);
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        Msg.UnsubscribeBool("msg.on_play_mode", OnPlayMode);
    }
}
