/*
 * Runs a traffic cone that swaps between an upright and a sideways sprite and collider. A
 * Car-layer object faster than TipOverSpeedKMH knocks it over. So does an Observer- or
 * TrafficCone-tagged object hitting an upright cone with squared relative speed above 1. Tipping
 * over schedules consumption of the Hittable 0.1 s later, and a test-drive message carrying false
 * stands the cone back up.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class TrafficCone : MonoBehaviour, ITrackObject
{
	private bool isUpright = true;

	public GameObject UprightSprite;

	public GameObject SidewaysSprite;

	public Collider UprightCollider;

	public Collider SidewaysCollider;

	public HittableObject Hittable;

	public bool IsPendingAddition;

	/// <summary>
	/// NameToLayer returns -1 when no layer is named Car, and then no object matches this check.
	/// </summary>
	private int carLayer;

	private const string ObserverTag = "Observer";

	private const string ConeTag = "TrafficCone";

	public float TipOverSpeedKMH = 10f;

	private bool isSubscribed;

	private void Awake()
	{
		carLayer = LayerMask.NameToLayer("Car");
		SetUpright(upright: true);
	}

	private void SetUpright(bool upright)
	{
		isUpright = upright;
		UprightSprite.SetActive(isUpright);
		SidewaysSprite.SetActive(!isUpright);
		UprightCollider.enabled = isUpright;
		SidewaysCollider.enabled = !isUpright;
		if (!upright)
		{
			// Consume is invoked by name, so renaming that method silences this call.
			Invoke("Consume", 0.1f);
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
		if (IsPendingAddition)
		{
			return;
		}
		if (other.gameObject == base.gameObject)
		{
			return;
		}
		if (other.gameObject.layer == carLayer)
		{
			// This branch does not check isUpright, so each fast car hit schedules another
			// Consume; the IsConsumed check there makes the repeats do nothing.
			if (other.gameObject.GetComponent<SelteNia.Car>().CarPhysics.SpeedKMH > TipOverSpeedKMH)
			{
				SetUpright(upright: false);
			}
		}
		else if ((other.gameObject.CompareTag("Observer") || other.gameObject.CompareTag("TrafficCone")) && isUpright && other.relativeVelocity.sqrMagnitude > 1f)
		{
			SetUpright(upright: false);
			// Consumes immediately; the delayed Consume from SetUpright then finds it already
			// consumed.
			Hittable.Consume(null);
		}
	}

	public void SetPendingAddition(bool pending)
	{
		IsPendingAddition = pending;
		UprightCollider.enabled = !pending;
	}

	public float GetRadius()
	{
		return 0.5f;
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
		if (!isSubscribed)
		{
			isSubscribed = true;
			Msg.SubscribeBool("msg.on_ed_test_drive", OnTestDrive);
		}
	}

	private void OnDestroy()
	{
		// Unsubscribes only when OnEnable actually subscribed.
		if (isSubscribed)
		{
			Msg.UnsubscribeBool("msg.on_ed_test_drive", OnTestDrive);
		}
	}
}
