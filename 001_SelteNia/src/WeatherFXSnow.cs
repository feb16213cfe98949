/*
 * Starts snow particles on race start, only on snow-ground tracks and with a 70% chance. While
 * CachedResources is still loading, it retries every three seconds.
 */
using UnityEngine;


public class WeatherFXSnow : MonoBehaviour
{
    private ParticleSystem ps;
    public RoadCreator road;
    public bool StartAwake;

    void Awake()
    {
        ps = GetComponent<ParticleSystem>();
        if (!StartAwake) ps.Stop();
    }

    void Start()
    {
        if (StartAwake)
            Invoke("OnRaceStart", 3);
    }

    void OnRaceStart()
    {
        if (CachedResources.IsLoading)
        {
            Invoke("OnRaceStart", 3);
            return;
        }

        if (ConfigurationState.ShowWeatherEffects == 0)
            return;

        if(Track.Current.Data.GroundSurface == TrackData.Surface.Snow && Random.value > 0.3f)
        {
            float rot = Random.Range(100f, 400f) * ConfigurationState.ParticleMultiplier;
            var main = ps.main;
            // The rate is truncated and then multiplied by five, so 250.7 per second allows 1250
            // particles.
            main.maxParticles = (int)rot * 5;
            var em = ps.emission;
            em.rateOverTime = rot;
            ps.Play();
        }
        else
        {
            ps.Stop();
        }
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_race_start", OnRaceStart);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_race_start", OnRaceStart);
    }

}
