/*
 * A placeable barrel that is either upright or tipped over, and that may explode when something
 * hits it. OnCollisionEnter chooses what happens from what hit it. A car faster than
 * TipOverSpeedKMH, or an object tagged Bullet, tips the barrel and tries to explode it. Other
 * objects tip it over, depending on impact speed. SetUpright swaps the sprites and colliders and,
 * when tipping, schedules the hittable to be consumed. When a test drive ends, the barrel is
 * restored upright.
 */
using SelteNia;

using UnityEngine;
using UnityEngine.Audio;

public class Barrel : MonoBehaviour, ITrackObject
{
	public float TipOverSpeedKMH = 30f;
	private bool isAlreadyExploded;
	private bool isUpright = true;
	public GameObject UprightSprite;
	public GameObject SidewaysSprite;
	public Collider UprightCollider;
	public Collider SidewaysCollider;
	public HittableObject Hittable;
	[SerializeField]
	private float explosionForce;
	[SerializeField]
	private AudioMixerGroup mixerGroup;
	public bool IsPendingAddition;
	bool isPendingRemoval;
	int carLayer;

	const string BulletTag = "Bullet";
	
	private void Awake()
	{
		carLayer = LayerMask.NameToLayer("Car");
		SetUpright(true);
	}

	private void SetUpright(bool upright)
	{
		// Every state change clears this flag, so a barrel restored after a test drive can explode
		// again.
		isAlreadyExploded = false;
		isUpright = upright;
		UprightSprite.SetActive(isUpright);
		SidewaysSprite.SetActive(!isUpright);
		UprightCollider.enabled = isUpright;
		SidewaysCollider.enabled = !isUpright;

		if (!upright)
		{
			// Consume runs 0.1 s later and skips if the hittable was already consumed by then.
			Invoke(nameof(Consume), 0.1f);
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
		
		if (other.gameObject == gameObject)
		{
			return;
		}

		if (other.gameObject.layer == carLayer)
		{
			if (other.gameObject.GetComponent<Car>().CarPhysics.SpeedKMH > TipOverSpeedKMH)
			{
				SetUpright(false);
				Explode(other);
			}
		}

		else
		{
			if (other.gameObject.CompareTag(BulletTag))
			{
				SetUpright(false);
				Explode(other);
			}
			else
			{
				if (isUpright)
				{
					// 400 is 20 squared, so an upright barrel hit faster than 20 units/s is tipped
					// and consumed at once. Explode returns immediately for a null collision.
					if (other.relativeVelocity.sqrMagnitude > 400f)
					{
						// pop into air
						SetUpright(false);
						Explode(null);
						Hittable.Consume(null);
						return;
					}
				}

				if (other.relativeVelocity.sqrMagnitude > 4f)
				{
					SetUpright(false);
				}
			}
		}
	}

	private void Explode(Collision other)
	{
		if (other == null)
		{
			return;
		}
		
		if (isAlreadyExploded)
		{
			return;
		}

		// chance of exploding
		if (Random.value <= 0.9f * Mathf.InverseLerp(20f, 0f, other.relativeVelocity.magnitude))
		{
			return;
		}

		isAlreadyExploded = true;
		PhysicsUtils.CreateExplosion(other?.gameObject.GetComponent<Car>(), transform.position);
		SidewaysSprite.SetActive(false);
		SidewaysCollider.enabled = false;
		if (!GameRuntime.GetBool(Const.DontExt) && !isPendingRemoval)
		{
			isPendingRemoval = true;
			ObjectsEditor.Instance.Remove(gameObject);
		}

	}

	public void SetPendingAddition(bool pending)
	{
		IsPendingAddition = pending;
		UprightCollider.enabled = !pending;
	}

	public float GetRadius()
	{
		return 1f;
	}

	private void OnTestDrive(bool isTestDrive, bool isAi)
	{
		if (!isTestDrive)
		{
			SetUpright(true);
		}
	}

	/// <summary>
	/// This flag is never reset, so the subscription is made once per barrel and dropped only in
	/// OnDestroy.
	/// </summary>
	bool isSubscribed;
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
