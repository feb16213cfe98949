/*
 * AI state that steers a car toward an Observer in the nearest available CrowdCircle, skipping
 * observers flagged IsBullet. The target is chosen again whenever it is missing or becomes
 * IsBullet. FixedUpdate returns 0 as soon as the car's weapon can fire, and otherwise returns the
 * remaining time.
 */
using System.Linq;
using UnityEngine;

namespace SelteNia
{
	public class SeekingPedestrianCarIntelligenceState : ICarIntelligenceState
	{
		private Car car;
		private Observer target;

		public SeekingPedestrianCarIntelligenceState(Car car) 
		{ 
			this.car = car; 
		}

		public Vector2 GetSteeringTarget()
		{
			// With no target, both aim points fall back to the world origin.
			if (target == null) return Vector2.zero;
			return Vector2.Lerp(car.CarPhysics.Position, target.transform.position, 0.1f);
		}

		public Vector2 GetLookAheadTarget()
		{
			if (target == null) return Vector2.zero;
			// The look-ahead aims past the observer, at its up vector plus one more unit of y, and
			// then takes a fifth of the way there from the car.
			return Vector2.Lerp(car.CarPhysics.Position, target.transform.position + target.transform.up + new Vector3(0,1,0), 0.2f);
		}

		public float FixedUpdate(float dt, float timeLeft)
		{
			if (target == null || target.IsBullet)
			{
				var pos = car.CarPhysics.Position;

				CrowdCircle randomCrowdCircle = CrowdCircle.Available.OrderBy(z => Vector2.Distance(pos, z.transform.position)).FirstOrDefault();

				if (randomCrowdCircle != null)
				{
					target = randomCrowdCircle.gameObject.GetComponentsInChildren<Observer>()
						.Where(o => !o.IsBullet).FirstOrDefault();
				}
	        }
	        if (car.Weapon.Weapon.CanFire) 
			{ return 0; }

	        return timeLeft;
		}

		public float GetMaxAcceleration()
		{
			return 2;
		}

		public float EnterState(ICarIntelligenceState prevState)
		{
			target = null;
			var pos = car.CarPhysics.Position;

			CrowdCircle randomCrowdCircle = CrowdCircle.Available.OrderBy(z => Vector2.Distance(pos, z.transform.position)).FirstOrDefault();

			if(randomCrowdCircle != null)
			{
				target = randomCrowdCircle.gameObject.GetComponentsInChildren<Observer>()
					.Where(o => !o.IsBullet).FirstOrDefault();
			}

			if (target == null)
			{
				// If there is no crowd circle or no eligible observer, the state has zero length;
				// otherwise it lasts a random 3–10 s.
				return 0;
			}
			return Random.Range(3f, 10f);
		}
		public bool GetBool(AIVariable var)
		{
			return false;
		}

	    public void OnCollision(Collision col) { }
	}
}
