/*
 * Coordinates a car's four CarWheel components: each physics step it decides whether the car
 * counts as on the track, steers the two front wheels and times how long the car stays off the
 * track. Load must run first, with Car already assigned, because it reads the car's player flag,
 * takes the track and ground surfaces from Track.Current, places the wheels from a CarSO and, at
 * lower detail settings, spawns dust and smoke particle systems under the rear wheels. FixedUpdate
 * feeds the off-track timer into the stuck-car tutorial and the time-attack auto reset, and sends
 * leave and enter messages when the track state changes. The surface-based properties switch
 * between track and ground data by IsOnTrack.
 */
using UnityEngine;
namespace SelteNia {

public class CarWheels : MonoBehaviour
{
    private readonly Collider[] overlappingColliders = new Collider[32];

    /// <summary>
    /// Seconds off track after which the reset tutorial may show and, in time attack, the car is
    /// reset; the countdown message appears from 3 seconds up to this value.
    /// </summary>
    private const float AutoResetTime = 5f;
    public CarWheel WheelFL;
    public CarWheel WheelFR;
    public CarWheel WheelRL;
    public CarWheel WheelRR;

    public ParticleSystem GrassDustPrefab;
    public ParticleSystem TireDustPrefab;
    public ParticleSystem TireSnowDustPrefab;
    public ParticleSystem TireDriftSmokePrefab;

    private int trackLayermask;
    internal CarSounds CarSounds;
    internal Car Car;

    /// <summary>
    /// True in battle mode, in the car editor, or when more than one wheel is on track colliders
    /// </summary>
    public bool IsOnTrack = true;
    public bool IsGroundTarmac;
    public bool IsTrackTarmac;

    public float WheelTurnMaxAngle = 22f;

    public float SteeringDirection;

    internal float TerrainPenalty;

    private bool isInCarEditor;
    private float timeOffTrack;
    private float totalTimeOffTrack;
    private float totalTime;
    private bool tutorialResetShown;

    /// <summary>
    /// Average of the two front wheels' ExtraSlipperyFactor; FullExtraSlip below averages all four
    /// wheels.
    /// </summary>
    public float FrontExtraSlip =>
        (WheelFL.ExtraSlipperyFactor + WheelFR.ExtraSlipperyFactor) * 0.5f;

    public float FullExtraSlip =>
        (WheelFL.ExtraSlipperyFactor + WheelFR.ExtraSlipperyFactor + WheelRR.ExtraSlipperyFactor + WheelRL.ExtraSlipperyFactor) * 0.25f;

    internal float TerrainSlippyness => CurrentSurface.Slippyness;

    /// <summary>
    /// One minus the current surface's penalty, so a penalty of 0.3 gives 0.7.
    /// </summary>
    internal float ForceFactor => 1 - CurrentSurface.Penalty;
    /// <summary>
    /// Share of accumulated time spent off track, returned only once at least 15 seconds have built
    /// up and 0 before that; 6 s off track out of 20 s gives 0.3.
    /// </summary>
    public float PercentOffTrack => totalTime >= 15 ? totalTimeOffTrack / totalTime : 0;

    private Vector3 TractionPointOffset;

    /// <summary>
    /// World-space midpoint of the two rear wheels, drawn as a gizmo when the object is selected.
    /// </summary>
    public Vector3 TractionPoint => (WheelRL.transform.position + WheelRR.transform.position) * 0.5f;

    /// <summary>
    /// Default surface
    /// </summary>
    internal DrivableSurface GroundSurface;
    internal DrivableSurface TrackSurface;

    public TrackData.Surface GroundSurfaceType;
    public TrackData.Surface TrackSurfaceType;

    /// <summary>
    /// Surface we are on, could be null
    /// </summary>
    internal DrivableSurface CurrentSurface => IsOnTrack ? TrackSurface : GroundSurface;

    private bool hasGroundSurface;

    internal bool IsSurfacesSet => hasGroundSurface;

    /// <summary>
    /// Caches both surfaces from Track.Current with their types and tarmac flags, which later gate
    /// drift smoke and particle creation; the wheels are told to set their surfaces only after
    /// these fields are filled.
    /// </summary>
    private void SetSurfaces()
    {
        TrackSurface = Track.Current.TrackSurface;
        TrackSurfaceType = TrackSurface.SurfaceType;
        IsTrackTarmac = TrackSurface.SurfaceType == TrackData.Surface.Tarmac;

        GroundSurface = Track.Current.GroundSurface;
        GroundSurfaceType = GroundSurface.SurfaceType;
        IsGroundTarmac = GroundSurface.SurfaceType == TrackData.Surface.Tarmac;

        WheelFR.SetSurfaces();
        WheelFL.SetSurfaces();
        WheelRR.SetSurfaces();
        WheelRL.SetSurfaces();
    }

