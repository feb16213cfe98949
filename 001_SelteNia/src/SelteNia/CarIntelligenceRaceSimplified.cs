/*
 * Drives a computer-controlled racer on every physics step. It follows a list of 2D path points
 * built from its skill and a random value, turns the current seek point and a look-ahead point
 * into steering, throttle, brake and nitro values, and returns them through the ICarIntelligence
 * getters. Load must run first: it caches car parts, derives speed thresholds from track width and
 * top speed, and calls SetPath, which sets the initialized flag that FixedUpdate waits for. Each
 * tick re-rolls the randomised skill, computes inputs, offroad bias and shooting, then advances
 * the seek point and resets a stuck car. A coroutine picks a player car, and the signed distance
 * to it scales acceleration, nitro, wheel slip and skill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace SelteNia
{
    /// <summary>
    /// Holds all driving state in fields that FixedUpdate fills in each tick. The public getters
    /// only read that state, so the values they return come from the most recent physics step.
    /// </summary>
    public class CarIntelligenceRaceSimplified : MonoBehaviour, ICarIntelligence
    {
        /// <summary>
        /// Turn angles in degrees between which GetAcceleration scales throttle down once the car
        /// is above minimumSpeedForDeceleration.
        /// </summary>
        [SerializeField] private float decelerateAngleStart = 30;
        [SerializeField] private float decelerateAngleEnd = 90;
        /// <summary>
        /// Turn angles in degrees between which GetBrake blends the brake value toward full
        /// braking; OnCollision lowers the end angle over time.
        /// </summary>
        [SerializeField] private float brakeAngleStart = 40;
        [SerializeField] private float brakeAngleEnd = 160;
        /// <summary>
        /// In km/h. Load replaces this with a value scaled by track width and top speed, and
        /// OnCollision lowers it further by 20% per resetting hit.
        /// </summary>
        [SerializeField] private float minimumSpeedForBrake = 80;
        [SerializeField] private float minimumSpeedForDeceleration = 80;
        [SerializeField] private float angleTimeout = 2f; //How much to wait before recalculating

        private Collider[] trackCheckAheadCollisions = new Collider[4];

        [SerializeField] private float seekCutMinDistance = 0.9f;

        private CarPhysics physics;
        private float steeringSlackBase = 0.2f;
        private CarSensor[] Sensors;

        private Car car;
        private CarGraphics graphics;
        private int targetLayerMask;
        private LayerMask resettableObjectMask;
        private CarWeapon weapon;

        /// <summary>
        /// Path node at currentlySeekedPoint; its BiggestUpcomingAngle drives the turn-angle memory
        /// used for braking and throttle.
        /// </summary>
        private RacingPath.Node currentlySeekedNode;
        /// <summary>
        /// The largest upcoming angle seen recently, held for angleTimeout seconds so braking does
        /// not relax as soon as a sharper node has been passed.
        /// </summary>
        private float upcomingTurnAngleBiggest = 0;
        private float upcomingTurnAngleTimeout = 0;

        private DrivableSurface trackSurface;

        /// <summary>
        /// Skill modifier. Used to lerp AI stats.
        /// </summary>
        private float skill = 1;
        private float skillRandomized = 1;

        /// <summary>
        /// How many points ahead of the seek point the look-ahead target sits. FixedUpdate re-rolls
        /// it to a value from 3 to 7, because the integer Random.Range excludes its maximum.
        /// </summary>
        private int lookAheadPointCount = 5;
        private float lastSkippedBecauseOfMinBrakeSpeed = -1;
        private float lastSkippedBecauseOfMinBrakeSpeedTime = -1;
        private float lastSkippedBecauseOfMinBrakeSpeedChangedTime = -1;

        /// <summary>
        /// Decision effectors
        /// </summary>
        private float adjVelocityDistanceCheckMultiplier = 0.6f;
        private float adjVelocityDistanceCheckMultiplierForward = 0.6f;
        /// <summary>
        /// Index into points of the point being steered toward; -1 until SetPath sets it to 0.
        /// </summary>
        private int currentlySeekedPoint = -1;
        private float maxStuckTime = 2;
        private float stuckVelocity = 1;
        private int uTurnDirection = 1;
        private float steeringSharpness = 4;
        private float baseSteeringSharpness = 4;
        private float adjustedBaseSteeringSharpness = 4;
        private float steeringDistanceMultiplier = 0.6f;
        private float baseSteeringDistanceMultiplier = 0.6f;
        private float adjustedBaseSteeringDistanceMultiplier = 0.6f;
        private float obstacleVelocityBiasFactor = 0.5f; // How much will the velocity influence the smell length
        private float frontSensorAngle = 12;
        private float frontSensorAngleMin = 12;
        private float frontSensorAngleMax = 15;
        private float offRoadBiasWheelWeight = 0.1f;
        private float DriverMinAcceleration = 0.25f;
        private float DriverMaxAcceleration = 1;
        private float DriverMaxBrake = 0.8f;
        private float DriverAgressiveness = 0.5f;
        private float DriverTargetingRadius = 3;
        private float DriverTargetingReachDistance = 3;
        private float DriverTargetingMinFrequency = 3;
        private float DriverTargetingMaxFrequency = 15;
        private float DriverSteeringReflex = 2;

        private float maxAcceleration = 1f;

        //Current state
        private float stuckDuration = 0;
        private float carWidth;
        private float carHeight;
        private float steering = 0;
        private float lastSteering = 0;
        private int layerMask;
        private int trackLayerMask;
        private bool initialized;
        private float frontSensorAngleStep;
        private float leftObstacleBias;
        private float rightObstacleBias;
        private float midObstacleBias;
        private bool pathIsClosed;
        private bool isSensingObstacle;
        private float midObstacleDistance;
        private float leftObstacleDistance;
        private float rightObstacleDistance;
        private bool fullOffroad;
        private float timeFullOffroad;
        private const float ResetAfterTimeFullOffRoad = 5;
        private float brake;
        private float acceleration;
        private bool useNitro;
        private bool canUseNitro;
        private float offRoadBias;
        private float timeTillNextNitroDecision;
        private Vector3 velocityPositionCheck;
        private Vector3 directionPositionCheck;
        private RaceTracker raceTracker;
        private bool isNitroAllowed;
        private bool isInEditor;
        private float lastSetPos;
        private float lastSense;
        private float lastSetOffroadBias;
        private float timeToNewBaseAdjustment;
        [SerializeField] private RaycastHit[] canSeekRayHits = new RaycastHit[2];
        private bool shouldCheckRankings;
        private float distanceToPlayer;
        private Car rubberBandingTarget;
        private bool hasRubberBandingTarget;
        private float timeTillNextAimShoot;
        private Vector3 direction;
        private Vector3 futureDirection;

        private GameObject LHitObject, RHitObject, CHitObject;

        private bool isTrackOpen;
        private bool isHeadingTowardsOpenTrackFinishLine;
        private int chosenTargetForPoint;
        private float timeSpentSeekingTarget;

        [SerializeField]
        private Collider[] offRoadChecks = new Collider[2];

        /// <summary>
        /// Steering and pathing related data
        /// </summary>
        private Ray rayL1, rayR1, rayC, rayV;
        private Vector3 up, right;
        private Vector3 position;

        /// <summary>
        /// Seek and look-ahead targets in world XY; SetInputs converts both into the car's local
        /// space.
        /// </summary>
        private Vector2 steeringTarget;
        private Vector2 lookAheadTarget;
        private RacingPath racingPath;
        private CurvePath curvePath;
        private CarWheel WheelFR, WheelFL, WheelRL, WheelRR;
        /// <summary>
        /// Resets are allowed only while the car can be controlled, has not finished and is not
        /// totalled.
        /// </summary>
        private bool canReset => !physics.ControlsLocked && !car.Checkpoints.IsFinished && !car.CarHealth.Totalled;
        /// <summary>
        /// Personalised path points from RacingPath.PersonalizedPath. All index arithmetic in this
        /// class wraps or clamps against this array's length.
        /// </summary>
        private Vector2[] points;
        private int lookAheadPoint;
        private float skillVar;
        private float skillRandomizedTimeout;
        private float changeLookAheadPointAfter;
        private Collider[] potentialTargets = new Collider[16];
        private float timePassed;

        private Vector2 r1;
        private Vector2 r2;
        private Vector2 r3;
        private Vector2 r4;
        /// <summary>
        /// This 1.1 is reused as a general factor, for example as an upper lerp bound for
        /// acceleration, as a ray-origin offset and as a steering-slack base.
        /// </summary>
        private const float velocityDistanceCheckMultiplier = 1.1f;
        private const float velocityDistanceCheckMultiplierForward = 0.5f;
        private bool wasOffroad;
        private int numCarsInRace;

        /// <summary>
        /// Effective skill used for sensing, the path and collision resets. The rubber-band
        /// skillAdjustment is added, and the result is clamped to 0.1..1, so even a driver far
        /// ahead still senses 10% of the time.
        /// </summary>
        public float Skill => Mathf.Clamp(skillRandomized + skillAdjustment, 0.1f, 1);

        public bool IsPlayerDoingWell()
        {
            return true;
        }

        /// <summary>
        /// Returns 0 when there is no rubber-band target, when rankings are not being checked, or
        /// during the first 10 seconds of the race, so early-race spread does not trigger catch-up
        /// behaviour.
        /// </summary>
        public float DistanceToPlayer()
        {
            if (!hasRubberBandingTarget)
            {
                return 0f;
            }
            if (!shouldCheckRankings)
            {
                return 0f;
            }
            if (timePassed < 10)
            {
                return 0;
            }
            return distanceToPlayer;
        }

        /// <summary>
        /// Stores both paths, calculates the racing path on first use, builds this driver's points,
        /// and snaps the seek point to the nearest point. Setting initialized last is what lets
        /// FixedUpdate start running.
        /// </summary>
        private void SetPath(RacingPath racingPath, CurvePath path)
        {
            this.racingPath = racingPath;
            this.curvePath = path;

            if (!racingPath.IsCalculated)
                racingPath.CalculatePath(2);

            // Skill at this moment shapes the personalised line, and the random value varies it
            // between drivers with the same skill.
            points = racingPath.PersonalizedPath(Skill, UnityEngine.Random.value);
            this.currentlySeekedPoint = 0;
            this.currentlySeekedNode = racingPath.GetNode(0);
            this.SetPosition();
            this.SetClosestSteeringTarget();
            initialized = true;
            isNitroAllowed = RaceMode.CanUseNitro;
            pathIsClosed = path.IsClosed;
        }

        /// <summary>
        /// Sets distanceToPlayer to the straight 2D distance between this car and the target,
        /// negated when this car's Position value is greater than the target's. Other code reads
        /// positive values as this car trailing and negative values as it leading.
        /// </summary>
        private void CheckRankings()
        {
            if (!hasRubberBandingTarget)
            {
                return;
            }
            var playerPos = car.Position;
            var targetPos = rubberBandingTarget.Position;
            var distanceToTarget = Vector2.Distance(rubberBandingTarget.transform.position, transform.position);
            distanceToPlayer = playerPos > targetPos ? -distanceToTarget : distanceToTarget;
        }

        /// <summary>
        /// Runs the decision pipeline once per physics step. Inputs are computed before the seek
        /// point advances, so steering uses the target chosen on the previous tick.
        /// </summary>
        private void FixedUpdate()
        {
            if (!initialized)
            {
                return;
            }
            if (car.CarHealth.Totalled || car.Checkpoints.IsFinished)
            {
                return;
            }
            float dt = Time.fixedDeltaTime;
            timePassed += dt;

            if (shouldCheckRankings)
            {
                CheckRankings();
            }

            // Every 3 to 15 seconds skillRandomized is re-rolled within skill plus or minus
            // skillVar and clamped to 0..1. For example, skill 0.7 with variation 0.2 gives a
            // value from 0.5 to 0.9.
            if (skillRandomizedTimeout <= 0)
            {
                skillRandomized = Mathf.Clamp01(UnityEngine.Random.Range(skill - skillVar, skill + skillVar));
                skillRandomizedTimeout = UnityEngine.Random.Range(3f, 15f);
            }
            else
            {
                skillRandomizedTimeout -= dt;
            }

            if (changeLookAheadPointAfter <= 0)
            {
                changeLookAheadPointAfter = UnityEngine.Random.Range(2f, 10f);
                lookAheadPointCount = UnityEngine.Random.Range(3, 8);
            }
            else
            {
                changeLookAheadPointAfter -= dt;
            }

            // The cached transform is refreshed with probability lastSetPos plus skill. Each skip
            // adds 0.5 to lastSetPos, so even a low-skill driver refreshes within a few ticks.
            if (UnityEngine.Random.value < lastSetPos + skillRandomized)
            {
                SetPosition();
                lastSetPos = 0;
            }
            else
            {
                lastSetPos += 0.5f;
            }

            // This must run before the getters are read, because GetAcceleration and GetBrake use
            // upcomingTurnAngleBiggest.
            CheckUpcomingTurnAngle(dt);
            SetInputs();
            SetOffroadBias();
            AimAndShoot();

            SetCurrentlySeekedPoint();

            VerifyStuckage();
            AdjustBaseParameters();

            timeTillNextNitroDecision -= dt;
        }

        /// <summary>
        /// A larger angle replaces the held one and restarts the timer. Once the timer runs out,
        /// the held angle simply follows the current node until a larger angle arrives. For
        /// example, with a timeout of 2, a 120° node that is passed after half a second keeps 120°
        /// for another 1.5 seconds.
        /// </summary>
        private void CheckUpcomingTurnAngle(float dt)
        {
            var currentAngle = currentlySeekedNode.BiggestUpcomingAngle;
            if (currentAngle > upcomingTurnAngleBiggest)
            {
                upcomingTurnAngleBiggest = currentAngle;
                upcomingTurnAngleTimeout = angleTimeout;
            }
            if (upcomingTurnAngleTimeout <= 0)
            {
                upcomingTurnAngleBiggest = currentAngle;
                return;
            }
            upcomingTurnAngleTimeout -= dt;
        }

        /// <summary>
        /// When the cooldown expires, the trigger is released first so that each shot is a fresh
        /// press. Delays are scaled by 2 minus skill: a skill of 1 waits 1 to 3 seconds after
        /// firing, while a skill of 0 waits twice as long.
        /// </summary>
        private void AimAndShoot()
        {
            if (this.timeTillNextAimShoot > 0)
            {
                this.timeTillNextAimShoot -= Time.deltaTime;
                return;
            }

            this.weapon.FireReleased();
            if (this.weapon.IsEquipped && this.weapon.Weapon.CanFire && this.weapon.Weapon.TargetInSightFor())
            {
                this.weapon.FirePressed();
                this.timeTillNextAimShoot = UnityEngine.Random.Range(1f, 3f) * (2f - skillRandomized);
            }
            else
            {
                this.timeTillNextAimShoot = UnityEngine.Random.Range(0.2f, 0.5f) * (2f - skillRandomized);
            }
        }

        /// <summary>
        /// The open-track finish flag forces nitro on even when the race mode disallows it.
        /// </summary>
        public bool GetNitro()
        {
            return isHeadingTowardsOpenTrackFinishLine || (isNitroAllowed && useNitro);
        }

        /// <summary>
        /// Every 3 to 15 seconds this re-derives skill-based driver limits and adds up to ±20%
        /// jitter to steering sharpness and distance. It also recomputes skillAdjustment from the
        /// last signed distance. Time.deltaTime equals the fixed step when read inside FixedUpdate.
        /// </summary>
        private void AdjustBaseParameters()
        {
            if (timeToNewBaseAdjustment <= 0)
            {
                UpdateBaseParams();
                timeToNewBaseAdjustment = UnityEngine.Random.Range(3f, 15f);

                adjustedBaseSteeringDistanceMultiplier = baseSteeringDistanceMultiplier + UnityEngine.Random.Range(-baseSteeringDistanceMultiplier, baseSteeringDistanceMultiplier) * 0.2f;
                adjustedBaseSteeringSharpness = baseSteeringSharpness + UnityEngine.Random.Range(-baseSteeringSharpness, baseSteeringSharpness) * 0.2f;
                // Dividing by widthAdjustment shortens these check multipliers on wide tracks.
                adjVelocityDistanceCheckMultiplier = (velocityDistanceCheckMultiplier * UnityEngine.Random.Range(0.9f, velocityDistanceCheckMultiplier)) / widthAdjustment;
                adjVelocityDistanceCheckMultiplierForward = (0.5f * UnityEngine.Random.Range(0.9f, velocityDistanceCheckMultiplier)) / widthAdjustment;
                maxAcceleration = Mathf.Clamp01(Mathf.Lerp(0.8f, velocityDistanceCheckMultiplier, skillRandomized));

                if (car.IsPlayer)
                {
                    skillAdjustment = 1;
                }
                else
                {
                    // A driver more than 5 units behind loses skill, reaching -0.5 at 100 units;
                    // one more than 5 units ahead gains skill up to +0.5. For example,
                    // distanceToPlayer 50 gives -0.25.
                    if (distanceToPlayer > 5)
                    {
                        skillAdjustment = Mathf.Lerp(0, -0.5f, distanceToPlayer / 100);
                    }
                    else if (distanceToPlayer < -5)
                    {
                        skillAdjustment = Mathf.Lerp(0, 0.5f, -distanceToPlayer / 100);
                    }
                    else
                    {
                        skillAdjustment = 0;
                    }
                }
            }
            timeToNewBaseAdjustment -= Time.deltaTime;
        }

        /// <summary>
        /// Forward speed below stuckVelocity accumulates time, and more than maxStuckTime seconds
        /// of it triggers a reset. Separately, any tick where the cached position is more than 40
        /// units from the steering target also resets the car.
        /// </summary>
        private void VerifyStuckage()
        {
            if (!canReset)
            {
                return;
            }

            if (physics.ForwardVelocityMagnitude < stuckVelocity)
            {
                stuckDuration += Time.deltaTime;
            }
            else
            {
                stuckDuration = 0;
            }

            if (stuckDuration > maxStuckTime)
            {
                stuckDuration = 0;
                ResetCar();
            }
            else
            {
                // reset when the steering target is too far away
                if (Vectors.QuickSqrMagnitude(position, steeringTarget) > 40 * 40)
                {
                    ResetCar();
                }
            }
        }

        /// <summary>
        /// Puts the car on the current seek point in ghost mode with inertia cleared. Its rotation
        /// about Vector3.back makes the local up axis point toward the next point; for example, a
        /// direction of (1,0) gives 90°, which turns up to +X. The modulo wraps the last point onto
        /// point 0.
        /// </summary>
        private void ResetCar()
        {
            physics.ResetInertia();
            physics.EnableCarGhostMode();
            car.CarWheels.StopTrailingFront();
            car.CarWheels.StopTrailingRear();
            var direction = (points[(currentlySeekedPoint + 1) % points.Length] - points[currentlySeekedPoint]);
            var angle = Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg;
            car.MoveTo(points[this.currentlySeekedPoint], Quaternion.AngleAxis(angle, Vector3.back));
        }

        /// <summary>
        /// Builds throttle, brake, steering and nitro for this tick. Acceleration starts at 1, so
        /// the later clamps can only reduce it through their upper bound.
        /// </summary>
        private void SetInputs()
        {
            if (car.RaceEnded)
            {
                acceleration = 0;
                brake = 0;
                useNitro = false;
                steering = 0;
                return;
            }

            float dt = Time.deltaTime;
            acceleration = 1;
            brake = 0;
            canUseNitro = true;
            // After Load, steeringSlackBase is at most 0.02, so this slack stays below 0.05 and
            // the 0.05 floor below is the effective dead zone.
            steeringSlack = steeringSlackBase * (velocityDistanceCheckMultiplier - skillRandomized);
            steeringSharpness = adjustedBaseSteeringSharpness;
            steeringDistanceMultiplier = adjustedBaseSteeringDistanceMultiplier;

            // While something is sensed ahead, steering becomes sharper and shorter. Brake is
            // speed divided by obstacle distance, halved: speed 20 at 10 units gives 1.0 before
            // the DriverMaxBrake clamp.
            if (midObstacleBias != 0)
            {
                steeringSharpness = 8;
                steeringDistanceMultiplier *= 0.8f;
                if (rightObstacleBias > 0.5f && leftObstacleBias > 0.5f)
                {
                    if (midObstacleDistance < physics.ForwardVelocityMagnitude)
                    {
                    }
                }
                else if (Mathf.Abs(midObstacleBias) > 0.5f)
                {
                    brake = physics.VelocityMagnitude / midObstacleDistance * 0.5f;
                }
            }

            direction = transform.InverseTransformPoint(steeringTarget);
            futureDirection = transform.InverseTransformPoint(lookAheadTarget);

            // Nitro is blocked when the look-ahead point is less far forward in local space than
            // the seek point, which happens when the path bends away.
            if (futureDirection.y < direction.y)
                canUseNitro = false;

            // Steering is the sideways component of the unit direction to the target times the
            // sharpness. A target at local (3,4) with sharpness 4 gives 0.6 × 4 = 2.4, later
            // clamped to 1. Inside the 0.05 dead zone, the previous tick's steering is kept.
            if (Mathf.Abs(direction.x) >= Mathf.Max(steeringSlack, 0.05f))
            {
                steering = (direction.x / direction.magnitude) * steeringSharpness;
            }

            // Child sensor biases are added only while steering is gentle, so they nudge the car
            // around traffic without overriding hard turns.
            if (Mathf.Abs(steering) < 0.4f && !isInEditor)
            {
                for (int i = 0; i < Sensors.Length; i++)
                {
                    steering += Sensors[i].GetSteeringBias();
                }
            }

            // A driver more than 10 units behind has its throttle capped. Beyond 100 units, each
            // tick has a 0.1% to 1% chance, reached at 400 units, of making each wheel slippery
            // with 25% probability. For example, 250 units gives a chance of 0.0055.
            if (distanceToPlayer > 10)
            {
                if (distanceToPlayer > 100)
                {
                    if (UnityEngine.Random.value < Mathf.Lerp(0.001f, 0.01f, (distanceToPlayer - 100) / 300))
                    {
                        if (UnityEngine.Random.value < 0.25f)
                        {
                            car.CarWheels.WheelFL.SetSlippery(0.7f, 3, true);
                        }
                        if (UnityEngine.Random.value < 0.25f)
                        {
                            car.CarWheels.WheelFR.SetSlippery(0.7f, 3, true);
                        }
                        if (UnityEngine.Random.value < 0.25f)
                        {
                            car.CarWheels.WheelRL.SetSlippery(0.7f, 3, true);
                        }
                        if (UnityEngine.Random.value < 0.25f)
                        {
                            car.CarWheels.WheelRR.SetSlippery(0.7f, 3, true);
                        }
                    }

                }
                acceleration = Mathf.Clamp(acceleration, this.DriverMinAcceleration, Mathf.Min(this.DriverMaxAcceleration, Mathf.Lerp(0.5f, velocityDistanceCheckMultiplier, skillRandomized)));
            }
            else if (distanceToPlayer < Mathf.Lerp(0, -10, skillRandomized))
            {
                acceleration = Mathf.Clamp(acceleration, this.DriverMinAcceleration, Mathf.Max(this.DriverMaxAcceleration, Mathf.Lerp(1f, 1.5f, skillRandomized)));
            }
            else
            {
                acceleration = Mathf.Clamp(acceleration, this.DriverMinAcceleration, this.DriverMaxAcceleration);
            }

            // The offroad bias is added after the clamp, so the final steering can reach ±1.2.
            steering = Mathf.Clamp(steering, -1, 1) + this.offRoadBias;

            DampAccelerationForPowerfulCar();

            float nitro = physics.NitroValue;
            // A nitro decision is made every 2 to 5 seconds times (2 minus skill). Nitro then
            // needs more than 30% charge, a roll under skill, and either full throttle without
            // braking or a ramp hit by the centre ray. Once on, it stays on until a cancel
            // condition below is met.
            if (timeTillNextNitroDecision <= 0f)
            {
                timeTillNextNitroDecision = UnityEngine.Random.Range(2f, 5f) * (2f - skillRandomized);
                if (canUseNitro && nitro > 0.3f && UnityEngine.Random.value < skillRandomized)
                {
                    if ((acceleration > 0.9f && brake < 0.01f) || (rampInSight && CHitObject != null && CHitObject.CompareTag(RampTag)))
                    {
                        useNitro = true;
                    }
                }
            }
            if (useNitro && (nitro <= 0 || (physics.ControlsLocked || distanceToPlayer < -10)))
            {
                useNitro = false;
            }

            brake = Mathf.Clamp(brake, 0, DriverMaxBrake);

            // Close to or ahead of the target, steering may only change by DriverSteeringReflex ×
            // dt per tick. For example, a reflex of 15 with dt 0.02 allows 0.3 per step.
            if (distanceToPlayer < 10)
            {
                steering = Mathf.MoveTowards(lastSteering, steering, DriverSteeringReflex * dt);
            }

            lastSteering = steering;
        }

        /// <summary>
        /// Straight-line distance between two point indices, wrapped by modulo. Negative indices,
        /// an empty array or equal indices return 0.
        /// </summary>
        private float DistanceDirect(int pointCur, int pointTarget)
        {
            int count = points.Length;

            if (pointCur < 0 || pointTarget < 0)
                return 0f;

            if (count == 0)
                return 0f;

            if (pointCur == pointTarget)
                return 0f;

            return Vector2.Distance(points[pointCur % count], points[pointTarget % count]);
        }

        /// <summary>
        /// Cars tuned to 200 km/h or more lose throttle in proportion to steering. At steering 0.5
        /// and acceleration 1 this gives 0.75, and at full lock it gives 0.5.
        /// </summary>
        private void DampAccelerationForPowerfulCar()
        {
            if (car.CarSO.MaxSpeedKMHTuned < 200)
            {
                return;
            }
            acceleration = Mathf.Lerp(acceleration, Mathf.Min(0.5f, acceleration), Mathf.Abs(steering));
        }

        /// <summary>
        /// Sums segment lengths forward from pointCur, adding the point count when the target is
        /// behind so that it wraps. For example, with 10 points, going from 8 to 1 sums 8→9 and
        /// 9→0.
        /// </summary>
        private float DistanceOnTrack(int pointCur, int pointTarget)
        {
            if (pointCur == pointTarget)
                return 0f;

            float distance = 0f;
            int count = points.Length;
            int moveTarget = pointCur < pointTarget ? pointTarget : pointTarget + count;

            for (int i = pointCur; i < moveTarget - 1; i++)
            {
                distance += Vector2.Distance(points[i % count], points[(i + 1) % count]);
            }

            return distance;
        }

        /// <summary>
        /// Jumps of fewer than 2 points are always allowed. Longer jumps are refused when the
        /// straight distance is under 70% of the along-path sum, which skips across a bend, or when
        /// a 10-unit ray from the start point toward the target hits the Objects layer.
        /// </summary>
        private bool CanSeekPoint(int curPoint, int targetPoint)
        {
            if (targetPoint < curPoint)
                targetPoint += points.Length;

            if (targetPoint - curPoint < 2)
                return true;

            float distanceOnTrack = DistanceDirect(curPoint, targetPoint);
            float distanceDirect = DistanceOnTrack(curPoint, targetPoint);
            if (distanceOnTrack < distanceDirect * 0.7f)
                return false;

            int hits = Physics.RaycastNonAlloc(new Ray(points[curPoint], points[targetPoint] - points[curPoint]), canSeekRayHits, 10f, layerMask, QueryTriggerInteraction.Ignore);
            if (hits > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Advances the seek point while the target is closer than a speed-dependent distance, at
        /// most 5 points per tick. It then places the look-ahead target lookAheadPointCount points
        /// further on.
        /// </summary>
        private void SetCurrentlySeekedPoint()
        {
            Vector3 carX0Z = transform.position;
            int loopCounterGuard = 0;
            int baseSeekingPoint = this.currentlySeekedPoint;
            // On an open track, the last point marks the final stretch. The finish flag makes
            // GetNitro return true, and the early return stops the look-ahead from updating.
            if (this.isTrackOpen && this.currentlySeekedPoint == this.points.Length - 1)
            {
                this.isHeadingTowardsOpenTrackFinishLine = true;
                return;
            }

            // The car's targeting curve is evaluated at its speed; fully offroad cars seek at
            // least 8 units ahead so they head back toward the path.
            var seekMinDistance = car.aiDistanceTargetingCurve.Evaluate(physics.SpeedKMHTenth);
            if (fullOffroad)
            {
                seekMinDistance = Mathf.Max(8, seekMinDistance);
            }

            // The first two iterations always pass CanSeekPoint, because the candidate is at most
            // one point past baseSeekingPoint. Later iterations need line of sight and no
            // shortcut.
            while (Vectors.QuickSqrMagnitude(steeringTarget, carX0Z) < (seekMinDistance * seekMinDistance)
                && CanSeekPoint(baseSeekingPoint, currentlySeekedPoint)
                && loopCounterGuard < 5)
            {
                if (pathIsClosed)
                {
                    // Wrapping past the end sets point 0 and stops, so crossing the start line
                    // costs the remaining advances for this tick.
                    var nextPointWithWrapper = (this.currentlySeekedPoint + 1) % this.points.Length;
                    if (nextPointWithWrapper < this.currentlySeekedPoint)
                    {
                        this.currentlySeekedPoint = 0;
                        steeringTarget = points[this.currentlySeekedPoint];
                        break;
                    }
                    else
                    {
                        this.currentlySeekedPoint = nextPointWithWrapper;
                    }
                }
                else
                {
                    this.currentlySeekedPoint = Mathf.Min(this.currentlySeekedPoint + 1, (this.points.Length - 1));
                }

                this.currentlySeekedNode = racingPath.GetNode(currentlySeekedPoint);
                steeringTarget = this.points[this.currentlySeekedPoint];
                loopCounterGuard++;
            }

            if (pathIsClosed)
            {
                lookAheadPoint = (currentlySeekedPoint + lookAheadPointCount) % points.Length;
            }
            else
            {
                lookAheadPoint = Mathf.Min(currentlySeekedPoint + lookAheadPointCount, (this.points.Length - 1));
            }
            lookAheadTarget = this.points[this.lookAheadPoint];
        }

        private void SetPosition()
        {
            Transform tform = transform;
            this.up = tform.up;
            this.position = tform.position;
            this.right = tform.right;
        }

        /// <summary>
        /// Snaps the seek point to the nearest path point to a probe 4 units ahead along the car's
        /// up axis. The search stops at the first point within 2 units. Only points closer than
        /// 1000 units can replace the starting choice of index 0.
        /// </summary>
        public void SetClosestSteeringTarget()
        {
            this.SetPosition();
            Vector2 closestTarget = Vector2.zero;
            float closestDistance = 1000;
            Vector3 currentPosition = this.position + this.up * 4;
            int closePoint = 0;
            for (int i = 0; i < this.points.Length; i++)
            {
                Vector2 point = this.points[i];
                float dist = Vector2.Distance(currentPosition, point);
                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closestTarget = point;
                    closePoint = i;
                }
                if (dist < 2f)
                {
                    break;
                }
            }
            currentlySeekedPoint = closePoint;
            currentlySeekedNode = racingPath.GetNode(currentlySeekedPoint);
            steeringTarget = closestTarget;
        }

        /// <summary>
        /// Builds sensor rays from the cached pose. Side rays start 1.2 half-widths out and 0.75
        /// half-heights forward and follow the velocity rotated by ±frontSensorAngle. The angle
        /// sweeps from the minimum up to the maximum before wrapping back.
        /// </summary>
        private void AdjustSensors()
        {
            Vector2 hitRadius = car.CarSO.CapsuleColliderSize;

            Vector3 forward = transform.forward;
            Vector3 xOffset = right * this.carWidth * 1.2f;
            Vector3 yOffset = up * this.carHeight;

            Vector3 raySourceLeft = this.position - xOffset + yOffset * 0.75f;
            Vector3 raySourceRigth = this.position + xOffset + yOffset * 0.75f;
            Vector3 raySourceCenter = this.position + yOffset * velocityDistanceCheckMultiplier;

            this.frontSensorAngle += frontSensorAngleStep;
            if (this.frontSensorAngle > frontSensorAngleMax)
            {
                this.frontSensorAngle = frontSensorAngleMin;
            }

            rayL1 = new Ray(raySourceLeft, Quaternion.AngleAxis(this.frontSensorAngle, forward) * physics.Velocity);
            rayR1 = new Ray(raySourceRigth, Quaternion.AngleAxis(-this.frontSensorAngle, forward) * physics.Velocity);
            rayC = new Ray(raySourceCenter, up);
            rayV = new Ray(raySourceCenter, physics.Velocity);
        }

        /// <summary>
        /// Casts from both side ray origins toward the steering target and returns false on any
        /// Objects-layer hit. Each ray's direction is taken from the velocity ray's origin.
        /// </summary>
        private bool SenseIfTrackClear()
        {
            if (Physics.Raycast(rayL1.origin, (Vector3)steeringTarget - rayV.origin, out RaycastHit hitL1, Vector2.Distance(rayL1.origin, steeringTarget), layerMask, QueryTriggerInteraction.Ignore))
            {
                return false;
            }
            if (Physics.Raycast(rayR1.origin, (Vector3)steeringTarget - rayV.origin, out RaycastHit hitR1, Vector2.Distance(rayR1.origin, steeringTarget), layerMask, QueryTriggerInteraction.Ignore))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The left probe reaches half the speed in units. While offroad now or on the previous
        /// tick, tire objects are ignored. Ramps only set rampInSight. Static colliders give bias 1
        /// and rigidbodies give 0.2, so movable objects are avoided less strongly.
        /// </summary>
        private void SenseL()
        {
            if (!Physics.Raycast(rayL1, out RaycastHit hitL, physics.VelocityMagnitude * obstacleVelocityBiasFactor, layerMask, QueryTriggerInteraction.Collide))
                return;

            LHitObject = hitL.collider.gameObject;
            if (fullOffroad || wasOffroad)
            {
                if (LHitObject.CompareTag(TireTag))
                {
                    return;
                }
            }
            if (LHitObject.CompareTag(RampTag))
            {
                rampInSight = true;
                return;
            }

            if (hitL.rigidbody == null)
            {
                leftObstacleBias = 1;
            }
            else
            {
                leftObstacleBias = 0.2f;
            }
            this.isSensingObstacle = true;
            this.leftObstacleDistance = hitL.distance;
        }

        private void SenseR()
        {
            // This mirrors SenseL for the right side; the same distance, tag and rigidbody rules
            // apply.
            if (!Physics.Raycast(rayR1, out RaycastHit hitR, physics.VelocityMagnitude * obstacleVelocityBiasFactor, layerMask, QueryTriggerInteraction.Collide))
                return;

            this.RHitObject = hitR.collider.gameObject;
            if (fullOffroad || wasOffroad)
            {
                if (RHitObject.CompareTag(TireTag))
                {
                    return;
                }
            }
            if (RHitObject.CompareTag(RampTag))
            {
                rampInSight = true;
                return;
            }

            if (hitR.rigidbody == null)
            {
                rightObstacleBias = 1;
            }
            else
            {
                rightObstacleBias = 0.2f;
            }
            this.isSensingObstacle = true;
            this.rightObstacleDistance = hitR.distance;
        }

        /// <summary>
        /// The centre probe reaches twice as far as the side probes. The sign of the hit normal's X
        /// picks the direction of midObstacleBias, and the bias magnitude is 1 for static colliders
        /// or 0.2 for rigidbodies.
        /// </summary>
        private void SenseV()
        {
            if (!Physics.Raycast(rayV, out RaycastHit hit, physics.VelocityMagnitude * obstacleVelocityBiasFactor * 2, layerMask, QueryTriggerInteraction.Collide))
                return;

            this.CHitObject = hit.collider.gameObject;
            if (fullOffroad || wasOffroad)
            {
                if (CHitObject.CompareTag(TireTag))
                {
                    return;
                }
            }
            if (CHitObject.CompareTag(RampTag))
            {
                rampInSight = true;
                return;
            }

            if (hit.normal.x < 0)
            {
                if (hit.rigidbody == null)
                {
                    midObstacleBias = -1;
                }
                else
                {
                    midObstacleBias = -0.2f;
                }
            }
            else
            {
                if (hit.rigidbody == null)
                {
                    midObstacleBias = 1;
                }
                else
                {
                    midObstacleBias = 0.2f;
                }
            }
            this.isSensingObstacle = true;
            this.midObstacleDistance = hit.distance;
        }

        /// <summary>
        /// All obstacle results are cleared first, so a probe that is skipped or misses leaves
        /// zeros. Each of the three probes then runs with probability Skill, and the misses this
        /// creates act as driver errors.
        /// </summary>
        private void Sense()
        {
            //Setup Sensors
            isSensingObstacle = false;
            rampInSight = false;
            LHitObject = null;
            RHitObject = null;
            CHitObject = null;
            leftObstacleBias = rightObstacleBias = midObstacleBias = 0;
            leftObstacleDistance = rightObstacleDistance = midObstacleDistance = 0;

            // skill to make ai make more errors.
            if (UnityEngine.Random.value < Skill)
            {
                SenseL();
            }
            if (UnityEngine.Random.value < Skill)
            {
                SenseR();
            }
            if (UnityEngine.Random.value < Skill)
            {
                SenseV();
            }
        }

        private bool rampInSight;
        private const string RampTag = "Ramp";
        private const string TireTag = "Tire";
        private float steeringSlack;
        private float widthAdjustment;
        private float trackWidth;
        private float skillAdjustment;

        /// <summary>
        /// Each left wheel off the track adds 0.1 to the steering bias and each right wheel
        /// subtracts 0.1. The car counts as fully offroad only when all four wheels are off.
        /// </summary>
        private void SetOffroadBias()
        {
            offRoadBias = 0;
            fullOffroad = true;
            if (!WheelFL.IsOnTrack)
            {
                offRoadBias += this.offRoadBiasWheelWeight;
            }
            else
            {
                fullOffroad = false;
            }
            if (!WheelRL.IsOnTrack)
            {
                offRoadBias += this.offRoadBiasWheelWeight;
            }
            else
            {
                fullOffroad = false;
            }
            if (!WheelFR.IsOnTrack)
            {
                offRoadBias -= this.offRoadBiasWheelWeight;
            }
            else
            {
                fullOffroad = false;
            }
            if (!WheelRR.IsOnTrack)
            {
                offRoadBias -= this.offRoadBiasWheelWeight;
            }
            else
            {
                fullOffroad = false;
            }
            // The timer restarts when the previous tick was on track. After 5 continuous seconds
            // fully offroad, the car resets, or it waits another 5 seconds if resets are blocked.
            if (!wasOffroad)
            {
                timeFullOffroad = 0;
            }
            wasOffroad = fullOffroad;
            if (fullOffroad)
            {
                timeFullOffroad += Time.fixedDeltaTime;
                if (timeFullOffroad > ResetAfterTimeFullOffRoad)
                {
                    timeFullOffroad = 0;
                    if (!canReset) return;

                    ResetCar();
                }
            }
        }

        /// <summary>
        /// ICar Interface Region
        /// </summary>
        /// <returns></returns>
        public float GetAcceleration()
        {
            // Above minimumSpeedForDeceleration, the turn angle reduces throttle by at most a
            // quarter, because the lerp factor is clamped to 0.5. For example, 60° maps to 0.5,
            // giving 0.75 × acceleration. The result never drops below 0.25 or four times surface
            // slipperiness times skill.
            var accel = acceleration;
            if (physics.SpeedKMH > minimumSpeedForDeceleration)
            {
                // lerp between accel and accel/2 since it's already towards the center speed
                // if it reaches minus 15 degrees it's already to the max accel/2
                // Subtract from biggest turning radius upcoming from angles.
                var adjustedRange = Mathf.InverseLerp(decelerateAngleStart, decelerateAngleEnd, upcomingTurnAngleBiggest);
                adjustedRange = Mathf.Clamp(adjustedRange, 0, 0.5f);
                accel = Mathf.Lerp(acceleration, acceleration * 0.5f, adjustedRange);
            }
            return Mathf.Max(Mathf.Max(0.25f, (trackSurface.Slippyness * skillRandomized) * 4), accel);
        }

        /// <summary>
        /// Below minimumSpeedForBrake, braking is off unless the car is fully offroad. Otherwise
        /// the brake is pulled toward 1 by the turn angle: 100° maps to 0.5, so a brake of 0.2
        /// becomes 0.6.
        /// </summary>
        public float GetBrake()
        {
            if (physics.SpeedKMH < minimumSpeedForBrake && !fullOffroad)
            {
                return 0;
            }
            var adjustedRange = Mathf.InverseLerp(brakeAngleStart, brakeAngleEnd, upcomingTurnAngleBiggest);
            return Mathf.Lerp(brake, 1, adjustedRange);
        }

        public float GetSteering()
        {
            return steering;
        }

        public bool GetHandbrake()
        {
            return false;
        }

        #region Loading AI

        /// <summary>
        /// Gets the child sensors. With more than 15 racers they are destroyed; otherwise each is
        /// placed at its side and direction multiples of the collider size, gets a ±25% random bias
        /// and is armed.
        /// </summary>
        private void SetupSensors(CarSO so)
        {
            Sensors = GetComponentsInChildren<CarSensor>();
            Vector2 hitBox = so.CapsuleColliderSize;
            for (int i = 0; i < Sensors.Length; i++)
            {
                var sensor = Sensors[i];
                if (numCarsInRace > 15)
                {
                    Destroy(sensor.gameObject);
                }
                else
                {
                    sensor.transform.localPosition = new Vector2(sensor.SideMultiplier * hitBox.x, sensor.DirectionMultiplier * hitBox.y);
                    sensor.SteeringBias *= UnityEngine.Random.Range(0.75f, 1.25f);
                    sensor.Arm();
                }
            }
        }

        /// <summary>
        /// Polls every 1 to 2 seconds until the race tracker has checkpoints. It then picks a
        /// random player car as the target. Rankings are checked only for races of 2 to 19 cars.
        /// </summary>
        IEnumerator RubberBandToPlayer()
        {
            while (raceTracker.Checkpoints == null || raceTracker.Checkpoints.Length == 0)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
            }
            shouldCheckRankings = numCarsInRace > 1 && numCarsInRace < 20;
            rubberBandingTarget = raceTracker.Checkpoints.Select(c => c.Car).Where(c => c.IsPlayer).OrderBy(c => UnityEngine.Random.value).FirstOrDefault();
            hasRubberBandingTarget = rubberBandingTarget != null;
        }

        /// <summary>
        /// Must run before FixedUpdate does anything. The racer count is read first because
        /// SetupSensors uses it. SetPath comes after the car parts, masks and wheels are cached.
        /// </summary>
        public void Load(Car car)
        {
            numCarsInRace = GameRuntime.GetInt(Const.cntRacers);
            isInEditor = GameRuntime.GetBool(Const.isEditor);
            resettableObjectMask = car.aiResetOnHit;
            if (!isInEditor)
            {
                raceTracker = RaceTracker.Instance;
                if (!car.IsPlayer && raceTracker != null && numCarsInRace < 15)
                {
                    StartCoroutine(RubberBandToPlayer());
                }
            }
            SetupSensors(car.CarSO);
            steeringSlackBase = UnityEngine.Random.Range(0, 0.02f);
            uTurnDirection = UnityEngine.Random.value > 0.5 ? 1 : -1;
            this.car = car;
            graphics = car.CarGraphics;
            this.physics = car.CarPhysics;
            weapon = car.Weapon;

            Vector2 hitBox = car.CarSO.CapsuleColliderSize;
            this.carWidth = hitBox.x * 0.5f;
            this.carHeight = hitBox.y * 0.5f;
            trackWidth = Track.Current.Data.RoadWidth;
            trackSurface = Track.Current.TrackSurface;

            isTrackOpen = !Track.Current.Data.Path.IsClosed;
            // Tracks up to 8 wide give a ratio of at most 1. Wider ones are averaged toward 1, so
            // width 16 gives 2, then 1.5.
            widthAdjustment = trackWidth / 8f;

            if (widthAdjustment > 1)
            {
                widthAdjustment = (1 + widthAdjustment) / 2;
            }
            float fix = Mathf.Max(1, widthAdjustment * velocityDistanceCheckMultiplier);

            // The integer Random.Range gives 60 to 79, which is scaled by the width factor and by
            // top speed. For example, 70 × 1.65 = 115.5, and a 240 km/h car then applies 0.875,
            // giving about 101 km/h.
            minimumSpeedForBrake = UnityEngine.Random.Range(60, 80) * fix;

            float divider = Mathf.InverseLerp(180, 300, car.CarSO.MaxSpeedKMHTuned);
            minimumSpeedForBrake *= Mathf.Lerp(1.5f, 0.25f, divider);

            this.layerMask = LayerMask.GetMask("Objects");
            this.trackLayerMask = LayerMask.GetMask("Track");
            targetLayerMask = LayerMask.GetMask("Pedestrian", "LightObjects", "Objects");
            this.WheelFL = car.CarWheels.WheelFL;
            this.WheelFR = car.CarWheels.WheelFR;
            this.WheelRL = car.CarWheels.WheelRL;
            this.WheelRR = car.CarWheels.WheelRR;
            SetPath(Track.Current.RacingPath, Track.Current.pc.path);

            lastSetPos = UnityEngine.Random.value;
            lastSense = UnityEngine.Random.value;
            this.lastSetOffroadBias = UnityEngine.Random.value;
            var racer = car.Racer;
            skillRandomized = this.skill;
            if (racer != null)
            {
                UpdateBaseParams();
            }
        }

        /// <summary>
        /// Maps skillRandomized onto driver limits; higher skill means less aggression, a higher
        /// minimum throttle, a smaller maximum brake and faster steering reflexes. The
        /// max-acceleration lerp factor is clamped, so any skill of 0.5 or above gives 1.0.
        /// </summary>
        private void UpdateBaseParams()
        {
            DriverAgressiveness = Mathf.Lerp(0.8f, 0.2f, skillRandomized);
            DriverMinAcceleration = Mathf.Lerp(0.1f, 0.4f, skillRandomized);
            DriverMaxAcceleration = Mathf.Lerp(0.95f, 1.0f, 0.5f + skillRandomized);
            DriverMaxBrake = Mathf.Lerp(1f, 0.4f, skillRandomized);
            DriverTargetingMinFrequency = Mathf.Lerp(3, 8, skillRandomized);
            DriverTargetingMaxFrequency = Mathf.Lerp(10, 20, skillRandomized);
            DriverTargetingRadius = Mathf.Lerp(5, 2.5f, skillRandomized);
            DriverTargetingReachDistance = Mathf.Lerp(2, 5, skillRandomized);
            DriverSteeringReflex = Mathf.Lerp(10, 15, skillRandomized);
        }

        public void SetEnabled(bool enabled)
        {
            this.enabled = enabled;
        }

        public void SetSkill(float skill, float variation)
        {
            this.skill = skill;
            this.skillVar = variation;
        }

        #endregion Loading AI

        /// <summary>
        /// Stops the rubber-band coroutine and releases the trigger so that a disabled AI does not
        /// keep firing.
        /// </summary>
        private void OnDisable()
        {
            StopAllCoroutines();
            CancelInvoke();
            if (this.weapon.Weapon != null)
            {
                this.weapon.Weapon.FireReleased();
            }
        }

        /// <summary>
        /// Reacts only while the car is fully offroad and not rendered, and only when it is at
        /// least 15 units from the target or ahead of it. Skill of 0.5 or more always passes the
        /// random gate. A hit on a layer in the reset mask permanently lowers both brake
        /// thresholds, for example brakeAngleEnd from 160 to 144, then resets if allowed.
        /// </summary>
        public void OnCollision(Collision col)
        {
            if (!this.fullOffroad || this.Skill < UnityEngine.Random.value * 0.5f) return;
            if (distanceToPlayer < 15 || graphics.IsRendered) return;

            if ((resettableObjectMask & (1 << col.gameObject.layer)) == (1 << col.gameObject.layer))
            {
                minimumSpeedForBrake *= 0.8f;
                brakeAngleEnd *= 0.9f;

                if (canReset)
                {
                    ResetCar();
                }
            }
        }

        /// <summary>
        /// Appends one line per value, in the order shown, for an on-screen debug readout.
        /// </summary>
        public void AddDebugData(StringBuilder sb)
        {
            sb.AppendFormat("Next angle: {0:0} / {1:0} / {2:0}\n", currentlySeekedNode.Angle, currentlySeekedNode.SignedAngle, currentlySeekedNode.ActualAngle);
            sb.AppendFormat("Bigup angle: {0:0}\n", upcomingTurnAngleBiggest);
            sb.AppendFormat("Skill: {0} ({1})\n", skill, skillRandomized);
            sb.AppendFormat("AI throttle: {0:0.000}\n", acceleration);
            sb.AppendFormat("Seeked point: {0}\n", currentlySeekedPoint);
            sb.AppendFormat("AI Steering: {0:0.00}\n", steering);
            sb.AppendFormat("AI Steering Dx: {0}\n", steeringDistanceMultiplier);
            sb.AppendFormat("Brake Speed Min: {0}\n", minimumSpeedForBrake);
            sb.AppendFormat("Ai check dist: {0:0.0}/{1:0.0} ({2})\n", Vector2.Distance(position, velocityPositionCheck), Vector2.Distance(position, directionPositionCheck), widthAdjustment);
        }
    }
}
