/*
 * Gives a car a steering bias from a trigger child: entering a trigger sets the bias to
 * SteeringBias, and leaving one sets it to zero. FixedUpdate picks a random multiplier between 0.8
 * and 1.2 every 1 to 2 seconds, which GetSteeringBias applies.
 */
using UnityEngine;

namespace SelteNia
{
	public class CarSensor : MonoBehaviour
	{
		public float SteeringBias;
		public float SideMultiplier;
		public float DirectionMultiplier;

		private float steeringBias;
		private float steeringBiasVariety;
		private float steeringBiasVarietyTimeout;

		private void OnTriggerEnter(Collider other)
		{
			steeringBias = SteeringBias;
		}

		private void OnTriggerExit(Collider other)
		{
			steeringBias = 0f;
		}

		private void FixedUpdate()
		{
			// The timeout and multiplier start at 0, so the first FixedUpdate draws a multiplier;
			// before that, GetSteeringBias returns 0.
			if ((steeringBiasVarietyTimeout -= Time.fixedDeltaTime) < 0)
			{
				steeringBiasVarietyTimeout = Random.Range(1f, 2f);
				steeringBiasVariety = Random.Range(0.8f, 1.2f);
			}
		}

		internal float GetSteeringBias()
		{
			return steeringBias * steeringBiasVariety;
		}

		/// <summary>
		/// Makes physics ignore collisions between this collider and the parent's collider, then
		/// enables this collider.
		/// </summary>
		internal void Arm()
		{
			Physics.IgnoreCollision(GetComponent<Collider>(), transform.parent.GetComponent<Collider>(), true);
			GetComponent<Collider>().enabled = true;
		}
	}
}