    /// <summary>
    /// Average of the two front wheels' ForceFactor.
    /// </summary>
    internal float SteeringForceFactor => ((WheelFL.ForceFactor + WheelFR.ForceFactor) / 2);

    /// <summary>
    /// True when either rear wheel reports slipping.
    /// </summary>
    internal bool IsSlippery => WheelRR.IsSlippery || WheelRL.IsSlippery;

    internal void ResetWheelTrackChecks()
    {
        WheelFR.MarkFullyOffTrack();
        WheelFL.MarkFullyOffTrack();

        WheelRR.MarkFullyOffTrack();
        WheelRL.MarkFullyOffTrack();
    }

    /// <summary>
    /// Clears only the totals behind PercentOffTrack; timeOffTrack, which drives the tutorial and
    /// the reset, is left untouched.
    /// </summary>
    internal void ResetOffTrackCounters()
    {
        totalTimeOffTrack = 0;
        totalTime = 0;
    }

    /// <summary>
    /// Smoke runs only on tarmac: while on track the track's tarmac flag decides, while off track
    /// the ground's; on any other surface the rear wheels' smoke is stopped, so calling this every
    /// frame ends smoke when the car crosses onto a non-tarmac surface.
    /// </summary>
    internal void StartDriftSmoke(float percentage)
    {
        if ((IsGroundTarmac && !IsOnTrack) || (IsTrackTarmac && IsOnTrack))
        {
            WheelRR.StartDriftSmoke(percentage);
            WheelRL.StartDriftSmoke(percentage);
            return;
        }

        WheelRR.StopDriftSmoke();
        WheelRL.StopDriftSmoke();
    }

    internal void StopDriftSmoke()
    {
        WheelRR.StopDriftSmoke();
        WheelRL.StopDriftSmoke();
    }

    internal void StartTrailingFront()
    {
        WheelFL.StartTrailing();
        WheelFR.StartTrailing();
    }

    internal void StartTrailingRear()
    {
        WheelRL.StartTrailing();
        WheelRR.StartTrailing();
    }

    internal void StopTrailingFront()
    {
        WheelFL.StopTrailing();
        WheelFR.StopTrailing();
    }

    internal void StopTrailingRear()
    {
        WheelRL.StopTrailing();
        WheelRR.StopTrailing();
    }

    internal void KillAllTrails()
    {
        WheelFR.ForceKillTrail();
        WheelFL.ForceKillTrail();

        WheelRL.ForceKillTrail();
        WheelRR.ForceKillTrail();
    }

    /// <summary>
    /// Only deactivates the wheel GameObjects; they stay in the scene.
    /// </summary>
    public void DestroyWheels()
    {
        WheelFR.gameObject.SetActive(false);
        WheelFL.gameObject.SetActive(false);
        WheelRR.gameObject.SetActive(false);
        WheelRL.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the reset-car tutorial at most once per car, for a human player in a race who has been
    /// off track for at least AutoResetTime seconds, is below 20 km/h, has not finished and is not
    /// on the build-car screen.
    /// </summary>
    private void HandleCarStuckTutorial()
    {
        if (!RaceMode.IsRace)
        {
            return;
        }

        if (tutorialResetShown)
        {
            return;
        }

        if (timeOffTrack < AutoResetTime)
        {
            return;
        }

        if (Car.IsAI)
        {
            return;
        }

        if (Car.CarPhysics.SpeedKMH > 20)
        {
            return;
        }

        if (Car.Checkpoints.IsFinished)
        {
            return;
        }

        if (GameRuntime.GetBool(Const.STATE_BUILD_CAR_SCREEN_VISIBLE))
        {
            return;
        }

        // Set before the Progression check, so the gate closes for this car even when the tutorial
        // was already seen.
        tutorialResetShown = true;

        if (!Progression.IsTutorialSeen(TutorialItemId.RESET_CAR))
        {
            StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.RESET_CAR, 1, true));
        }
    }

    /// <summary>
    /// Time attack only, for a human car with its engine running: between 3 and 5 seconds off track
    /// it shows a countdown, e.g. at 3.8 s "RESET IN 1.20s"; beyond 5 seconds it resets the car
    /// through its checkpoints.
    /// </summary>
    private void HandleCarAutoReset()
    {
        if (!RaceMode.IsTimeAttack)
        {
            return;
        }

        if (Car.IsAI)
        {
            return;
        }

        if (!Car.IsEngineRunning)
        {
            return;
        }

        if (Car.Checkpoints.IsFinished)
        {
            return;
        }

        if (GameRuntime.GetBool(Const.STATE_BUILD_CAR_SCREEN_VISIBLE))
        {
            return;
        }

        if (timeOffTrack > 3 && timeOffTrack <= AutoResetTime)
        {
            Msg.Trigger("msg.on_car_red_message", Car.gameObject,
                "GET BACK ON TRACK!", $"RESET IN {AutoResetTime - timeOffTrack:0.00}s");
        }

        if (timeOffTrack > AutoResetTime)
        {
            Msg.Trigger("msg.on_car_red_message", Car.gameObject, "OFF-ROAD PENALTY", $"Car Reset");
            Car.Checkpoints.ForceResetCar();
        }

        // Reached on every step that passes the gates above, so once this check runs the reset
        // tutorial is recorded as seen.
        Progression.MarkTutorialAsSeen(TutorialItemId.RESET_CAR);
    }

