/*
 * Races a car by asking a CarPrediction for steering, acceleration and brake each time the car
 * queries them; handbrake and nitro are never used. Load prepares the track's racing path,
 * computing it only if needed, and then personalizes it at skill 1 with a random value.
 */
using System.Text;
using UnityEngine;

namespace SelteNia
{
    public class CarIntelligenceRace : MonoBehaviour, ICarIntelligence
    {
        float steering;
        float acceleration;
        float brake;

        CarPrediction prediction;
        RacingPath racingPath;
        public float Skill => 1;

        /// <summary>
        /// Add entries to debug display
        /// </summary>
        public void AddDebugData(StringBuilder sb)
        {
            // Shows the last queried values to three decimals, one per line.
            sb.AppendFormat("AI Steer: {0:0.000}\n", steering);
            sb.AppendFormat("AI Accel: {0:0.000}\n", acceleration);
            sb.AppendFormat("AI Brake: {0:0.000}\n", brake);
        }
        public float DistanceToPlayer()
        {
            return 0;
        }

        public bool IsPlayerDoingWell()
        {
            return true;
        }
        public float GetAcceleration()
        {
            // Each getter both queries the prediction and caches the result, so the debug display
            // shows the last value handed out.
            acceleration = prediction.SuggestAcceleration();
            return acceleration;
        }

        public float GetBrake()
        {
            brake = prediction.SuggestBrake();
            return brake;
        }

        public bool GetHandbrake()
        {
            return false;
        }

        public bool GetNitro()
        {
            return false;
        }

        public float GetSteering()
        {
            steering = prediction.SuggestSteering();
            return steering;
        }

        public void Load(Car car)
        {
            racingPath = Track.Current.RacingPath;
            // The path is calculated only on the first load, and later cars reuse it.
            if (!racingPath.IsCalculated)
            {
                racingPath.CalculatePath(2);
            }
            // Skill is fixed at 1 here, and SetSkill has no effect on it.
            racingPath.PersonalizedPath(Skill, UnityEngine.Random.value);
        }

        public void OnCollision(Collision col)
        {
        }

        public void SetClosestSteeringTarget()
        {

        }

        public void SetSkill(float skill, float variation)
        {
        }
    }
}
