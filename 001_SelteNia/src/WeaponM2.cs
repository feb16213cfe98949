/*
 * Twin-barrel automatic gun that alternates barrels and spawns a pooled bullet on each shot; when
 * mounted on a car it also spawns a pooled shell casing. FixedUpdate counts down the 0.1 s
 * cooldown and keeps calling Fire while fire is held. OnFire sets up the flash for the barrel
 * used, launches the bullet and drops the weapon when the last round is spent. Update then plays
 * each barrel's flash sprites backwards, one sprite per 0.02 s, and hides the renderer once the
 * sequence runs out. Helicopter-mounted copies skip the shell, vibration, camera shake and car
 * velocity.
 */
using SelteNia;
using UnityEngine;
using UnityEngine.Scripting;

public class WeaponM2 : BaseWeapon
{
	/// <summary>
	/// Created once in the static constructor and shared by every instance; each shell is handed
	/// back to the pool after this delay.
	/// </summary>
	private static readonly WaitForSeconds shellDelay;
	private int shotsLeft = 30;

	public WeaponBullet BulletPrefab;
	public Rigidbody ShellPrefab;
	public Transform ShellPointL;
	public Transform ShellPointR;
	public Sprite[] FlashSpritesL;
	public Sprite[] FlashSpritesR;
	public SpriteRenderer FlashSpriteL;
	public SpriteRenderer FlashSpriteR;

	private float timeToFlashR;
	private float timeToFlashL;
	private int flashSeqenceL;
	private int flashSeqenceR;
	private float shotTimeoutLeft;
	private float BulletSpeed = 50f;

	private const float ShotTimeout = 0.1f;
	private const float FlashFrame = 0.02f;

	/// <summary>
	/// Static, so only the first M2 to wake preloads the 128 bullets and 128 shells.
	/// </summary>
	private static bool M2BulletsPreloaded;

	private bool isBattle;

	public override WeaponPosition Position => WeaponPosition.CENTER_TOP;

	public override bool CanFire => shotTimeoutLeft <= 0f;

	public override float ShotsLeft => shotsLeft;

	public override int ShotsMax => (!isBattle) ? 30 : 150;

	public override string Title => "M2";

	public override string Hint => $"{shotsLeft} shots left";

	private void Awake()
	{
		if (!M2BulletsPreloaded)
		{
			M2BulletsPreloaded = true;
			BulletPool.Preload(BulletPrefab, 128);
			SimplePool.Preload(ShellPrefab.gameObject, 128);
		}
		FlashSpriteR.enabled = false;
		FlashSpriteL.enabled = false;
		base.Awake();
		isBattle = RaceMode.IsBattle;
		// Must follow the isBattle assignment because ShotsMax reads it: 30 rounds normally, 150
		// in battle.
		shotsLeft = ShotsMax;
	}

	protected override void OnPickup(Car car)
	{
		if (car.IsPlayer && !Progression.IsTutorialSeen(TutorialItemId.WEAPON_M2))
		{
			StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.WEAPON_M2, 1f));
		}
	}

	protected override void OnFire()
	{
		shotTimeoutLeft = 0.1f;
		// Parity is taken before the decrement, so from 30 the shots go left, right, left and so
		// on; with infinite bullets the count never changes and the same barrel fires every time.
		bool leftBarrel = shotsLeft % 2 == 0;
		if (!InfiniteBullets)
		{
			shotsLeft--;
		}
		Transform shellPoint;
		if (leftBarrel)
		{
			FlashSpriteL.enabled = true;
			// Counts down from the last sprite index; Update shows each index for 0.02 s and hides
			// the renderer once the index drops below zero.
			flashSeqenceL = FlashSpritesL.Length - 1;
			timeToFlashL = 0.02f;
			shellPoint = ShellPointL;
		}
		else
		{
			FlashSpriteR.enabled = true;
			flashSeqenceR = FlashSpritesR.Length - 1;
			timeToFlashR = 0.02f;
			shellPoint = ShellPointR;
		}
		Quaternion rotation = base.transform.rotation;
		WeaponBullet weaponBullet = BulletPool.Spawn(BulletPrefab, Nozzle, rotation);
		weaponBullet.IsHeliBullet = IsForHelicopter;
		Vector3 up = base.transform.up;
		Rigidbody component = weaponBullet.GetComponent<Rigidbody>();
		component.angularVelocity = new Vector3(0f, 0f, 0f);
		if (!IsForHelicopter)
		{
			Vector3 position = shellPoint.position;
			Rigidbody component2 = SimplePool.Spawn(ShellPrefab.gameObject, position, rotation).GetComponent<Rigidbody>();
			weaponBullet.Shooter = Car.gameObject;
			Physics.IgnoreCollision(weaponBullet.GetComponent<Collider>(), carCollider);
			Physics.IgnoreCollision(component2.GetComponent<Collider>(), carCollider);
			// The car's forward speed is added to the muzzle speed, so a car at 20 fires at 20 +
			// 50 = 70 along the weapon's up axis.
			component.velocity = up * Car.CarPhysics.ForwardVelocityMagnitude + up * BulletSpeed;
			component2.velocity = Car.CarPhysics.Velocity;
			component2.rotation = Car.CarPhysics.RB.rotation;
			component2.position = position;
			// The sign of the shell point's local x pushes the casing outward on whichever side
			// that barrel sits.
			component2.AddForce(base.transform.right * Mathf.Sign(shellPoint.localPosition.x), ForceMode.Impulse);
			component2.angularVelocity = new Vector3(0f, 0f, Random.Range(-250f, 250f));
			SimplePool.Despawn(component2.gameObject, shellDelay);
			Car.CarInput.Vibrate(0.2f, 0.05f);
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
	}

	private void FixedUpdate()
	{
		// At a 0.02 s fixed step the 0.1 s cooldown lasts five steps before held fire triggers the
		// next shot.
		if (shotTimeoutLeft > 0f)
		{
			shotTimeoutLeft -= Time.fixedDeltaTime;
		}
		else if (IsFirePressed)
		{
			Fire();
		}
	}

	private void Update()
	{
		if (flashSeqenceL >= 0)
		{
			FlashSpriteL.sprite = FlashSpritesL[flashSeqenceL];
			timeToFlashL -= Time.deltaTime;
			if (timeToFlashL <= 0f)
			{
				flashSeqenceL--;
				timeToFlashL = 0.02f;
			}
		}
		else
		{
			FlashSpriteL.enabled = false;
		}
		if (flashSeqenceR >= 0)
		{
			FlashSpriteR.sprite = FlashSpritesR[flashSeqenceR];
			timeToFlashR -= Time.deltaTime;
			if (timeToFlashR <= 0f)
			{
				flashSeqenceR--;
				timeToFlashR = 0.02f;
			}
		}
		else
		{
			FlashSpriteR.enabled = false;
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

	static WeaponM2()
	{
		shellDelay = new WaitForSeconds(5f);
	}
}
