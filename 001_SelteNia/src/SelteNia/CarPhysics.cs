/*
 * Simulates one top-down car on a Unity rigidbody and produces its effects: smoothed input, engine
 * power, nitro, drag, drive force, steering torque, grip and drift, gears and RPM, jumps and
 * collision damage. Load configures the rigidbody, collider, limits and campaign nitro from the
 * car's CarSO, and the per-step code reads those values throughout. Human input is read every
 * frame in Update and AI input every physics step, and FixedUpdate then runs a fixed order:
 * timers, collider toggling, power and nitro, drag, drive force, steering, lateral velocity
 * correction, gears and RPM, then slip effects. Many public fields are outputs rewritten each step
 * for sound, HUD and AI to read, and events go out through Msg triggers and come in through
 * subscriptions made in OnEnable.
 */
using System.Collections;
using SelteNia;
using UnityEngine;
using static UnityEngine.Mathf;
using static UnityEngine.Vector2;

namespace SelteNia {

    public sealed class CarPhysics : MonoBehaviour {
        /// <summary>
        /// Multiplies the rigidbody velocity magnitude to give SpeedKMH; SpeedKMHTenth is that
        /// value over 10 and is the x-axis of most curves evaluated in this class.
        /// </summary>
        public const float VelocityToKMH = 10.799999f;
        /// <summary>
        /// Upper bound on each car-versus-car damage share in OnCollisionEnter; the later crash and
        /// bump damage is bounded instead by the clamp of relative speed to 15.
        /// </summary>
        public const float MaxCollisionDamage = 30f;
        /// <summary>
        /// Nitro is spent at one unit per second while boosting, so a full bar lasts five seconds;
        /// AddNitro clamps the reserve to this value.
        /// </summary>
        public const int MaxNitro = 5;
        private const string BulletTag = "Bullet";
        private const string ObserverTag = "Observer";
        private const string DeadObserverTag = "DeadObserver";
        /// <summary>
        /// Per-second growth of nitroDurationBonus while boosting; the same 0.2 value is also used
        /// as a plain scale in NitroValue, DoFallOff, SetEnginePower, DampenTurnsAtLowSpeed,
        /// OnSpeedBoost and the collision damage split.
        /// </summary>
        private const float NitroDurationBonusAccumulationSpeed = 0.2f;

        private bool isAi = false;
        private float aiRandomValue;

        /// <summary>
        /// Distances, rolled between 10 and 50 in Load, over which AI rubber banding goes from no
        /// effect to full effect when ahead of or behind the player.
        /// </summary>
        private float rubberFrontDistance, rubberRearDistance;

        private bool isInEditor;
        public float SteeringForceConstant = 21f;
        private float nitroDurationBonus = 1f;
        public float DriftInertia = 0.005f;
        public float RandomRPMShiftSpeed = 1;
        public float RandomRPMRange = 100;
        /// <summary>
        /// Maximum drop of currentOffRoadDrag per physics step once CarWheels reports the car on
        /// track.
        /// </summary>
        private float offRoadDragExitRate = 0.08f;

        // debug stuff just in case we ever want to tweak these
        public Vector2 Velocity;
        public float VelocityMagnitude;
        public float ForwardVelocityMagnitude;
        public float VelocitySquareMagnitude;
        public float VelocityAngle;
        public float LinearDrag = 1f, LinearDragCoast = 0.2f;
        public float AngularDrag = 10f;
        // --

        public float BrakeDrag = 8f;

        public Vector2 Position;
        public bool IsDrifting = false;
        /// <summary>
        /// Lateral speed divided by forward speed, clamped to 0..1 in HandleFrontSlip; it blends
        /// coast drag, drift RPM and the low-speed turn limit.
        /// </summary>
        public float DriftingPercentage;
        /// <summary>
        /// Grows while throttle is above 0.99, resets otherwise and on every shift;
        /// HandleWantedGear needs more than 1 s of it before forcing a downshift.
        /// </summary>
        private float timeSinceFullThrottleEngaged = 0;
        private float timeSinceLastShift;
        private const string WallTag = "Wall";
        private bool isOnTrack, isInCarEditor;
        private bool isCarBattle, isTimeAttack;

        /// <summary>
        /// Seconds left in the pedestrian combo window; each counted pedestrian hit resets it to 1.
        /// </summary>
        private float pedSquishComboCooldown = 0;
        private int pedSquishStreak = 0;

        /// <summary>
        /// nitroWasRunning is set by the first boost and not cleared, so the stop branch in
        /// HandleNitro runs on every later step without a boost.
        /// </summary>
        private bool nitroRunning = false, nitroWasRunning = false;

        /// <summary>
        /// A drift counts for bonus only without the handbrake and with the brake pedal under half.
        /// </summary>
        public bool IsDriftingForBonus { get => (IsDrifting && !inputHandbrake && inputBrake < 0.5f); }
        public bool IsNitroRunning => nitroRunning;

        /// <summary>
        /// Set to 3 s on landing and counted down only while grounded; while positive,
        /// OnCollisionStay nudges the car off static colliders and WastJustInAir is true.
        /// </summary>
        private float airTimeCooldown = 0;
        public float SpeedKMH;
        public float SpeedKMHTenth;
        public int WantedGear = 0;
        public int CurrentGear = 0;
        public float WantedRPM;

        [SerializeField] private AnimationCurve offRoadDragCurve;

        /// <summary>
        /// Maximum per-step change when going off road: a tenth of the target, so from zero a
        /// constant target is reached in ten physics steps.
        /// </summary>
        private float offRoadDragEnterRate => offRoadDrag * 0.1f;
        /// <summary>
        /// Target off-road drag, read from offRoadDragCurve at speed in tens of km/h.
        /// </summary>
        private float offRoadDrag => offRoadDragCurve.Evaluate(SpeedKMHTenth);

        private float currentOffRoadDrag;

        public float CurrentRPM;
        public float CurrentRPMPercent;
        private float maxRPM;
        /// <summary>
        /// Limiter timer for HandleRPM: armed with a random 0.4 to 1.8 s once RPM passes maxRPM,
        /// and on expiry RPM drops 300 to 799 below the limit.
        /// </summary>
        public float timeRPMOverLimit;

        private float shiftCooldownTime = 0;
        private float timeLeftToShift = 0;
        public bool IsShifting = false;
        /// <summary>
        /// remainingGrip is grip limit minus drift demand; predictedRemainingGrip adds an
        /// extrapolated change per step and is what RemainingGrip exposes.
        /// </summary>
        private float remainingGrip, lastRemainingGrip, predictedRemainingGrip;
        internal float RemainingGrip => predictedRemainingGrip;
        private float halfColliderWidth;

        /// <summary>
        /// Normalized reserve for display: 0 when empty and 1 at MaxNitro, since 5 times 0.2 is 1.
        /// </summary>
        public float NitroValue => nitro * NitroDurationBonusAccumulationSpeed;
        private float nitro;

        public Rigidbody RB => carRB;

        private Vector2 fwdVelocity;
        private Vector2 localFwdVelocity;

        public bool WastJustInAir => (airTimeCooldown > 0);
        public bool IsInAir => isInAir;
        private int numCarsInRace = 0;
        public AnimationCurve AccelerationCurve;
        public AnimationCurve WindResistanceCurve;

        internal float Acceleration => inputAcceleration;
        internal float Brake => inputBrake;

        internal CarWheels CarWheels;
        internal CarLights CarLights;
        internal CarInput CarInput;
        internal CarSounds CarSounds;
        internal CarHealth CarHealth;
        internal CarGraphics CarGraphics;
        internal CarRaceStats RaceStats;

        private float maxSpeed;
        private float maxSpeedInitial;
        private float randomRPMtarget, randomRPM;
        private bool hadSteeringInput;
        private float angularVelocityDampTime = 0;

        [SerializeField] private LayerMask checkpointLayerMask;
        private const string FinishTag = "Finish";

        /// <summary>
        /// In campaign races only non-player cars are scaled, from 0.5 of the amount at difficulty
        /// 0 to the full amount at difficulty 1; difficulty 0.5 gives 0.75 times the amount.
        /// </summary>
        public void AddNitro(float amount) {
            if (isCampaignRace) {
                if (Car.IsPlayer) {
                    nitro += amount;
                } else {
                    nitro += (amount * Mathf.Lerp(0.5f, 1f, Campaign.Current.Difficulty));
                }
            } else {
                nitro += amount;
            }

            // round off at 5 because the nitro bar cannot contain any more than 5
            if (nitro > MaxNitro) {
                nitro = MaxNitro;
                // The first overflow of a non-AI car fires the tutorial message once per instance,
                // only in race mode and outside the editor.
                if (!isAi) {
                    if (!nitroTutorialShown) {
                        nitroTutorialShown = true;
                        if (RaceMode.IsRace && !isInEditor) {
                            Msg.Trigger("msg.on_tutorial_show", 3);
                        }
                    }
                }
            }
        }
        internal bool ControlsLocked;

        public bool IsReverseGear;

        private Rigidbody carRB;
        private CapsuleCollider col;
        internal CarSO CarSO;
        private Car Car;
        private CarExhaustSmoke[] Smokes;
        private Vector3 previousAngularVelocity;


