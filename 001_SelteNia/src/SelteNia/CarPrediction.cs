/*
 * Each physics step projects the car's current motion forward for several suggestion nodes, hands
 * each node its predicted pose, velocity, grip and control inputs, and then reduces the nodes'
 * answers to one steering, acceleration and brake value. FixedUpdate drives Predict for every
 * node, and Predict integrates motion through PredictMovement. The Suggest methods read back what
 * the nodes computed during the most recent physics step.
 */
using UnityEngine;

namespace SelteNia
{
    public class CarPrediction : MonoBehaviour
    {
        private const float TimeFraction = 0.25f;
        private const int NumberOfSteps = 5;

        private Car car;
        private CarSuggestionNode[] suggestions;
        private Rigidbody rb;

        /// <summary>
        /// Returns the steering of the first node that is off track. Otherwise it returns the
        /// steering with the largest magnitude while keeping its sign, so on-track values 0.2 and
        /// -0.5 give -0.5.
        /// </summary>
        internal float SuggestSteering()
        {
            float steering_to_max = 0;
            for (int i = 0; i < NumberOfSteps; ++i)
            {
                float s = suggestions[i].SuggestedSteering;
                if (!suggestions[i].IsOnTrack)
                {
                    return s;
                }
                if(Mathf.Abs(steering_to_max) < Mathf.Abs(s))
                {
                    steering_to_max = s;
                }
            }
            return steering_to_max;
        }

        /// <summary>
        /// Takes the lowest suggested acceleration, starting from 1, so the result never exceeds 1.
        /// </summary>
        internal float SuggestAcceleration()
        {
            float acceleration = 1;
            for (int i = 0; i < NumberOfSteps; ++i)
            {
                float s = suggestions[i].SuggestedAcceleration;
                if(acceleration > s)
                {
                    acceleration = s;
                }
            }

            // While the car's wheels are off track, the result is raised to at least 0.5, so a
            // node suggesting 0.1 yields 0.5.
            if (!car.CarWheels.IsOnTrack)
            {
                acceleration = Mathf.Clamp(acceleration, 0.5f, 1);
            }
            return acceleration;
        }

        /// <summary>
        /// Takes the highest suggested brake, starting from 0, so the result is never negative.
        /// </summary>
        internal float SuggestBrake()
        {
            float brakes = 0;
            for (int i = 0; i < NumberOfSteps; ++i)
            {
                float s = suggestions[i].SuggestedBrake;
                if(brakes < s)
                {
                    brakes = s;
                }
            }
            return brakes;
        }

        internal void InitializeForAi(Vector2[] path)
        {
            foreach (CarSuggestionNode csm in suggestions)
            {
                csm.Path = path;
            }
        }

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
        }

        /// <summary>
        /// Rotates by |aV|·dt radians about the angular velocity axis and multiplies on the right.
        /// </summary>
        private Quaternion PredictRotation(Quaternion rot, Vector3 aV, float dt, int iterations)
        {
            var aVM = aV.magnitude * dt; //angular velocity * time
            var aVNormalized = aV.normalized;

            var deltaRot = Quaternion.AngleAxis(aVM * Mathf.Rad2Deg, aVNormalized);

            return rot * deltaRot;
        }

        private Vector2 PredictLinearMovement(Vector2 currentPos, Vector2 currentV, float dt)
        {
            var delta = currentV * dt;
            return currentPos + delta;
        }

        /// <summary>
        /// Splits dt into equal sub-steps; for example, dt 1 with 5 iterations gives 0.2 per step.
        /// Each sub-step advances the position by the current velocity, turns the rotation, then
        /// sets the velocity to the same speed along the rotation's y axis.
        /// </summary>
        private void PredictMovement(Vector2 pos, Vector2 v, Quaternion rot, Vector3 aV, float dt, int iterations, out Vector2 outPos, out Quaternion outRot, out Vector2 outV)
        {
            var scaler = dt / iterations;
            for (int i = 0; i < iterations; ++i){
                pos = PredictLinearMovement(pos, v, scaler);
                rot = PredictRotation(rot, aV, scaler, iterations);
                v = rot * new Vector3(0, v.magnitude, 0);
            }
            outV = v;
            outPos = pos;
            outRot = rot;
        }

        private void FixedUpdate()
        {
            // Skips prediction until the suggestion nodes exist.
            if (suggestions == null) return;

            TrackColliderPiece trackColliderPiece = new TrackColliderPiece();
            for (int i = 0; i < NumberOfSteps; ++i)
            {
                Predict(i, trackColliderPiece);
            }
        }
        private void Predict(int index, TrackColliderPiece tc)
        {
            CarSuggestionNode csn = suggestions[index];

            // Assigning these Vector3 values to the Vector2 parameters drops z, so prediction runs
            // in the x/y plane.
            Vector3 curPos = transform.position;
            Quaternion curRot = transform.rotation;
            Vector3 curV = rb.velocity;
            Vector3 curAV = rb.angularVelocity;

            Vector2 outPos;
            Quaternion outRot;
            Vector2 outV;
            // Uses the node's own Time as the horizon and NumberOfSteps as the sub-step count.
            PredictMovement(curPos, curV, curRot, curAV, csn.Time, NumberOfSteps, out outPos, out outRot, out outV);

            float remainingGrip = car.CarPhysics.RemainingGrip;
            csn.RecordRemainingGrip(remainingGrip, Time.fixedDeltaTime);

            csn.Move(outPos, outRot, outV, curAV);
            csn.CalculateSteering(tc);
            csn.CalculateAcceleration(car.CarPhysics.Acceleration);
            csn.CalculateBrake(car.CarPhysics.Brake);
        }

        private void OnDestroy()
        {
            GameResources.Instance.CleanupDebugObjects();
        }
    }
}
