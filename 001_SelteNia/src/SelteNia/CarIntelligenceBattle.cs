/*
 * Drives an AI car in battle mode. On each physics tick it lets the current ICarIntelligenceState
 * count down and supply steering and look-ahead targets, and it picks a new state when the timeout
 * runs out. It then turns those targets and raycast obstacle readings into acceleration, brake,
 * steering, handbrake and nitro values, which the car reads through the getter methods. Load must
 * run before the first FixedUpdate, since it sets the car, physics, weapon and state objects used
 * there. Position, sensing and input updates run only on skill-weighted random chances, so a lower
 * skill acts on older data.
 */
using System;
using UnityEngine;

namespace SelteNia
{
    public class CarIntelligenceBattle : MonoBehaviour, ICarIntelligence
    {
        float skill = 1; //Adjust values based on skill level.
        float maxAcceleration = 1;
        float maxStuckTime = 5;
        float stuckVelocity = 1;
        float frontSensorAngle = 12;
        float frontSensorAngleMin = 12;
        float frontSensorAngleMax = 15;
        float steeringSharpness = 4;
        float baseSteeringSharpness = 4;
        float adjustedBaseSteeringSharpness = 4;
        float steeringDistanceMultiplier = 0.7f;
        float baseSteeringDistanceMultiplier = 0.7f;
        float adjustedBaseSteeringDistanceMultiplier = 0.7f;
        float obstacleVelocityBiasFactor = 0.5f;

        /// <summary>
        /// Chance that ChooseState sends an unarmed car to roam and then seek a target; it is set
        /// once in Start.
        /// </summary>
        float weaponSeekChance;
        ICarIntelligenceState aiState;
        ICarIntelligenceState searchingItemState;
        ICarIntelligenceState seekingTargetState;
        ICarIntelligenceState roamingState;
        ICarIntelligenceState fightingWithWeaponState;
        ICarIntelligenceState fightingWithoutWeaponState;
        ICarIntelligenceState idleState;
        ICarIntelligenceState fleeingState;
        ICarIntelligenceState seekingPedestrianState;
        ICarIntelligenceState backingOffState;

        /// <summary>
        /// Cooldown in seconds before AimAndShoot checks the weapon again.
        /// </summary>
        float timeTillNextAimShoot = 0;
        float steeringValue = 0;
        float lastSteeringValue = 0;
        float skillVar = 0;
        /// <summary>
        /// Lateral offset of the target, in local units, below which the steering value is left as
        /// it was; it is recomputed from skill in SetInputs.
        /// </summary>
        float steeringSlack = 0;
        float steeringSlackBase = 5f;
        float skillRandomized = 0;
        float skillRandomizedTimeout = 0;

        /// <summary>
        /// These four values grow each tick that their step is skipped and are added to the skill
        /// when rolling whether the step runs; Load seeds them randomly so cars do not update in
        /// lockstep.
        /// </summary>
        float lastSetPos;
        float lastSense;
        float lastSetInputs;
        float lastSetOffroadBias;
        float timeToNewBaseAdjustment = 0;

        [SerializeField] Vector2 steeringTarget;
        [SerializeField] Vector2 lookAheadTarget;

        Vector3 up;
        Vector3 right;
        Vector3 position;

        Car car;
        CarPhysics physics;
        CarWeapon weapon;

        float stuckDuration = 0;
        float carWidth;
        float carHeight;

        float frontSensorAngleStep;
        float DriverMinAcceleration = 0.25f;
        float DriverMaxAcceleration = 1;
        float DriverMaxBrake = 0.8f;
        float DriverAgressiveness = 0.5f;
        float DriverTargetingRadius = 3;
        float DriverTargetingReachDistance = 3;
        float DriverTargetingMinFrequency = 3;
        float DriverTargetingMaxFrequency = 15;
        float DriverSteeringReflex = 5;

        /// <summary>
        /// Side biases are 1 for a hit without a rigidbody and 0.2 for one with a rigidbody. The
        /// mid bias carries a sign taken from the hit normal.
        /// </summary>
        float leftObstacleBias, rightObstacleBias, midObstacleBias;

