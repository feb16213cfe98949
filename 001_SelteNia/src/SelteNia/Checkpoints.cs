using System.Collections;
using UnityEngine;

namespace SelteNia
{
    /// <summary>
    /// It's a component that manages passing through checkpoints for each car. It keeps track of what
    /// lap player is currently, tracks when car was off track, manages nitro refresh rate etc.
    /// </summary>
    public class Checkpoints : MonoBehaviour, System.IComparable<Checkpoints>
    {
        /// <summary>
        /// Minimum time in seconds between manual car resets, also the countdown shown before a forced reset.
        /// </summary>
        private const float CarResetTimeout = 5.0f;

        private float lastCarResetTime;
        private float cheatResetCountdown;

        /// <summary>
        /// Current lap number this car is mid during the race. It's zero) before race starts and N+1) after last lap.
        /// Available outside of the component to track who's winning and what position player went.
        /// </summary>
        public int CurrentLap;

        /// <summary>
        /// Did car reach the end point?
        /// </summary>
        public bool IsFinished;

        private bool isPathPresent;

        /// <summary>
        /// Number of times player cut corners in this lap
        /// </summary>
        public int NumCutCorners;

        /// <summary>
        /// Current percentage of the track that this car made during current lap.
        /// </summary>
        public float DistanceCovered;

        /// <summary>
        /// Bounds of the battle area
        /// </summary>
        private Bounds bounds;

        private int trackLengthMeters;

        private Vector2 lastOffTrackPosition;
        private float distanceOffTrack;

        public float TotalPenalty;
        private float timeToDistanceOffTrack;

        private CarPhysics CarPhysics;
        private CarWheels CarWheels;
        private CarHealth CarHealth;
        public CarGhostRecorder Ghost;
        public Car Car;

        public float NitroRefreshRate = 0.01f;
        public int CurrentPosition = -1;
        public bool IsOnTrack = true;
        public float currentLapTime;
        public float TotalRaceTime;
        public bool ReachedMiddle;
        private float finishedAtTimestamp = -1;
        private int lastCheckpoint = -1;
        /// <summary>
        /// Track difficulty, from 0 = easy to 1 = hard
        /// </summary>
        private float difficulty = 0.5f;

        private int numCheckpoints => TrackCheckpoint.Count;

        private int lastResetTo = -1;
        private CurvePath path;
        public float simulatedExtraRaceTime = 0.0f;

        /// <summary>
        /// Updates lap timers, distance driven off track and nitro refill while the car is racing.
        /// </summary>
        private void FixedUpdate()
        {
            if (Car.IsPsycho)
            {
                return;
            }

            float dt = Time.fixedDeltaTime;
            if (this.isPathPresent && this.CurrentLap > 0 && !this.IsFinished && !this.CarPhysics.ControlsLocked)
            {
                // Car is racing
                if (this.Ghost != null && !this.Ghost.IsRecording)
                {
                    this.Ghost.StartRecording();
                }

                this.currentLapTime += dt;
                this.TotalRaceTime += dt;

                if (!this.IsOnTrack)
                {
                    // Off-track distance is sampled every 0.5s as a straight line between samples.
                    // Curves within an interval count as their chord.
                    var to = 0.5f;
                    if (this.timeToDistanceOffTrack > 0)
                    {
                        this.timeToDistanceOffTrack -= dt;
                    }
                    else
                    {
                        this.distanceOffTrack += Vector2.Distance(this.lastOffTrackPosition, Car.CarPhysics.Position);
                        this.timeToDistanceOffTrack = to;
                        this.lastOffTrackPosition = Car.CarPhysics.Position;
                    }
                }

                if (this.CarHealth.Health > 1f)
                {
                    var difficultyNitroBonus = Mathf.Lerp(3f, 0f, this.difficulty);

                    // Nitro refills faster for cars further back, with position capped at 15, and
                    // on easier difficulty, which adds up to 3. CurrentPosition starts at -1, so a
                    // car with no position set yet has a lower factor.
                    var refreshFactor = Mathf.Min(this.CurrentPosition, 15) + difficultyNitroBonus;
                    this.CarPhysics.AddNitro(refreshFactor * dt * this.NitroRefreshRate);

                    // The cheat countdown only runs while the car has more than 1 health and is
                    // racing.
                    this.HandleCheatCountdown(dt);
                }
            }
        }

