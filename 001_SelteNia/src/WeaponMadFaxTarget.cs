/*
 * Sheet joined by a fixed joint to its parent car that catches fax particles. Every particle
 * collision spawns a paper on the car and adds one input side effect, which is removed after that
 * paper's own lifetime. A shielded target ignores hits.
 */
using System.Collections.Generic;
using SelteNia;
using UnityEngine;
using UnityEngine.Scripting;

public class WeaponMadFaxTarget : MonoBehaviour
{
	private Car car;

	public WeaponMadFaxPaper PaperPrefab;

	private BoxCollider BoxCol;

	private FixedJoint Joint;

	private CarInput carInput;

	public bool IsShielded;

	private List<ParticleCollisionEvent> colEvents;

	public Collider Collider => BoxCol;

	private void Start()
	{
		colEvents = new List<ParticleCollisionEvent>();
		Joint = GetComponent<FixedJoint>();
		BoxCol = GetComponent<BoxCollider>();
		car = GetComponentInParent<Car>();
		carInput = car.CarInput;
		Joint.autoConfigureConnectedAnchor = true;
		Joint.connectedBody = car.CarPhysics.RB;
		Vector2 capsuleColliderSize = car.CarSO.CapsuleColliderSize;
		// The box spans the car's width, a fifth of its length and 10 units of depth; the centre
		// is raised by half the height so the box starts at the pivot.
		BoxCol.size = new Vector3(capsuleColliderSize.x, capsuleColliderSize.y * 0.2f, 10f);
		BoxCol.center = new Vector3(0f, BoxCol.size.y * 0.5f, 0f);
	}

	private void OnParticleCollision(GameObject other)
	{
		if (IsShielded)
		{
			return;
		}
		int eventCount = other.GetComponent<ParticleSystem>().GetCollisionEvents(base.gameObject, colEvents);
		for (int i = 0; i < eventCount; i++)
		{
			WeaponMadFaxPaper weaponMadFaxPaper = Object.Instantiate(PaperPrefab, base.transform, false);
			// Random point within a circle of half the box width around the box centre.
			weaponMadFaxPaper.transform.localPosition = BoxCol.center + (Vector3)(Random.insideUnitCircle * BoxCol.size.x * 0.5f);
			weaponMadFaxPaper.transform.localRotation = Quaternion.identity;
			// Divides out the parent's x scale so the paper keeps its own size under a scaled car.
			weaponMadFaxPaper.transform.localScale = Vector3.one * (1f / base.transform.parent.lossyScale.x);
			weaponMadFaxPaper.TTL = Random.Range(5f, 10f);
			AddSideEffectFor(weaponMadFaxPaper.TTL);
		}
	}

	private void AddSideEffectFor(float ttl)
	{
		carInput.AddSideEffect();
		// Each side effect gets its own Invoke, so three papers schedule three separate removals,
		// each running as its paper expires.
		Invoke("RemoveSideEffect", ttl);
	}

	private void RemoveSideEffect()
	{
		carInput.RemoveSideEffect();
	}
}