        Ray rayL1;
        Ray rayR1;
        Ray rayC;
        Ray rayV;
        bool rampInSight;
        bool isSensingObstacle;
        float midObstacleDistance, leftObstacleDistance, rightObstacleDistance;

        Vector3 direction, futureDirection;

        GameObject LHitObject;
        GameObject RHitObject;
        GameObject CHitObject;

        int layerMask;

        //Ai control outputs.
        bool initialized;
        float brake;
        float acceleration;
        bool handbrake;
        bool useNitro;
        bool canUseNitro;
        /// <summary>
        /// Delay and then duration, in seconds, of a short timed handbrake pull scheduled in
        /// SetInputs for sharp turns at speed.
        /// </summary>
        float startHandbrakeOverrideIn;
        float handbrakeOverrideDuration;
        float offRoadBias;
        float timeTillNextNitroDecision;

        const string RampTag = "Ramp";

        #region State Related Things
        public float Skill => skillRandomized;
        /// <summary>
        /// Seconds left in the current state; FixedUpdate calls ChooseState once this reaches 0 or
        /// below.
        /// </summary>
        float stateTimeout = 0f;
        #endregion
        #region Tick Control
        /// <summary>
        /// Maps the runtime value to a weapon-seek chance: 100 and above gives 0.1, 51 to 99 gives
        /// 0.2, 11 to 50 gives 0.5, below 5 gives 0.8, and 5 to 10 gives 1.
        /// </summary>
        private void Start()
        {
            int rnd = GameRuntime.GetInt(Const.DEFENSE);
            if (rnd > 99)
            {
                weaponSeekChance = 0.1f;
            }
            else if (rnd > 50)
            {
                weaponSeekChance = 0.2f;
            }
            else if (rnd > 10)
            {
                weaponSeekChance = 0.5f;
            }
            else if (rnd < 5)
            {
                weaponSeekChance = 0.8f;
            }
            else
            {
                weaponSeekChance = 1f;
            }
            
        }
        #endregion

        public void Load(Car car)
        {
            this.car = car;
            physics = car.CarPhysics;
            weapon = car.Weapon;

            idleState = new IdleCarIntelligenceState(car);
            roamingState = new RoamingCarIntelligenceState(car);
            seekingTargetState = new SeekingTargetCarIntelligenceState(car);
            seekingPedestrianState = new SeekingPedestrianCarIntelligenceState(car);
            backingOffState = new BackingOffCarIntelligenceState(car);

            // Half the capsule size is stored, so the sensor offsets below are measured from the
            // car's centre.
            Vector2 colliderSize = car.CarSO.CapsuleColliderSize;
            carWidth = colliderSize.x * 0.5f;
            carHeight = colliderSize.y * 0.5f;
            // Sensing raycasts only see colliders on the Objects and BattleWall layers.
            layerMask = LayerMask.GetMask(new string[] { "Objects", "BattleWall" });

            lastSetPos = UnityEngine.Random.value;
            lastSense = UnityEngine.Random.value;
            lastSetInputs = UnityEngine.Random.value;
            lastSetOffroadBias = UnityEngine.Random.value;

            // Mathf.Lerp clamps its t to 0..1, so the max-acceleration line with t = 0.5 + skill
            // reaches 1 once skill is 0.5.
            if(car.Racer != null)
            {
                DriverAgressiveness = Mathf.Lerp(0.8f, 0.2f, skillRandomized);
                DriverMinAcceleration = Mathf.Lerp(0.1f, 0.4f, skillRandomized);
                DriverMaxAcceleration = Mathf.Lerp(0.95f, 1, 0.5f + skillRandomized);
                DriverMaxBrake = Mathf.Lerp(1f, 0.4f, skillRandomized);
                DriverTargetingMinFrequency = Mathf.Lerp(3, 8, skillRandomized);
                DriverTargetingMaxFrequency = Mathf.Lerp(10, 20, skillRandomized);
                DriverTargetingRadius = Mathf.Lerp(5, 2.5f, skillRandomized);
                DriverTargetingReachDistance = Mathf.Lerp(2, 5, skillRandomized);
                DriverSteeringReflex = Mathf.Lerp(10, 20, skillRandomized);
            }
        }
        /// <summary>
        /// Draws the car-to-target-to-look-ahead path in the editor.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.DrawLine(car.transform.position, steeringTarget);
            Gizmos.DrawLine(steeringTarget, lookAheadTarget);
        }
        #region Interface Methods
        public float GetAcceleration()
        {
            return acceleration;
        }
        public float GetBrake()
        {
            return brake;
        }
        public bool GetHandbrake()
        {
            return handbrake;
        }
        public bool GetNitro()
        {
            return useNitro;
        }
        public float GetSteering()
        {
            return steeringValue;
        }
        public float DistanceToPlayer()
        {
            return 0;
        }
        /// <summary>
        /// Needs aiState, which is set only after the first ChooseState call in FixedUpdate.
        /// </summary>
        public void SetClosestSteeringTarget()
        {
            steeringTarget = aiState.GetSteeringTarget();
            lookAheadTarget = aiState.GetLookAheadTarget();
        }
        public void SetEnabled(bool enabled)
        {
            this.enabled = enabled;
        }
        public void SetSkill(float skill, float variation)
        {
            this.skill = skill;
            skillVar = variation;
        }
        #endregion

