/*
 * Plays lightning and thunder while rain is on. The rain-enabled message schedules a hit after a
 * random delay. Each hit is a burst of one to three light flashes with short random gaps, plus a
 * thunder clip. After the last flash of a burst the next hit is scheduled, so hits repeat until
 * the weather-disabled message clears isRaining.
 */
using UnityEngine;

public class WeatherFXThunder : MonoBehaviour
{

    public AudioClip[] ThunderClips;

    private Light lightning;
    private AudioSource audioSrc;

    public float MinDelay = 10f;
    public float MaxDelay = 200f;

    private float timeToNextHit;

    private int minFlashes = 1;
    private int maxFlashes = 3;

    private float minTimeBetweenFlashes = 0.1f;
    private float maxTimeBetweenFlashes = 0.3f;
    private int flashesLeft;

    private bool isRaining;

    private float timeToNextFlash;

    void Awake()
    {
        audioSrc = GetComponent<AudioSource>();
        lightning = GetComponentInChildren<Light>();
        lightning.intensity = 0;

        if(ConfigurationState.ShowWeatherEffects == 0)
        {
            gameObject.SetActive(false);
        }
    }

    void EnqueueHit()
    {
        if (ConfigurationState.ShowWeatherEffects == 0)
            return;
        timeToNextHit = Random.Range(MinDelay, MaxDelay);
        // The integer upper bound is exclusive, hence +1 to allow up to maxFlashes.
        flashesLeft = Random.Range(minFlashes, maxFlashes + 1);
    }

    void OnWeatherEnabled(string w)
    {
        if (w != "Rain") return;

        isRaining = true;
        EnqueueHit();
    }

    void OnWeatherDisabled(string w)
    {
        if (w != "Rain") return;

        isRaining = false;
    }

    void Update()
    {
        if (!isRaining)
            return;

        if(lightning.intensity > 0)
        {
            // Intensity fades at 30 per second, so a flash of 12 goes dark after 0.4 s.
            lightning.intensity = Mathf.MoveTowards(lightning.intensity, 0, Time.deltaTime * 30);
        }

        if (timeToNextHit > 0)
        {
            timeToNextHit -= Time.deltaTime;
            return;
        }
        
        if (flashesLeft > 0)
        {
            // Called every frame of a burst, but only starts a clip when none is playing.
            PlaySound();

            // timeToNextFlash is zero or below at the start of every burst, so the first flash
            // fires immediately.
            if(timeToNextFlash > 0)
            {
                timeToNextFlash -= Time.deltaTime;
                return;
            }

            lightning.intensity = Random.Range(5f, 12f);
            flashesLeft--;
            if (flashesLeft > 0)
            {
                timeToNextFlash = Random.Range(minTimeBetweenFlashes, maxTimeBetweenFlashes);
            }
            else
            {
                EnqueueHit();
            }            
        }
    }

    void PlaySound()
    {
        if (!audioSrc.isPlaying)
        {
            audioSrc.PlayOneShot(ThunderClips[Random.Range(0, ThunderClips.Length)]);
        }
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_weather_enabled", OnWeatherEnabled);
        Msg.Subscribe("msg.on_weather_disabled", OnWeatherDisabled);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_weather_enabled", OnWeatherEnabled);
        Msg.Unsubscribe("msg.on_weather_disabled", OnWeatherDisabled);
    }
}
