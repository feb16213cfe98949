/*
 * AI state that drives toward a car-battle weapon zone. It picks the nearest zone that has, or
 * will soon have, a weapon, and otherwise falls back to the zone with the smallest
 * WillHaveWeaponIn. FixedUpdate returns 0 once the car has a weapon equipped or no zone is held.
 */
using System.Linq;
using UnityEngine;

namespace SelteNia
{
	public class RoamingCarIntelligenceState : ICarIntelligenceState
	{
		private Car car;
		private CarBattleWeaponZone targetZone = null;
		/// <summary>
		/// Set when no zone at all is found. FixedUpdate then stops searching, and EnterState never
		/// clears this flag.
		/// </summary>
		private bool failedToGetCarBattleZone = false;

		public RoamingCarIntelligenceState(Car car) 
		{ 
			this.car = car; 
		}

		public Vector2 GetSteeringTarget()
		{
			if (targetZone == null) return car.CarPhysics.Position;
			// Aims a tenth of the way toward the zone; the look-ahead point uses a fifth.
			return Vector2.Lerp(car.CarPhysics.Position, targetZone.transform.position, 0.1f);
		}

		public Vector2 GetLookAheadTarget()
		{
			if (targetZone == null) return car.CarPhysics.Position;
			return Vector2.Lerp(car.CarPhysics.Position, targetZone.transform.position, 0.2f);
		}

		public float FixedUpdate(float dt, float timeLeft)
		{
			if (!failedToGetCarBattleZone)
			{
				if (targetZone == null || !targetZone.HasOrWillHaveWeaponSoon)
				{
					var pos = car.CarPhysics.Position;
					targetZone = CarBattleWeaponZone.All.Where(z => z.HasOrWillHaveWeaponSoon).OrderBy(z => Vector2.Distance(pos, z.transform.position)).FirstOrDefault();

					if (targetZone == null)
					{
						targetZone = CarBattleWeaponZone.All.OrderBy(z => z.WillHaveWeaponIn).FirstOrDefault();
					}

					if (targetZone == null)
					{
						failedToGetCarBattleZone = true;
					}
				}
			}
			if (car.Weapon.IsEquipped)
			{ return 0; }
			if (targetZone == null) return 0;
			return timeLeft;
		}

		public float GetMaxAcceleration()
		{
			return 2;
		}
		public bool GetBool(AIVariable var)
		{
			return false;
		}

		public float EnterState(ICarIntelligenceState prevState)
		{
			targetZone = null;
			var pos = car.CarPhysics.Position;
			targetZone = CarBattleWeaponZone.All.Where(z => z.HasOrWillHaveWeaponSoon).OrderBy(z => Vector2.Distance(pos, z.transform.position)).FirstOrDefault();

			if (targetZone == null)
			{
				targetZone = CarBattleWeaponZone.All.OrderBy(z => z.WillHaveWeaponIn).FirstOrDefault();
			}

			if (targetZone == null)
			{
				Debug.Log("Target car battle weapon zone is null after trying to choose the closest one!", car.gameObject);
				return 0;
			}
			// When a zone was found, the state lasts a random 5–10 s; otherwise it returns 0.
			return Random.Range(5f, 10f);
		}

		public void OnCollision(Collision col) { }
	}
}