        private void SetPosition()
        {
            Transform trans = base.transform;
            up = trans.up;
            position = trans.position;
            right = trans.right;
        }
        /// <summary>
        /// Builds the ray origins at the car's front corners (1.2 half-widths out to each side,
        /// 0.75 half-lengths forward) and at its nose (1.1 half-lengths forward). The side rays
        /// follow the velocity rotated by plus or minus frontSensorAngle about transform.forward.
        /// </summary>
        private void AdjustSensors()
        {
            Vector2 colliderSize = car.CarSO.CapsuleColliderSize;
            Vector3 fwd = transform.forward;
            Vector3 hor = right * carWidth * 1.2f;
            Vector3 vert = up * carHeight;

            Vector3 posL1 = position - hor + vert * 0.75f;
            Vector3 posR1 = position + hor + vert * 0.75f;
            Vector3 posC = position + vert * 1.1f;

            //Increment SensorRaysAngle for each new ray's angle
            frontSensorAngle += frontSensorAngleStep;

            if (frontSensorAngle > frontSensorAngleMax)
            {
                frontSensorAngle = frontSensorAngleMin;
            }

            rayL1 = new Ray(posL1, Quaternion.AngleAxis(frontSensorAngle, fwd) * physics.Velocity);
            rayR1 = new Ray(posR1, Quaternion.AngleAxis(-frontSensorAngle, fwd) * physics.Velocity);
            rayC = new Ray(posC, up);

            // Sense uses this velocity-aligned ray for the centre check.
            rayV = new Ray(posC, physics.Velocity);
        }    
        /// <summary>
        /// Casts the side and centre rays and records what they hit. Every output is reset first so
        /// that a miss clears the last reading.
        /// </summary>
        private void Sense()
        {
            isSensingObstacle = false;
            rampInSight = false;
            LHitObject = null;
            RHitObject = null;
            CHitObject = null;
            leftObstacleBias = rightObstacleBias = midObstacleBias = 0;
            leftObstacleDistance = rightObstacleDistance = midObstacleDistance = 0f;
            //Left
            if (Physics.Raycast(rayL1, out RaycastHit leftRayHit, physics.VelocityMagnitude * obstacleVelocityBiasFactor, layerMask, QueryTriggerInteraction.Ignore))
            {
                LHitObject = leftRayHit.collider.gameObject;
                if (LHitObject.CompareTag(RampTag))
                {
                    // A ramp sets rampInSight but is not treated as an obstacle.
                    rampInSight = true;
                }
                else
                {
                    if (leftRayHit.rigidbody == null)
                        leftObstacleBias = 1;
                    else
                        leftObstacleBias = 0.2f;

                    isSensingObstacle = true;
                    leftObstacleDistance = leftRayHit.distance;
                }
            }
            //Right
            if (Physics.Raycast(rayR1, out RaycastHit rightRayHit, physics.VelocityMagnitude * obstacleVelocityBiasFactor, layerMask, QueryTriggerInteraction.Ignore))
            {
                RHitObject = rightRayHit.collider.gameObject;
                if (RHitObject.CompareTag(RampTag))
                {
                    rampInSight = true;
                }
                else
                {
                    if (rightRayHit.rigidbody == null)
                        rightObstacleBias = 1;
                    else
                        rightObstacleBias = 0.2f;

                    isSensingObstacle = true;
                    rightObstacleDistance = rightRayHit.distance;
                }
            }
            //Center
            if (Physics.Raycast(rayV, out RaycastHit frontRayHit, physics.VelocityMagnitude * obstacleVelocityBiasFactor * 2, layerMask, QueryTriggerInteraction.Ignore))
            {
                CHitObject = frontRayHit.collider.gameObject;
                if (CHitObject.CompareTag(RampTag))
                {
                    rampInSight = true;
                    // An early return here keeps whatever the side rays already recorded and
                    // leaves midObstacleBias at 0.
                    return;
                }
                // The sign of the hit normal's x picks the steering side: a negative x gives a
                // negative bias.
                if (frontRayHit.normal.x < 0)
                {
                    if (frontRayHit.rigidbody == null)
                        midObstacleBias = -1;
                    else
                        midObstacleBias = -0.2f;
                }
                else
                {
                    if (frontRayHit.rigidbody == null)
                        midObstacleBias = 1;
                    else
                        midObstacleBias = 0.2f;
                }

                isSensingObstacle = true;
                midObstacleDistance = frontRayHit.distance;
            }
        }    