        private void HandleCheatCountdown(float dt)
        {
            if (this.cheatResetCountdown > 0)
            {
                this.cheatResetCountdown -= dt;

                if (this.cheatResetCountdown <= 0)
                {
                    this.StartCoroutine(this.ResetCar());
                }
                else if (this.cheatResetCountdown < CarResetTimeout && !this.IsFinished)
                {
                    Msg.Trigger("msg.on_car_red_message", this.Car.gameObject, "GET BACK ON TRACK!", $"RESET IN {this.cheatResetCountdown:0.00}s");
                }
            }
        }

        private void Awake()
        {
            this.CarHealth = this.GetComponent<CarHealth>();
            this.CarPhysics = this.GetComponentInChildren<CarPhysics>();
            this.CarWheels = this.GetComponentInChildren<CarWheels>();
            this.Car = this.GetComponentInParent<Car>();
        }

        private void Start()
        {
            var trackCreator = FindObjectOfType<PathCreator>();
            if (trackCreator != null)
            {
                this.path = trackCreator.path;
                this.trackLengthMeters = this.path.LengthMeters;
                // On a closed track, time attack starts at lap 0, with no timing or nitro, and
                // ReachedMiddle is preset so that the first finish crossing starts lap 1.
                if (RaceMode.IsTimeAttack && path.IsClosed)
                {
                    this.CurrentLap = 0;
                    this.ReachedMiddle = true;
                }
                else
                {
                    this.CurrentLap = 1;
                }
                this.isPathPresent = true;
            }
            else
            {
                this.isPathPresent = false;
            }
            if (Campaign.Current != null)
            {
                this.difficulty = Campaign.Current.Difficulty;
            }
            else
            {
                this.difficulty = ConfigurationState.Difficulty;
            }
        }

        private void ProcessFinishCrossed()
        {
            if (Car.IsPsycho)
            {
                return;
            }
            if (this.CurrentLap > 0)
            {
                // A lap is rejected when the track is more than 10% longer than the car could
                // cover at its tuned top speed in the lap time. In that case ReachedMiddle is
                // cleared, so the car must pass the middle again.
                float maxPossibleDistance = (this.Car.CarSO.MaxSpeedMPSTuned * this.currentLapTime);
                if (this.trackLengthMeters > maxPossibleDistance * 1.1f)
                {
                    if (!GameRuntime.GetBool(Const.DEBUG_SKIP_CHEAT_CHECK))
                    {
                        Debug.LogErrorFormat("Car got to finish too fast. Track len meters: {0}m, Car could cover: {1}. Racer: {2}",
                            this.trackLengthMeters, maxPossibleDistance, this.Car.Racer?.Name);
                    }
                    if (Car.IsPlayer)
                    {
                        Msg.Trigger("msg.on_car_red_message", this.gameObject, "LAP WILL NOT COUNT", "Cheating detected");
                    }
                    this.ReachedMiddle = false;
                    return;
                }
            }

            if (GameRuntime.GetBool(Const.DEBUG_OUTPUT_GHOST_TIME))
            {
                Msg.Trigger("msg.on_ed_track_lap_time", this.currentLapTime);
            }

            int maxLap = Mathf.Max(1, GameRuntime.GetInt(Const.DEBUG_MAX_LAP));

            this.Car.Driftometer?.FinishCrossed();

            // Reset did-reach-middle flag to start counting again
            this.ReachedMiddle = false;

            // An open track finishes on its first crossing once racing. A closed track finishes
            // when the next lap would go past maxLap, which is at least 1.
            if ((!path.IsClosed && this.CurrentLap > 0) || this.CurrentLap + 1 > maxLap)
            {
                this.IsFinished = true;
                this.finishedAtTimestamp = Time.realtimeSinceStartup;
                this.Car.RaceEnded = true;
                this.Car.CarPhysics.ControlsLocked = true;

                Msg.Trigger("msg.on_car_finished", this.gameObject);

                if (this.Ghost != null)
                {
                    this.Ghost.EndRecording();
                }
            }
            else
            {
                if (this.Ghost != null)
                {
                    this.Ghost.NewLap();
                }

                this.CurrentLap++;
                if (this.CurrentLap == maxLap && maxLap > 1 && this.Car.IsPlayer)
                {
                    Msg.Trigger("msg.on_hud_message", this.gameObject, "FINAL LAP!");
                }

                this.currentLapTime = 0;

                if (RaceMode.IsTimeAttack)
                {
                    this.CarWheels.ResetOffTrackCounters();
                }
            }

            // On open tracks, progress is set to the last checkpoint so race order and resets use
            // the end point.
            if (path.IsClosed == false)
            {
                this.lastCheckpoint = this.numCheckpoints - 1;
            }
        }

