// Stand-in for UnityEngine's AudioSource and AudioListener (the Unity engine is not available here): no sound is made. A
// source keeps its settings and plays for the clip's length (scaled by pitch, forever when looping) in unscaled time, so
// isPlaying turns false when a clip would have ended; Pause keeps the place and UnPause goes on from it.
namespace UnityEngine
{
    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        bool playing, paused;
        float startTime, pausedAt, oneShotEnd = float.MinValue;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        static float Now => Time.unscaledTime;
        float Duration(AudioClip c) => c.length / System.Math.Max(System.Math.Abs(pitch), 0.0001f);
        float Elapsed => (paused ? pausedAt : Now) - startTime;

        public bool isPlaying =>
            playing && !paused && clip != null && (loop || Elapsed < Duration(clip)) || !paused && Now < oneShotEnd;

        public void Play()
        {
            playing = clip != null;
            paused = false;
            startTime = Now;
        }

        public void PlayDelayed(float delay)
        {
            Play();
            startTime = Now + delay;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null) oneShotEnd = System.Math.Max(oneShotEnd, Now + Duration(clip));
        }

        public void Stop()
        {
            playing = paused = false;
            oneShotEnd = float.MinValue;
        }

        public void Pause()
        {
            if (paused || !isPlaying) return;
            paused = true;
            pausedAt = Now;
        }

        // Goes on from where Pause left off; a clip that had played to its end starts again.
        public void UnPause()
        {
            if (paused)
            {
                paused = false;
                startTime += Now - pausedAt;
                oneShotEnd += Now - pausedAt;
            }
            else if (playing && !isPlaying) Play();
        }
    }
}
