/*
 * Cannon whose ammunition is a pedestrian object, and a pedestrian is created on pickup. The car
 * reloads by colliding with an object tagged Observer or DeadObserver; that object is retagged,
 * stops colliding with the car and is turned into a bullet. OnFire moves the loaded pedestrian to
 * the nozzle, gives it a rigidbody and launches it, then reloads at once only with infinite
 * bullets or in battle. CanFire enforces a 1 s gap between shots and needs a loaded pedestrian
 * unless bullets are infinite. AI cars that are not rendered get a free reload when checking for
 * targets.
 */
using System;
using SelteNia;
using UnityEngine;
using UnityEngine.Scripting;

public class WeaponPedCannon : BaseWeapon
{
	public GameObject PedestrianPrefab;
	public GameObject SuckedInPedestrian;

	private float BulletSpeed = 50f;
	private int shotsLeft = 5;
	/// <summary>
	/// Time.time of the last shot, compared in CanFire against the 1 s timeout.
	/// </summary>
	private float lastShotTime;

	private const float ShotTimeout = 1f;
	private const string Pedtag = "Observer";
	private const string DeadPedtag = "DeadObserver";

	public SpriteRenderer PedestrianAmmo;

	private bool isAi;
	private bool isBattle;

	public override WeaponPosition Position => WeaponPosition.CENTER_TOP;

	public override bool CanFire
	{
		get
		{
			if (Time.time - lastShotTime < 1f)
			{
				return false;
			}
			if (InfiniteBullets)
			{
				return true;
			}
			bool loaded = SuckedInPedestrian != null;
			if (!loaded && Car.IsPlayer)
			{
				// Sent on every CanFire check while a player's cannon is empty.
				Msg.Trigger("msg.on_hud_message", Car.gameObject, "Drive over a pedestrian to reload the cannon!");
			}
			return loaded;
		}
	}

	public override float ShotsLeft => shotsLeft;

	public override int ShotsMax => (!isBattle) ? 5 : 25;

	public override string Title => "Pedestrian Cannon";

	public override string Hint => (!CanFire) ? "No pedestrian" : "Loaded";

	protected override void OnPickup(Car car)
	{
		isAi = car.IsAI;
		if (!isAi)
		{
			StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.WEAPON_PEDESTRIAN_CANNON, 3f));
		}
		GeneratePedBullet();
		// Set before shotsLeft below because ShotsMax reads it: 5 shots, or 25 in battle.
		isBattle = RaceMode.IsBattle;
		shotsLeft = ShotsMax;
	}

	private void GeneratePedBullet()
	{
		GameObject ped = UnityEngine.Object.Instantiate(PedestrianPrefab, base.transform.position, Quaternion.identity);
		SuckInPedestrian(ped, ped.GetComponent<Collider>());
	}

	protected void Awake()
	{
		PedestrianAmmo.enabled = false;
		base.Awake();
	}

	protected override void OnFire()
	{
		lastShotTime = Time.time;
		if (!InfiniteBullets)
		{
			shotsLeft--;
		}
		else if (SuckedInPedestrian == null)
		{
			GeneratePedBullet();
		}
		GameObject suckedInPedestrian = SuckedInPedestrian;
		suckedInPedestrian.transform.position = Nozzle;
		suckedInPedestrian.transform.rotation = base.transform.rotation;
		Rigidbody rigidbody = suckedInPedestrian.GetComponent<Rigidbody>();
		// A pedestrian may not carry a rigidbody, so one is added on its first launch.
		if (rigidbody == null)
		{
			rigidbody = suckedInPedestrian.AddComponent<Rigidbody>();
		}
		rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
		rigidbody.maxDepenetrationVelocity = 1f;
		rigidbody.drag = 1f;
		rigidbody.angularDrag = 0.5f;
		rigidbody.mass = 4f;
		Vector3 up = base.transform.up;
		if (!IsForHelicopter)
		{
			rigidbody.velocity = up * Car.CarPhysics.ForwardVelocityMagnitude + up * BulletSpeed;
			Car.CarInput.Vibrate(0.3f, 0.2f);
			Msg.Trigger("msg.on_shake_camera", Car.gameObject, 50);
		}
		else
		{
			rigidbody.velocity = up * BulletSpeed;
		}
		SuckedInPedestrian.GetComponent<Observer>().FireFromCannon();
		// Cleared so that the next collision with a pedestrian can load the cannon again.
		SuckedInPedestrian = null;
		PedestrianAmmo.enabled = false;
		// Outside battle and without infinite bullets, the cannon stays empty until the car drives
		// into another pedestrian.
		if (InfiniteBullets || isBattle)
		{
			GeneratePedBullet();
		}
		if (shotsLeft == 0)
		{
			Drop();
		}
	}

	public override bool OnCarCollision(Collision col)
	{
		// A loaded cannon takes no further pedestrian; only the loading collision returns false.
		if (SuckedInPedestrian != null)
		{
			return true;
		}
		GameObject gameObject = col.gameObject;
		if (gameObject.CompareTag("Observer") || gameObject.CompareTag("DeadObserver"))
		{
			SuckInPedestrian(gameObject, col.collider);
			PlayReloadSound();
			return false;
		}
		return true;
	}

	private void SuckInPedestrian(GameObject ped, Collider pedCollider)
	{
		SuckedInPedestrian = ped;
		// Retagging stops this object from matching the Observer tags again.
		ped.tag = BulletTag;
		if (!IsForHelicopter)
		{
			Physics.IgnoreCollision(pedCollider, Car.GetComponent<CapsuleCollider>());
		}
		GameObject shooter = ((!IsForHelicopter) ? Car.gameObject : null);
		SuckedInPedestrian.GetComponent<Observer>().MakeBullet(PedestrianAmmo, shooter, IsForHelicopter);
	}

	private void OnDrawGizmos()
	{
		Vector3 up = base.transform.up;
		Gizmos.DrawLine(Nozzle, base.transform.position + up * 30f);
	}

	public override bool TargetInSightFor()
	{
		if (isAi && !Car.CarGraphics.IsRendered && SuckedInPedestrian == null)
		{
			GeneratePedBullet();
		}
		if (!Physics.Raycast(Nozzle, base.transform.up, out var hitInfo, 30f, carLayerMask, QueryTriggerInteraction.Ignore))
		{
			return false;
		}
		if (IsForHelicopter)
		{
			return true;
		}
		// A car closer than 4 units does not count as a target; a helicopter accepts any hit
		// within 30.
		return hitInfo.distance > 4f;
	}
}
