/*
 * Semi-automatic nail gun: FixedUpdate counts down a 0.25 s cooldown and fires again while fire is
 * held. Each shot emits one fume puff and launches a pooled bullet from an offset nozzle. It then
 * drops the weapon on the last round, or otherwise plays the reload sound 0.3 s later. Rounds are
 * 30, or 150 in battle; helicopter copies shoot at the fixed bullet speed only.
 */
using UnityEngine;
using UnityEngine.Scripting;

public class WeaponNailgun : BaseWeapon
{
	private int shotsLeft = 30;
	private float shotTimeoutLeft;

	public WeaponBullet BulletPrefab;
	public ParticleSystem FumeFX;

	private float BulletSpeed = 60f;
	/// <summary>
	/// Added to Nozzle in world space, so it does not turn with the weapon.
	/// </summary>
	public Vector3 NozzleOffset = new Vector3(0.2f, 0f, 0f);

	private const float ShotTimeout = 0.25f;
	/// <summary>
	/// Static, so only the first nailgun to wake preloads the 64 pooled bullets.
	/// </summary>
	private static bool NailgunBulletsPreloaded;

	private bool isBattle;

	public override WeaponPosition Position => WeaponPosition.CENTER_TOP;

	public override bool CanFire => shotTimeoutLeft <= 0f;

	public override float ShotsLeft => shotsLeft;

	public override int ShotsMax => (!isBattle) ? 30 : 150;

	public override string Title => "Nailgun";

	public override string Hint => $"{shotsLeft} shots left";

	private void Awake()
	{
		if (!NailgunBulletsPreloaded)
		{
			NailgunBulletsPreloaded = true;
			BulletPool.Preload(BulletPrefab, 64);
		}
		base.Awake();
		isBattle = RaceMode.IsBattle;
		// Read after isBattle is set because ShotsMax depends on it.
		shotsLeft = ShotsMax;
	}

	protected override void OnPickup(SelteNia.Car car)
	{
		if (car.IsPlayer)
		{
			StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.WEAPON_NAILGUN, 1f));
		}
	}

	protected override void OnFire()
	{
		shotTimeoutLeft = 0.25f;
		FumeFX.Emit(1);
		if (!InfiniteBullets)
		{
			shotsLeft--;
		}
		WeaponBullet weaponBullet = BulletPool.Spawn(BulletPrefab, Nozzle + NozzleOffset, base.transform.rotation);
		weaponBullet.IsHeliBullet = IsForHelicopter;
		Vector3 up = base.transform.up;
		Rigidbody component = weaponBullet.GetComponent<Rigidbody>();
		component.angularVelocity = new Vector3(0f, 0f, 0f);
		if (!IsForHelicopter)
		{
			weaponBullet.Shooter = Car.gameObject;
			Physics.IgnoreCollision(weaponBullet.GetComponent<Collider>(), carCollider);
			// A car at 20 gives a nail speed of 20 + 60 = 80; the shake strength of 20 is lower
			// than the 50 the M2 uses.
			component.velocity = up * Car.CarPhysics.ForwardVelocityMagnitude + up * BulletSpeed;
			Car.CarInput.Vibrate(0.12f, 0.05f);
			Msg.Trigger("msg.on_shake_camera", Car.gameObject, 20);
		}
		else
		{
			component.velocity = up * BulletSpeed;
		}
		if (shotsLeft == 0)
		{
			Drop();
		}
		else
		{
			Invoke("PlayReloadSound", 0.3f);
		}
	}

	private void FixedUpdate()
	{
		if (shotTimeoutLeft > 0f)
		{
			shotTimeoutLeft -= Time.fixedDeltaTime;
		}
		else if (IsFirePressed)
		{
			Fire();
		}
	}

	public override bool OnCarCollision(Collision col)
	{
		return true;
	}

	public override bool TargetInSightFor()
	{
		// Reports a target when a car collider lies within 20 units along the weapon's up axis.
		return Physics.Raycast(Nozzle, base.transform.up, 20f, carLayerMask, QueryTriggerInteraction.Ignore);
	}
}
