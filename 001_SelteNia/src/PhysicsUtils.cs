/*
 * Applies an explosion at a point. It plays the effect and sound, collects colliders within the
 * radius, damages cars and trees according to distance, kills observers and pushes any rigidbody
 * found. Results go into a shared 64-slot buffer, so at most 64 colliders are affected per
 * explosion.
 */
using SelteNia;
using UnityEngine;

public static class PhysicsUtils
{
	private static Collider[] explosionVictims = new Collider[64];
	private static Collider[] collisionChecks = new Collider[16];

	/// <summary>
	/// Create an explosion of a given radius and power with damage attributed to a given car.
	/// </summary>
	public static void CreateExplosion(Car sourceCar, Vector3 position, float radius = 10f, float power = 50f)
	{
		GraphicsResources.AddExplosionAt(position);
		AudioResources.PlayExplosion(position);

		var count = Physics.OverlapSphereNonAlloc(position, radius, explosionVictims);
		for (var i = 0; i < count; ++i)
		{
			var collider = explosionVictims[i];
			var rigidbody = collider.GetComponent<Rigidbody>();

			if (collider.gameObject.CompareTag("Car"))
			{
				Car car = collider.GetComponent<Car>();
				if (car != null)
				{
					// Vector2.Distance drops the z components. The factor is 1 at the centre and 0
					// at the radius, and damage runs from 10% of power up to full power. Example:
					// radius 10, power 50, 5 units away gives factor 0.5 and 27.5 damage.
					var distance = Mathf.InverseLerp(radius, 0.0f, Vector2.Distance(position, collider.transform.position));
					car.CarHealth.TakeDamage(sourceCar, Mathf.Lerp(power * 0.1f, power, distance));
				}
			}
			else if (collider.gameObject.CompareTag("Observer"))
			{
				collider.gameObject.GetComponent<Observer>().Kill();
			}
			else if (collider.gameObject.CompareTag("Tree") && collider.gameObject.TryGetComponent<TreeObject>(out var tree))
			{
				var distance = Mathf.InverseLerp(radius, 0.0f, Vector2.Distance(position, collider.transform.position));
				tree.DealDamage(Mathf.Lerp(power * 0.1f, power, distance));
			}

			// The force is 30 times power, e.g. 1500 for the default power of 50, with falloff
			// over the same radius.
			if (rigidbody != null)
				rigidbody.AddExplosionForce(30 * power, position, radius);
		}
	}
}