        #region CarIntelligenceListeners
        /// <summary>
        /// Order within a tick: the state is handled, then the skill is rolled, then the gated
        /// position, sensing and input steps run, and finally the ungated weapon, stuck and
        /// parameter steps.
        /// </summary>
        private void FixedUpdate()
        {
            if (stateTimeout <= 0)
            {
                ChooseState();
            }
            else
            {
                stateTimeout -= Time.fixedDeltaTime;
            }
            // The state may extend or shorten its own timeout; its return value replaces the
            // countdown.
            stateTimeout = aiState.FixedUpdate(Time.fixedDeltaTime, stateTimeout);
            steeringTarget = aiState.GetSteeringTarget();
            lookAheadTarget = aiState.GetLookAheadTarget();
            DriverMaxAcceleration = aiState.GetMaxAcceleration();
            //Only do calculations every now and then. During this the script will be more of a dumb and act similar to player input but still affected by skill.
            if (skillRandomizedTimeout <= 0)
            {
                // The skill is re-rolled every 3 to 15 seconds, uniformly within skill plus or
                // minus the variation.
                skillRandomized = UnityEngine.Random.Range(skill - skillVar, skill + skillVar);
                skillRandomizedTimeout = UnityEngine.Random.Range(3f, 15f);
            }
            else
            {
                skillRandomizedTimeout -= Time.fixedDeltaTime;
            }

            #region SlotSetup
            // With skill 0 the chance climbs by 0.5 per skipped tick, so positions refresh within
            // about two ticks. Sensing climbs by 0.1 and inputs by 0.05, so they can lag several
            // ticks. A skill above 1 runs all three every tick.
            if (UnityEngine.Random.value < lastSetPos + skillRandomized)
            {
                SetPosition();
                lastSetPos = 0;
            }
            else
            {
                lastSetPos += 0.5f;
            }

            if (UnityEngine.Random.value < lastSense + skillRandomized)
            {
                AdjustSensors();
                Sense();
                lastSense = 0;
            }
            else
            {
                lastSense += 0.1f;
            }
            if (UnityEngine.Random.value < lastSetInputs + skillRandomized)
            {
                SetInputs();
                lastSetInputs = 0f;
            }
            else
            {
                lastSetInputs += 0.05f;
            }
            AimAndShoot();
            VerifyStuckage();
            AdjustBaseParameters();
            timeTillNextNitroDecision -= Time.fixedDeltaTime;
            #endregion
        }
        /// <summary>
        /// Every 3 to 15 seconds it re-rolls the steering distance multiplier within 20% of its
        /// base and the acceleration cap between 0.8 and 1, scaled by skill.
        /// </summary>
        private void AdjustBaseParameters()
        {
            if (timeToNewBaseAdjustment <= 0)
            {
                timeToNewBaseAdjustment = UnityEngine.Random.Range(3f, 15f);
                adjustedBaseSteeringDistanceMultiplier = baseSteeringDistanceMultiplier + UnityEngine.Random.Range(-baseSteeringDistanceMultiplier, baseSteeringDistanceMultiplier) * 0.2f;
                // This starts from the base each time, so sharpness stays within 20% of it.
                adjustedBaseSteeringSharpness = baseSteeringSharpness + UnityEngine.Random.Range(-baseSteeringSharpness, baseSteeringSharpness) * 0.2f;
                maxAcceleration = Mathf.Lerp(0.8f, 1f, skillRandomized);
            }
            timeToNewBaseAdjustment -= Time.deltaTime;
        }
        /// <summary>
        /// Time spent below stuckVelocity adds up. After more than maxStuckTime (5 s) it sends the
        /// reset message and starts over; any faster tick clears the count.
        /// </summary>
        private void VerifyStuckage()
        {
            if (physics.ControlsLocked || car.Checkpoints.IsFinished || car.CarHealth.Totalled)
            {
                return;
            }
            if (physics.ForwardVelocityMagnitude < stuckVelocity)
            {
                stuckDuration += UnityEngine.Time.deltaTime;
            }
            else
            {
                stuckDuration = 0;
            }

            if (stuckDuration > maxStuckTime)
            {
                stuckDuration = 0f;
                Msg.Trigger("msg.on_reset_car", gameObject);
            }
        }
        private void AimAndShoot()
        {
            if (timeTillNextAimShoot > 0)
            {
                timeTillNextAimShoot -= Time.deltaTime;
                return;
            }

            // The trigger is released each time the cooldown ends, so a press lasts until the next
            // check.
            weapon.FireReleased();

            if (weapon.IsEquipped && weapon.Weapon.CanFire && weapon.Weapon.TargetInSightFor())
            {
                weapon.FirePressed();
                timeTillNextAimShoot = UnityEngine.Random.Range(2f, 3f);
            }
            else
            {
                // Retry delay is shorter at higher skill: 0.5 to 2.5 s at skill 0, 0.1 to 0.5 s at
                // skill 1.
                timeTillNextAimShoot = UnityEngine.Random.Range(0.1f, 0.5f) * Mathf.Lerp(5f, 1f, skillRandomized);
            }
        }
        /// <summary>
        /// Rebuilds every control output from the current targets and the last sensor readings.
        /// Steering keeps its previous value when the target lies inside the slack band.
        /// </summary>
        private void SetInputs()
        {
            float dt = Time.deltaTime;

            acceleration = 1f;
            brake = 0f;
            handbrake = false;
            canUseNitro = true;

            // Slack band example: at skill 0.6 the slack is 5 × 0.4 = 2 units.
            steeringSlack = steeringSlackBase * (1f - skillRandomized);

            steeringSharpness = adjustedBaseSteeringSharpness;
            steeringDistanceMultiplier = adjustedBaseSteeringDistanceMultiplier;

            if (midObstacleBias != 0)
            {
                steeringSharpness = 8;
                steeringDistanceMultiplier *= 0.5f;
                // A value above 0.5 means a hit without a rigidbody. Static blocks on both sides
                // pull the handbrake; a static block only ahead brakes in proportion to closing
                // speed, for example 20 / 5 × 0.5 = 2, which is later clamped to DriverMaxBrake.
                if (rightObstacleBias > 0.5f && leftObstacleBias > 0.5)
                {
                    handbrake = true;
                }
                else if (Mathf.Abs(midObstacleBias) > 0.5)
                {
                    brake = physics.VelocityMagnitude / midObstacleDistance * 0.5f;
                }
            }

            //Get the local space direction of our target
            Transform trans = base.transform;
            // In local space y points along the car's forward (up) axis and x to its right.
            direction = trans.InverseTransformPoint(steeringTarget);
            futureDirection = trans.InverseTransformPoint(lookAheadTarget);
            // A look-ahead point nearer than the target means the path bends back. Throttle drops
            // to target distance over the gap: direction.y 2 and future -4 give 2 / 6 ≈ 0.33.
            // Nitro is also held off.
            if (futureDirection.y < direction.y)
            {
                acceleration = direction.y / Mathf.Max(direction.y - futureDirection.y, 1f);
                canUseNitro = false;
                // Schedules a 0.3 s handbrake pull after 0.2 s, or after 0.4 s in the slower and
                // tighter case, but only when no pull is already pending or running.
                if (physics.SpeedKMH > 150 && direction.y < 15 && (direction.y - futureDirection.y) < 10 && startHandbrakeOverrideIn <= 0 && handbrakeOverrideDuration <= 0)
                {
                    startHandbrakeOverrideIn = 0.2f;
                    handbrakeOverrideDuration = 0.3f;
                }
                else if (physics.SpeedKMH > 100 && direction.y < 5 && futureDirection.y < 0 && startHandbrakeOverrideIn <= 0 && handbrakeOverrideDuration <= 0)
                {
                    startHandbrakeOverrideIn = 0.4f;
                    handbrakeOverrideDuration = 0.3f;
                }
            }

            if (Mathf.Abs(direction.x) >= steeringSlack)
            {
                // The sine of the angle to the target times the sharpness: a target at 45 degrees
                // with sharpness 4 gives about 2.83, which is clamped to 1 later.
                steeringValue = (direction.x / direction.magnitude) * steeringSharpness;
            }

            if (midObstacleBias != 0 || leftObstacleBias != 0 || rightObstacleBias != 0)
            {
                // Taking the maximum first keeps a zero distance from a ray that missed from
                // winning the minimum. For example left 0, right 6 and mid 3 give 6, then 3.
                float curDist = Mathf.Max(rightObstacleDistance, leftObstacleDistance);
                curDist = Mathf.Max(curDist, midObstacleDistance);
                if (rightObstacleDistance > 0.1f)
                    curDist = Mathf.Min(curDist, rightObstacleDistance);
                if (leftObstacleDistance > 0.1f)
                    curDist = Mathf.Min(curDist, leftObstacleDistance);
                if (midObstacleDistance > 0.1f)
                    curDist = Mathf.Min(curDist, midObstacleDistance);

                // If the nearest obstacle lies beyond the target, the turn is sharpened. If the
                // direct path from both front corners is clear, it is sharpened and the car brakes
                // lightly. Otherwise the car steers away from the obstacle using the biases.
                if (curDist > direction.y)
                {
                    if (curDist > futureDirection.y)
                    {
                        if (acceleration > brake)
                        {
                            brake = 0.5f;
                        }
                        steeringValue *= 2;
                    }
                    else
                    {
                        steeringValue *= 1.5f;
                    }
                }
                else if (SenseIfTrackClear())
                {
                    steeringValue *= 2f;
                    brake = 0.25f;
                }
                else
                {
                    if (midObstacleBias != 0f && leftObstacleBias != 0f && rightObstacleBias != 0f)
                    {
                        steeringValue = midObstacleBias + leftObstacleBias * 0.2f - rightObstacleBias * 0.2f;
                    }
                    else
                    {
                        if (leftObstacleBias > 0)
                        {
                            // A hit on the left gives positive steering, the same sign as a target
                            // on the right, which turns the car away.
                            steeringValue = leftObstacleBias;
                        }
                        else if (rightObstacleBias > 0)
                        {
                            steeringValue = -rightObstacleBias;
                        }
                    }
                }
            }

            acceleration = Mathf.Clamp(acceleration, DriverMinAcceleration, DriverMaxAcceleration);
            // offRoadBias is added after the clamp, so the final steering can go past ±1 when that
            // bias is non-zero.
            steeringValue = Mathf.Clamp(steeringValue, -1f, 1f) + offRoadBias;
            if (startHandbrakeOverrideIn > 0)
            {
                startHandbrakeOverrideIn -= dt;
            }
            // The handbrake stays forced on only while the override duration counts down after its
            // start delay has run out.
            if (handbrakeOverrideDuration > 0 && startHandbrakeOverrideIn <= 0)
            {
                handbrakeOverrideDuration -= dt;
                handbrake = handbrakeOverrideDuration > 0;
            }

            float nitroLevel = physics.NitroValue;
            if (timeTillNextNitroDecision <= 0)
            {
                // Next nitro decision in 2 to 5 s at skill 1, or 4 to 10 s at skill 0.
                timeTillNextNitroDecision = UnityEngine.Random.Range(2f, 5f) * (2 - skillRandomized);
                // Because && binds tighter than ||, a ramp on the centre ray turns nitro on
                // whatever the nitro level or the skill roll.
                if (canUseNitro && nitroLevel > 0.3f && UnityEngine.Random.value < skillRandomized || (rampInSight && CHitObject != null && CHitObject.CompareTag(RampTag)))
                {
                    useNitro = true;
                }
            }
            // Once on, nitro stays on until it runs empty or the controls lock or the handbrake
            // engages.
            if (useNitro && nitroLevel <= 0)
                useNitro = false;
            if (physics.ControlsLocked || handbrake)
                useNitro = false;

            brake = Mathf.Clamp(brake, 0f, DriverMaxBrake);
            lastSteeringValue = steeringValue;
        }
        /// <summary>
        /// Returns true only when rays from both front corners reach the steering target without
        /// hitting anything on the sensing layers.
        /// </summary>
        private bool SenseIfTrackClear()
        {
            if (Physics.Raycast(rayL1.origin, (Vector3)steeringTarget - rayV.origin, out _, Vector2.Distance(rayL1.origin, steeringTarget), layerMask, QueryTriggerInteraction.Ignore))
            {
                return false;
            }
            if (Physics.Raycast(rayR1.origin, (Vector3)steeringTarget - rayV.origin, out _, Vector2.Distance(rayR1.origin, steeringTarget), layerMask, QueryTriggerInteraction.Ignore))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// An unarmed car that passes the weapon-seek roll roams, and goes straight to seeking if
        /// roaming gives no time. Otherwise a roaming car may idle, and other cars back off after a
        /// hit or a long close approach or else seek, with a detour for pedestrian ammo.
        /// </summary>
        private void ChooseState()
        {
            if (!weapon.IsEquipped && UnityEngine.Random.value < weaponSeekChance)
            {
                SwitchState(roamingState);
                if (stateTimeout <= 0)
                {
                    SwitchState(seekingTargetState);
                }
            }
            else
            {
                if (aiState == roamingState && UnityEngine.Random.value > 0.9f)
                {
                    SwitchState(idleState);
                }
                else if (aiState == null)
                {
                    SwitchState(seekingTargetState);
                }
                else
                {
                    if( (aiState == seekingTargetState && aiState.GetBool(AIVariable.HAS_HIT_TARGET))
                        ||
                        aiState.GetBool(AIVariable.CLOSE_TO_TARGET_TOO_LONG))
                        SwitchState(backingOffState);
                    else
                        SwitchState(seekingTargetState);

                    if (aiState == seekingTargetState && aiState.GetBool(AIVariable.NEED_AMMO_FOR_PED_CANNON))
                    {
                        SwitchState(seekingPedestrianState);
                        if (stateTimeout <= 0)
                        {
                            SwitchState(seekingTargetState);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// EnterState receives the outgoing state before aiState is replaced, and its return value
        /// becomes the new timeout.
        /// </summary>
        private void SwitchState(ICarIntelligenceState state)
        {
            stateTimeout = state.EnterState(aiState);
            aiState = state;
        }
        /// <summary>
        /// The current state sees the collision first. A hit on something without a rigidbody then
        /// forces backing off and restarts its timeout.
        /// </summary>
        public void OnCollision(Collision col)
        {
            aiState.OnCollision(col);
            if(col.rigidbody == null)
            {
                SwitchState(backingOffState);
            }
        }
        #endregion
        public bool IsPlayerDoingWell() { return true; }
    }
}