        /// <summary>
        /// Distance driven by the campaign player, reported in kilometres from OnDisable.
        /// </summary>
        private float metersDriven = 0;
        private Vector2 metersDrivenLastPosition = Vector2.zero;
        /// <summary>
        /// When false, the next CalculateMetersDriven call only seeds the last position; it is
        /// cleared on reset, in the air and on disable, so teleports and jumps add nothing.
        /// </summary>
        private bool metersDrivenIsCounting = false;
        private bool isCampaignRace = false;

        private float nitroUseTime = 0f;

        /// <summary>
        /// Negative correction added to drive force while speed exceeds the health-adjusted top
        /// speed without nitro; reset to zero below it and when a shift completes.
        /// </summary>
        private float forceAdjustment = 0;
        private float currentEnginePower;
        /// <summary>
        /// Corner-cutting penalty seconds; while positive, nitro is refused, drive force is halved
        /// and the player sees a countdown.
        /// </summary>
        private float penaltyDuration = 0;

        public ParticleSystem SpeedBoostFire, CarLandFX;

        private ParticleSystem.EmissionModule SpeedBoostFireEmission;

        internal ICarIntelligence Intelligence;

        private int carLayer = 0;

        /// <summary>
        /// Air time in seconds is SpeedKMH over 100, so 120 km/h gives 1.2 s; the value is returned
        /// and the jump runs as a coroutine.
        /// </summary>
        internal float InitiateJump() {
            var time = SpeedKMH * 0.01f;
            StartCoroutine(DoJump(time));
            return time;
        }

        internal void FallOff() {
            StartCoroutine(DoFallOff());
        }

        /// <summary>
        /// Disables the collider for 0.2 s and restores it only if the car is not a ghost, since
        /// ghost mode turns it back on itself.
        /// </summary>
        private IEnumerator DoFallOff() {
            col.enabled = false;
            yield return new WaitForSeconds(NitroDurationBonusAccumulationSpeed);
            if (!IsGhost) {
                col.enabled = true;
            }
        }

        /// <summary>
        /// During the post-landing cooldown, contact with anything lacking a rigidbody moves the
        /// car 0.1 units along its travel direction on each physics step of contact.
        /// </summary>
        private void OnCollisionStay(Collision other) {
            if (airTimeCooldown > 0f) {
                if (other.rigidbody == null) {
                    carRB.MovePosition(carRB.position + (Vector3)(Velocity.normalized * 0.1f));
                }
            }
        }

        /// <summary>
        /// Airtime is made by disabling the collider and all four wheels and dropping drag to 0.2
        /// so the car coasts; the saved drag values are put back after the wait. While isInAir is
        /// set, FixedUpdate skips driving, steering and slip.
        /// </summary>
        private IEnumerator DoJump(float airTime) {
            var pos = (Vector2)transform.position;
            isInAir = true;

            var currentVelocity = carRB.velocity;
            var angularVelocity = carRB.angularVelocity;
            var drag = carRB.drag;
            var nagdrag = carRB.angularDrag;
            carRB.drag = 0.2f;
            carRB.angularDrag = 0.2f;

            col.enabled = false;

            CarWheels.StopTrailingFront();
            CarWheels.StopTrailingRear();
            CarSounds.StopDrift();
            IsDrifting = false;
            CarWheels.StopDriftSmoke();
            CarWheels.WheelRL.enabled = false;
            CarWheels.WheelRR.enabled = false;
            CarWheels.WheelFL.enabled = false;
            CarWheels.WheelFR.enabled = false;

            yield return new WaitForSeconds(airTime);

            CarWheels.WheelRL.enabled = true;
            CarWheels.WheelRR.enabled = true;
            CarWheels.WheelFL.enabled = true;
            CarWheels.WheelFR.enabled = true;
            carRB.drag = drag;
            carRB.angularDrag = nagdrag;

            // The collider comes back only for a non-ghost car; ghost mode handles re-enabling
            // otherwise.
            col.enabled = !IsGhost;

            CarInput.Vibrate(airTime * 0.1f, 0.2f);
            CarSounds.Bump();
            CarLandFX.Play();
            isInAir = false;

            // AI cars pick a new steering target after landing because they may have moved far
            // along the track.
            if (Car.IsAI) {
                Car.CarIntelligence.SetClosestSteeringTarget();
            }

            airTimeCooldown = 3;
            // Straight-line distance from takeoff to landing, rounded and doubled: 30.4 units
            // gives 60, which feeds the HUD, the 50, 100 and 150 achievement thresholds and the
            // jump stats.
            var datJump = RoundToInt(Vector2.Distance(transform.position, pos)) * 2;
            Msg.Trigger("msg.on_car_jumped", gameObject, datJump);
            Msg.Trigger("msg.on_hud_message", gameObject, "Jump Completed", $"{datJump:0} meters");
            if (isCampaignRace && Car.IsPlayer) {
                if (datJump >= 50) {
                    SteamStats.UnlockAchievement("ACH_JUMP_50_M");
                }
                if (datJump >= 100) {
                    SteamStats.UnlockAchievement("ACH_JUMP_100_M");
                }
                if (datJump >= 150) {
                    SteamStats.UnlockAchievement("ACH_JUMP_150_M");
                }

                // Both stat messages are sent on the next frame through TriggerAsync instead of
                // from inside this coroutine step.
                StartCoroutine(TriggerAsync("msg.on_set_stat", "STAT_LONGEST_JUMP", datJump));
                StartCoroutine(TriggerAsync("msg.on_increment_stat", "STAT_METERS_JUMPED", datJump));
            }
        }

        private IEnumerator TriggerAsync(string stat, string key, int val) {
            yield return null; // wait until the next frame to prevent mutation while executing
            Msg.Trigger(stat, key, val);
        }

        /// <summary>
        /// Caches sibling components; the Car set here is replaced by the one passed to Load.
        /// </summary>
        private void Awake() {
            carLayer = LayerMask.NameToLayer("Car");
            Car = GetComponent<Car>();
            carRB = GetComponent<Rigidbody>();
            col = GetComponent<CapsuleCollider>();
            CarHealth = GetComponent<CarHealth>();
            Smokes = GetComponentsInChildren<CarExhaustSmoke>();
            IsShifting = false;
            isInCarEditor = CarEditor.IsInEditor;
            if (!isInEditor) {
                isCarBattle = RaceMode.IsBattle;
                isTimeAttack = RaceMode.IsTimeAttack;
            }
        }

        /// <summary>
        /// Forwards muffler fire events to the first two exhaust smoke emitters.
        /// </summary>
        internal void OnMufflerFireOn(float len) {
            Smokes[0]?.OnMufflerFireOn(len);
            Smokes[1]?.OnMufflerFireOn(len);
        }
        internal void OnMufflerFireOff(float len) {
            Smokes[0]?.OnMufflerFireOff(len);
            Smokes[1]?.OnMufflerFireOff(len);
        }

        /// <summary>
        /// Update and FixedUpdate do nothing while Car.IsEngineRunning is false, so the car stops
        /// being driven; exhaust and sound objects are turned off and RPM is zeroed.
        /// </summary>
        public void KillEngine() {
            IsDrifting = false;
            Car.IsEngineRunning = false;
            Smokes[0]?.gameObject.SetActive(false);
            Smokes[1]?.gameObject.SetActive(false);
            CurrentRPM = 0;
            CarSounds.gameObject.SetActive(false);
        }

        /// <summary>
        /// Turns the sound object back on; the exhausts stay as KillEngine left them.
        /// </summary>
        public void StartEngine() {
            Car.IsEngineRunning = true;
            CarSounds.gameObject.SetActive(true);
        }

        /// <summary>
        /// RunCooldownTimers counts this down and shows the player the remaining time.
        /// </summary>
        internal void SetPenaltyDuration(float penalty) {
            penaltyDuration = penalty;
        }

        /// <summary>
        /// Stops all motion and puts the rigidbody to sleep; clearing metersDrivenIsCounting makes
        /// the next CalculateMetersDriven reseed its position so a respawn move is not counted as
        /// driving.
        /// </summary>
        internal void ResetInertia() {
            CarWheels.ResetTrails();
            currentEnginePower = 0f;
            carRB.velocity = Vector3.zero;
            carRB.angularVelocity = Vector3.zero;
            carRB.ResetInertiaTensor();
            CarWheels.ResetWheelTrackChecks();
            carRB.Sleep();
            metersDrivenIsCounting = false;
        }

