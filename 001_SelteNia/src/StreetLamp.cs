/*
 * Runs a street lamp that switches between an upright and a fallen state, each with its own
 * sprite, colliders, mass and drag. While upright, the lamp is held at startPosition: contacts
 * with anything other than a car move it back there with MovePosition. A car knocks the lamp over
 * and registers the hit on its CarPhysics in either of two cases: the car is faster than
 * DestroySpeedKMH, or it is touching the lamp after the lamp has drifted more than 0.1 from its
 * anchor. startPosition is captured in Start and again when pending addition ends.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class StreetLamp : MonoBehaviour, ITrackObject
{
	private bool isUpright = true;

	public GameObject UprightSprite;

	public GameObject SidewaysSprite;

	public Collider UprightCollider;

	public Collider[] SidewaysColliders;

	/// <summary>
	/// Taken from this object in Awake and handed to the car's RegisterHit when the lamp falls.
	/// </summary>
	private HittableObject Hittable;

	/// <summary>
	/// Stored as a Vector2, so the anchor and the drift check ignore z.
	/// </summary>
	public Vector2 startPosition;

	public SpriteRenderer Lamp;

	public float MassUpright = 2f;

	public float MassSideways = 1f;

	public float DragUpright = 5f;

	public float DragSideways = 1f;

	public float DestroySpeedKMH = 70f;

	private Rigidbody rb;

	public bool IsPendingAddition;

	private bool isSubscribed;

	private void Awake()
	{
		Hittable = GetComponent<HittableObject>();
		rb = GetComponent<Rigidbody>();
		// SetUpright writes rb.mass and rb.drag, so rb must be fetched first.
		SetUpright(upright: true);
	}

	private void Start()
	{
		startPosition = base.transform.position;
	}

	private void SetUpright(bool upright)
	{
		isUpright = upright;
		Lamp.enabled = upright;
		rb.mass = (upright ? MassUpright : MassSideways);
		rb.drag = (upright ? DragUpright : DragSideways);
		UprightSprite.SetActive(isUpright);
		SidewaysSprite.SetActive(!isUpright);
		UprightCollider.enabled = isUpright;
		for (int i = 0; i < SidewaysColliders.Length; i++)
		{
			SidewaysColliders[i].enabled = !upright;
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
		if (other.gameObject.CompareTag("Car"))
		{
			SelteNia.CarPhysics component = other.gameObject.GetComponent<SelteNia.CarPhysics>();
			// Example: at 80 km/h the lamp falls at once; at 60 km/h it only falls if the push
			// moves it more than 0.1, which OnCollisionStay or OnCollisionExit then catches.
			if (isUpright && component.SpeedKMH > DestroySpeedKMH)
			{
				SetUpright(upright: false);
				component.RegisterHit(Hittable);
			}
		}
		else
		{
			// This reset runs whether the lamp is upright or fallen.
			rb.MovePosition(startPosition);
		}
	}

	private void OnCollisionExit(Collision other)
	{
		// The distance is measured in x and y only; drift of 0.1 or less counts as still in place.
		if (isUpright && Vector2.Distance(base.transform.position, startPosition) > 0.1f)
		{
			if (other.gameObject.CompareTag("Car"))
			{
				SelteNia.CarPhysics component = other.gameObject.GetComponent<SelteNia.CarPhysics>();
				SetUpright(upright: false);
				component.RegisterHit(Hittable);
			}
			else
			{
				rb.MovePosition(startPosition);
			}
		}
	}

	private void OnCollisionStay(Collision other)
	{
		if (isUpright && Vector2.Distance(base.transform.position, startPosition) > 0.1f)
		{
			if (other.gameObject.CompareTag("Car"))
			{
				SelteNia.CarPhysics component = other.gameObject.GetComponent<SelteNia.CarPhysics>();
				SetUpright(upright: false);
				component.RegisterHit(Hittable);
			}
			else
			{
				rb.MovePosition(startPosition);
			}
		}
	}

	public void SetPendingAddition(bool pending)
	{
		IsPendingAddition = pending;
		UprightCollider.enabled = !pending;
		if (!pending)
		{
			// Re-anchors the lamp where it was placed, so the snap-back targets the new spot.
			startPosition = base.transform.position;
		}
	}

	public float GetRadius()
	{
		return 3f;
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
		Msg.UnsubscribeBool("msg.on_ed_test_drive", OnTestDrive);
	}
}
