/*
 * AI state that chases another car and raises flags when it hits that car or stays near it too
 * long. FixedUpdate picks the nearest car that is neither this one nor totalled, and leaves out
 * player cars in campaigns with difficulty below 0.45. It also times how long the two positions
 * stay under 36 by QuickSqrMagnitude. OnCollision records hits on the target or, on a coin flip,
 * switches to another car that was bumped.
 */
using System.Linq;
using UnityEngine;

namespace SelteNia
{
	public class SeekingTargetCarIntelligenceState : ICarIntelligenceState 
	{
		private Car car;
		private Car targetCar = null;
		private bool hasHitTarget = false;
		private float timeCloseToTarget = 0f;
		private float maxTimeCloseToTarget;
		private int carLayer;
		private bool isCampaign;

		public SeekingTargetCarIntelligenceState(Car car) 
		{
			carLayer = LayerMask.NameToLayer("Car");
			this.car = car; 
			// Campaign mode is read once, at construction.
			isCampaign = RaceMode.IsCampaign;
		}

		public Vector2 GetSteeringTarget()
		{
			if (targetCar == null) return Vector2.zero;
			return Vector2.Lerp(car.CarPhysics.Position, targetCar.transform.position, 0.1f);
		}

		public Vector2 GetLookAheadTarget()
		{
			if (targetCar == null) return Vector2.zero;
			return Vector2.Lerp(car.CarPhysics.Position, targetCar.transform.position + targetCar.transform.up + new Vector3(0, targetCar.CarPhysics.VelocityMagnitude, 0), 0.2f);
		}

		public float FixedUpdate(float dt, float timeLeft)
		{
			if (targetCar == null || targetCar.CarHealth.Totalled)
			{
				var pos = car.CarPhysics.Position;
				if (isCampaign && Campaign.Current.Difficulty < 0.45f)
	            {
					targetCar = Car.CarsInGame
						.Where(c => c != car && !c.CarHealth.Totalled && !c.IsPlayer).OrderBy(z => Vector2.Distance(pos, z.transform.position)).FirstOrDefault();
				}
				else
	            {
					targetCar = Car.CarsInGame
						.Where(c => c != car && !c.CarHealth.Totalled).OrderBy(z => Vector2.Distance(pos, z.transform.position)).FirstOrDefault();
	            }

				if (targetCar == null)
				{
					Debug.LogWarning("Target car is null after trying to choose the closest one!", car.gameObject);
					// When no candidate exists, a warning is logged and 2 s is returned instead of
					// the remaining time.
					return 2f;
	            }
			}
			if (targetCar != null)
			{
				if (Vectors.QuickSqrMagnitude(targetCar.CarPhysics.Position, car.CarPhysics.Position) < 36)
				{
					// The timer rises while the cars are near and falls while they are apart, and
					// it stops falling once at or below zero. For example, 2 s near followed by 1
					// s apart leaves 1 s.
					timeCloseToTarget += dt;
				}
				else if (timeCloseToTarget > 0)
				{
					timeCloseToTarget -= dt;
				}
			}
			if (targetCar == null || targetCar.CarHealth.Totalled)
			{ return 0; }
			return timeLeft;
		}

		public float GetMaxAcceleration()
		{
			return 2;
		}

		public float EnterState(ICarIntelligenceState prevState)
		{
			hasHitTarget = false;
			// Each entry draws a new 5–15 s limit and resets the hit flag and the timer.
			maxTimeCloseToTarget = Random.Range(5f,15f);
			timeCloseToTarget = 0;
			return Random.Range(3f, 10f);
		}
		public bool GetBool(AIVariable var)
		{
			switch(var)
	        {
	            case AIVariable.HAS_HIT_TARGET:
					return hasHitTarget;
				case AIVariable.CLOSE_TO_TARGET_TOO_LONG:
					return timeCloseToTarget > maxTimeCloseToTarget;
	        }
			return false;
		}

	    public void OnCollision(Collision col) 
		{ 
			if (targetCar != null && col.gameObject == targetCar.gameObject)
			{
				hasHitTarget = true;
			}
			else if (col.gameObject.layer == carLayer && Random.value > 0.5f)
	        {
				// A bumped car other than the target becomes the new target on a coin flip. If
				// GetComponent finds no Car, the next FixedUpdate searches again.
				targetCar = col.gameObject.GetComponent<Car>();
			}
		}
	}
}