        /// <summary>
        /// Configures this car for a race from its CarSO; FixedUpdate reads CarSO, maxRPM and
        /// maxSpeed, which are set here.
        /// </summary>
        internal void Load(Car car) {
            var carSO = car.CarSO;
            Car = car;
            CarSO = carSO;
            isAi = car.IsAI;
            aiRandomValue = Random.value;
            numCarsInRace = GameRuntime.GetInt(Const.NumCarsInRace);
            isCampaignRace = GameRuntime.GetBool(Const.IsCampaignRace);

            // Campaign AI only: the chance of auto catch-up is difficulty times 0.7, so 0.35 at
            // difficulty 0.5, and the distance ahead that starts slowdown is rolled per car.
            if (isCampaignRace && isAi) {
                isAutoCatchup = Random.value < Campaign.Current.Difficulty * 0.7f;
                aheadDistance = Random.Range(10, 20);
                behindDistance = Random.Range(-10, -20);
            }

            isInEditor = GameRuntime.GetBool(Const.InEditor);
            checkpointLayerMask = LayerMask.GetMask("Checkpoint");

            rubberFrontDistance = Lerp(10f, 50f, Random.value);
            rubberRearDistance = Lerp(10f, 50f, Random.value);

            // Rigidbody mass is the tuned kilograms over 100, so 1200 kg becomes 12.
            carRB.mass = carSO.MassKGTuned * 0.01f;
            carRB.angularDrag = AngularDrag;
            carRB.drag = LinearDrag;
            carRB.centerOfMass = carSO.CenterOfMass;
            col.radius = carSO.CapsuleColliderSize.x * 0.5f;
            col.height = carSO.CapsuleColliderSize.y;

            halfColliderWidth = col.radius;

            CurrentRPM = carSO.IdleRPM;

            maxSpeedInitial = CarSO.MaxSpeedKMHTuned;
            maxSpeed = maxSpeedInitial;

            // Each car adds a random 50 to 99 RPM to the CarSO limit.
            maxRPM = CarSO.MaxRPM + Random.Range(50, 100);
            Intelligence = car.CarIntelligence;

            InitializeExhausts(CarSO);
            // Places the boost flame at the back of the capsule, half its length behind centre.
            SpeedBoostFire.transform.localPosition = new Vector2(0f, -(carSO.CapsuleColliderSize.y * 0.5f));
            SpeedBoostFireEmission = SpeedBoostFire.emission;
            SpeedBoostFireEmission.enabled = false;

            // With more than 30 cars the flame particles simulate in local space.
            if (numCarsInRace > 30) {
                var main = SpeedBoostFire.main;
                main.simulationSpace = ParticleSystemSimulationSpace.Local;
            }

            // Campaign starting nitro: humans get MaxNitro times one minus difficulty, others
            // MaxNitro times difficulty, so difficulty 0.4 gives 3 and 2.
            if (isCampaignRace) {
                if (car.Racer.IsHuman) {
                    nitro = MaxNitro * (1f - Campaign.Current.Difficulty);
                } else {
                    nitro = MaxNitro * (Campaign.Current.Difficulty);
                }
            }
            metersDriven = 0f;
        }

        /// <summary>
        /// Turns on one smoke emitter per configured exhaust for the first two, places each at its
        /// CarSO position, sorts it above the car with order 8 or below with order 3, and
        /// initializes it with the player flag, or true when no Car is set.
        /// </summary>
        public void InitializeExhausts(CarSO so) {
            Smokes[0].gameObject.SetActive(so.Exhausts.Length > 0);
            Smokes[1].gameObject.SetActive(so.Exhausts.Length > 1);
            for (int i = 0; i < so.Exhausts.Length; i++) {
                Smokes[i].transform.localPosition = CarSO.Exhausts[i];
                int order = so.IsExhaustAboveCar ? 8 : 3;
                Smokes[i].GetComponent<ParticleSystemRenderer>().sortingOrder = order;

                bool auto = this.Car != null ? this.Car.IsPlayer : true;
                Smokes[i].Initialize(auto);
            }
        }

        /// <summary>
        /// Advances the per-step timers at the start of every FixedUpdate, in the air too;
        /// airTimeCooldown only falls once grounded, so the post-landing window starts at landing.
        /// </summary>
        private void RunCooldownTimers(float dt) {
            if (penaltyDuration > 0) {
                penaltyDuration -= dt;
                // The player sees the countdown each step, and an empty message clears it when the
                // penalty ends.
                if (Car.IsPlayer) {
                    if (penaltyDuration <= 0) {
                        Msg.Trigger("msg.on_car_red_message", gameObject, "", "");
                    } else {
                        Msg.Trigger("msg.on_car_red_message", gameObject, "Corner cutting penalty", $"{penaltyDuration:0.0}s");
                    }
                }
            }
            if (shiftCooldownTime > 0) {
                shiftCooldownTime -= dt;
            }
            if (airTimeCooldown > 0 && !isInAir) {
                airTimeCooldown -= dt;
            }
            timeSinceLastShift += dt;
            HandlePedComboCooldown(dt);
        }

        /// <summary>
        /// Moves randomRPM toward a target within plus or minus RandomRPMRange at
        /// RandomRPMShiftSpeed per second and picks a new target once within 0.1; HandleRPM adds it
        /// to WantedRPM.
        /// </summary>
        private void SetRandomRPMTarget(float dt) {
            if (Abs(randomRPM - randomRPMtarget) < 0.1f) {
                randomRPMtarget = Random.Range(-RandomRPMRange, RandomRPMRange);
            }
            randomRPM = MoveTowards(randomRPM, randomRPMtarget, dt * RandomRPMShiftSpeed);
        }

        /// <summary>
        /// A boosting car steers at 75% of its input.
        /// </summary>
        private float AdjustInputSteer(float inputSteer) {
            if (nitroRunning) {
                inputSteer *= 0.75f;
            }
            return inputSteer;
        }

        /// <summary>
        /// Visual only; wheels and graphics share the value and it is set every frame from Update.
        /// </summary>
        private void SetSteeringWheelDirection(float inputSteer) {
            CarWheels.SteeringDirection = CarGraphics.SteeringDirection = inputSteer;
        }

        /// <summary>
        /// Returns this step's engine power multiplier: 1 without boost, otherwise one plus Turbo
        /// times 0.15, times nitroDurationBonus, which grows 0.2 per second of continuous boost.
        /// Turbo 2 after 2 s gives 1.3 times 1.4, which is 1.82.
        /// </summary>
        private float HandleNitro(bool nitroWanted, float dt) {
            float nitroChainMultiplier = 1f;
            if (penaltyDuration > 0) {
                nitroWanted = false;
            }
            // A boost starts only with more than one unit of nitro, and releasing the input stops
            // it only while above one unit; below that a running boost goes on until the reserve
            // reaches zero.
            if (!nitroRunning & nitroWanted && nitro > 1f) {
                nitroRunning = true;
            }
            if (!nitroWanted && nitroRunning && nitro > 1f) {
                nitroRunning = false;
            }
            if (nitroRunning && nitro > 0f) {
                nitroDurationBonus += dt * NitroDurationBonusAccumulationSpeed;
                nitroUseTime += dt;
                nitro -= dt;
                nitroWasRunning = true;
                if (!CarSounds.IsPlayingNitro) {
                    CarSounds.PlayNitro(AudioResources.Instance.NitroClip);
                }
                nitroChainMultiplier = (1f + CarSO.Tuning.Turbo * 0.15f) * nitroDurationBonus;
                if (!isAi) {
                    Msg.Trigger("msg.on_hud_message", gameObject, "Nitro Boost", $"{nitroChainMultiplier:0.0}x");
                }
                SpeedBoostFireEmission.enabled = true;
                SpeedBoostFireEmission.rateOverDistanceMultiplier = nitroChainMultiplier;
            } else {
                nitroRunning = false;
            }

            // Ending a boost stops the sound, resets the chain bonus to 1 and hides the flame.
            if (nitroWasRunning && !nitroRunning) {
                CarSounds.StopNitro();
                nitroDurationBonus = 1f;
                SpeedBoostFireEmission.enabled = false;
            }
            return nitroChainMultiplier;
        }

        /// <summary>
        /// Power goes from 20% of throttle at standstill to full throttle at maxSpeed, so throttle
        /// 1 at 50 km/h with maxSpeed 200 gives Lerp(0.2, 1, 0.25) = 0.4; Mathf.Lerp clamps, so
        /// above maxSpeed it equals the throttle.
        /// </summary>
        private void SetEnginePower(float inputThrottle, float inputBrake, float dt) {
            currentEnginePower = Lerp(inputThrottle * NitroDurationBonusAccumulationSpeed, inputThrottle, SpeedKMH / maxSpeed);
        }

        /// <summary>
        /// Ghost mode lasts 3 s with the collider off; FixedUpdate also keeps the collider off
        /// while IsGhost outside battles and psycho cars, and ApplySteering cuts steering to 10%.
        /// </summary>
        internal void EnableCarGhostMode() {
            IsGhost = true;
            const float duration = 3.0f;
            CarGraphics.EnableCarGhostMode(duration);
            StartCoroutine(DisableCarGhostMode(duration));
            col.enabled = false;
        }

        private IEnumerator DisableCarGhostMode(float duration) {
            yield return new WaitForSeconds(duration);
            IsGhost = false;
            col.enabled = true;
        }

