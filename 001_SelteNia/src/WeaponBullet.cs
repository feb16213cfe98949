/*
 * Bullet that expires after a lifetime, damages cars it hits, and returns to its pool or is
 * destroyed. OnEnable resets the countdown, reattaches the hit particles and re-enables the
 * trails, because a pooled bullet is re-enabled on reuse. A collision detaches the hit effect so
 * it can play where the bullet struck after the bullet despawns.
 */
using SelteNia;
using UnityEngine;

public class WeaponBullet : MonoBehaviour
{
    public BulletPool.Pool Pool;

    public float Lifetime = 3f;

    public float Damage = 15f;

    float lifetime;

    public GameObject Shooter;

    public bool IsHeliBullet;

    public ParticleSystem HitSystem;

    public SpriteRenderer Trail;
    public TrailRenderer TrailRen;

    public bool HasTrailSprite;
    public bool HasTrailRenderer;

    public bool HandleCollision;

    private const string CarTag = "Car";

    void OnEnable()
    {
        lifetime = Lifetime;
        // Reattaches the effect that a previous hit detached.
        if (HitSystem != null && HitSystem.transform.parent != transform)
            HitSystem.transform.SetParent(transform);
        if (HasTrailSprite)
            Trail.enabled = true;
        if (HasTrailRenderer)
            TrailRen.enabled = true;
    }

    protected void Update()
    {
        // A Lifetime of 0 or less never expires by time.
        if (lifetime > 0)
        {
            lifetime -= Time.deltaTime;
            if (lifetime <= 0)
                Despawn();
        }
    }

    public void Despawn()
    {
        if (Pool != null)
        {
            // Clearing the trail keeps a reused bullet from drawing a line from its last position.
            if (HasTrailRenderer)
              TrailRen.Clear();
            BulletPool.Despawn(this);
        }
        else
            Destroy(gameObject);
    }

    protected void OnCollisionEnter(Collision other)
    {
      var go = other.gameObject;
      CarHealth health;
      // Helicopter bullets pass no Car as the source of the damage.
      if (go.CompareTag(CarTag) && go.TryGetComponent(out health))
        health.TakeDamage(IsHeliBullet ? null : Shooter?.GetComponent<Car>(), Damage);
      if (HandleCollision)
      {
        if(HitSystem != null)
        {
          // Detached so the effect keeps playing at the hit point once the bullet is despawned.
          HitSystem.transform.SetParent(null);
          HitSystem.transform.position = transform.position;
          HitSystem.Play();
        }
        if(Trail != null)
        {
          Trail.enabled = false;
        }
        if(TrailRen != null)
        {
          TrailRen.enabled = false;
        }
        Despawn();
      }
    }
}