        private void OnFinishCrossed(GameObject go)
        {
            if (Car.IsPsycho)
            {
                return;
            }
            // This event is only processed for cars who are connected directly to the component which detected the crossing
            if (go != this.gameObject || ConfigurationState.FreeDrive)
            {
                return;
            }

            // Do not allow for skipping the middle checkpoint
            // Also do not count lap unless time passed is at least 16% of lap time
            // since math is not exactly precise, and some cars teleport sometimes to the end checkpoint and this
            // thus triggers finish line check as well.
            if (this.CurrentLap > 0)
            {
                if (this.ReachedMiddle == false)
                {
                    return;
                }

                int totalCheckPoints = TrackCheckpoint.Count;
                // 16% ensures it can't be lower than 4 (approx) seconds if someone would ever make a really short track
                // User can still cheat by going in semi-circles repeatedly but not cheat.
                if (this.currentLapTime < totalCheckPoints / 6f)
                {
                    return;
                }
            }



            this.ProcessFinishCrossed();
        }

        /// <summary>
        /// Track left the track, which means we start tracking how far the player has actually went.
        /// We are using this distance in addition to more "naive" checkpoint-based calculation.
        /// </summary>
        /// <param name="go"></param>
        private void OnLeftTrack(GameObject go)
        {
            if (go == this.gameObject)
            {
                this.IsOnTrack = false;
                this.distanceOffTrack = 0f;
                this.lastOffTrackPosition = Car.CarPhysics.Position;
                this.timeToDistanceOffTrack = 0.5f;
            }
        }

        private void OnEnteredTrack(GameObject go)
        {
            if (go == this.gameObject)
            {
                this.IsOnTrack = true;
            }
        }

        private void ProcessCheckpointChange(int currentPoint)
        {
            if (Car.IsPsycho)
            {
                return;
            }
            // A jump back to an earlier checkpoint, other than 0, after reaching the middle is
            // treated as crossing the finish. This only happens if the lap timer is 0 or past 0.3s
            // per checkpoint; otherwise the lap is refused.
            if (currentPoint > 0 && currentPoint < this.lastCheckpoint && this.ReachedMiddle)
            {
                if (this.currentLapTime == 0 ||
                    this.currentLapTime > TrackCheckpoint.Count * 0.3f)
                {
                    Msg.Trigger("msg.on_cross_finish", this.gameObject);
                }
                else
                {
                    Msg.Trigger("msg.on_hud_message", this.gameObject, "Lap did not count");
                }
            }
        }

