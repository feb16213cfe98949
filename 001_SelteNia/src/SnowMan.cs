/*
 * Runs a breakable snowman that is either one intact body with its own Rigidbody or a set of loose
 * pieces that fly apart. Awake records each piece's local pose, and SetUpright either puts the
 * pieces back and rebuilds the body Rigidbody, or gives every piece its own Rigidbody with an
 * impulse and consumes the Hittable 0.1 s later. A collision that is hard enough, or one with a
 * ColdWeapon-tagged object, breaks it. A test-drive message carrying false rebuilds it. The
 * isIntact flag stops a broken snowman from reacting to further collisions.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class SnowMan : MonoBehaviour, ITrackObject
{
	public Collider IntactCollider;

	public Collider[] BrokenColliders;

	/// <summary>
	/// Index-aligned with BrokenColliders, so SetUpright(true) puts piece i back at entry i;
	/// resizing BrokenColliders after Awake breaks that pairing.
	/// </summary>
	private Vector3[] InitialPiecePositions;

	private Quaternion[] InitialPieceRotations;

	public HittableObject Hittable;

	public ParticleSystem HitParticleSystem;

	public bool IsPendingAddition;

	private const string ColdWeaponTag = "ColdWeapon";

	private bool isIntact = true;

	private bool isSubscribed;

	public float TipOverSpeedKMH = 30f;

	private void Awake()
	{
		InitialPiecePositions = new Vector3[BrokenColliders.Length];
		InitialPieceRotations = new Quaternion[BrokenColliders.Length];
		for (int i = 0; i < BrokenColliders.Length; i++)
		{
			InitialPiecePositions[i] = BrokenColliders[i].transform.localPosition;
			InitialPieceRotations[i] = BrokenColliders[i].transform.localRotation;
		}
		// Also sets isIntact and gives the body its Rigidbody, which SetUpright(true) adds.
		SetUpright(upright: true);
	}

	private void SetUpright(bool upright, float speedKMH = 10f)
	{
		for (int i = 0; i < BrokenColliders.Length; i++)
		{
			if (upright)
			{
				Rigidbody pieceRigidbody = BrokenColliders[i].gameObject.GetComponent<Rigidbody>();
				if (pieceRigidbody != null)
				{
					// The piece Rigidbody is removed before the pose is reset, so the restored
					// pieces stay where they are put.
					UnityEngine.Object.Destroy(pieceRigidbody);
				}
				BrokenColliders[i].transform.localPosition = InitialPiecePositions[i];
				BrokenColliders[i].transform.localRotation = InitialPieceRotations[i];
			}
			else
			{
				Rigidbody pieceRigidbody = BrokenColliders[i].gameObject.AddComponent<Rigidbody>();
				pieceRigidbody.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
				pieceRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
				pieceRigidbody.mass = 0.1f;
				pieceRigidbody.drag = 1f;
				pieceRigidbody.angularDrag = 3f;
				// The impulse grows with impact speed: at 50 km/h it is 50 * 0.1 * 0.1 = 0.5,
				// applied from the snowman's centre with a radius of 2.
				pieceRigidbody.AddExplosionForce(speedKMH * 0.1f * pieceRigidbody.mass, base.transform.position, 2f, 1f, ForceMode.Impulse);
				HitParticleSystem.Play();
			}
			BrokenColliders[i].enabled = !upright;
		}
		IntactCollider.enabled = upright;
		isIntact = upright;
		if (!upright)
		{
			// Only the pieces simulate once the snowman is broken; the body loses its Rigidbody.
			UnityEngine.Object.Destroy(base.GetComponent<Rigidbody>());
			Invoke("Consume", 0.1f);
			return;
		}
		Rigidbody bodyRigidbody = base.gameObject.AddComponent<Rigidbody>();
		// Re-reading picks up whichever Rigidbody the object ends up with, since Unity allows only
		// one per GameObject.
		bodyRigidbody = base.gameObject.GetComponent<Rigidbody>();
		if (bodyRigidbody != null)
		{
			bodyRigidbody.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
			bodyRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
			bodyRigidbody.mass = 1f;
			bodyRigidbody.drag = 1f;
			bodyRigidbody.angularDrag = 3f;
		}
		else
		{
			Debug.LogWarning("Snowman rigidbody is null!");
		}
	}

	private void Consume()
	{
		if (!Hittable.IsConsumed)
		{
			Hittable.Consume(null);
		}
	}

	private void OnCollisionEnter(Collision other)
	{
		if (!isIntact)
		{
			return;
		}
		if (IsPendingAddition)
		{
			return;
		}
		if (other.gameObject == base.gameObject)
		{
			return;
		}
		// Example: a relative speed of 5 gives 54. If the other body weighs under 3 or has no
		// Rigidbody, this drops to 10.8, which stays below the default threshold of 30.
		float impactSpeedKMH = other.relativeVelocity.magnitude * 10.799999f;
		if (other.rigidbody == null || other.rigidbody.mass < 3f)
		{
			impactSpeedKMH *= 0.2f;
		}
		// A ColdWeapon tag breaks the snowman at any speed.
		if (impactSpeedKMH > TipOverSpeedKMH || other.gameObject.CompareTag("ColdWeapon"))
		{
			SetUpright(upright: false, impactSpeedKMH);
			if (other.gameObject.CompareTag("Car"))
			{
				Msg.Trigger("msg.on_car_speed_boost", other.gameObject, 10);
			}
		}
	}

	public void SetPendingAddition(bool pending)
	{
		IsPendingAddition = pending;
		// Only the intact collider is switched; isIntact and the pieces are left as they are.
		IntactCollider.enabled = !pending;
	}

	public float GetRadius()
	{
		return 1.5f;
	}

	private void OnTestDrive(bool isTestDrive, bool isAi)
	{
		if (!isTestDrive)
		{
			SetUpright(upright: true);
		}
	}

	private void OnEnable()
	{
		// The flag is never cleared, so one subscription lasts from the first enable until
		// OnDestroy.
		if (!isSubscribed)
		{
			isSubscribed = true;
			Msg.SubscribeBool("msg.on_ed_test_drive", OnTestDrive);
		}
	}

	private void OnDestroy()
	{
		Msg.UnsubscribeBool("msg.on_ed_test_drive", OnTestDrive);
	}
}
