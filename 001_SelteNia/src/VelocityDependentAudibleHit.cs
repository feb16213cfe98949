/*
 * Plays a hit sound at a car's position when a car-tagged object collides with this one. It picks
 * from the fast set when the car is above the speed threshold and the blood level is above zero.
 * The clip choice avoids repeating the last index.
 */
using UnityEngine;

using SelteNia;

public class VelocityDependentAudibleHit : MonoBehaviour
{
    public AudioClip[] HitSounds;

    public AudioClip[] FastHitSounds;

    public float Volume = 1f;

    public float FastThresholdKMH = 40f;

    private void Awake()
    {
        if (HitSounds.Length == 0)
        {
            Debug.LogWarning("Hit sounds not set for "+gameObject.name);
        }
    }

    private void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.CompareTag("Car"))
        {
            float kmh = other.gameObject.GetComponent<CarPhysics>().SpeedKMH;
            AudioClip clip = NextHitSound();
            // With the default threshold of 40, a car at 55 km/h and blood level 1 gets a fast hit
            // sound, while one at 30 km/h gets a normal one.
            if (kmh > FastThresholdKMH && ConfigurationState.BloodLevel > 0)
            {
                clip = NextFastHitSound();
            }
            else
            {
                clip = NextHitSound();
            }

            AudioResources.PlayEffect(clip, other.transform.position, Volume);
        }
    }

    /// <summary>
    /// These are static, so every instance of this component shares the same last index.
    /// </summary>
    private static int lastHitSound = -1;
    private static int lastFastHitSound = -1;

    private AudioClip NextHitSound()
    {
        // A single clip is returned directly, because the reroll loop could never pick a different
        // index.
        if (HitSounds.Length == 1)
        {
            return HitSounds[0];
        }

        int index = UnityEngine.Random.Range(0, HitSounds.Length);
        while (lastHitSound == index)
        {
            index = UnityEngine.Random.Range(0, HitSounds.Length);
        }

        lastHitSound = index;
        return HitSounds[index];
    }

    private AudioClip NextFastHitSound()
    {
        if (FastHitSounds.Length == 1)
        {
            return FastHitSounds[0];
        }

        int index = UnityEngine.Random.Range(0, FastHitSounds.Length);
        while (lastFastHitSound == index)
        {
            index = UnityEngine.Random.Range(0, FastHitSounds.Length);
        }

        lastFastHitSound = index;
        return FastHitSounds[index];
    }
}