        /// <summary>
        /// Builds drag in order from coast, air resistance, off-road and brake parts. Under 0.5
        /// throttle, drag blends toward LinearDragCoast, so throttle 0.25 gives Lerp(0.2, 1, 0.5) =
        /// 0.6, and drifting pulls it back toward LinearDrag by DriftingPercentage. FixedUpdate
        /// later scales the result by terrain grip.
        /// </summary>
        private void SetCarDrag(float inputAcceleration, bool inputHandbrake, float inputBrake, bool isOnTrack) {
            // coast
            float newDrag = LinearDrag;
            if (inputAcceleration < 0.5f) {
                newDrag = Lerp(LinearDragCoast, newDrag, inputAcceleration * 2f);
                if (IsDrifting) {
                    newDrag = Lerp(newDrag, LinearDrag, DriftingPercentage);
                }
            }
            // air resist
            newDrag *= WindResistanceCurve.Evaluate(SpeedKMHTenth);

            // terrain
            if (isOnTrack) {
                if (currentOffRoadDrag > 0) {
                    currentOffRoadDrag = MoveTowards(currentOffRoadDrag, 0, offRoadDragExitRate);
                }
            } else {
                // enter
                currentOffRoadDrag = MoveTowards(currentOffRoadDrag, offRoadDrag, offRoadDragEnterRate);
            }
            newDrag += currentOffRoadDrag;

            // brake
            if (inputHandbrake) {
                // The handbrake counts as a full brake for drag.
                inputBrake = 1f;
            }
            if (inputBrake > 0.01f) {
                // Brake drag is BrakeDrag times pedal, scaled by BrakeSpeedCurve at speed over 10;
                // with the default curve that factor is 1 at standstill and 0.2 at 300 km/h.
                carRB.drag = newDrag + (BrakeSpeedCurve.Evaluate(SpeedKMHTenth) * Lerp(0f, BrakeDrag, inputBrake));
            } else {
                carRB.drag = newDrag;
            }
        }

        /// <summary>
        /// Clamps engine power to 0..1 and shapes positive values through AccelerationCurve; zero
        /// is returned unchanged.
        /// </summary>
        private float CalculateCarForce() {
            var force = Clamp01(currentEnginePower);
            if (force > 0) {
                force = AccelerationCurve.Evaluate(force);
            }
            return force;
        }

        /// <summary>
        /// Only human cars in gear 0 or 1 can reverse. Reverse starts below 1 unit of local forward
        /// speed with brake pressed, throttle released and no handbrake, and ends once the raw
        /// brake is under 0.1 and the car is not moving backward. In reverse, force is throttle
        /// minus brake, so full brake gives -1.
        /// </summary>
        private float ApplyReverseGear(float inputBrake, float inputAcceleration, float force) {
            if (!isAi && CurrentGear <= 1) {
                localFwdVelocity = transform.InverseTransformDirection(fwdVelocity);

                if (localFwdVelocity.y < 1f) {
                    if (!inputHandbrake && inputBrake > 0.01f && inputAcceleration < 0.01f) {
                        IsReverseGear = true;
                    }
                    // The handbrake at low forward speed removes drive force.
                    if (inputHandbrake) {
                        return 0;
                    }
                }

                // Reading rawInputBrake instead of the ramped inputBrake lets a released pedal end
                // reverse without waiting for the ramp-down.
                if (IsReverseGear && rawInputBrake < 0.1f && localFwdVelocity.y >= 0) {
                    IsReverseGear = false;
                }
                if (IsReverseGear) {
                    force = inputAcceleration - inputBrake;
                } else {
                    force = Clamp(force, 0f, 1f);
                }
            }
            return force;
        }

        /// <summary>
        /// Runs every step from ApplyCarForce before its early returns, so the shift timer advances
        /// without drive force. During a shift power is 80%; at expiry a 0.5 s cooldown starts,
        /// which HandleRPM checks before starting another shift. Once idle, a finished shift snaps
        /// CurrentRPM to WantedRPM and clears forceAdjustment.
        /// </summary>
        private float HandleShift(float dt) {
            float shiftEnginePower = 1;
            if (timeLeftToShift > 0) {
                timeLeftToShift -= dt;
                shiftEnginePower = 0.8f;
                if (timeLeftToShift <= 0) {
                    shiftEnginePower = 1f;
                    shiftCooldownTime = 0.5f;
                }
            } else {
                if (IsShifting) {
                    CurrentRPM = WantedRPM;
                    forceAdjustment = 0;
                }
                IsShifting = false;
            }
            return shiftEnginePower;
        }

