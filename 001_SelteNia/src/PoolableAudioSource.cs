/*
 * Wraps a pooled AudioSource that sends itself back to its pool in LateUpdate as soon as it stops
 * playing, after first firing an optional one-time end callback. While playing it can follow a
 * target transform, and its pitch tracks Time.timeScale. Callers must start playback in the same
 * frame they spawn it, or it is returned at once.
 */
using System;
using UnityEngine;

public class PoolableAudioSource : MonoBehaviour
{
    [SerializeField]
    private AudioSource audioSource;

    public AudioSource Audio { get { return audioSource; } }

    // pool
    public AudioSourcePool.Pool Pool;

    private Action OnEndPlay;

    private bool hasCallback;

    private bool hasTarget;

    private Transform target;

    public void SetCallback(Action cb)
    {
        this.hasCallback = true;
        this.OnEndPlay = cb;
    }

    public void SetTarget(Transform target)
    {
        this.hasTarget = true;
        this.target = target;
    }

    private void Update()
    {
        // A timeScale of 0.5 plays at half pitch.
        audioSource.pitch = Time.timeScale;
        if (hasTarget)
        {
            if (target == null)
            {
                hasTarget = false;
                target = null;
                return;
            }
            transform.position = target.position;
        }
    }

    private void LateUpdate()
    {
        if (!audioSource.isPlaying)
        {
            if (hasCallback)
            {
                hasCallback = false;
                OnEndPlay();
                OnEndPlay = null;
            }
            if (hasTarget)
            {
                hasTarget = false;
                target = null;
            }
            AudioSourcePool.Despawn(this);
        }
    }
}
