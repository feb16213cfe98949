/*
 * Drives a race car without a player: Load wires the controller to its car, the track and a
 * personalized racing line, and each FixedUpdate then re-rolls skill, refreshes the cached
 * transform and raycast sensing, and computes steering, throttle, brake and nitro. The Get methods
 * post-process those stored inputs with turn-angle and grip rules before handing them out. A
 * coroutine picks a rubber-banding target car, and the signed distance to it biases skill,
 * acceleration, braking, nitro and car resets. Nothing runs in FixedUpdate until SetPath has set
 * initialized, so Load must come first.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SelteNia
{
    /// <summary>
    /// Implements ICarIntelligence by storing inputs in fields during FixedUpdate; GetAcceleration,
    /// GetBrake, GetSteering and GetNitro read those fields and apply further rules on top.
    /// </summary>
    public class CarIntelligenceRaceIdiot : MonoBehaviour, ICarIntelligence
    {
        /// <summary>
        /// Range of the held upcoming turn angle over which GetAcceleration blends throttle down,
        /// once speed exceeds minimumSpeedForDeceleration.
        /// </summary>
        [SerializeField] private float decelerateAngleStart = 30;
        [SerializeField] private float decelerateAngleEnd = 90;
        /// <summary>
        /// Range of the held upcoming turn angle over which GetBrake blends the stored brake toward
        /// 1; OnCollision shrinks the end value by 10% on each reset it triggers.
        /// </summary>
        [SerializeField] private float brakeAngleStart = 40;
        [SerializeField] private float brakeAngleEnd = 160;

        /// <summary>
        /// In km/h; below it GetBrake returns 0 unless the car is fully off road. Load rescales it
        /// by track width and top speed, and OnCollision lowers it by 20% per reset.
        /// </summary>
        [SerializeField] private float minimumSpeedForBrake = 80;
        [SerializeField] private float minimumSpeedForDeceleration = 80;

        /// <summary>
        /// Seconds the largest upcoming angle is held before CheckUpcomingTurnAngle lets it fall
        /// back to the current value.
        /// </summary>
        [SerializeField] private float angleTimeout = 2;

        /// <summary>
        /// A farther point is seeked only if the straight line to it is at least this fraction of
        /// the distance along the line; at 0.9 a 10-unit detour that is 8 units direct is rejected.
        /// </summary>
        [SerializeField] private float seekCutMinDistance = 0.9f;
        /// <summary>
        /// Re-rolled in Load to 0.5–0.8; it is the low end of the acceleration cap used while this
        /// car leads its target.
        /// </summary>
        private float minSlowDown = 0.5f;
        private DistanceToMiddleOfTheRoad midRoadDistance;
        private LayerMask carLayer;
        private CarPhysics physics;
        private CarGraphics graphics;
        private CarSensor[] Sensors;
        private Car car;
        private int targetLayerMask;
        private LayerMask resettableObjectMask;
        private CarWeapon weapon;
        /// <summary>
        /// Path node at currentlySeekedPoint; its BiggestUpcomingAngle feeds
        /// CheckUpcomingTurnAngle, so it must be updated whenever the index changes.
        /// </summary>
        private RacingPath.Node currentlySeekedNode;
        /// <summary>
        /// Peak upcoming angle, held for angleTimeout seconds by CheckUpcomingTurnAngle and read by
        /// GetAcceleration and GetBrake.
        /// </summary>
        private float upcomingTurnAngleBiggest;
        private float upcomingTurnAngleTimeout;
        private DrivableSurface trackSurface;
        private bool rampInSight;

        private const string RampTag = "Ramp";
        private const string TireTag = "Tire";

        /// <summary>
        /// Road width divided by 8, pulled halfway toward 1 when above 1 (see Load); divides the
        /// velocity check multipliers.
        /// </summary>
        private float widthAdjustment;

        private float trackWidth;
        private bool isTrackOpen;
        /// <summary>
        /// Set once the last point of an open path is seeked; from then on GetNitro returns true
        /// and seeking stops advancing.
        /// </summary>
        private bool isHeadingTowardsOpenTrackFinishLine;
        private float skillAdjustment;
        /// <summary>
        /// Spread passed to SetSkill; controls how far skillRandomized may stray from skill on each
        /// re-roll.
        /// </summary>
        private float skillVar;
        /// <summary>
        /// Countdown in seconds to the next skillRandomized re-roll, reset to 3–15 s.
        /// </summary>
        private float skillRandomizedTimeout;
        private float changeLookAheadPointAfter;
        /// <summary>
        /// While positive, SetInputs returns early and the previous inputs stay in effect.
        /// </summary>
        private float confusedTime;
        /// <summary>
        /// Seconds of active driving; DistanceToPlayer reports 0 during the first 10.
        /// </summary>
        private float timePassed;
        /// <summary>
        /// Reused hit buffer for the line-of-sight raycast in CanSeekPoint, so the check does not
        /// allocate.
        /// </summary>
        [SerializeField] private RaycastHit[] canSeekRayHits = new RaycastHit[2];
        private Collider[] trackCheckAheadCollisions = new Collider[4];

        /// <summary>
        /// Multiplier reused for several scalings: centre sensor origin, steering gain, the
        /// acceleration cap lerp and minimum brake speed.
        /// </summary>
        private const float velocityDistanceCheckMultiplier = 1.1f;
        private const float velocityDistanceCheckMultiplierForward = 0.5f;

        private float steeringSlackBase = 0.2f;
        private float skill = 1;
        private float skillRandomized = 1;
        /// <summary>
        /// Reused buffer for the overlap test in CanSeekPoint; only the hit count is read.
        /// </summary>
        [SerializeField] private Collider[] offRoadChecks = new Collider[2];
        private bool wasOffroad = false;
        private int numCarsInRace;


        private Ray rayL1;
        private Ray rayR1;
        private Ray rayC;
        private Ray rayV;
        private Vector3 up;
        private Vector3 right;
        private Vector3 position;
        private Vector2 steeringTarget;
        private Vector2 lookAheadTarget;

        /// <summary>
        /// Number of points the look-ahead target sits past the seeked point; re-rolled to an
        /// integer from 3 to 7.
        /// </summary>
        private int lookAheadPointCount = 5;
        private RacingPath racingPath;
        private CurvePath curvePath;
        private CarWheel WheelFR;
        private CarWheel WheelFL;
        private CarWheel WheelRL;
        private CarWheel WheelRR;
        /// <summary>
        /// Personalized racing line from SetPath; indices wrap modulo its length on closed paths
        /// and clamp at the last index on open ones.
        /// </summary>
        private Vector2[] points;
        private int lookAheadPoint;
        /// <summary>
        /// Index into points of the current steering target; -1 until SetPath assigns it.
        /// </summary>
        private int currentlySeekedPoint = -1;
        
        /// <summary>
        /// Seconds spent below stuckVelocity; VerifyStuckage resets the car once it exceeds
        /// maxStuckTime.
        /// </summary>
        private float stuckDuration = 0;
        private float maxStuckTime = 2;
        private float stuckVelocity = 1f;

        /// <summary>
        /// Written by no method here.
        /// </summary>
        private float lastSkippedBecauseOfMinBrakeSpeed = -1;
        private float lastSkippedBecauseOfMinBrakeSpeedTime = -1;
        private float lastSkippedBecauseOfMinBrakeSpeedChangedTime = -1;

        private int uTurnDirection = 1;

        private float steering;
        private float lastSteering;
        private float adjVelocityDistanceCheckMultiplier = 0.6f;
        private float adjVelocityDistanceCheckMultiplierForward = 0.6f;

        private int layerMask;
        private int trackLayerMask;
        private bool initialized = false;
        private float carWidth;
        private float carHeight;

        /// <summary>
        /// Gain applied to the normalized lateral target offset; SetInputs sets it to the adjusted
        /// base each step and to 8 when an obstacle is ahead.
        /// </summary>
        private float steeringSharpness = 4;

        private float baseSteeringSharpness = 4;
        private float adjustedBaseSteeringSharpness = 4;
        private float steeringDistanceMultiplier = 0.6f;
        private float baseSteeringDistanceMultiplier = 0.6f;
        private float adjustedBaseSteeringDistanceMultiplier = 0.6f;
        /// <summary>
        /// Side ray length is speed times this factor; the velocity ray uses twice that, so faster
        /// cars look farther.
        /// </summary>
        private float obstacleVelocityBiasFactor = 0.5f;
        /// <summary>
        /// Current tilt of the side sensor rays around the forward axis; AdjustSensors advances it
        /// and wraps it back to the minimum once it exceeds the maximum.
        /// </summary>
        private float frontSensorAngle = 12;
        private float frontSensorAngleMin = 12;
        private float frontSensorAngleMax = 15;
        /// <summary>
        /// Steering offset per wheel off the track: left wheels add it and right wheels subtract
        /// it.
        /// </summary>
        private float offRoadBiasWheelWeight = 0.1f;
        /// <summary>
        /// Driver traits below are recomputed from skillRandomized in UpdateBaseParams.
        /// </summary>
        private float DriverMinAcceleration = 0.25f;
        private float DriverMaxAcceleration = 1;
        private float DriverMaxBrake = 0.8f;
        private float DriverAgressiveness = 0.5f;
        private float DriverTargetingRadius = 3;
        private float DriverTargetingReachDistance = 3;
        private float DriverTargetingMinFrequency = 3;
        private float DriverTargetingMaxFrequency = 15;
        private float DriverSteeringReflex = 2;

        private float frontSensorAngleStep;
        private float maxAcceleration = 1;
        /// <summary>
        /// Obstacle biases and distances are cleared and refilled by each Sense call; a zero bias
        /// means that ray found no obstacle.
        /// </summary>
        private float leftObstacleBias;
        private float rightObstacleBias;
        private float midObstacleBias;
        private bool pathIsClosed;
        private bool isSensingObstacle;
        private float midObstacleDistance;
        private float leftObstacleDistance;
        private float rightObstacleDistance;
        private bool fullOffroad;
        /// <summary>
        /// Seconds continuously spent with all four wheels off the track; after
        /// ResetAfterTimeFullOffRoad a reset is tried.
        /// </summary>
        private float timeFullOffroad;
        private const float ResetAfterTimeFullOffRoad = 5;
        private float brake;
        private float acceleration;
        private bool useNitro;
        private bool canUseNitro;
        /// <summary>
        /// Net steering push from SetOffroadBias, from -0.2 to 0.2, added after steering is
        /// clamped.
        /// </summary>
        private float offRoadBias;
        private float timeTillNextNitroDecision;
        /// <summary>
        /// A reset is allowed only while controls are unlocked, the car has not finished and it is
        /// not totalled.
        /// </summary>
        private bool canReset => !physics.ControlsLocked && !car.Checkpoints.IsFinished && !car.CarHealth.Totalled;
        private Vector3 velocityPositionCheck;
        private Vector3 directionPositionCheck;
        private RaceTracker raceTracker;
        private bool isNitroAllowed;
        private bool isInEditor;
        /// <summary>
        /// Probability accumulators: each skipped refresh raises the chance of the next one, so low
        /// skill delays but never blocks updates; seeded randomly in Load so cars do not refresh in
        /// step.
        /// </summary>
        private float lastSetPos;
        private float lastSense;
        private float lastSetOffroadBias;
        private float timeToNewBaseAdjustment;

        /// <summary>
        /// Combined skill used for sensing and path choices; e.g. skillRandomized 0.8 with
        /// skillAdjustment -0.3 gives 0.5, and the player's adjustment of 1 always clamps to 1.
        /// </summary>
        public float Skill => Mathf.Clamp(skillRandomized + skillAdjustment, 0.1f, 1);
        /// <summary>
        /// Enabled by RubberBandToPlayer only when the race holds 2 to 49 cars.
        /// </summary>
        private bool shouldCheckRankings = false;
        /// <summary>
        /// Straight-line distance to the rubber-banding target, negated when this car's Position
        /// number is larger than the target's.
        /// </summary>
        private float distanceToPlayer;
        private Car rubberBandingTarget;
        private bool hasRubberBandingTarget = false;
        private bool isPlayerDoingWell = false;


        private float timeTillNextAimShoot;

        private Vector3 direction;
        private Vector3 futureDirection;
        private GameObject LHitObject;
        private GameObject RHitObject;
        private GameObject CHitObject;

        /// <summary>
        /// Reports 0 until a target exists, ranking checks are on and 10 seconds have passed, so
        /// early positioning noise is hidden from callers.
        /// </summary>
        public float DistanceToPlayer()
        {
            if (!hasRubberBandingTarget)
                return 0;

            if (!shouldCheckRankings)
                return 0;

            if (timePassed < 10)
                return 0;

            return distanceToPlayer;
        }

        /// <summary>
        /// The path must be calculated before midRoadDistance and the personalized line are built
        /// from it. Skill and a random value make each driver's line differ.
        /// SetClosestSteeringTarget then replaces the index 0 set just before with the point
        /// nearest the car. initialized is raised last, so FixedUpdate stays idle until everything
        /// it reads exists.
        /// </summary>
        private void SetPath(RacingPath racingPath, CurvePath path)
        {
            this.racingPath = racingPath;
            curvePath = path;

            if (!racingPath.IsCalculated)
                racingPath.CalculatePath();
            midRoadDistance.Initialize(racingPath, Skill);
            points = racingPath.PersonalizedPath(Skill, Random.value);
            currentlySeekedPoint = 0;
            currentlySeekedNode = racingPath.GetNode(0);
            SetPosition();
            SetClosestSteeringTarget();
            initialized = true;
            isNitroAllowed = RaceMode.CanUseNitro;
            pathIsClosed = path.IsClosed;
        }

        public bool IsPlayerDoingWell() => isPlayerDoingWell;

        /// <summary>
        /// Compares Position numbers only: with 12 cars, the target counts as doing well when its
        /// Position is below 3.96, i.e. 1 to 3. The distance is a 2D straight line, signed by which
        /// Position number is larger.
        /// </summary>
        private void CheckRankings()
        {
            var myRanking = car.Position;
            var targetRanking = rubberBandingTarget.Position;

            isPlayerDoingWell = targetRanking < numCarsInRace * 0.33f;

            var dist = Vector2.Distance(rubberBandingTarget.transform.position, transform.position);
            distanceToPlayer = myRanking > targetRanking ? -dist : dist;
        }

        /// <summary>
        /// Runs each physics step: timers and skill re-roll first, then probabilistic transform and
        /// sensor refreshes, then inputs from that data, and last the target advance, stuck check
        /// and parameter drift, so a new target is used on the next step.
        /// </summary>
        void FixedUpdate()
        {
            if (!initialized)
                return;

            if (car.CarHealth.Totalled || car.Checkpoints.IsFinished)
            {
                return;
            }

            var dt = Time.fixedDeltaTime;
            timePassed += dt;


            if (shouldCheckRankings && hasRubberBandingTarget)
                CheckRankings();

            if (confusedTime > 0)
            {
                confusedTime -= dt;
            }

            // When the target is doing well, the roll is biased upward: skill 0.6 with variation
            // 0.05 draws from 0.65–0.85 instead of 0.55–0.65. Either way the result is clamped to
            // 0–1.
            if (skillRandomizedTimeout <= 0)
            {
                if (isPlayerDoingWell)
                {
                    skillRandomized = Mathf.Clamp01(Random.Range(skill + skillVar, skill + skillVar * 5));
                }
                else
                {
                    skillRandomized = Mathf.Clamp01(Random.Range(skill - skillVar, skill + skillVar));
                }

                skillRandomizedTimeout = Random.Range(3f, 15f);
            }
            else
            {
                skillRandomizedTimeout -= dt;
            }

            if (changeLookAheadPointAfter <= 0)
            {
                changeLookAheadPointAfter = Random.Range(2f, 10f);
                lookAheadPointCount = Random.Range(3, 8);
            }
            else
            {
                changeLookAheadPointAfter -= dt;
            }

            // The chance is skillRandomized plus an accumulator that grows 0.5 per skip: at skill
            // 0.3 the chances run 0.3, then 0.8, then certain.
            if (Random.value < lastSetPos + skillRandomized)
            {
                SetPosition();
                lastSetPos = 0;
            }
            else
            {
                lastSetPos += 0.5f;
            }

            // The sensing accumulator grows only 0.1 per skip, so at skill 0.3 the chance climbs
            // 0.3, 0.4, 0.5 and so on, and low-skill drivers react to obstacles noticeably later.
            if (Random.value < lastSense + skillRandomized)
            {
                AdjustSensors();
                Sense();
                lastSense = 0;
            }
            else
            {
                lastSense += 0.1f;
            }

            // Must run before SetInputs and the Get methods, which read the held angle.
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
        /// Keeps the largest angle seen for angleTimeout seconds; a larger angle restarts the
        /// timer, and after expiry the value follows the current node each step. If 70 is seen and
        /// the next node shows 20, throttle and brake still act on 70 for 2 seconds.
        /// </summary>
        private void CheckUpcomingTurnAngle(float dt)
        {
            var angle = currentlySeekedNode.BiggestUpcomingAngle;

            if (angle > upcomingTurnAngleBiggest)
            {
                upcomingTurnAngleBiggest = angle;
                upcomingTurnAngleTimeout = angleTimeout;
            }

            if (upcomingTurnAngleTimeout <= 0)
            {
                upcomingTurnAngleBiggest = angle;
                return;
            }

            upcomingTurnAngleTimeout -= dt;
        }

        /// <summary>
        /// Called from FixedUpdate, where Unity's Time.deltaTime equals the fixed step. Fire is
        /// released at each decision and pressed again only when the weapon can fire and a target
        /// is in sight. Delays scale by 2 minus skill, so after firing skill 1 waits 1–3 s and
        /// skill 0 waits 2–6 s.
        /// </summary>
        private void AimAndShoot()
        {
            if (timeTillNextAimShoot > 0)
            {
                timeTillNextAimShoot -= Time.deltaTime;
                return;
            }

            weapon.FireReleased();

            if (weapon.IsEquipped && weapon.Weapon.CanFire && weapon.Weapon.TargetInSightFor())
            {
                weapon.FirePressed();
                timeTillNextAimShoot = Random.Range(1f, 3f) * (2.0f - skillRandomized);
                return;
            }

            timeTillNextAimShoot = Random.Range(0.2f, 0.5f) * (2.0f - skillRandomized);
        }


        /// <summary>
        /// &amp;&amp; binds tighter than ||, so heading to an open track's finish line turns nitro
        /// on even when the race mode forbids it.
        /// </summary>
        public bool GetNitro()
        {
            return isHeadingTowardsOpenTrackFinishLine || isNitroAllowed && useNitro;
        }

        /// <summary>
        /// Every 3–15 seconds it redraws driver traits and style offsets around the fixed bases, so
        /// each value stays within a bounded band instead of drifting.
        /// </summary>
        private void AdjustBaseParameters()
        {
            if (timeToNewBaseAdjustment <= 0)
            {
                UpdateBaseParams();
                timeToNewBaseAdjustment = Random.Range(3f, 15f);
                adjustedBaseSteeringDistanceMultiplier = baseSteeringDistanceMultiplier +
                                                         Random.Range(-baseSteeringDistanceMultiplier,
                                                             baseSteeringDistanceMultiplier) * 0.2f;
                // This starts from the base each time, so sharpness stays within 20% of it.
                adjustedBaseSteeringSharpness = baseSteeringSharpness +
                                                Random.Range(-baseSteeringSharpness, baseSteeringSharpness) * 0.2f;
                // 1.1 times a draw from 0.9–1.1, divided by widthAdjustment: on a 16-wide road
                // widthAdjustment is 1.5, giving about 0.66–0.81.
                adjVelocityDistanceCheckMultiplier = velocityDistanceCheckMultiplier *
                                                     Random.Range(0.9f, velocityDistanceCheckMultiplier) /
                                                     widthAdjustment;
                adjVelocityDistanceCheckMultiplierForward = velocityDistanceCheckMultiplierForward *
                                                            Random.Range(0.9f, velocityDistanceCheckMultiplier) /
                                                            widthAdjustment;
                // Lerp from 0.8 to 1.1 clamped to 1: skill 0.5 gives 0.95, and every skill from
                // about 0.67 up gives 1.
                maxAcceleration =
                    Mathf.Clamp01(Mathf.Lerp(0.8f, velocityDistanceCheckMultiplier, skillRandomized));
                // Rubber-band skill shift, linear over 100 units and clamped by Lerp: 40 units
                // ahead gives -0.2, 40 behind gives +0.2, and within ±5 there is no shift.
                if (car.IsPlayer)
                {
                    skillAdjustment = 1;
                }
                else if (distanceToPlayer > 5)
                {
                    skillAdjustment = Mathf.Lerp(0, -0.5f, distanceToPlayer / 100);
                }
                else if (distanceToPlayer < -5)
                {
                    skillAdjustment = Mathf.Lerp(0, 0.5f, (-distanceToPlayer) / 100);
                }
                else
                {
                    skillAdjustment = 0;
                }
            }

            timeToNewBaseAdjustment -= Time.deltaTime;
        }

        /// <summary>
        /// Two triggers: forward speed under 1 for more than 2 seconds, or a steering target more
        /// than 40 units from the cached position, which may be a few steps old.
        /// </summary>
        private void VerifyStuckage()
        {
            if (!canReset)
                return;

            if (physics.ForwardVelocityMagnitude < stuckVelocity)
                stuckDuration += Time.deltaTime;
            else
                stuckDuration = 0;

            if (stuckDuration > maxStuckTime)
            {
                stuckDuration = 0;
                ResetCar();
                return;
            }

            var distance = Vector2.Distance(position, steeringTarget);
            if (distance > 40)
            {
                ResetCar();
            }
        }

        /// <summary>
        /// The teleport happens only when the car is off screen, the target is doing well, this car
        /// trails it by at least 20 units and it was not just airborne; in every other case only
        /// the reset message is sent.
        /// </summary>
        private void ResetCar()
        {
            if (graphics.IsRendered || !isPlayerDoingWell || distanceToPlayer > -20 || physics.WastJustInAir)
            {
                Msg.Trigger("msg.on_reset_car", gameObject);
                return;
            }

            // Ghost mode and cleared trails come before the move, so the car is not mid-skid and
            // has no trail streaks across the map.
            physics.ResetInertia();
            physics.EnableCarGhostMode();
            car.CarWheels.StopTrailingFront();
            car.CarWheels.StopTrailingRear();
            car.CarWheels.KillAllTrails();
            // The modulo makes the last point face toward point 0.
            var dir = points[(currentlySeekedPoint + 1) % points.Length] - points[currentlySeekedPoint];
            // Atan2 with x first measures the heading from the +y axis; a direction of (1, 0)
            // gives 90 degrees.
            var angle = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
            car.MoveTo(points[currentlySeekedPoint], Quaternion.AngleAxis(angle, Vector3.back));
        }

        /// <summary>
        /// Starts from full throttle and target steering, then layers obstacle avoidance, sensor
        /// bias, rubber-band caps, large-car damping and the nitro decision in that order; later
        /// steps overwrite or scale earlier ones.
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

            var dt = Time.deltaTime;
            // While confused, the inputs from the last unconfused step stay in place.
            if (confusedTime > 0)
                return;

            acceleration = 1;
            brake = 0;
            canUseNitro = true;

            steeringSharpness = adjustedBaseSteeringSharpness;
            steeringDistanceMultiplier = adjustedBaseSteeringDistanceMultiplier;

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
                    // Brake grows with speed over obstacle distance: 20 units/s at 10 units gives
                    // 1.0, later clamped to DriverMaxBrake.
                    brake = physics.VelocityMagnitude / midObstacleDistance * 0.5f;
                }
            }

            // Grip margin the Get methods require before overriding throttle or brake; higher
            // speeds need more spare grip.
            var speed = physics.SpeedKMH;
            if (speed < 100)
                remainingGripCheck = 0.05f;
            else if (speed < 150)
                remainingGripCheck = 0.1f;
            else if (speed < 200)
                remainingGripCheck = 0.25f;
            else if (speed < 250)
                remainingGripCheck = 0.25f;
            else
                remainingGripCheck = 0.5f;

            // Local space of the car, where y is ahead along transform.up and x is sideways.
            direction = transform.InverseTransformPoint(steeringTarget);
            futureDirection = transform.InverseTransformPoint(lookAheadTarget);


            // If the look-ahead point is less far ahead than the steering target, the line bends
            // back, so nitro is blocked this step.
            if (futureDirection.y < direction.y)
                canUseNitro = false;


            // Normalized sideways offset times sharpness: a target 45 degrees to the side gives
            // about 0.707 × 4 = 2.8, later clamped to 1.
            steering = direction.x / direction.magnitude * steeringSharpness;
            // Only drivers above 0.9 skill, while on the track, add a centre-line correction
            // weighted up to 0.2.
            if (!fullOffroad && Skill > 0.9f)
                steering += midRoadDistance.GetSteeringAdjustment(Mathf.Lerp(0f, 0.2f, Skill));

            // Sensor biases are added only while not already steering hard, so they nudge rather
            // than fight a turn.
            if (Mathf.Abs(steering) < 0.4f && !isInEditor)
            {
                for (var i = 0; i < Sensors.Length; i++)
                {
                    steering += Sensors[i].GetSteeringBias();
                }
            }

            // Starts from the largest distance so that rays with no hit (distance 0) are skipped:
            // left 0, right 6, mid 9 gives 6.
            if (midObstacleBias != 0 || leftObstacleBias != 0 || rightObstacleBias != 0)
            {
                var distance = Mathf.Max(rightObstacleDistance, leftObstacleDistance);
                distance = Mathf.Max(distance, midObstacleDistance);

                if (rightObstacleDistance > 0.1f)
                    distance = Mathf.Min(distance, rightObstacleDistance);
                if (leftObstacleDistance > 0.1f)
                    distance = Mathf.Min(distance, leftObstacleDistance);
                if (midObstacleDistance > 0.1f)
                    distance = Mathf.Min(distance, midObstacleDistance);

                // The obstacle lies beyond the steering target; when it also lies beyond the
                // look-ahead point, the car eases to half brake and steers 20% harder.
                if (distance > direction.y)
                {
                    if (distance > futureDirection.y)
                    {
                        if (acceleration > brake) brake = 0.5f;
                        steering *= 1.2f;
                    }
                    else
                    {
                        steering *= velocityDistanceCheckMultiplier;
                    }
                }
                else
                {
                    // The obstacle is closer than the target: if both side rays can reach the
                    // target, the car keeps its line with harder steering and light brake;
                    // otherwise the bias values replace steering outright.
                    if (SenseIfTrackClear())
                    {
                        steering *= 1.2f;
                        brake = 0.25f;
                    }
                    else if (midObstacleBias != 0 && leftObstacleBias != 0 && rightObstacleBias != 0)
                    {
                        steering = midObstacleBias + leftObstacleBias * 0.2f - rightObstacleBias * 0.21f;
                    }
                    else if (leftObstacleBias > 0)
                    {
                        steering = leftObstacleBias;
                    }
                    else if (rightObstacleBias > 0)
                    {
                        steering = -rightObstacleBias;
                    }
                }
            }

            // Ahead of the target by more than 10: acceleration is capped at Lerp(minSlowDown,
            // 1.1, skill), e.g. 0.6 and 0.5 give 0.85. Beyond 100 and off screen, a 0.1%–5% chance
            // per step over 100–400 units makes each wheel slippery with 25% odds.
            if (distanceToPlayer > 10)
            {
                if (distanceToPlayer > 100)
                {
                    if (!graphics.IsRendered && Random.value < Mathf.Lerp(0.001f, 0.05f, (distanceToPlayer - 100) / 300))
                    {
                        if (Random.value < 0.25f) car.CarWheels.WheelFL.SetSlippery(0.7f, 3.0f);
                        if (Random.value < 0.25f) car.CarWheels.WheelFR.SetSlippery(0.7f, 3.0f);
                        if (Random.value < 0.25f) car.CarWheels.WheelRL.SetSlippery(0.7f, 3.0f);
                        if (Random.value < 0.25f) car.CarWheels.WheelRR.SetSlippery(0.7f, 3.0f);
                    }
                }

                acceleration = Mathf.Clamp(acceleration, DriverMinAcceleration,
                    Mathf.Min(DriverMaxAcceleration, Mathf.Lerp(minSlowDown, velocityDistanceCheckMultiplier, skillRandomized)));
            } else if (distanceToPlayer < Mathf.Lerp(0, -10, skillRandomized))
            {
                acceleration = Mathf.Clamp(acceleration, DriverMinAcceleration, 1);
            }
            else
            {
                acceleration = Mathf.Clamp(acceleration, DriverMinAcceleration, DriverMaxAcceleration);
            }

            // The off-road bias is added after clamping, so the final value can reach ±1.2.
            steering = Mathf.Clamp(steering, -1, 1) + offRoadBias;
            DampAccelerationForPowerfulCar();

            var nitro = physics.NitroValue;
            // Decided every 2–5 s × (2 − skill). It needs nitro above 0.3, trailing the target by
            // over 10, a skill roll that always passes from skill 0.5, and either straight full
            // throttle or a ramp seen by the centre ray.
            if (timeTillNextNitroDecision <= 0)
            {
                timeTillNextNitroDecision = Random.Range(2f, 5f) * (2.0f - skillRandomized);

                if (canUseNitro && nitro > 0.3f &&
                    !physics.ControlsLocked &&
                    distanceToPlayer < -10 &&
                    Random.value * 0.5f < skillRandomized &&
                    ((acceleration > 0.9f && brake < 0.01f && Mathf.Abs(steering) < 0.25f)
                     || (rampInSight && CHitObject != null && CHitObject.CompareTag(RampTag))))
                {
                    useNitro = true;
                }
            }

            // Once on, nitro stays on until it runs out, controls lock or the race ends; no other
            // branch clears it.
            if (useNitro)
            {
                if (nitro <= 0 || physics.ControlsLocked)
                    useNitro = false;
            }

            brake = Mathf.Clamp(brake, 0, DriverMaxBrake);
            lastSteering = steering;
        }

        /// <summary>
        /// Straight-line distance between two indices, wrapped modulo the count; 0 for negative,
        /// equal or empty input.
        /// </summary>
        private float DistanceDirect(int pointCur, int pointTarget)
        {
            var cnt = points.Length;
            if (pointCur < 0 || pointTarget < 0)
                return 0f;
            if (cnt == 0)
                return 0f;

            if (pointCur == pointTarget) return 0f;
            return Vector2.Distance(points[pointCur % cnt], points[pointTarget % cnt]);
        }

        /// <summary>
        /// Only cars tuned to 200 km/h or more; steering magnitude blends throttle toward a 0.5
        /// cap, e.g. throttle 1 at steering 0.5 gives 0.75, and steering above 1 is treated as 1 by
        /// Lerp.
        /// </summary>
        private void DampAccelerationForPowerfulCar()
        {
            if (car.CarSO.MaxSpeedKMHTuned < 200)
                return;

            acceleration = Mathf.Lerp(acceleration, Mathf.Min(0.5f, acceleration), (Mathf.Abs(steering)));
        }

        /// <summary>
        /// Adds consecutive segment lengths along points starting at pointCur, wrapping past the
        /// end when pointTarget is the lower index.
        /// </summary>
        private float DistanceOnTrack(int pointCur, int pointTarget)
        {
            if (pointCur == pointTarget)
                return 0f;

            var dist = 0f;
            var cnt = points.Length;
            var len = pointCur < pointTarget ? pointTarget : pointTarget + cnt;
            for (int i = pointCur; i < len - 1; i++)
            {
                dist += Vector2.Distance(points[i % cnt], points[(i + 1) % cnt]);
            }

            return dist;
        }

        private Vector2 r1;
        private Vector2 r2;
        private Vector2 r3;
        private Vector2 r4;


        /// <summary>
        /// Checks run cheapest-first: bad indices pass, a midpoint off the track fails, adjacent
        /// points pass, a shortcut that cuts too much fails, points past an open track's end pass,
        /// and finally a blocked line of sight fails.
        /// </summary>
        private bool CanSeekPoint(int curPoint, int carPoint, int targetPoint)
        {
            if (carPoint < 0 || curPoint < 0) return true;

            var pointsCnt = points.Length;

            // Logs and pauses the editor player; the checks below still run.
            if (carPoint >= pointsCnt || curPoint >= pointsCnt)
            {
                Debug.LogErrorFormat("Wat: {0} or {1} > {2}", carPoint, curPoint, pointsCnt);
                Debug.Break();
            }

            // Unwraps a target index that has wrapped past the end of a closed path so the
            // difference below stays positive.
            if (targetPoint < curPoint) targetPoint += pointsCnt;

            r1 = points[carPoint];
            r2 = points[targetPoint % pointsCnt];
            r3 = points[targetPoint % pointsCnt] - points[carPoint];
            // The point halfway from the car to the target must touch a track collider. This is
            // skipped when fully off road so the car can head back.
            if (!fullOffroad)
            {
                r4 = (((Vector2) transform.position) + points[targetPoint % pointsCnt]) / 2;
                if (Physics.OverlapSphereNonAlloc(r4, 0.1f, offRoadChecks, trackLayerMask,QueryTriggerInteraction.Collide) == 0)
                    return false;
            }

            if (targetPoint - curPoint < 2) return true;

            var directDistance = DistanceDirect(carPoint, targetPoint);
            var trackDistance = DistanceOnTrack(carPoint, targetPoint);

            if (directDistance < trackDistance * seekCutMinDistance)
                return false;

            if (targetPoint > pointsCnt - 1 && isTrackOpen)
                return true;

            // Casts up to 10 units from the car's road point toward the target against Objects;
            // any hit rejects the point.
            if (Physics.RaycastNonAlloc(
                new Ray(points[carPoint],
                    points[targetPoint % pointsCnt] - points[carPoint]), canSeekRayHits, 10f, layerMask,
                QueryTriggerInteraction.Ignore) > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Advances the seeked point while the target is closer than a speed-dependent distance and
        /// still seekable, up to 10 points per step. It then places the look-ahead target
        /// lookAheadPointCount points further on.
        /// </summary>
        private void SetCurrentlySeekedPoint()
        {
            var pointPosition = midRoadDistance.RoadPoint;
            var count = 0;
            var preSeek = currentlySeekedPoint;

            // Once an open track's last point is seeked, this method stops updating targets and
            // raises the finish-line flag that forces nitro.
            if (isTrackOpen && currentlySeekedPoint == points.Length - 1)
            {
                isHeadingTowardsOpenTrackFinishLine = true;
                return;
            }

            var minDistance = car.aiDistanceTargetingCurve.Evaluate(physics.SpeedKMHTenth);
            // Fully off road, the target stays at least 8 units away so the car aims back at the
            // road instead of circling.
            if (fullOffroad)
                minDistance = Mathf.Max(8, minDistance);

            while (Vector2.Distance(steeringTarget, pointPosition) < minDistance &&
                   CanSeekPoint(preSeek, midRoadDistance.RoadPointIndex, currentlySeekedPoint) && count < 10)
            {
                if (pathIsClosed)
                {
                    // Wrapping from the last point to 0 ends the loop for this step.
                    var nextPoint = (currentlySeekedPoint + 1) % points.Length;
                    if (nextPoint < currentlySeekedPoint)
                    {
                        currentlySeekedPoint = 0;
                        steeringTarget = points[currentlySeekedPoint];
                        break;
                    }

                    currentlySeekedPoint = nextPoint;
                }
                else
                {
                    currentlySeekedPoint = Mathf.Min(currentlySeekedPoint + 1, points.Length - 1);
                }

                currentlySeekedNode = racingPath.GetNode(currentlySeekedPoint);
                steeringTarget = points[currentlySeekedPoint];

                count++;
            }


            if (pathIsClosed)
            {
                lookAheadPoint = (currentlySeekedPoint + lookAheadPointCount) % points.Length;
            }
            else
            {
                lookAheadPoint = Mathf.Min(currentlySeekedPoint + lookAheadPointCount, points.Length - 1);
            }

            lookAheadTarget = points[lookAheadPoint];
        }

        /// <summary>
        /// Caches transform vectors read by sensors, stuck checks and target selection; FixedUpdate
        /// refreshes it only with a probability, so these may lag.
        /// </summary>
        private void SetPosition()
        {
            var trans = transform;
            up = trans.up;
            position = trans.position;
            right = trans.right;
        }

        /// <summary>
        /// Scans the whole line for the point nearest a spot 4 units ahead of the car, stopping at
        /// the first point within 2 units, so an earlier near point wins over a later closer one.
        /// If no point is within 1000 units, index 0 is chosen with a zero target.
        /// </summary>
        public void SetClosestSteeringTarget()
        {
            SetPosition();

            var closestPoint = Vector2.zero;
            var distanceTarget = 1000f;
            var projectedPosition = position + up * 4;
            var closestPointIndex = 0;

            for (var i = 0; i < points.Length; i++)
            {
                var point = points[i];

                var distance = Vector2.Distance(projectedPosition, point);
                if (distance < distanceTarget)
                {
                    distanceTarget = distance;
                    closestPoint = point;
                    closestPointIndex = i;
                }

                if (distance < 2f)
                    break;
            }

            currentlySeekedPoint = closestPointIndex;
            currentlySeekedNode = racingPath.GetNode(currentlySeekedPoint);
            steeringTarget = closestPoint;
        }


        /// <summary>
        /// Side rays start 1.2 half-widths to each side and 0.75 half-lengths ahead, tilted outward
        /// around the forward axis and pointing along the velocity. The velocity ray starts 1.1
        /// half-lengths ahead.
        /// </summary>
        private void AdjustSensors()
        {
            var sensorSize = car.CarSO.CapsuleColliderSize;
            var fwd = transform.forward;
            var offsetVecWidth = right * carWidth * 1.2f;
            var offsetVecHeight = up * carHeight;
            var posL = position - offsetVecWidth + offsetVecHeight * 0.75f;
            var posR = position + offsetVecWidth + offsetVecHeight * 0.75f;
            var posC = position + offsetVecHeight * velocityDistanceCheckMultiplier;


            frontSensorAngle += frontSensorAngleStep;
            if (frontSensorAngle > frontSensorAngleMax)
                frontSensorAngle = frontSensorAngleMin;

            rayL1 = new Ray(posL, Quaternion.AngleAxis(frontSensorAngle, fwd) * physics.Velocity);
            rayR1 = new Ray(posR, Quaternion.AngleAxis(-frontSensorAngle, fwd) * physics.Velocity);
            rayC = new Ray(posC, up);
            rayV = new Ray(posC, physics.Velocity);
        }

        /// <summary>
        /// Reports whether both side sensor origins have an unblocked path to the steering target
        /// on the Objects layer. Direction is taken from the centre origin, length from each side
        /// origin.
        /// </summary>
        private bool SenseIfTrackClear()
        {
            if (Physics.Raycast(rayL1.origin, (Vector3) steeringTarget - rayV.origin, out var leftHit,
                Vector2.Distance(rayL1.origin, steeringTarget), layerMask, QueryTriggerInteraction.Ignore))
            {
                return false;
            }

            if (Physics.Raycast(rayR1.origin, (Vector3) steeringTarget - rayV.origin, out var rightHit,
                Vector2.Distance(rayR1.origin, steeringTarget), layerMask, QueryTriggerInteraction.Ignore))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ray length scales with speed. Tires are ignored while off road, and ramps only set
        /// rampInSight. Colliders without a rigidbody get full bias 1, moving bodies 0.2.
        /// </summary>
        private void SenseL()
        {
            if (Physics.Raycast(rayL1, out var leftHit, physics.VelocityMagnitude * obstacleVelocityBiasFactor,
                layerMask, QueryTriggerInteraction.Collide))
            {
                LHitObject = leftHit.collider.gameObject;
                if ((fullOffroad || wasOffroad) && LHitObject.CompareTag(TireTag))
                    return;

                if (LHitObject.CompareTag(RampTag))
                {
                    rampInSight = true;
                    return;
                }

                if (leftHit.rigidbody == null)
                {
                    leftObstacleBias = 1;
                }
                else
                {
                    leftObstacleBias = 0.2f;
                }

                isSensingObstacle = true;
                leftObstacleDistance = leftHit.distance;
            }
        }

        private void SenseR()
        {
            if (Physics.Raycast(rayR1, out var rightHit, physics.VelocityMagnitude * obstacleVelocityBiasFactor,
                layerMask, QueryTriggerInteraction.Collide))
            {
                RHitObject = rightHit.collider.gameObject;
                if ((fullOffroad || wasOffroad) && RHitObject.CompareTag(TireTag))
                    return;

                if (RHitObject.CompareTag(RampTag))
                {
                    rampInSight = true;
                    return;
                }

                if (rightHit.rigidbody == null)
                {
                    rightObstacleBias = 1;
                }
                else
                {
                    rightObstacleBias = 0.2f;
                }

                isSensingObstacle = true;
                rightObstacleDistance = rightHit.distance;
            }
        }

        /// <summary>
        /// Twice the side range. The sign of the hit normal's x picks the bias direction, and its
        /// size is 1 for colliders without a rigidbody, 0.2 for moving bodies.
        /// </summary>
        private void SenseV()
        {
            if (Physics.Raycast(rayV, out var middleHit,
                physics.VelocityMagnitude * obstacleVelocityBiasFactor * 2, layerMask, QueryTriggerInteraction.Collide))
            {
                CHitObject = middleHit.collider.gameObject;
                if ((fullOffroad || wasOffroad) && CHitObject.CompareTag(TireTag))
                    return;

                if (CHitObject.CompareTag(RampTag))
                {
                    rampInSight = true;
                    return;
                }

                if (middleHit.normal.x < 0)
                {
                    if (middleHit.rigidbody == null)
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
                    if (middleHit.rigidbody == null)
                    {
                        midObstacleBias = 1;
                    }
                    else
                    {
                        midObstacleBias = 0.2f;
                    }
                }

                isSensingObstacle = true;
                midObstacleDistance = middleHit.distance;
            }
        }


        /// <summary>
        /// Clears all results first, so a ray that is not cast this time reads as no obstacle. Each
        /// ray is cast independently with probability Skill, e.g. half the time at 0.5.
        /// </summary>
        private void Sense()
        {
            isSensingObstacle = false;
            rampInSight = false;
            LHitObject = null;
            RHitObject = null;
            CHitObject = null;

            leftObstacleBias = rightObstacleBias = midObstacleBias = 0;
            leftObstacleDistance = rightObstacleDistance = midObstacleDistance = 0;

            var targetingSkill = Skill;
            if (Random.value < targetingSkill)
            {
                SenseL();
            }

            if (Random.value < targetingSkill)
            {
                SenseR();
            }

            if (Random.value < targetingSkill)
            {
                SenseV();
            }
        }

        /// <summary>
        /// Left wheels off the track push +0.1 each and right wheels −0.1. fullOffroad stays true
        /// only if all four wheels are off.
        /// </summary>
        private void SetOffroadBias()
        {
            offRoadBias = 0;
            fullOffroad = true;
            if (!WheelFL.IsOnTrack)
            {
                offRoadBias += offRoadBiasWheelWeight;
            }
            else
            {
                fullOffroad = false;
            }

            if (!WheelRL.IsOnTrack)
            {
                offRoadBias += offRoadBiasWheelWeight;
            }
            else
            {
                fullOffroad = false;
            }

            if (!WheelFR.IsOnTrack)
            {
                offRoadBias -= offRoadBiasWheelWeight;
            }
            else
            {
                fullOffroad = false;
            }

            if (!WheelRR.IsOnTrack)
            {
                offRoadBias -= offRoadBiasWheelWeight;
            }
            else
            {
                fullOffroad = false;
            }

            // The timer restarts unless the previous step was also fully off road, so only
            // unbroken off-road time counts.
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
                    if (canReset)
                        ResetCar();
                }
            }
        }

        private float remainingGripCheck;

        /// <summary>
        /// Trailing the target by over 15 with spare grip gives full throttle. Otherwise a sharp
        /// turn cuts throttle by at most 25%: angle 60 on 30–90 gives 0.5, so ×0.75. The result
        /// never drops below 0.25, or below slipperiness × skill × 4 when that is larger.
        /// </summary>
        public float GetAcceleration()
        {
            if (distanceToPlayer < -15 && physics.RemainingGrip > remainingGripCheck)
                return 1;

            var acceler = acceleration;
            if (physics.SpeedKMH > minimumSpeedForDeceleration)
            {
                var check = Mathf.InverseLerp(decelerateAngleStart, decelerateAngleEnd, upcomingTurnAngleBiggest);
                check = Mathf.Clamp(check, 0, 0.5f);
                acceler = Mathf.Lerp(acceleration, acceleration * 0.5f, check);
            }

            return Mathf.Max(Mathf.Max(0.25f, trackSurface.Slippyness * skillRandomized * 4), acceler);
        }

        /// <summary>
        /// Every case below 20, including all trailing distances, skips braking when grip is spare.
        /// Otherwise brake blends to 1 by turn angle: 100 on 40–160 gives halfway.
        /// </summary>
        public float GetBrake()
        {
            if (physics.SpeedKMH < minimumSpeedForBrake && !fullOffroad)
                return 0f;

            if (distanceToPlayer < 20 && physics.RemainingGrip > remainingGripCheck)
                return 0;

            var checkBrake = Mathf.InverseLerp(brakeAngleStart, brakeAngleEnd, upcomingTurnAngleBiggest);
            return Mathf.Lerp(brake, 1, checkBrake);
        }

        public float GetSteering() => steering;

        public bool GetHandbrake()
        {
            return false;
        }

        /// <summary>
        /// Places each child sensor at the capsule size scaled by its side and direction
        /// multipliers, varies its steering bias by ±25% and arms it.
        /// </summary>
        private void SetupSensors(CarSO so)
        {
            Sensors = GetComponentsInChildren<CarSensor>();
            var sensorSize = so.CapsuleColliderSize;

            for (int i = 0; i < Sensors.Length; i++)
            {
                var sensor = Sensors[i];
                sensor.transform.localPosition =
                    new Vector2(sensor.SideMultiplier * sensorSize.x, sensor.DirectionMultiplier * sensorSize.y);
                sensor.SteeringBias *= Random.Range(0.75f, 1.25f);
                sensor.Arm();
            }
        }

        /// <summary>
        /// Polls every 1–2 s until checkpoints exist, then picks a target once: 80% of the time a
        /// random player car, otherwise any car in the checkpoint list. With no player the pick is
        /// null and rubber-banding stays off.
        /// </summary>
        IEnumerator RubberBandToPlayer()
        {
            while (raceTracker.Checkpoints == null || raceTracker.Checkpoints.Length == 0)
            {
                yield return new WaitForSeconds(Random.Range(1.0f, 2.0f));
            }

            // Outside 2–49 cars, ranking checks stay off and the target is treated as doing well,
            // which keeps the skill roll biased upward.
            shouldCheckRankings = numCarsInRace > 1 && numCarsInRace < 50;
            if (!shouldCheckRankings)
            {
                isPlayerDoingWell = true;
            }


            if (Random.value < 0.8f)
            {
                rubberBandingTarget = raceTracker.Checkpoints.Select(c => c.Car).Where(c => c.IsPlayer)
                    .OrderBy(c => Random.value)
                    .FirstOrDefault();
            }
            else
            {
                rubberBandingTarget = raceTracker.Checkpoints.Select(c => c.Car).OrderBy(c => Random.value)
                    .FirstOrDefault();
            }

            hasRubberBandingTarget = rubberBandingTarget != null;
        }

        /// <summary>
        /// Sets up from the car and the current track; the wheel fields must be set before SetPath,
        /// after which FixedUpdate starts acting.
        /// </summary>
        public void Load(Car car)
        {
            minSlowDown = Random.Range(0.5f, 0.8f);
            carLayer = (LayerMask) LayerMask.NameToLayer("Car");
            numCarsInRace = GameRuntime.GetInt(Const.TotalCarsInRace);
            midRoadDistance = gameObject.AddComponent<DistanceToMiddleOfTheRoad>();
            isInEditor = GameRuntime.GetBool(Const.IsInEditor);

            resettableObjectMask = car.aiResetOnHit;
            if (!isInEditor)
            {
                raceTracker = RaceTracker.Instance;
                if (!car.IsPlayer && raceTracker != null && numCarsInRace < 50)
                {
                    StartCoroutine(RubberBandToPlayer());
                }
            }

            SetupSensors(car.CarSO);

            steeringSlackBase = Random.Range(0f, 0.02f);
            uTurnDirection = Random.value > 0.5f ? 1 : -1;
            this.car = car;
            physics = car.CarPhysics;
            graphics = car.CarGraphics;
            weapon = car.Weapon;

            var sensorSize = car.CarSO.CapsuleColliderSize;
            carWidth = sensorSize.x * 0.5f;
            carHeight = sensorSize.y * 0.5f;

            trackWidth = Track.Current.Data.RoadWidth;
            trackSurface = Track.Current.TrackSurface;
            isTrackOpen = !Track.Current.Data.Path.IsClosed;
            // A road 8 wide gives 1; 24 wide gives 3, pulled to 2.
            widthAdjustment = trackWidth / 8;

            if (widthAdjustment > 1)
            {
                widthAdjustment = (1 + widthAdjustment) / 2f;
            }

            var minAdjustment = Mathf.Max(1, widthAdjustment * velocityDistanceCheckMultiplier);
            // Integer draw from 60–79, scaled up on wide roads, then by 1.5 for cars up to 180
            // km/h down to 0.25 at 300: at 240 km/h a draw of 70 becomes 61.25.
            minimumSpeedForBrake = Random.Range(60, 80) * minAdjustment;
            var inverseLerp = Mathf.InverseLerp(180, 300, car.CarSO.MaxSpeedKMHTuned);
            minimumSpeedForBrake *= Mathf.Lerp(1.5f, 0.25f, inverseLerp);
            layerMask = LayerMask.GetMask("Objects");
            trackLayerMask = LayerMask.GetMask("Track");
            targetLayerMask =
                LayerMask.GetMask("Pedestrian", "LightObjects", "Objects");
            WheelFL = car.CarWheels.WheelFL;
            WheelFR = car.CarWheels.WheelFR;
            WheelRL = car.CarWheels.WheelRL;
            WheelRR = car.CarWheels.WheelRR;
            SetPath(Track.Current.RacingPath, Track.Current.pc.path);
            lastSetPos = Random.value;
            lastSense = Random.value;
            lastSetOffroadBias = Random.value;
            var racer = car.Racer;
            skillRandomized = skill;
            if (racer != null)
            {
                UpdateBaseParams();
            }
        }

        /// <summary>
        /// Maps skillRandomized onto driver traits; DriverMaxAcceleration uses 0.5 + skill as t,
        /// which Lerp clamps, so any skill from 0.5 up gives 1.
        /// </summary>
        private void UpdateBaseParams()
        {
            DriverAgressiveness = Mathf.Lerp(0.8f, 0.2f, skillRandomized);
            DriverMinAcceleration = Mathf.Lerp(0.1f, 0.4f, skillRandomized);
            DriverMaxAcceleration = Mathf.Lerp(0.95f, 1.0f, 0.5f + skillRandomized);
            DriverMaxBrake = Mathf.Lerp(1.0f, 0.4f, skillRandomized);
            DriverTargetingMinFrequency = Mathf.Lerp(3, 8, skillRandomized);
            DriverTargetingMaxFrequency = Mathf.Lerp(10, 20, skillRandomized);
            DriverTargetingRadius = Mathf.Lerp(5, 2.5f, skillRandomized);
            DriverTargetingReachDistance = Mathf.Lerp(2, 5, skillRandomized);
            DriverSteeringReflex = Mathf.Lerp(10, 15, skillRandomized);
        }

        public void SetEnabled(bool enabled)
        {
            base.enabled = enabled;
        }

        /// <summary>
        /// Takes effect at the next skill re-roll in FixedUpdate, not immediately.
        /// </summary>
        public void SetSkill(float skill, float variation)
        {
            this.skill = skill;
            skillVar = variation;
        }

        /// <summary>
        /// Also stops the rubber-banding coroutine, so a driver disabled before checkpoints appear
        /// never gets a target.
        /// </summary>
        private void OnDisable()
        {
            StopAllCoroutines();
            CancelInvoke();
            if (weapon.Weapon != null)
                weapon.Weapon.FireReleased();
        }

        /// <summary>
        /// A car that leads a struggling target may be briefly confused by a car-to-car hit, less
        /// often at high skill. Fully off road, off screen and at least 15 ahead, hitting a
        /// resettable layer resets the car and makes it brake earlier from then on.
        /// </summary>
        public void OnCollision(Collision col)
        {
            var cond = graphics.IsRendered;

            if (shouldCheckRankings && cond && !isPlayerDoingWell && Random.value > skillRandomized &&
                col.gameObject.layer == carLayer && distanceToPlayer > 0)
            {
                if (col.relativeVelocity.sqrMagnitude > 1)
                {
                    // Confusion lasts 0.25–0.6 s times 1.5 minus skill: at skill 0.5 that is
                    // 0.25–0.6 s.
                    confusedTime = Random.Range(0.25f, 0.6f) * (1.5f - skillRandomized);
                }
            }

            if (!fullOffroad || Skill < Random.value * 0.5f)
                return;

            if (distanceToPlayer < 15 || cond)
                return;

            // Bit test of the collider's layer against the reset mask.
            if ((resettableObjectMask.value & 1 << col.gameObject.layer) == 1 << col.gameObject.layer)
            {
                minimumSpeedForBrake *= 0.8f;
                brakeAngleEnd *= 0.9f;
                if (canReset)
                    ResetCar();
            }
        }

        /// <summary>
        /// Appends one line per value to the given builder; it reads state only.
        /// </summary>
        public void AddDebugData(StringBuilder sb)
        {
            sb.AppendFormat("Next angle: {0:0} / {1:0} / {2:0}\n", currentlySeekedNode.Angle,
                currentlySeekedNode.SignedAngle, currentlySeekedNode.ActualAngle);
            sb.AppendFormat("Bigup angle: {0:0}\n", upcomingTurnAngleBiggest);
            sb.AppendFormat("Skill: {0} ({1})\n", skill, skillRandomized);
            sb.AppendFormat("AI throttle: {0:0.000}\n", acceleration);
            sb.AppendFormat("Seeked point: {0}\n", currentlySeekedPoint);
            sb.AppendFormat("AI Steering: {0:0.00}\n", steering);
            sb.AppendFormat("AI Steering Dx: {0}\n", steeringDistanceMultiplier);
            sb.AppendFormat("Brake Speed Min: {0}\n", minimumSpeedForBrake);
            sb.AppendFormat("Ai check dist: {0:0.0}/{1:0.0} ({2})\n", Vector2.Distance(position, velocityPositionCheck),
                Vector2.Distance(position, directionPositionCheck), widthAdjustment);
        }

    }
}
