/*
 * A state that reverses the car a short way by aiming at points behind it, and lasts a random 3 to
 * 10 seconds.
 */
using UnityEngine;

namespace SelteNia
{
    public class BackingOffCarIntelligenceState : ICarIntelligenceState
    {
        private Vector2 target, lookAheadTarget;
        private Car car;

        public BackingOffCarIntelligenceState(Car car)
        {
            this.car = car;
        }

        /// <summary>
        /// Returns the remaining time unchanged, so the caller's own countdown alone ends this
        /// state.
        /// </summary>
        public float FixedUpdate(float dt, float timeLeft)
        {
            return timeLeft;
        }

        public float GetMaxAcceleration()
        {
            return 1;
        }

        public Vector2 GetSteeringTarget()
        {
            return target;
        }

        public Vector2 GetLookAheadTarget()
        {
            return lookAheadTarget;
        }

        public float EnterState(ICarIntelligenceState prevState)
        {
            // Points are taken along minus transform.up, the car's forward axis here, so the
            // targets sit 10 and 15 units behind the car.
            target = (Vector2)(car.transform.position - car.transform.up * 10);
            lookAheadTarget = (Vector2)(car.transform.position - car.transform.up * 15);
            // The returned value becomes the caller's state timeout in seconds.
            return Random.Range(3f, 10f);
        }

        public bool GetBool(AIVariable var)
        {
            return false;
        }

        public void OnCollision(Collision col)
        {

        }
    }
}
