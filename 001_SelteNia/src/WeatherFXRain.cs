/*
 * Decides on each race start whether it rains. If it does, it sets the static IsRaining flag,
 * sizes the particle emission, plays the rain sound and broadcasts the weather-enabled message
 * that WeatherFXThunder listens for. Otherwise it broadcasts weather disabled and deactivates
 * itself.
 */
using UnityEngine;
using SelteNia;

public class WeatherFXRain : MonoBehaviour
{
    private ParticleSystem ps;
    public RoadCreator road;
    private AudioSource audioSrc;
    public bool StartAwake;
    public static bool IsRaining = false;
    public float Chance = 0.1f; //chance to rain

    void Awake()
    {
        ps = GetComponent<ParticleSystem>();
        audioSrc = gameObject.GetComponent<AudioSource>();
        if (!StartAwake) ps.Stop();
    }

    void Start()
    {
        if (ConfigurationState.ShowWeatherEffects == 0)
            return;
        if (StartAwake)
            Invoke("OnRaceStart", 3);
    }

    void OnRaceStart()
    {
        if (ConfigurationState.ShowWeatherEffects == 0)
            return;
        // No rain in time attack or on snow tracks. Otherwise Chance is the probability of rain,
        // 10% by default.
        if (!RaceMode.IsTimeAttack && Track.Current.Data.GroundSurface != TrackData.Surface.Snow && Random.value < Chance)
        {
            IsRaining = true;
            var em = ps.emission;
            // The rate is 500 to 1499 per second times the particle multiplier. The cast truncates
            // before doubling, so a rate of 800.6 caps particles at 1600.
            float rot = Random.Range(500,1500) * ConfigurationState.ParticleMultiplier;
            em.rateOverTime = rot;

            var main = ps.main;
            main.maxParticles = (int)rot*2;

            ps.Play();
            audioSrc.Play();

            Msg.Trigger("msg.on_weather_enabled", "Rain");
        }
        else
        {
            IsRaining = false;
            ps.Stop();
            
            Msg.Trigger("msg.on_weather_disabled", "Rain");

            // Deactivating runs OnDisable, which unsubscribes, so later race starts are ignored
            // until the object is enabled again.
            gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_race_start", OnRaceStart);
    }

    void OnDisable()
    {
        IsRaining = false;
        Msg.Unsubscribe("msg.on_race_start", OnRaceStart);
    }
}