    /// <summary>
    /// The first calls only latch hasGroundSurface, and nothing else runs until GroundSurface is
    /// set; later steps are also skipped while the car is uninitialised or destroyed.
    /// </summary>
    private void FixedUpdate()
    {
        if (!hasGroundSurface)
        {
            hasGroundSurface = GroundSurface != null;
            return;
        }

        if (!Car.Initialized || Car.IsDestroyed)
        {
            return;
        }

        if (Car.CarPhysics.IsInAir)
        {
            KillAllTrails();
        }

        // The steering direction is negated and scaled: a direction of 0.5 with the 22-degree
        // maximum gives -11 degrees about local Z. NaN angles and unchanged angles skip the
        // rotation write.
        float steerAngle = WheelTurnMaxAngle * -SteeringDirection;

        if (!float.IsNaN(steerAngle) && steerAngle != lastSteerDir)
        {
            lastSteerDir = steerAngle;
            Quaternion rot = Quaternion.Euler(0, 0, steerAngle);
            WheelFR.transform.localRotation = WheelFL.transform.localRotation = rot;
        }

        float dt = Time.fixedDeltaTime;

        totalTime += dt;

        // Off-track time builds up from the previous step's IsOnTrack, before this step's wheel
        // count; in battle mode it never builds up.
        if (!isBattle && !IsOnTrack)
        {
            timeOffTrack += dt;
            totalTimeOffTrack += dt;

            HandleCarStuckTutorial();
            HandleCarAutoReset();
        }

        int trackWheelsCounter = 0;

        if (WheelFL.IsOnTrack)
        {
            trackWheelsCounter++;
        }

        if (WheelFR.IsOnTrack)
        {
            trackWheelsCounter++;
        }

        if (WheelRL.IsOnTrack)
        {
            trackWheelsCounter++;
        }

        if (WheelRR.IsOnTrack)
        {
            trackWheelsCounter++;
        }

        // The car needs at least two wheels on track colliders to count as on track; battle mode
        // and the car editor force it on.
        bool isOnTrack = isBattle || isInCarEditor || trackWheelsCounter > 1;

        // On each change the drift sound is reset to the surface being entered and a message is
        // sent; entering the track also zeroes the stuck timer.
        if (IsOnTrack && !isOnTrack)
        {
            CarSounds.ResetDriftSound(GroundSurface.SurfaceType);
            Msg.Trigger("msg.on_car_leave_track", Car.gameObject);
        }
        else if (!IsOnTrack && isOnTrack)
        {
            timeOffTrack = 0;
            CarSounds.ResetDriftSound(TrackSurface.SurfaceType);
            Msg.Trigger("msg.on_car_enter_track", Car.gameObject);
        }

        IsOnTrack = isOnTrack;

        // Player vibration while off track scales with speed: a SpeedKMHTenth of 500 adds 5.
        if (!isOnTrack && isPlayer)
        {
            input.AddVibration(Car.CarPhysics.SpeedKMHTenth * 0.01f);
        }
    }

    /// <summary>
    /// Puts the wheels at the CarSO local positions and keeps the rear-axle midpoint in local
    /// space.
    /// </summary>
    public void SetOffsets(CarSO so)
    {
        WheelFR.transform.localPosition = so.WheelFR;
        WheelFL.transform.localPosition = so.WheelFL;
        WheelRR.transform.localPosition = so.WheelRR;
        WheelRL.transform.localPosition = so.WheelRL;

        TractionPointOffset = (so.WheelRL + so.WheelRR) / 2;
    }

    /// <summary>
    /// Runs only when a play-mode message carrying true arrives, through the subscription held
    /// while this component is enabled.
    /// </summary>
    private void Initialize()
    {
        WheelFR.Initialize();
        WheelFL.Initialize();

        WheelRR.Initialize();
        WheelRL.Initialize();
    }

    internal void ResetTrails()
    {
        WheelFL.ResetTrail();
        WheelFR.ResetTrail();

        WheelRL.ResetTrail();
        WheelRR.ResetTrail();
    }

