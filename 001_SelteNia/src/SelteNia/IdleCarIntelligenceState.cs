/*
 * Idle AI state: it caps acceleration at 0.1 and lasts a random 1–3 s from EnterState, while
 * FixedUpdate returns the remaining time unchanged.
 */
using UnityEngine;

namespace SelteNia
{
	public class IdleCarIntelligenceState : ICarIntelligenceState 
	{
		private Car car;

		public IdleCarIntelligenceState(Car car)
		{
			this.car = car;
		}

		public float FixedUpdate(float dt, float timeLeft)
		{
			return timeLeft;
		}

		public float GetMaxAcceleration()
		{
			return 0.1f;
		}

		public Vector2 GetSteeringTarget()
		{
			// The target is the car's up direction plus a fixed offset; it is not added to the
			// car's position.
			return car.transform.up + new Vector3(0, 3, 0);
		}

		public Vector2 GetLookAheadTarget()
		{
			return car.transform.up + new Vector3(0, 5, 0);
		}

		public float EnterState(ICarIntelligenceState prevState)
		{
			return Random.Range(1f, 3f);
		}
		public bool GetBool(AIVariable var)
		{
			return false;
		}
	    public void OnCollision(Collision col) { }
	}
}