        /// <summary>
        /// Takes note of checkpoint change, detects if player cheats by going through checkpoints in wrong order.
        /// Flags player per lap for such cheat detections.
        /// </summary>
        /// <param name="currentPoint"></param>
        /// <returns>
        /// True means "cheating detected", which should cause car to get back onto track to avoid playing cheating to play fast
        /// </returns>
        public bool PenalizeCheat(int currentPoint)
        {
            if (this.Car.IsAI || Car.IsPsycho)
            {
                return false;
            }

            // On the first checkpoint seen, this point becomes the reference, so the
            // forward-by-one check below does not match; the next checks still apply.
            if (lastCheckpoint == -1)
            {
                this.lastCheckpoint = currentPoint;
            }

            int totalCheckPoints = TrackCheckpoint.Count;

            // Going back is never allowed
            if ((currentPoint == this.lastCheckpoint - 1) && totalCheckPoints > 2)
            {
                Msg.Trigger("msg.on_hud_message", this.gameObject, "Wrong way!");
                return false;
            }

            // Going forward by one is default and is not allowed to penalize at all
            if (currentPoint == ((this.lastCheckpoint + 1) % totalCheckPoints))
            {
                return false;
            }

            // Going from last to first is always OK since this is finish line
            if (currentPoint == 0 && this.lastCheckpoint == totalCheckPoints - 1)
            {
                return false;
            }

            if (MenuDemoLogic.IsRunning || DemoLogic.IsRunning ||
                GameRuntime.GetBool(Const.DEBUG_DISABLE_CHEAT_DETECTION))
            {
                if (currentPoint > 0 && currentPoint < this.lastCheckpoint && this.ReachedMiddle)
                {
                    Msg.Trigger("msg.on_cross_finish", this.gameObject);
                }

                return false;
            }

            var directDistanceBetweenPoints = TrackCheckpoint.DistanceBetweenDirect(this.lastCheckpoint, currentPoint);
            // Distance driven off track is used as a lower bound on the direct distance, so a long
            // detour off the track is not mistaken for a shortcut.
            directDistanceBetweenPoints = Mathf.Max(directDistanceBetweenPoints, this.distanceOffTrack);

            var distanceOnTrackBetweenPoints = TrackCheckpoint.DistanceBetweenOnTrack(this.lastCheckpoint, currentPoint);

            // We only cut corners if the distance in between checkpoints around the corner
            // are at least 25 which is roughly one corner.
            // Also distance must be more than N% (300m) to cover around but less than 170m through corner
            float distanceMultiplier = 0.7f;
            int minDistance = 25;
            float minCutoff = 30f;

            if (RaceMode.IsTimeAttack)
            {
                minDistance = 15;
                distanceMultiplier = 0.85f;
                minCutoff = 20f;
            }

            var percent = this.CarWheels.PercentOffTrack;
            // Time off track is mapped so that 0 to 15% becomes 0 to 1. At 15% or more, the
            // multiplier, minDistance and minCutoff all rise by 25%, which makes the check more
            // lenient.
            var offTrackPercentage = Mathf.InverseLerp(0, 0.15f, percent);

            distanceMultiplier = Mathf.Lerp(distanceMultiplier, distanceMultiplier * 1.25f, offTrackPercentage);
            minDistance = Mathf.RoundToInt(Mathf.Lerp(minDistance, minDistance * 1.25f, offTrackPercentage));
            minCutoff = Mathf.RoundToInt(Mathf.Lerp(minCutoff, minCutoff * 1.25f, offTrackPercentage));

            // A cut counts only when the on-track distance is longer than minDistance and the
            // direct distance is below multiplier times the on-track distance. For example, with
            // 100m on track and multiplier 0.7, anything under 70m direct counts. It returns true,
            // which starts the forced reset, only when the shortcut saves more than minCutoff.
            if ((distanceOnTrackBetweenPoints > minDistance) &&
                (directDistanceBetweenPoints < distanceOnTrackBetweenPoints * distanceMultiplier))
            {
                bool isDirectDistanceBigEnough = distanceOnTrackBetweenPoints - directDistanceBetweenPoints > minCutoff;

                if (this.Car.IsPlayer)
                {
                    this.NumCutCorners++;

                    if (!Progression.IsTutorialSeen(TutorialItemId.CORNER_CUTTING))
                    {
                        this.StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CORNER_CUTTING, 1, true));
                    }

                    if (!isDirectDistanceBigEnough)
                    {
                        // Do not reset player if seriously behind
                        if (percent < 0.15f)
                        {
                            if (!RaceMode.IsTimeAttack && this.Car.Position < GameRuntime.GetInt(Const.DEBUG_PLAYER_DEMO_MODE_THRESHOLD) * 0.5f)
                            {
                                Debug.LogWarning("Forgiving the penalty to {0} because player is not doing too well");
                            }
                            else
                            {
                                // The penalty lasts at least 2s and grows with how much shorter
                                // the cut was. For example, 100m on track against 40m direct gives
                                // 6.25s, which becomes 3.125s outside time attack.
                                var penaltyDuration = Mathf.Max(2, distanceOnTrackBetweenPoints / directDistanceBetweenPoints * 2.5f);
                                if (!RaceMode.IsTimeAttack)
                                {
                                    penaltyDuration *= 0.5f;
                                }

                                this.CarPhysics.SetPenaltyDuration(penaltyDuration);
                            }
                        }
                        else
                        {
                            Debug.LogWarningFormat("Forgiving the penalty to {0} because of {1:0}% of time spent off track", this.name, percent * 100);
                        }
                    }
                }

                return isDirectDistanceBigEnough;
            }
            else
            {
                this.ProcessCheckpointChange(currentPoint);
            }

