/*
 * Pooled railgun slug that shrinks its particle trail every frame and goes inert once the trail
 * radius nears zero. It returns to the pool 5 s after being enabled. Its first collision disables
 * the collider and damages a car-tagged body unless that car has a WeaponShield equipped.
 */
using SelteNia;
using UnityEngine;
using UnityEngine.Scripting;

public class WeaponRailgunBullet : WeaponBullet
{
	private ParticleSystem RailgunTrailFX;
	private Rigidbody rb;
	private CapsuleCollider col;
	private ParticleSystem.ShapeModule shape;
	private SpriteRenderer sr;
	private float bulletLifetime;

	private const float MaxLifetime = 5f;
	private const string CarTag = "Car";

	private void Awake()
	{
		RailgunTrailFX = GetComponent<ParticleSystem>();
		sr = GetComponent<SpriteRenderer>();
		rb = GetComponent<Rigidbody>();
		col = GetComponent<CapsuleCollider>();
	}

	private void OnEnable()
	{
		bulletLifetime = 0f;
		shape = RailgunTrailFX.shape;
		// The trail starts at radius 1 and shrinks by 2 per second, so it runs out about 0.5 s
		// after launch.
		shape.radius = 1f;
		col.enabled = true;
		sr.enabled = true;
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		bulletLifetime += deltaTime;
		if (bulletLifetime > 5f)
		{
			BulletPool.Despawn(this);
		}
		else if (shape.radius < 0.001f)
		{
			// Stops and hides the slug, but it stays out of the pool until the 5 s lifetime ends.
			Deactivate();
		}
		else
		{
			shape.radius -= deltaTime * 2f;
			RailgunTrailFX.Emit(1);
		}
	}

	private void Deactivate()
	{
		sr.enabled = false;
		rb.velocity = Vector3.zero;
		rb.angularVelocity = Vector3.zero;
		col.enabled = false;
	}

	private void OnCollisionEnter(Collision other)
	{
		// Disabled on first contact so one slug hits only once; OnEnable turns the collider back
		// on when the slug is reused.
		col.enabled = false;
		if (!(other.rigidbody == null) && other.gameObject.CompareTag("Car"))
		{
			CarHealth component = other.gameObject.GetComponent<CarHealth>();
			// The check is an exact type match, so a subclass of WeaponShield does not block the
			// damage.
			if (!component.Car.Weapon.IsEquipped || !(component.Car.Weapon.Weapon.GetType() == typeof(WeaponShield)))
			{
				// A helicopter slug deals its damage with no attacking car.
				component.TakeDamage(IsHeliBullet ? null : Shooter.GetComponent<Car>(), Damage);
				other.rigidbody.AddExplosionForce(250f, base.transform.position, 1f, 1f, ForceMode.Impulse);
			}
		}
	}
}