        /// <summary>
        /// Turns the shaped force into rigidbody forces: AI rubber banding, health and overspeed
        /// penalties and gear acceleration, then force at the rear wheels, or one force for AI on
        /// grippy ground.
        /// </summary>
        private void ApplyCarForce(Vector2 carUp, float force, float inputThrottle, float carEnginePower, float dt) {
            float shiftEnginePower = HandleShift(dt);

            if (force > -0.001f && force < 0.001f) {
                return;
            }

            // Reversing or braking force with no throttle is cut to 90%.
            if (force < 0f && inputThrottle < 0.01f) {
                force *= 0.9f;
            }

            isBehindPlayer = false;

            // apply handicap rubber banding
            float skill = 1;
            if (isAi) {
                skill = Intelligence.Skill;
            }
            // Rubber banding runs only for AI in races under 50 cars; changed maxSpeed and
            // engineBoost stay until a step reaches the neutral branch.
            if (isAi && numCarsInRace < 50) {
                var distToPlayer = Intelligence.DistanceToPlayer();
                if (distToPlayer > aheadDistance) {
                    // Ahead of the player, f is distance over rubberFrontDistance, clamped by
                    // Lerp; 30 units ahead with rubberFrontDistance 30 and skill 0.5 gives
                    // maxSpeed times 0.85 and engineBoost 0.925.
                    var f = distToPlayer / rubberFrontDistance;
                    maxSpeed = maxSpeedInitial * Lerp(1f, Lerp(0.8f, 0.9f, skill), f);
                    engineBoost = Lerp(1f, Lerp(0.9f, 0.95f, skill), f);
                } else if (isAutoCatchup && distToPlayer < behindDistance && skill >= 0.15f) {
                    if (Intelligence.IsPlayerDoingWell() && skill > 0.33f) {
                        // boost when really close
                        var f = -distToPlayer / rubberRearDistance;
                        maxSpeed = maxSpeedInitial * Lerp(1f, Lerp(1.05f, 1.1f, skill + 0.25f), f);
                        engineBoost = Lerp(1f, Lerp(1f, 1.2f, skill + 0.5f), f);
                    }
                    isBehindPlayer = true;
                    // speed up if cull
                    if (!CarGraphics.IsRendered) {
                        force = 1f;
                    }
                } else {
                    // restore original max speed if within threshold
                    maxSpeed = maxSpeedInitial;
                    engineBoost = 1f;
                }
            }

            float mSpeed = maxSpeed;

            // apply health penalty
            mSpeed = maxSpeed * Lerp(0.9f, 1f, CarHealth.HealthPercent);

            // apply forced gear change max acceleration penalty
            if (SpeedKMH > mSpeed && !nitroRunning) {
                forceAdjustment -= dt * (SpeedKMH / mSpeed) * 0.05f;
            } else {
                forceAdjustment = 0;
            }

            if (force < 0 && forceAdjustment > 0.001f) {
                forceAdjustment *= -10f;
            }

            // prevent a car's push past the max speed
            if (!ControlsLocked) {
                // Drive force is skipped while controls are locked, when reversing above 100 km/h,
                // and at 500 km/h or more.
                if (!IsReverseGear || SpeedKMH <= 100f) {
                    if (SpeedKMH < 500f) {
                        var acceleration = Car.Gearbox.MaxAccelerationByGearCurve.Evaluate(CurrentGear);
                        float finalAcceleration = acceleration;
                        // Below sixth gear, acceleration rises toward 1.2 times its value, clamped
                        // to 1, as RPM nears the limit.
                        if (CurrentGear < 6) {
                            finalAcceleration = Lerp(acceleration, Clamp01(acceleration * 1.2f), CurrentRPMPercent);
                        }

                        // calc and apply force
                        var anchorPowerForce = carEnginePower * (force + forceAdjustment) * 0.5f;
                        // Half of engine power times the corrected force; a NaN or near-zero
                        // result applies nothing.
                        if (float.IsNaN(anchorPowerForce) || (anchorPowerForce > -0.001f && anchorPowerForce < 0.001f)) {
                            return;
                        }

                        var heading = carUp * anchorPowerForce;
                        if (penaltyDuration > 0) {
                            heading *= 0.5f;
                        }
                        var poopForce = (1.3f * shiftEnginePower * finalAcceleration) * heading * engineBoost;

                        // AI on non-slippery ground gets one doubled force at the centre of mass;
                        // other cars are pushed at each rear wheel, scaled by that wheel's
                        // ForceFactor, so unequal factors also turn the car.
                        if (isAi && !CarWheels.IsSlippery) {
                            var mainForce = poopForce * 2f;
                            carRB.AddForce(CarWheels.ForceFactor * mainForce);
                        } else {
                            var poopForceLeft = CarWheels.WheelRL.ForceFactor * poopForce;
                            var poopForceRight = CarWheels.WheelRR.ForceFactor * poopForce;
                            carRB.AddForceAtPosition(poopForceLeft, CarWheels.WheelRL.transform.position);
                            carRB.AddForceAtPosition(poopForceRight, CarWheels.WheelRR.transform.position);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Steering power grows with squared speed, or with throttle times 0.25 when spinning in
        /// place, is capped at MaxSteerPowerTuned and then scaled by 0.02. Front slip above 0.7
        /// blocks steering and smaller slip reduces it in proportion; reverse flips it and cuts it
        /// to 75%.
        /// </summary>
        private void ApplySteering(bool driftInPlace, bool inputHandbrake, float inputSteer, float inputThrottle, float dt) {
            if (IsGhost) {
                inputSteer *= 0.1f;
            }

            // renderedOrOnTrack is false only for a car behind the player that is not rendered and
            // not on track in a race under 30 cars; such cars steer at half input.
            if (!renderedOrOnTrack) {
                inputSteer *= 0.5f;
            }

            var steerPower = CarSO.BaseSteerPowerTuned * CarWheels.SteeringForceFactor;
            if (inputHandbrake) {
                steerPower *= 0.5f;
            }
            if (driftInPlace) {
                steerPower *= Max(inputThrottle * 0.25f, VelocitySquareMagnitude * 2f);
            } else {
                steerPower *= (VelocitySquareMagnitude * 2f);
            }
            steerPower = Clamp(steerPower, 0, CarSO.MaxSteerPowerTuned) * 0.02f;
            var slipAmount = CarWheels.FrontExtraSlip;

            if (slipAmount > 0.7f) {
                return;
            }
            var relTorque = (SteeringForceConstant * (steerPower) * inputSteer * (1f - slipAmount));
            relTorque = DampenTurnsAtLowSpeed(relTorque);
            if (IsReverseGear) {
                relTorque *= -0.75f;
            }

            debugRelTorque = relTorque;

            // When steering stops, a 0.3 s damping window starts; starting to steer again, or
            // drifting, cancels it.
            bool currentFrameHasAppliedSteering = Abs(relTorque) > 0.005f;
            if (hadSteeringInput && !currentFrameHasAppliedSteering) {
                angularVelocityDampTime = 0.3f;
            }
            if (!hadSteeringInput && currentFrameHasAppliedSteering) {
                angularVelocityDampTime = -1f;
            }
            hadSteeringInput = currentFrameHasAppliedSteering;
            if (currentFrameHasAppliedSteering || IsDrifting) {
                angularVelocityDampTime = -1f;
            }

            if (angularVelocityDampTime > 0f) {
                angularVelocityDampTime -= dt;
                if (carRB.angularVelocity.sqrMagnitude < 0.01f) {
                    angularVelocityDampTime = -1f;
                } else {
                    // Vector3.Lerp(w, -w, 0.55) is -0.1w, so each step removes 10% of the spin as
                    // a velocity change until spin falls below 0.1 or the window ends.
                    var dampAmount = Vector3.Lerp(carRB.angularVelocity, -carRB.angularVelocity, 0.55f);
                    carRB.AddTorque(dampAmount, ForceMode.VelocityChange);
                }
            } else {
                // Torque is applied only when non-trivial and only outside the damping window.
                if (currentFrameHasAppliedSteering)
                    carRB.AddRelativeTorque(0, 0, -relTorque);
            }
        }

        /// <summary>
        /// Scales torque from 20% at 10 km/h to full at 100 km/h, with the upper speed lowered by
        /// up to half while drifting; 55 km/h gives InverseLerp 0.5 and 0.6 times the torque.
        /// Torques under 0.05 pass unchanged.
        /// </summary>
        private float DampenTurnsAtLowSpeed(float relTorque) {
            if (relTorque > -0.05f && relTorque < 0.05f) {
                return relTorque;
            }

            var optimalRotationSpeed = 10f;
            var naturalRotationSpeed = 100f;
            if (IsDrifting) {
                naturalRotationSpeed *= 1.0f - (DriftingPercentage * 0.5f);
            }
            var lerp = InverseLerp(optimalRotationSpeed, naturalRotationSpeed, SpeedKMH);
            return Lerp(relTorque * NitroDurationBonusAccumulationSpeed, relTorque, lerp);
        }

        /// <summary>
        /// WantedGear comes from VelocityToGearCurve at speed over 10, and CurrentGear follows only
        /// past speed margins so gears don't flip back and forth at a boundary. Locked controls
        /// force gear 0, and in reverse no gear above 1 is taken.
        /// </summary>
        private void HandleWantedGear(float inputAcceleration, float inputBrake, bool isOnTrack, float gearShiftTimeTuned, float dt) {
            if (ControlsLocked) {
                WantedGear = CurrentGear = 0;
                return;
            }
            WantedGear = FloorToInt(Car.Gearbox.VelocityToGearCurve.Evaluate(SpeedKMHTenth));

            if (IsReverseGear && WantedGear > 1) {
                return;
            }
            bool shift = false;
            // Near standstill with no pedal pressed the car drops to gear 0.
            if (SpeedKMH < 5 && inputAcceleration < 0.1f && inputBrake < 0.1f) {
                if (CurrentGear != 0) {
                    shift = true;
                }
                WantedGear = CurrentGear = 0;
            } else {
                // Dead zones are fractions of maxSpeed: at 200 km/h, 2.5 km/h for upshifts and 6
                // km/h for downshifts.
                var deadZoneUpShift = maxSpeed * 0.0125f;
                var deadZoneDownShift = maxSpeed * 0.03f;
                if (WantedGear > CurrentGear) {
                    // An upshift happens only when speed minus the dead zone still maps to the
                    // wanted gear; off track the margin is CurrentGear times 3 km/h instead.
                    if (isOnTrack) {
                        var shift1 = FloorToInt(Car.Gearbox.VelocityToGearCurve.Evaluate((SpeedKMH - deadZoneUpShift) / 10f));
                        if (shift1 >= WantedGear) {
                            CurrentGear = WantedGear;
                            shift = true;
                        }
                    } else {
                        var shift1 = FloorToInt(Car.Gearbox.VelocityToGearCurve.Evaluate((SpeedKMH - ((CurrentGear * 3f))) / 10f));
                        if (shift1 >= WantedGear) {
                            CurrentGear = WantedGear;
                            shift = true;
                        }
                    }
                } else if (WantedGear < CurrentGear) {
                    // A downshift needs speed plus a margin to map no higher than the wanted gear;
                    // with throttle above 0.7 on track the margin adds CurrentGear times 4 plus
                    // the tuned shift time, otherwise CurrentGear times 2.
                    if (inputAcceleration > 0.7f & isOnTrack) {
                        var shift1 = FloorToInt(Car.Gearbox.VelocityToGearCurve.Evaluate((SpeedKMH + deadZoneDownShift + (CurrentGear * 4f + gearShiftTimeTuned)) / 10f));
                        if (shift1 <= WantedGear) {
                            CurrentGear = WantedGear;
                            shift = true;
                        }
                    } else {
                        var shift1 = FloorToInt(Car.Gearbox.VelocityToGearCurve.Evaluate((SpeedKMH + deadZoneDownShift + (CurrentGear * 2f)) / 10f));
                        if (shift1 <= WantedGear) {
                            CurrentGear = WantedGear;
                            shift = true;
                        }
                    }
                }
            }

            // Fallback downshift after more than 1 s of full throttle and 1 s since the last shift
            // while RPM is under 60% of the limit.
            if (!shift && WantedGear < CurrentGear && timeSinceFullThrottleEngaged > 1f && timeSinceLastShift > 1f && CurrentRPMPercent < 0.6f) {
                CurrentGear = WantedGear;
                shift = true;
            }

            // Each shift calls CarInput.Vibrate and resets the timers the fallback depends on.
            if (shift) {
                timeSinceLastShift = 0;
                CarInput.Vibrate(0.08f, CarSO.GearShiftTime * 1.5f);
                timeSinceFullThrottleEngaged = 0;
            }
        }

        /// <summary>
        /// WantedRPM comes from the gearbox plus the random wander. On the ground a gear change
        /// starts a shift unless the last shift's cooldown is running, a shift lowers WantedRPM by
        /// 100 times dt, and drifting blends toward the gearbox drift multiplier. CurrentRPM then
        /// moves toward WantedRPM at 5000 per second.
        /// </summary>
        private void HandleRPM(int prevGear, float dt, float gearShiftTimeTuned, float inputAcceleration) {
            WantedRPM = Car.Gearbox.EvaluateRPM(CurrentGear, SpeedKMHTenth, inputAcceleration, dt, isAi, isInAir);
            WantedRPM += randomRPM;
            if (!isInAir) {
                if (!IsShifting && CurrentGear != prevGear) {
                    if (shiftCooldownTime <= 0) {
                        IsShifting = true;
                        timeLeftToShift = gearShiftTimeTuned;
                    }
                }
                if (IsShifting) {
                    WantedRPM -= 100f * dt;
                }
                if (IsDrifting) {
                    var rpmDrift = WantedRPM * Car.Gearbox.EvaluateDriftRPMMultiplier(CurrentGear, SpeedKMHTenth);
                    WantedRPM = Lerp(WantedRPM, rpmDrift, DriftingPercentage);
                }
            }

            CurrentRPM = MoveTowards(CurrentRPM, WantedRPM, dt * 5000f);
            // Within 200 RPM of the limit the controller gets extra vibration.
            if (maxRPM - CurrentRPM < 200f) {
                CarInput.AddVibration(0.15f);
            }
            // Above the limit RPM is clamped and a random timer starts; at expiry RPM drops 300 to
            // 799 below the limit, which makes the limiter bounce.
            if (CurrentRPM > maxRPM) {
                CurrentRPM = Clamp(CurrentRPM, 0, maxRPM);
                if (timeRPMOverLimit <= 0) {
                    timeRPMOverLimit = Random.Range(0.4f, 1.8f);
                } else {
                    timeRPMOverLimit -= dt;
                    if (timeRPMOverLimit <= 0) {
                        CurrentRPM = maxRPM - Random.Range(300, 800);
                    }
                }
            }
        }


        /// <summary>
        /// Easing off the pedal in gear 2 or higher without braking lowers throttle at
        /// DecelerateSpeed, 2 per second, so releasing full throttle takes 0.5 s; pressing takes
        /// effect at once.
        /// </summary>
        private float ReadAccelerationInput(float dt) {
            var reading = CarInput.GetAccelerationAxis();

            if (reading < inputAcceleration) {
                if (CurrentGear >= 2) {
                    if (inputBrake <= 0.01f) {
                        return Clamp01(inputAcceleration - dt * DecelerateSpeed);
                    }
                }
            }
            return Clamp01(reading);
        }

        /// <summary>
        /// Brake rises at BrakeSpeed per second while pressure is held and not falling, and falls
        /// at DeBrakeSpeed per second; with defaults, release from full takes about 0.33 s. With no
        /// pedal and no leftover brake it returns 0.
        /// </summary>
        private float ReadBrakeInput(float dt) {
            var reading = CarInput.GetBrakeAxis();
            if (reading < inputBrake || reading <= 0.01f) {
                if (inputBrake > 0.01f) {
                    return Clamp01(inputBrake -= dt * DeBrakeSpeed);
                }
            } else if (reading > 0.01f) {
                return Clamp01(inputBrake + dt * BrakeSpeed);
            }
            return 0f;
        }

        /// <summary>
        /// Humans call this from Update each frame and AI from FixedUpdate; nitroWanted keeps its
        /// last value while controls are locked.
        /// </summary>
        private void ReadInputs(float dt) {
            inputAcceleration = ReadAccelerationInput(dt);
            rawInputBrake = CarInput.GetBrakeAxis();
            inputBrake = ReadBrakeInput(dt);

            inputSteer = Clamp(CarInput.GetSteeringAxis(), -1f, 1f);
            inputHandbrake = CarInput.GetHandbrake();

            if (!ControlsLocked) {
                nitroWanted = CarInput.GetNitro();
            }
        }

        /// <summary>
        /// Runs on about a quarter of steps while the collider is off; a Finish-tagged checkpoint
        /// within 1 unit turns the collider back on so the finish can register. Each read slot of
        /// the 4-entry buffer is cleared.
        /// </summary>
        private void CheckIfFinishWasCrossedWithColliderDisabled() {
            if (Random.value <= 0.25f) {
                var hits = Physics.OverlapSphereNonAlloc(transform.position, 1f, midAirColliderHitResults, checkpointLayerMask, QueryTriggerInteraction.Collide);
                if (hits > 0) {
                    for (int i = 0; i < hits; i++) {
                        var hit = midAirColliderHitResults[i];
                        midAirColliderHitResults[i] = null;
                        if (hit.gameObject.CompareTag(FinishTag)) {
                            col.enabled = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per frame, only human input and the steering visual update; all physics runs in
        /// FixedUpdate.
        /// </summary>
        private void Update() {
            if (!Car.Initialized || !Car.IsEngineRunning) {
                return;
            }

            if (!isAi) {
                ReadInputs(Time.deltaTime);
            }

            SetSteeringWheelDirection(inputSteer);
        }

        /// <summary>
        /// Order matters: inputs and power feed drag and force, forces are applied before velocity
        /// is split, and speed is recomputed after the lateral correction so gears, RPM and slip
        /// use corrected values.
        /// </summary>
        private void FixedUpdate() {
            if (!Car.Initialized || !Car.IsEngineRunning) {
                return;
            }

            var dt = Time.fixedDeltaTime;
            RunCooldownTimers(dt);

            // In the air only timers, inputs, RPM and sound run.
            if (isInAir) {
                metersDrivenIsCounting = false;
                if (!col.enabled) {
                    // so we don't mist the finish while its midair
                    CheckIfFinishWasCrossedWithColliderDisabled();
                }
            } else {
                // The collider is off for ghosts and for hidden off-track AI behind the player,
                // except in battles or for psycho cars; the finish check covers that gap.
                renderedOrOnTrack = (!isBehindPlayer || (isOnTrack && numCarsInRace < 30) || CarGraphics.IsRendered);
                bool shouldTurnOnRB = isCarBattle || (!IsGhost && renderedOrOnTrack) || Car.IsPsycho;
                col.enabled = shouldTurnOnRB;

                if (!shouldTurnOnRB) {
                    CheckIfFinishWasCrossedWithColliderDisabled();
                }
            }

            SetRandomRPMTarget(dt);

            if (isAi) {
                ReadInputs(dt);
            }

            if (inputAcceleration > 0.99f) {
                timeSinceFullThrottleEngaged += dt;
            } else {
                timeSinceFullThrottleEngaged = 0;
            }
            // After finishing or being totalled the pedals are zeroed, but steering is still read.
            if (Car.RaceEnded || CarHealth.Totalled) {
                inputAcceleration = 0;
                inputBrake = 0;
            }

            inputSteer = AdjustInputSteer(inputSteer);

            // Brake lights come on for the handbrake, or for brake while not reversing, since &&
            // binds before ||.
            CarLights.Brake(inputHandbrake || inputBrake > 0.005f && !IsReverseGear);

            if (isInAir) {
                HandleRPM(0, dt, 0f, inputAcceleration);
                CarSounds.SetEngineSounds(SpeedKMH, CurrentRPM, inputAcceleration, IsShifting, inputAcceleration);
                return;
            }

            float newCarEnginePower = CarSO.EnginePowerTuned;

            var nitroModifier = HandleNitro(nitroWanted, dt);
            newCarEnginePower *= nitroModifier;

            float inputThrottle = inputAcceleration;
            SetEnginePower(inputThrottle, inputBrake, dt);

            isOnTrack = CarWheels.IsOnTrack;

            SetCarDrag(inputThrottle, inputHandbrake, inputBrake, isOnTrack);

            var force = CalculateCarForce();

            force = ApplyReverseGear(inputBrake, inputAcceleration, force);

            var carUp = transform.up;
            var carRight = transform.right;

            // drive force!
            ApplyCarForce(carUp, force, inputThrottle, newCarEnginePower, dt);

            // get steering torque via analog stick or a/d keys
            var driftInPlace = inputThrottle + inputBrake > 1.5f;
            ApplySteering(driftInPlace, inputHandbrake, inputSteer, inputThrottle, dt);

            // calculate angle between velocity and forward direction of car coz this is what slips...
            Velocity = carRB.velocity;
            VelocitySquareMagnitude = Velocity.sqrMagnitude;
            // Velocity is split into parts along the car's up and right axes.
            fwdVelocity = ForwardVelocity(carUp);
            var rightVelocity = RightVelocity(carRight);

            // calc drift factor
            var driftFactor = HandleRearSlip(driftInPlace || inputHandbrake, rightVelocity, dt);

            // set total velocity
            carRB.velocity = fwdVelocity + (rightVelocity * driftFactor);

            // recalc new velocites with updated vel
            Velocity = carRB.velocity;
            // Recomputed because the lateral part was just scaled by the drift factor: the sticky
            // factor damps the slide and the slippy factor keeps more of it.
            fwdVelocity = ForwardVelocity(carUp);
            rightVelocity = RightVelocity(carRight);

            VelocityAngle = Vector2.SignedAngle(fwdVelocity, fwdVelocity - rightVelocity);
            VelocityMagnitude = Velocity.magnitude;
            SpeedKMH = VelocityMagnitude * VelocityToKMH;
            SpeedKMHTenth = SpeedKMH / 10f;

            var gearShiftTimeTuned = CarSO.GearShiftTimeTuned;
            // prevGear lets HandleRPM see that HandleWantedGear changed gear this step.
            var prevGear = CurrentGear;
            HandleWantedGear(inputAcceleration, inputBrake, isOnTrack, gearShiftTimeTuned, dt);

            HandleRPM(prevGear, dt, gearShiftTimeTuned, inputAcceleration);
            CarSounds.SetEngineSounds(SpeedKMH, CurrentRPM, force, IsShifting, inputAcceleration);

            VelocitySquareMagnitude = Velocity.sqrMagnitude;
            Position = carRB.position;

            if (Smokes[0].enabled) Smokes[0].engineRevs = CurrentRPM;
            if (Smokes[1].enabled) Smokes[1].engineRevs = CurrentRPM;

            HandleFrontSlip(inputThrottle, fwdVelocity, rightVelocity, driftInPlace);

            // terrain
            var invSlip = 1f - CarWheels.FullExtraSlip;
            // Terrain slip scales both drags down, and angular drag never drops below 0.2.
            carRB.drag *= invSlip;
            carRB.angularDrag = Max(0.2f, AngularDrag * invSlip);

            // Computed last, so the next step's drive force and gear logic use this step's value.
            CurrentRPMPercent = CurrentRPM / maxRPM;

            CalculateMetersDriven();
        }

        private void CalculateMetersDriven() {
            // Only the player in a campaign race accumulates distance.
            if (Car.IsPlayer && isCampaignRace) {
                if (!metersDrivenIsCounting) {
                    metersDrivenIsCounting = true;
                    metersDrivenLastPosition = Position;
                } else {
                    metersDriven += Distance(Position, metersDrivenLastPosition);
                    metersDrivenLastPosition = Position;
                }
            }
        }

        /// <summary>
        /// Handler shared by all cars, so boosts for other objects are ignored; each unit of
        /// boostFactor adds 0.2 nitro, so factor 3 adds 0.6.
        /// </summary>
        private void OnSpeedBoost(GameObject carGo, int boostFactor) {
            if (carGo != gameObject) {
                return;
            }
            AddNitro(NitroDurationBonusAccumulationSpeed * boostFactor);
            if (Car.IsPlayer && Random.value > 0.5f) {
                Car.SpeechBubble.ShowHappy(Car);
            }
        }

        private void HandlePedCombo() {
            pedSquishComboCooldown = 1f;
            pedSquishStreak += 1;
        }

        /// <summary>
        /// When the window runs out, a streak of 2 or more shows a HUD combo and more than 24 in a
        /// campaign race unlocks an achievement, then the streak resets; time attack skips the
        /// countdown.
        /// </summary>
        private void HandlePedComboCooldown(float dt) {
            if (RaceMode.IsTimeAttack) {
                return;
            }
            if (pedSquishComboCooldown > 0) {
                pedSquishComboCooldown -= dt;
                if (pedSquishComboCooldown <= 0) {
                    if (pedSquishStreak > 1) {
                        Msg.Trigger("msg.on_hud_message", gameObject, "Hit Combo", $"x {pedSquishStreak}");
                        if (pedSquishStreak > 24 && isCampaignRace) {
                            SteamStats.UnlockAchievement("ACH_MASS_SQUISH");
                        }
                    }
                    pedSquishStreak = 0;
                }
            }
        }

        /// <summary>
        /// Registers the hit as if at the object's minimum hit speed with zero impact velocity;
        /// consumed objects are ignored.
        /// </summary>
        public void RegisterHit(HittableObject hittable) {
            if (hittable.IsConsumed) {
                return;
            }

            RaceStats.Register(hittable.Hit(Car, hittable.MinHitSpeedKMH, 0f), IsDrifting);
        }

        /// <summary>
        /// Handles an impact in order: AI notice, hittables, observers, then damage. Car-versus-car
        /// damage is split by where the contact lies and by each side's mass and speed, and then
        /// this car's own crash or bump damage follows from relative speed.
        /// </summary>
        private void OnCollisionEnter(Collision col) {
            // Cancels steering damping so it does not act against the spin from the impact.
            angularVelocityDampTime = -1f;

            Car.CarIntelligence?.OnCollision(col);

            if (Car.CarHealth.Health <= 0) {
                return;
            }

            if (col.gameObject.CompareTag(BulletTag)) {
                return;
            }

            // The weapon can take over the collision and stop the rest of this handling.
            if (!Car.Weapon.PreHandleCarCollision(col)) {
                return;
            }

            if (Car.IsPlayer) {
                var hittable = col.gameObject.GetComponent<HittableObject>();
                if (hittable != null) {
                    var counted = RaceStats.Register(hittable.Hit(Car, SpeedKMH, col.relativeVelocity.sqrMagnitude), IsDrifting);
                    if (counted && hittable.ObjectType == "Pedestrian") {
                        HandlePedCombo();
                    }
                }
            }

            // Relative speed is capped at 15, and a contact beyond 90% of half width counts as a
            // mirror hit at 20%, so 20 clamps to 15 and then gives 3.
            var magnitude = col.relativeVelocity.magnitude;
            magnitude = Clamp(magnitude, 0, 15);
            var relativePoint = transform.InverseTransformPoint(col.GetContact(0).point);
            var damage = magnitude;
            if (Abs(relativePoint.x) > halfColliderWidth * 0.9f) {
                damage *= 0.2f; // reduce damage of mirror hits
            }

            // referee
            if (!isInCarEditor && col.gameObject.CompareTag(ObserverTag)) {
                if (SpeedKMH >= 40) {
                    col.gameObject.tag = DeadObserverTag;
                    if (Random.value > 0.8f) {
                        Car.SpeechBubble.SayTo(Car, RandomText.Appology);
                    }
                    CarGraphics.BloodAmount += Random.Range(0.15f, 0.3f);
                    OnSpeedBoost(gameObject, 3);
                }
            }

            // Anything on the car layer, without a rigidbody or tagged Wall is treated as solid;
            // other rigidbodies only cause vibration.
            bool isCar = col.gameObject.layer == carLayer || col.rigidbody == null || col.gameObject.CompareTag(WallTag);
            if (isCar) {
                // this is a car
                var car = col.gameObject.GetComponent<Car>();
                var applyFullDamageToOtherCar = true;
                if (car) {
                    var contact = col.GetContact(0);
                    var worldPoint = new Vector3(contact.point.x, contact.point.y, transform.position.z);
                    // Distance of the contact from each car's traction point, divided by that
                    // car's length.
                    var extra1 = Vector2.Distance(worldPoint, CarWheels.TractionPoint) / CarSO.CapsuleColliderSize.y;
                    var extra2 = Vector2.Distance(worldPoint, car.CarWheels.TractionPoint) / car.CarSO.CapsuleColliderSize.y;

                    // One is added to the denominators so a stopped car gives no division by zero.
                    // With equal mass, this car at 100 km/h and the other at 50 gives ratio about
                    // 1.96 and ratio2 about 0.495, then times 0.3 outside battles.
                    var normVelRatio = SpeedKMH / (1f + car.CarPhysics.SpeedKMH);
                    var otherNormVelRatio = car.CarPhysics.SpeedKMH / (1f + SpeedKMH);

                    var massRatio = CarSO.MassKGTuned / car.CarSO.MassKGTuned;
                    var otherMassRatio = car.CarSO.MassKGTuned / CarSO.MassKGTuned;

                    var ratio = massRatio * normVelRatio;
                    var ratio2 = otherMassRatio * otherNormVelRatio;

                    if (isCarBattle) {
                        ratio *= 2f;
                        ratio2 *= 2f;
                    } else {
                        ratio *= 0.3f;
                        ratio2 *= 0.3f;
                    }

                    // who is whipping the other?
                    if (Abs(extra1 - extra2) > 0.1f) {
                        if (extra1 < extra2) {
                            if (Random.value > 0.95f) {
                                if (Random.value > 0.5f) {
                                    Car.SpeechBubble.ShowSad(car);
                                } else {
                                    Car.SpeechBubble.SayTo(car, RandomText.RandomShortInsult(true, 1f, Car.Racer.VoicePitch));
                                }
                            }
                            var dmgTracker1 = (magnitude * ratio2 * 0.5f);
                            if (dmgTracker1 > MaxCollisionDamage) dmgTracker1 = MaxCollisionDamage;
                            CarHealth.TakeDamage(car, dmgTracker1);
                            car.CarHealth.TakeDamage(Car, dmgTracker1 * NitroDurationBonusAccumulationSpeed);
                            if (car.IsPlayer && dmgTracker1 >= 3) {
                                Msg.Trigger("msg.on_hud_message", car.gameObject, "Inflicted Damage", car.AccumulateGivenDamage(dmgTracker1));
                            }
                        } else {
                            if (Random.value > 0.95f) {
                                if (Random.value > 0.5f) {
                                    Car.SpeechBubble.ShowTaunt(car);
                                } else if (Random.value > 0.5f) {
                                    Car.SpeechBubble.SayTo(car, RandomText.RandomShortInsult(true, 1f, Random.value * 0.8f));
                                } else {
                                    Car.SpeechBubble.SayTo(car, RandomText.Appology);
                                }
                            }
                            // no damage
                            applyFullDamageToOtherCar = false;
                        }
                    } else {
                        // For a near-equal contact, each car takes a quarter share scaled by the
                        // other side's ratio, capped at MaxCollisionDamage.
                        var dmgTracker2 = (magnitude * 0.25f * ratio2);
                        if (dmgTracker2 > MaxCollisionDamage) dmgTracker2 = MaxCollisionDamage;
                        CarHealth.TakeDamage(car, dmgTracker2);

                        var dmgTracker1 = (magnitude * 0.25f * ratio);
                        if (dmgTracker1 > MaxCollisionDamage) dmgTracker1 = MaxCollisionDamage;
                        car.CarHealth.TakeDamage(Car, dmgTracker1);
                        if (car.IsPlayer && dmgTracker2 >= 1) {
                            Msg.Trigger("msg.on_hud_message", car.gameObject, "Inflicted Damage", car.AccumulateGivenDamage(dmgTracker2));
                        }
                        if (Car.IsPlayer && dmgTracker1 >= 1) {
                            Msg.Trigger("msg.on_hud_message", Car.gameObject, "Inflicted damage", Car.AccumulateGivenDamage(dmgTracker1));
                        }
                    }
                } else {
                    // Solids that are not cars use the mirror-reduced damage.
                    magnitude = damage;
                }

                // Above 7 this car gets crash damage and sometimes breaking glass, from 2 to 7 a
                // bump, below 2 nothing; when applyFullDamageToOtherCar is false, only vibration
                // happens.
                if (magnitude > 7f) {
                    if (applyFullDamageToOtherCar) {
                        CarSounds.Crash();
                        CarHealth.TakeDamage(car, magnitude);
                        if (magnitude > 15 || Random.value > 0.7f) {
                            GraphicsResources.GlassBreakFxAt(Position, col.relativeVelocity);
                        }
                    } else {
                        CarInput.Vibrate(magnitude * 0.1f, 0.5f);
                    }

                } else if (magnitude > 2f) {
                    if (applyFullDamageToOtherCar) {
                        CarSounds.Bump();
                        CarHealth.TakeDamage(car, magnitude);
                    } else {
                        CarInput.Vibrate(magnitude * 0.1f, 0.25f);
                    }
                }
            } else {
                CarInput.Vibrate(magnitude * 0.1f, 0.1f);
            }
        }

        /// <summary>
        /// Clears trails and motion, moves to a random respawn point with a random heading and
        /// hands over a random firearm.
        /// </summary>
        public void BattleRespawn() {
            CarWheels.KillAllTrails();
            ResetInertia();
            carRB.MovePosition(BaseRace.RandomRespawnPoint);
            carRB.MoveRotation(Quaternion.Euler(0f, 0f, Random.Range(0, 360)));
            GameResources.Instance.RandomFirearmInstance.PickUp(Car);
        }

        /// <summary>
        /// DriftingPercentage is lateral over forward speed, so 3 and 10 give 0.3; it keeps its old
        /// value when forward speed is exactly 0. Front trails show for lateral speed above 5, or
        /// when coasting with more lateral than forward speed.
        /// </summary>
        private void HandleFrontSlip(float inputThrottle, Vector2 fwdVelocity, Vector2 rightVelocity, bool deadZone) {
            var angle = rightVelocity.magnitude;
            var forwardVelocity = fwdVelocity.magnitude;
            ForwardVelocityMagnitude = forwardVelocity;
            if (forwardVelocity != 0f) DriftingPercentage = Clamp01(angle / forwardVelocity);
            if (angle > 5 || (inputThrottle < 0.2f && angle > forwardVelocity)) {
                CarWheels.StartTrailingFront();
            } else {
                CarWheels.StopTrailingFront();
            }

            // Smoke length is DriftingPercentage, or 1.1 when spinning in place, halved between 10
            // and 20 km/h; below 10 km/h the smoke stops.
            if (DriftingPercentage > 0.1f || deadZone) {
                var smokeLen = deadZone ? 1.1f : DriftingPercentage;
                if (SpeedKMH < 10) {
                    smokeLen *= 0.25f;
                } else if (SpeedKMH < 20) {
                    smokeLen *= 0.5f;
                }
                if (SpeedKMH < 10) {
                    CarWheels.StopDriftSmoke();
                } else {
                    CarWheels.StartDriftSmoke(smokeLen);
                }
            } else {
                CarWheels.StopDriftSmoke();
            }
        }

        /// <summary>
        /// Both projections read the Velocity field, so it must hold the current rigidbody velocity
        /// first.
        /// </summary>
        private Vector2 ForwardVelocity(Vector2 transformUp) => transformUp * Dot(Velocity, transformUp);
        private Vector2 RightVelocity(Vector2 transformRight) => transformRight * Dot(Velocity, transformRight);

        /// <summary>
        /// Grip limit is the CarSO sticky velocity times terrain grip; AI adds skill times 0.5, or
        /// 5 times skill while catching up unseen behind the player.
        /// </summary>
        private float MaxStickyVelocity(float speed, float terSlip) {
            if (isAi) {
                var skill = Intelligence.Skill;
                if (isAutoCatchup && isBehindPlayer && !CarGraphics.IsRendered) {
                    // cant see ai anymore on camera, give more grip
                    return (CarSO.MaxStickyVelocityTuned * terSlip) + 5f * skill;
                } else {
                    return (CarSO.MaxStickyVelocityTuned * terSlip) + skill * 0.5f;
                }
            } else {
                return (CarSO.MaxStickyVelocityTuned * terSlip);
            }
        }

        /// <summary>
        /// Chooses drift and returns the factor FixedUpdate applies to lateral velocity. Demand is
        /// 80% of lateral speed, scaled from 75% to 100% by throttle, and a drift starts when it
        /// passes the grip limit or slip is forced.
        /// </summary>
        private float HandleRearSlip(bool forceSlip, Vector2 rightVelocity, float dt) {
            if (CarInput.GetHandbrake()) {
                // force slip
                forceSlip = true;
            }

            var terSlip = 1f - CarWheels.TerrainSlippyness;
            var driftAmount = rightVelocity.magnitude * 0.8f;

            // cappers in low speed -- gotta get speed back up first before drift factor kick in
            if (driftAmount < 1f + (CarSO.Tuning.Grip * 0.33f)) {
                if (CarWheels.CurrentSurface.surfaceType == TrackData.Surface.Tarmac) {
                    driftAmount = 0;
                } else {
                    driftAmount *= 0.5f;
                }
            }

            var mt = MaxStickyVelocity(SpeedKMH, terSlip); // max tire grip
            var mc = Lerp(driftAmount * 0.75f, driftAmount, inputAcceleration); // curr drifting

            // calc remaining and predicted remaining
            remainingGrip = mt - mc;
            // Extrapolates the grip change: with dt 0.02 and a drop of 0.5 since the last step,
            // the prediction is 2.5 lower.
            predictedRemainingGrip = remainingGrip + (remainingGrip - lastRemainingGrip) * 0.1f / dt;
            lastRemainingGrip = remainingGrip;

            if (forceSlip || (mc > mt)) {
                if (!IsDrifting) {
                    if (VelocityMagnitude > 0.001f) {
                        CarSounds.StartDrift(CarWheels.CurrentSurface.SurfaceType);
                        IsDrifting = true;
                        CarWheels.StartTrailingRear();
                    }
                }
                // Throttle maps to -1..1 and 0.5 gives no push; the force acts along the lateral
                // velocity at the traction point, scaled by DriftInertia, mass and RPM percent,
                // with direction set by the throttle.
                var directionSign = (2f * (inputAcceleration - 0.5f));
                if (!IsGhost) {
                    if (Abs(directionSign) > 0.001f) {
                        var torqueToApply = rightVelocity * DriftInertia * CarSO.MassKGTuned * CurrentRPMPercent * directionSign;
                        carRB.AddForceAtPosition(torqueToApply, CarWheels.TractionPoint);
                    }
                }

                return CarSO.DriftFactorSlippy;
            }

            if (IsDrifting) {
                IsDrifting = false;
                CarWheels.StopTrailingRear();
                CarSounds.StopDrift();
            }
            return CarSO.DriftFactorStickyTuned;
        }

        private void LockControls() {
            ControlsLocked = true;
        }

        private void UnlockControls() {
            ControlsLocked = false;
        }

        private void OnDrawGizmosSelected() {
            if (CarSO != null) {
                Gizmos.color = Color.blue;
                Gizmos.DrawCube(transform.position + transform.up * CarSO.CenterOfMass.y, Vector3.one * 0.1f);
            }
        }

        /// <summary>
        /// These subscriptions are paired with the unsubscriptions in OnDisable.
        /// </summary>
        private void OnEnable() {
            Msg.Subscribe("msg.on_lock_controls", LockControls);
            Msg.Subscribe("msg.on_unlock_controls", UnlockControls);
            Msg.Subscribe<GameObject, int>("msg.on_car_speed_boost", OnSpeedBoost);
        }

        /// <summary>
        /// Disabling stops coroutines, reports the player's driven kilometres and marks the nitro
        /// tutorial seen after more than 5 s of total boost.
        /// </summary>
        private void OnDisable() {
            CancelInvoke();
            StopAllCoroutines();
            Msg.Unsubscribe("msg.on_lock_controls", LockControls);
            Msg.Unsubscribe("msg.on_unlock_controls", UnlockControls);
            Msg.Unsubscribe<GameObject, int>("msg.on_car_speed_boost", OnSpeedBoost);

            if (Car.IsPlayer) {
                SteamStats.IncrementFloat("STAT_KM_DRIVEN", metersDriven * 0.001f);
            }
            metersDriven = 0;
            metersDrivenIsCounting = false;
            if (nitroUseTime > 5f) {
                if (!isAi) {
                    if (!Progression.IsTutorialSeen(TutorialItemId.NITRO)) {
                        Progression.MarkTutorialAsSeen(TutorialItemId.NITRO);
                    }
                }
            }
        }

        private float engineBoost = 1f;
        /// <summary>
        /// Reused overlap buffer for CheckIfFinishWasCrossedWithColliderDisabled.
        /// </summary>
        [SerializeField] private Collider[] midAirColliderHitResults = new Collider[4];
        /// <summary>
        /// Default curve maps speed over 10 from 0 to 30 onto a brake factor from 1 down to 0.2.
        /// </summary>
        public AnimationCurve BrakeSpeedCurve = AnimationCurve.EaseInOut(0f, 1f, 30f, 0.2f);

        internal bool IsGhost;

        /// <summary>
        /// Player distance above which AI slowdown starts, and the negative distance past which
        /// catch-up applies; campaign AI rerolls both in Load.
        /// </summary>
        private int aheadDistance = 15;
        private int behindDistance = -15;
        private bool isBehindPlayer;
        private bool renderedOrOnTrack;
        private float DecelerateSpeed = 2f;
        public float BrakeSpeed = 1.0f;
        public float DeBrakeSpeed = 3.0f;
        /// <summary>
        /// Campaign AI reroll this in Load against difficulty.
        /// </summary>
        private bool isAutoCatchup = true;

        private bool nitroTutorialShown;
        private float inputAcceleration;
        private float inputBrake;
        private float rawInputBrake;
        private float inputSteer;
        private bool inputHandbrake;
        private bool nitroWanted;
        private float debugRelTorque;
        private bool isInAir;
    }
}