            return false;
        }

        public void ForceResetCar()
        {
            this.StartCoroutine(this.ResetCar());
        }

        private IEnumerator ResetCar()
        {
            if (DemoLogic.IsRunning ||
                this.Car.CarHealth.Health <= 0.01f)
            {
                yield break;
            }

            var isCarBattle = RaceMode.IsBattle;

            this.IsOnTrack = true;

            if (!isCarBattle)
            {
                if (this.lastCheckpoint < 0)
                {
                    this.lastCheckpoint = 0;
                }

                // Check previous position from where we reset a car. If we reset car to the same point few times in a row
                // it probably means that car is confused at some spot and gets stuck, so move it forward by one point at each occasion
                if (this.lastResetTo == this.lastCheckpoint && this.Car.IsAI)
                {
                    if (this.lastCheckpoint < TrackCheckpoint.Points.Length - 1)
                    {
                        this.lastCheckpoint++;
                        Debug.LogWarningFormat(this.gameObject, "Car {1} got stuck twice in same spot, moving it forward to {0}", lastCheckpoint, name);
                    }
                    else if (this.lastCheckpoint > 0)
                    {
                        this.lastCheckpoint--;
                        Debug.LogWarningFormat(this.gameObject, "Car {1} got stuck twice in same spot, moving it back to {0}", lastCheckpoint, name);
                    }
                }

                this.lastResetTo = this.lastCheckpoint;
            }

            this.CarWheels.KillAllTrails();

            // Stop car until next frame to allow it's placement in code first
            this.CarPhysics.ResetInertia();

            // Wait one frame after clearing inertia so the car is stopped before MoveTo places it.
            // Trails are cleared again after the wait for any that were drawn during that frame.
            yield return null;

            this.CarWheels.KillAllTrails();

            this.CarPhysics.EnableCarGhostMode();
            if (isCarBattle)
            {
                var b = this.bounds;
                var center = b.center;
                // In battle mode, a car outside the wall distance moves 2 to 5 units toward the
                // arena centre. Otherwise it is moved 5 units in a random direction.
                if (Vectors.QuickSqrMagnitude(this.transform.position, center) > BattleAreaWall.SqrDistance)
                {
                    this.Car.MoveTo(Vector2.MoveTowards(this.transform.position, center, UnityEngine.Random.Range(2f, 5f)));
                }
                else
                {
                    this.Car.MoveTo(this.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle.normalized * 5);
                }

                yield break;
            }

            // Points is indexed before the -1 check below, so lastCheckpoint must already be at
            // least 0 here; for non-battle resets the block above clamps it.
            var cp = TrackCheckpoint.Points[this.lastCheckpoint];

            if (this.lastCheckpoint == -1 && this.Car.IsAI)
            {
                this.lastCheckpoint = 0;
            }

            // The modulo uses numCheckpoints, so resetting at the last point faces toward point 0.
            // The facing angle comes from Atan2(x, y),
            // so 0 degrees points along +Y and rotation is about Vector3.back.
            var nextCp = (Vector2)(TrackCheckpoint.Points[(this.lastCheckpoint + 1) % numCheckpoints].transform.position - cp.transform.position);

            var cpAngle = Mathf.Atan2(nextCp.x, nextCp.y) * Mathf.Rad2Deg;
            this.Car.MoveTo(cp.transform.position, Quaternion.AngleAxis(cpAngle, Vector3.back));

            this.Car.CarIntelligence?.SetClosestSteeringTarget();
        }

        /// <summary>
        /// Respond to message asking to reset car position
        /// </summary>
        /// <param name="carGO"></param>
        private void OnResetCar(GameObject carGO)
        {
            // Resets are ignored while the game is paused or the car is airborne.
            if (Time.timeScale < 0.001f)
            {
                return;
            }

            if (this.CarPhysics.IsInAir)
            {
                return;
            }

            if (carGO == this.gameObject)
            {
                // If it's my car, reset car
                if (this.Car.IsPlayer == true)
                {
                    if (this.Car.CarWheels.IsOnTrack && !RaceMode.IsBattle)
                    {
                        Msg.Trigger("msg.on_hud_message", this.gameObject, "Cannot reset car, already on track!");
                        this.Car.CarWheels.ResetWheelTrackChecks();
                        MenuSounds.PlayUICancel();
                        return;
                    }

                    var t = Time.time;
                    // Players may reset only after CarResetTimeout seconds have passed since their
                    // last reset, and only when off track, except in battle mode. AI resets skip
                    // both checks.
                    if (t - this.lastCarResetTime < CarResetTimeout)
                    {
                        Msg.Trigger("msg.on_hud_message", this.gameObject, "You cannot reset your car that often!");
                        MenuSounds.PlayUICancel();
                        return;
                    }

                    this.lastCarResetTime = t;
                }
                this.StartCoroutine(this.ResetCar());
            }
        }

        /// <summary>
        /// Respond to cars moving in between checkpoints to keep track of lap and track places.
        /// </summary>
        /// <param name="pointNum"></param>
        public void OnEnterCheckpoint(int pointNum)
        {
            if (Car.IsPsycho)
            {
                return;
            }

            if (RaceMode.IsBattle || ConfigurationState.FreeDrive)
            {
                return;
            }

            if (this.PenalizeCheat(pointNum))
            {
                // A new cut does not restart a countdown that is already running. It starts at
                // timeout + 1 seconds, so the warning only shows once it falls below the timeout.
                if (this.cheatResetCountdown <= 0)
                {
                    this.cheatResetCountdown = CarResetTimeout + 1f;
                }
                return;
            }

            // A clean checkpoint cancels the pending forced reset.
            if (this.cheatResetCountdown > 0)
            {
                this.cheatResetCountdown = -1;
            }

            // lastCheckpoint and DistanceCovered are updated only when no cheat is detected, so
            // after a cut the car's progress stays at the last valid checkpoint.
            this.lastCheckpoint = pointNum;
            this.DistanceCovered = (float)(this.lastCheckpoint) / this.numCheckpoints;

            this.CheckIfReachedMiddle();
        }

        private void CheckIfReachedMiddle()
        {
            if (ReachedMiddle)
            {
                return;
            }

            var totalCheckpoints = TrackCheckpoint.Count;

            // The middle counts as reached anywhere strictly within count/4 + 1 of count/2. For
            // example, with 20 checkpoints, that means points 5 through 15.
            int threshold = totalCheckpoints / 4 + 1;
            int middle = totalCheckpoints / 2;

            if (this.lastCheckpoint > middle - threshold && this.lastCheckpoint < middle + threshold)
            {
                this.ReachedMiddle = true;
            }
        }

        private void OnEnable()
        {
            Msg.Subscribe("msg.on_reset_car", this.OnResetCar);
            Msg.Subscribe("msg.on_car_leave_track", this.OnLeftTrack);
            Msg.Subscribe("msg.on_car_enter_track", this.OnEnteredTrack);
            Msg.Subscribe("msg.on_cross_finish", this.OnFinishCrossed);
        }

        private void OnDisable()
        {
            // Stopping coroutines here also drops any ResetCar that is waiting for its next frame.
            CancelInvoke();
            StopAllCoroutines();
            Msg.Unsubscribe("msg.on_reset_car", this.OnResetCar);
            Msg.Unsubscribe("msg.on_car_leave_track", this.OnLeftTrack);
            Msg.Unsubscribe("msg.on_car_enter_track", this.OnEnteredTrack);
            Msg.Unsubscribe("msg.on_cross_finish", this.OnFinishCrossed);
        }

        public int CompareTo(Checkpoints other)
        {
            // Race order: any finished car ranks ahead of any unfinished one, finished cars rank
            // by earlier finish timestamp, then by higher lap, then by higher last checkpoint. Two
            // finished cars never compare equal, because the same timestamp returns 1.
            // finishedAtTimestamp stays -1 until the car finishes.
            if (this.finishedAtTimestamp > 0 && other.finishedAtTimestamp < 0)
            {
                return -1;
            }
            if (this.finishedAtTimestamp < 0 && other.finishedAtTimestamp > 0)
            {
                return 1;
            }
            if (this.finishedAtTimestamp > 0 && other.finishedAtTimestamp > 0)
            {
                return this.finishedAtTimestamp < other.finishedAtTimestamp ? -1 : 1;
            }
            if (this.CurrentLap > other.CurrentLap)
            {
                return -1;
            }
            if (this.CurrentLap < other.CurrentLap)
            {
                return 1;
            }
            if (this.lastCheckpoint > other.lastCheckpoint)
            {
                return -1;
            }
            if (this.lastCheckpoint < other.lastCheckpoint)
            {
                return 1;
            }
            return 0;
        }
    }
}