    /// <summary>
    /// Car must be assigned before this runs, since Car.IsPlayer is read here; for non-player cars
    /// tutorialResetShown is set so the tutorial never shows for them.
    /// </summary>
    internal void Load(CarSO so)
    {
        trackLayermask = GameResources.Instance.TrackCollidersLayerMask;

        if (!Car.IsPlayer)
        {
            tutorialResetShown = true;
        }

        isPlayer = Car.IsPlayer;

        SetSurfaces();
        SetOffsets(so);

        input = GetComponentInParent<CarInput>();

        // Counts as the car editor when the build-car screen is visible outside play mode;
        // FixedUpdate then forces IsOnTrack.
        isInCarEditor = GameRuntime.GetBool(Const.STATE_BUILD_CAR_SCREEN_VISIBLE) && !GameRuntime.GetBool(Const.STATE_IN_PLAY_MODE);
        // Particle systems are created only when the detail factor is below 200 and the
        // smoke-effects setting equals 1; otherwise the wheels' particle fields are left as they
        // are.
        if (GameRuntime.GetInt(Const.STATE_DETAIL_FACTOR) < 200)
        {
            if (ConfigurationState.ShowCarSmokeEffects == 1)
            {
                WheelRL.TireDust = Instantiate(TireDustPrefab, Vector3.zero, Quaternion.identity, WheelRL.transform);
                WheelRR.TireDust = Instantiate(TireDustPrefab, Vector3.zero, Quaternion.identity, WheelRR.transform);

                // GetComponentsInChildren includes the root first, so index 1 is the first
                // particle system below the instantiated dust; the prefab needs at least one child
                // system or this throws IndexOutOfRangeException.
                WheelRL.TireDustPebbles = WheelRL.TireDust.GetComponentsInChildren<ParticleSystem>()[1];
                WheelRR.TireDustPebbles = WheelRR.TireDust.GetComponentsInChildren<ParticleSystem>()[1];

                WheelRL.TireSnowDust = Instantiate(TireSnowDustPrefab, Vector3.zero, Quaternion.identity, WheelRL.transform);
                WheelRR.TireSnowDust = Instantiate(TireSnowDustPrefab, Vector3.zero, Quaternion.identity, WheelRR.transform);

                WheelRL.GrassDust = Instantiate(GrassDustPrefab, Vector3.zero, Quaternion.identity, WheelRL.transform);
                WheelRR.GrassDust = Instantiate(GrassDustPrefab, Vector3.zero, Quaternion.identity, WheelRR.transform);

                WheelRR.TireDust.transform.localPosition = Vector3.zero;
                WheelRL.TireDust.transform.localPosition = Vector3.zero;

                WheelRR.TireDust.transform.localRotation = Quaternion.identity;
                WheelRL.TireDust.transform.localRotation = Quaternion.identity;

                WheelRR.TireSnowDust.transform.localPosition = Vector3.zero;
                WheelRL.TireSnowDust.transform.localPosition = Vector3.zero;

                WheelRR.GrassDust.transform.localPosition = Vector3.zero;
                WheelRL.GrassDust.transform.localPosition = Vector3.zero;

                // Grass dust is turned 90 degrees about X relative to its wheel.
                WheelRR.GrassDust.transform.localRotation = Quaternion.Euler(90, 0, 0);
                WheelRL.GrassDust.transform.localRotation = Quaternion.Euler(90, 0, 0);
            }

            // Drift smoke is spawned only when either surface is tarmac, the same condition
            // StartDriftSmoke checks.
            if (IsTrackTarmac || IsGroundTarmac)
            {
                if (ConfigurationState.ShowCarSmokeEffects == 1)
                {
                    WheelRR.TireDriftSmoke =
                        Instantiate(TireDriftSmokePrefab, Vector3.zero, Quaternion.identity, WheelRR.transform);
                    WheelRL.TireDriftSmoke =
                        Instantiate(TireDriftSmokePrefab, Vector3.zero, Quaternion.identity, WheelRL.transform);

                    WheelRR.TireDriftSmoke.transform.localPosition = Vector3.zero;
                    WheelRL.TireDriftSmoke.transform.localPosition = Vector3.zero;
                }
            }
        }

        // Read at the end of Load, so isBattle stays false until Load has run.
        isBattle = RaceMode.IsBattle;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(TractionPoint, 0.1f);
    }

    private void OnPlayMode(bool isPlayMode)
    {
        if (isPlayMode)
        {
            Initialize();
        }
    }

    private void OnEnable()
    {
        Msg.SubscribeBool("msg.on_play_mode", OnPlayMode);
    }

    private void OnDisable()
    {
        Msg.UnsubscribeBool("msg.on_play_mode", OnPlayMode);
    }

    private bool isBattle;
    private CarInput input;
    [SerializeField] private TrackData.Surface CurrentSurfaceType;
    private float timeTillNextOnTrackCheck;
    private float lastSteerDir;
    private bool isPlayer;
}
}
