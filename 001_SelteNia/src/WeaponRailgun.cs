/*
 * Heavy gun with three shots, or 15 in battle, and a 1 s cooldown. FixedUpdate only counts the
 * cooldown down and never calls Fire itself. Each shot restarts a single muzzle flash, which
 * Update plays backwards at 0.02 s per sprite, and launches a pooled railgun bullet. On a car the
 * shot also adds the car's forward speed, vibration and camera shake. The last shot drops the
 * weapon; earlier shots play the reload sound after 0.3 s.
 */
using UnityEngine;
using UnityEngine.Scripting;

public class WeaponRailgun : BaseWeapon
{
	private int shotsLeft = 3;
	private float shotTimeoutLeft;
	private float BulletSpeed = 100f;

	private const float ShotTimeout = 1f;
	private const float FlashFrame = 0.02f;

	/// <summary>
	/// Static, so the 32 pooled bullets are preloaded once for all railguns.
	/// </summary>
	private static bool RailgunBulletsPreloaded;

	public WeaponRailgunBullet BulletPrefab;
	public Sprite[] FlashSprites;
	public SpriteRenderer FlashSprite;

	private float timeToFlash;
	private int flashSeqence;

	private bool isBattle;

	public override WeaponPosition Position => WeaponPosition.CENTER_TOP;

	public override bool CanFire => shotTimeoutLeft <= 0f;

	public override float ShotsLeft => shotsLeft;

	public override int ShotsMax => (!isBattle) ? 3 : 15;

	public override string Title => "Railgun";

	public override string Hint => $"{shotsLeft} shots left";

	private void Awake()
	{
		if (!RailgunBulletsPreloaded)
		{
			RailgunBulletsPreloaded = true;
			BulletPool.Preload(BulletPrefab, 32);
		}
		FlashSprite.enabled = false;
		base.Awake();
		isBattle = RaceMode.IsBattle;
		// Follows the isBattle assignment, so ShotsMax gives 3 or 15.
		shotsLeft = ShotsMax;
	}

	protected override void OnPickup(SelteNia.Car car)
	{
		if (car.IsPlayer)
		{
			StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.WEAPON_RAILGUN, 1f));
		}
	}

	protected override void OnFire()
	{
		shotTimeoutLeft = 1f;
		if (!InfiniteBullets)
		{
			shotsLeft--;
		}
		FlashSprite.enabled = true;
		// With four flash sprites, for example, the sequence shows indices 3, 2, 1, 0, each for at
		// least 0.02 s, before Update hides the renderer.
		flashSeqence = FlashSprites.Length - 1;
		timeToFlash = 0.02f;
		WeaponBullet weaponBullet = BulletPool.Spawn(BulletPrefab, Nozzle, base.transform.rotation);
		weaponBullet.IsHeliBullet = IsForHelicopter;
		Rigidbody component = weaponBullet.GetComponent<Rigidbody>();
		component.angularVelocity = new Vector3(0f, 0f, 0f);
		Vector3 up = base.transform.up;
		if (!IsForHelicopter)
		{
			weaponBullet.Shooter = Car.gameObject;
			// A car at 20 launches the slug at 20 + 100 = 120 along the weapon's up axis.
			component.velocity = up * Car.CarPhysics.ForwardVelocityMagnitude + up * BulletSpeed;
			Physics.IgnoreCollision(weaponBullet.GetComponent<Collider>(), carCollider);
			Car.CarInput.Vibrate(0.25f, 0.2f);
			Msg.Trigger("msg.on_shake_camera", Car.gameObject, 50);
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
	}

	private void Update()
	{
		if (flashSeqence >= 0)
		{
			FlashSprite.sprite = FlashSprites[flashSeqence];
			timeToFlash -= Time.deltaTime;
			if (timeToFlash <= 0f)
			{
				flashSeqence--;
				timeToFlash = 0.02f;
			}
		}
		else
		{
			FlashSprite.enabled = false;
		}
	}

	public override bool OnCarCollision(Collision col)
	{
		return true;
	}

	public override bool TargetInSightFor()
	{
		return Physics.Raycast(Nozzle, base.transform.up, 30f, carLayerMask, QueryTriggerInteraction.Ignore);
	}
}
