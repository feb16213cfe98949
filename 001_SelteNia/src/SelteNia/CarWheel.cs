/*
 * Drives one wheel's visual effects (dust, drift smoke and tyre trails) and exposes a grip value,
 * ForceFactor, that depends on the surface under the wheel. Trigger enter and exit events count
 * the track colliders the wheel overlaps. On each switch they set CurrentSurface to either the
 * track or the ground surface that SetSurfaces copied from the parent CarWheels, then refresh dust
 * and the trail gradient. FixedUpdate counts down the slippery and blood-trail timers and, every
 * one to three seconds, re-checks dust and whether a trail should run. Trail renderers are created
 * on demand for each gradient in two alternating pools and reused; oil, blood and surface trails
 * share a single current renderer, and an active oil trail blocks surface trail changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SelteNia
{
    public class CarWheel : MonoBehaviour
    {
        /// <summary>
        /// Used both as the trail width factor and as the threshold in the random trail cull done
        /// in Start.
        /// </summary>
        private const float BaseTrailWidth = 0.2f;
        /// <summary>
        /// Scales dust and drift smoke emission; set once in Start from the car count and the
        /// particle setting.
        /// </summary>
        private float emRateMultiplier = 1f;
        private bool canTrail = true;

        public Collider Collider => col;

        #region Collider

        private Collider col;

        #endregion

        #region Dust

        /// <summary>
        /// Assigning through the setter marks the system as present; later code checks the
        /// has-flag, not the field.
        /// </summary>
        public ParticleSystem GrassDust
        {
            get => grassDust;
            set
            {
                grassDust = value;
                hasGrassDust = true;
            }
        }

        private bool      hasGrassDust;
        private ParticleSystem grassDust;

        public ParticleSystem TireDust
        {
            get => tireDust;
            set
            {
                tireDust = value;
                hasTireDust = true;
            }
        }

        private bool      hasTireDust;
        private ParticleSystem tireDust;
        public  ParticleSystem TireDustPebbles;
        private ParticleSystem tireDustPebbles;

        public ParticleSystem TireSnowDust
        {
            get => tireSnowDust;
            set
            {
                tireSnowDust = value;
                hasSnowDust = true;
            }
        }

        private bool      hasSnowDust;
        private ParticleSystem tireSnowDust;

        public ParticleSystem TireDriftSmoke
        {
            get => tireDriftSmoke;
            set
            {
                tireDriftSmoke = value;
                hasDriftSmoke = true;
            }
        }

        private bool      hasDriftSmoke;
        private ParticleSystem tireDriftSmoke;

        #endregion

        #region Trails

        internal CarWheels CarWheels;
        internal CarPhysics CarPhysics;

        /// <summary>
        /// True only while an oil slip is active and its timer has not run out; surface trail
        /// starts and stops are ignored then.
        /// </summary>
        private bool IsTrailingOil => ExtraSlipperyOil && ExtraSlipperyDuration > 0;

        internal bool IsTrailing;
        private  float  timeToNextTrailCheck;

        private GameObject carGO;

        /// <summary>
        /// Two caches of trail renderers keyed by gradient; GetTrail alternates between them, so
        /// one gradient can have up to two live renderers.
        /// </summary>
        private Dictionary<Gradient, TrailRenderer> gradientTrails  = new Dictionary<Gradient, TrailRenderer>(5);
        private Dictionary<Gradient, TrailRenderer> gradientTrails2 = new Dictionary<Gradient, TrailRenderer>(5);

        private Transform      usedTrailsTransform;
        private float          dustEmissionRate;
        private float          snowEmissionRate;
        private bool           hasGroundSurface;
        public  TrailRenderer  TrailPref;
        private TrailRenderer  currentTrail;
        private Gradient       lastGradient;
        private int            trailCount;

        #endregion

        #region Extra slippery

        /// <summary>
        /// Multiplies the remaining grip from surface and slip, e.g. penalty 0.2 and slip factor
        /// 0.5 give 0.8 * 0.5 = 0.4.
        /// </summary>
        internal float ForceFactor => (1 - CurrentSurface.Penalty) * (1 - ExtraSlipperyFactor);

        private bool shouldAlwaysTrail => CurrentSurface.HasPermanentTrail;
        internal bool IsSlippery          => ExtraSlipperyDuration > 0;

        internal float ExtraSlipperyFactor;
        internal float ExtraSlipperyDuration;

        internal bool  ExtraSlipperyOil;
        public   bool IsOnTrack;

        private int numCarsInRace;
        #endregion

        #region Surface

        [SerializeField] 
        internal DrivableSurface CurrentSurface;

        internal DrivableSurface TrackSurface;
        internal DrivableSurface GroundSurface;

        #endregion

        private int optLevel;
        /// <summary>
        /// Seconds left on the blood trail started by OnPedFragged; while above zero the trail
        /// gradient is BloodTrail.
        /// </summary>
        private float pedFraggedTrailTime;

        /// <summary>
        /// Applies a timed slip that FixedUpdate decays. It is ignored while the car is airborne or
        /// a ghost, and an oil slip also starts the oil trail.
        /// </summary>
        public void SetSlippery(float factor, float duration, bool isOil = true)
        {
            if (CarPhysics.IsInAir || CarPhysics.IsGhost) return;
            ExtraSlipperyFactor   = factor;
            ExtraSlipperyDuration = duration;
            ExtraSlipperyOil      = isOil;

            // The slip values are already stored here; this early return only skips the tutorial
            // and oil trail for AI cars whose DistanceToPlayer is below -10, unless the
            // race-beyond flag is set.
            if (!GameRuntime.GetBool(Const.kBeyondRace) &&
                CarWheels.Car.IsAI && CarWheels.Car.CarIntelligence.DistanceToPlayer() < -10)
            {
                return;
            }

            if (isOil)
            {
                //Oil
                if (CarWheels.Car.IsPlayer && !Progression.IsTutorialSeen(TutorialItemId.PUDDLES_OIL))
                {
                    StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.PUDDLES_OIL, 1f, true));
                }

                StartTrailingOil();
            }
        }

        /// <summary>
        /// Requires a CarWheels component on a parent and a Car above that; CarPhysics is taken
        /// from that car.
        /// </summary>
        private void Awake()
        {
            col = GetComponent<Collider>();

            CarWheels = GetComponentInParent<CarWheels>();
            carGO     = CarWheels.GetComponentInParent<Car>().gameObject;

            CarPhysics = CarWheels.Car.CarPhysics;
        }

        /// <summary>
        /// Must run before FixedUpdate does any work, since nothing beyond the ground-surface latch
        /// runs until GroundSurface is non-null.
        /// </summary>
        internal void SetSurfaces()
        {
            CurrentSurface = CarWheels.CurrentSurface;
            TrackSurface   = CarWheels.TrackSurface;
            GroundSurface  = CarWheels.GroundSurface;

            if (GroundSurface != null)
            {
                usedTrailsTransform = GroundSurface.transform;
            }

            // Emptying the trigger list makes the next trigger enter count as the first and switch
            // back to the track surface.
            trackCollisionsList.Clear();
        }
        #region Samples

        
        private void Start()
        {
            // Base dust and snow emission per distance unit, halved to 3 for races of more than 20
            // cars outside the menu demo.
            dustEmissionRate = snowEmissionRate = 6;
            const float multiplier = 3f;
            
            var emMultiplier = multiplier * ConfigurationState.ParticleMultiplier;

            numCarsInRace = GameRuntime.GetInt(Const.kRealNumCarsInRaceInt);
            // Clamped to at least one so the later divisions by the car count stay finite.
            if(numCarsInRace<1)numCarsInRace=1;

            
            if(numCarsInRace>20&&!MenuDemoLogic.IsRunning)
            {
                dustEmissionRate = snowEmissionRate = 3;
            }
            
            if (numCarsInRace < 3 || MenuDemoLogic.IsRunning)
            {
                emRateMultiplier = emMultiplier;
                //If only car, wait 1s and fatter
                Invoke(nameof(FatDustRates), 1.0f);
            }
            else if (numCarsInRace < 5 || ConfigurationState.ReduceParticlesMultiRace == 0)
            {
                emRateMultiplier = emMultiplier;
            }
            else if (numCarsInRace < 11)
            {
                // Fades from full to half multiplier as cars increase, e.g. 8 cars: Lerp(1.5m, 3m,
                // 0.625) = 2.4375m, where m is the particle multiplier.
                emRateMultiplier = Mathf.Lerp(emMultiplier * 0.5f, emMultiplier, 5f / numCarsInRace);
            }
            else
            {
                // With 11 or more cars the multiplier drops inversely, e.g. 12 cars give 3m * 4 /
                // 12 = m.
                emRateMultiplier = emMultiplier * 4f / numCarsInRace;
            }

            canTrail = ConfigurationState.ShowTireTrails == 1;

            // In races of more than 15 cars, each non-player wheel loses trails when Random.value
            // exceeds 0.2, roughly four in five.
            if (numCarsInRace > 15 && !CarWheels.Car.IsPlayer && Random.value > BaseTrailWidth)
            {
                canTrail = false;
            }
        }

        private void FatDustRates()
        {
            if(hasSnowDust)MakeFat(tireSnowDust, 1.5f, 2.0f);
            if (hasDriftSmoke) MakeFat(tireDriftSmoke, 2.0f, 2.0f);
            if (hasTireDust) MakeFat(tireDust, 2.0f, 3.0f);
        }

        /// <summary>
        /// Multiplies the current lifetime and size multipliers, so each call compounds on what the
        /// system already has.
        /// </summary>
        private void MakeFat(ParticleSystem s, float startLife = 1,float sizeMul = 1)
        {
            var main = s.main;
            main.startLifetimeMultiplier = startLife * main.startLifetimeMultiplier;
            
            var soverLife = s.sizeOverLifetime;
            soverLife.sizeMultiplier = sizeMul * soverLife.sizeMultiplier;
        }
        
        #endregion

        #region Drift

        /// <summary>
        /// Emission scales with drift amount, e.g. percentage 0.5 and multiplier 3 give 50 * 0.5 *
        /// 3 = 75 particles per second.
        /// </summary>
        internal void StartDriftSmoke(float percentage)
        {
            if (hasDriftSmoke)
            {
                var driftEmission = tireDriftSmoke.emission;
                driftEmission.rateOverTime =  50 * percentage * emRateMultiplier;
                driftEmission.enabled      =  true;
            }
        }

        internal void Initialize()
        {
            trackCollisionsList.Clear();
        }

        internal void StopDriftSmoke()
        {
            if (hasDriftSmoke)
            {
                var driftEmission = tireDriftSmoke.emission;
                driftEmission.rateOverTime = (ParticleSystem.MinMaxCurve)0f;
                driftEmission.enabled = false;
            }
        }

        #endregion

        #region Oil

        /// <summary>
        /// Sets IsTrailing without the canTrail or ground checks that StartTrailing applies, so oil
        /// trails show even when tyre trails are off.
        /// </summary>
        internal void StartTrailingOil()
        {
            IsTrailing = true;

            BeginOilTrail();
        }

        internal void StopTrailingOil()
        {
            IsTrailing = false;

            KillOilTrail();
        }
        #endregion

        #region Start / Stop trailing
        /// <summary>
        /// Skipped while trails are disabled, while oil is trailing, or before FixedUpdate has seen
        /// a ground surface.
        /// </summary>
        internal void StartTrailing()
        {
            if(!canTrail||IsTrailingOil||!hasGroundSurface) return;

            IsTrailing = true;

            BeginTrail();
        }

        internal void StopTrailing()
        {
            if(!canTrail||IsTrailingOil||!hasGroundSurface) return;

            // On surfaces with a permanent trail the trail is kept running unless a blood trail is
            // active.
            if (pedFraggedTrailTime > 0 || !shouldAlwaysTrail)
            {
                IsTrailing = false;

                KillTrail();
            }
        }
        #endregion
        
        #region Gradient fuckery

        private void BeginOilTrail()
        {
            var trailGrad = GraphicsResources.Instance.OilTrail;

            // A gradient change stops the old renderer instead of recolouring it, so its drawn
            // segments keep their colour and fade out.
            if (currentTrail != null)
            {
                //Gradient change here
                if (lastGradient != trailGrad)
                {
                    currentTrail.emitting = false;

                    currentTrail = GetTrail(trailGrad);
                    lastGradient = trailGrad;
                }
            }
            else
            {
                currentTrail = GetTrail(trailGrad);
                lastGradient = trailGrad;
            }

            currentTrail.emitting = true;
        }

        /// <summary>
        /// Picks the gradient from the blood timer and current surface; lastGradient is compared by
        /// reference, so a same-gradient restart just turns emission back on.
        /// </summary>
        private void BeginTrail()
        {
            if(!canTrail||IsTrailingOil) return;
            
            var trailGrad = GetGradientForTrail();

            if (currentTrail)
            {
                //Gradient change here
                if (lastGradient != trailGrad)
                {
                    currentTrail.emitting = false;

                    currentTrail = GetTrail(trailGrad);
                    lastGradient = trailGrad;
                }
            }
            else
            {
                currentTrail = GetTrail(trailGrad);
                lastGradient = trailGrad;
            }
            
            currentTrail.emitting = true;
        }

        private TrailRenderer GetTrail(Gradient grad)
        {
            var level = QualitySettings.GetQualityLevel();
            
            TrailRenderer tr = null;
            // The counter advances on every call, so successive calls alternate between the two
            // pools.
            var            dic = trailCount++ % 2 == 0 ? gradientTrails : gradientTrails2;

            if (!dic.TryGetValue(grad, out tr))
            {
                // The renderer is parented to the wheel, sized from the car's x scale, and given a
                // 2 second lifetime at quality level 0 or 5 seconds otherwise.
                tr = Instantiate(TrailPref, transform);
                tr.widthMultiplier = BaseTrailWidth * CarWheels.Car.transform.localScale.x;
                tr.colorGradient   = grad;
                dic.Add(grad, tr);
                
                tr.time = level == 0 ? 2 : 5; 
            }

            return tr;
        }

        private void KillOilTrail()
        {
            if (currentTrail != null)
            {
                currentTrail.emitting = false;
            }
        }

        /// <summary>
        /// Leaves an oil trail alone; KillOilTrail is the path that stops emission while oil is
        /// active.
        /// </summary>
        private void KillTrail()
        {
            if(IsTrailingOil) return;

            DisableTrailEmission();
        }

        /// <summary>
        /// Dropping the reference makes the next BeginTrail fetch a renderer from the pools instead
        /// of reusing the old one.
        /// </summary>
        internal void ForceKillTrail()
        {
            IsTrailing   = false;
            DisableTrailEmission();
            currentTrail = null;
        }

        internal void ResetTrail()
        {
            if (currentTrail != null)
            {
                currentTrail.emitting = false;
            }
        }

        /// <summary>
        /// Also stops drift smoke, so any trail kill ends the smoke too.
        /// </summary>
        private void DisableTrailEmission()
        {
            if (currentTrail)
            {
                currentTrail.emitting = false;
            }

            StopDriftSmoke();
        }
        #endregion
        
        private void OnDestroy()
        {
            // Detaches the cached renderers to the track so their trails outlive the wheel and
            // destroy themselves once empty; skipped when the track itself is being torn down.
            foreach (var t in gradientTrails)
            {
                var tr = t.Value;

                if (!Track.Current.IsBeingDestroyed)
                {
                    tr.transform.SetParent(Track.Current.transform);
                    tr.autodestruct = true;
                }
            }
        }
        
        #region Trigger Checks
        
        private void FixedUpdate()
        {
            // The first step that finds a ground surface only latches it; timers start on the
            // following step.
            if (!hasGroundSurface)
            {
                hasGroundSurface = GroundSurface != null;
                return;
            }

            var dt = Time.fixedDeltaTime;
            if (ExtraSlipperyDuration > 0)
            {
                ExtraSlipperyDuration -= dt;
                
                // Grip loss fades at 0.15 per second for oil and 0.1 otherwise, so a 0.5 oil slip
                // reaches zero after about 3.3 s even if its duration is longer.
                if(ExtraSlipperyOil) ExtraSlipperyFactor -= dt * 0.15f;
                else ExtraSlipperyFactor        -= dt * 0.1f;
                
                if(ExtraSlipperyFactor<0)ExtraSlipperyFactor=0;

                // When the duration runs out the factor is zeroed whatever remains, and an oil
                // slip also stops its trail.
                if (ExtraSlipperyDuration <= 0)
                {
                    ExtraSlipperyFactor = 0;

                    if (ExtraSlipperyOil)
                    {
                        ExtraSlipperyOil = false;

                        StopTrailingOil();
                    }
                }
            }

            if (pedFraggedTrailTime > 0)
            {
                pedFraggedTrailTime -= dt;

                if (pedFraggedTrailTime <= 0)
                {
                    // When the blood timer ends, the trail is stopped and, if still trailing,
                    // restarted with the surface gradient.
                    KillTrail();

                    if (IsTrailing)
                    {
                        BeginTrail();
                    }
                }
            }

            if (timeToNextTrailCheck < 0)
            {
                TrailCheck();

                // Trail checks run at random one-to-three-second intervals; the timer starts at
                // zero, so the first check happens on the second physics step after the latch.
                timeToNextTrailCheck = Random.Range(1f, 3f);
            }
            else
            {
                timeToNextTrailCheck -= dt;
            }
        }

        /// <summary>
        /// Does nothing during an oil trail; otherwise stops a trail once drifting ends on a
        /// non-permanent surface, or starts one on a permanent-trail surface.
        /// </summary>
        private void TrailCheck()
        {
            if(IsTrailingOil) return;
            
            if (hasTireDust)
            {
               CheckDust();
            }

            if (IsTrailing)
            {
                //We don't want to turn if hitting a thing that sets us slippery for like 1s
                if (CarPhysics.IsDrifting == false && !shouldAlwaysTrail) StopTrailing();
            }
            else if (shouldAlwaysTrail)
            {
                StartTrailing();
            }
        }

        private Gradient GetGradientForTrail()
        {
            // The blood trail overrides every surface gradient while its timer runs.
            if(pedFraggedTrailTime>0) return GraphicsResources.Instance.BloodTrail;

            switch (CurrentSurface.SurfaceType)
            {
                case TrackData.Surface.Tarmac: return GraphicsResources.Instance.TarmacTrail;
                case TrackData.Surface.Dirt:
                case TrackData.Surface.Gravel: return GraphicsResources.Instance.DirtTrail;
                case TrackData.Surface.Grass: return GraphicsResources.Instance.GrassTrail;
                case TrackData.Surface.Snow: return GraphicsResources.Instance.SnowTrail;
                // Surface types without a trail gradient log a warning and return null.
                default:
                    Debug.LogWarning("Unknown surface for trail: " + CurrentSurface.SurfaceType);
                    return null;
            }
        }

        /// <summary>
        /// Instance IDs of the trigger colliders the wheel currently overlaps, without duplicates;
        /// its count decides track versus ground surface.
        /// </summary>
        private List<int> trackCollisionsList = new List<int>(32);
        
        internal void MarkFullyOffTrack()
        {
            trackCollisionsList.Clear();
        }
        /// <summary>
        /// Reacts only to frags by this wheel's own car and only when blood is enabled, restarting
        /// the trail with a 1 to 2 second blood gradient.
        /// </summary>
        private void OnPedFragged(GameObject _ped, GameObject car)
        {
            if (car == carGO)
            {
                if (ConfigurationState.BloodLevel > 0)
                {
                    pedFraggedTrailTime = Random.Range(1f, 2f);
                    KillTrail();
                    BeginTrail();
                }
            }
        }
        
        private void OnTriggerEnter(Collider other)
        {
            int id = other.GetInstanceID();
            if (!trackCollisionsList.Contains(id)) trackCollisionsList.Add(id);

            // A count of one after the add means the wheel has just entered its first track
            // trigger.
            if (trackCollisionsList.Count ==1)
            {
                //Didn't previously have any colliders, so change surface
     
                IsOnTrack      = true;
                CurrentSurface = TrackSurface;
                CheckDust();

                if (IsTrailing)
                {
                    KillTrail();
                    BeginTrail();
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            int id = other.GetInstanceID();
            trackCollisionsList.Remove(id);

            // The surface reverts to ground only once every overlapped trigger has been exited.
            if (trackCollisionsList.Count == 0)
            {
                //Had previous colliders, but not marked as on track as all triggers have been exited

                IsOnTrack      = false;
                CurrentSurface = GroundSurface;
                CheckDust();

                if (IsTrailing)
                {
                    KillTrail();
                    BeginTrail();
                }
                else if (shouldAlwaysTrail)
                {
                    StartTrailing();
                }
            }
        }

        /// <summary>
        /// Sets each dust emitter on or off for the current surface; dirt and gravel also scale the
        /// rate with drift, floored at 0.3, e.g. drift 0.1 gives 6 * 0.3 = 1.8.
        /// </summary>
        private void CheckDust()
        {
            if (hasTireDust)
            {
                var dustEmission = tireDust.emission;
                bool wantEmit = CurrentSurface.SurfaceType == TrackData.Surface.Dirt || CurrentSurface.SurfaceType == TrackData.Surface.Gravel;
                dustEmission.enabled =  wantEmit;
                var dustEm2 = TireDustPebbles.emission;
                dustEm2.enabled = wantEmit;
                if (wantEmit)
                {
                    dustEmission.rateOverDistance = dustEmissionRate * Mathf.Max(0.3f, CarPhysics.DriftingPercentage);
                    dustEmission.rateOverDistanceMultiplier = emRateMultiplier;
                }
            }

            if (hasGrassDust)
            {
                var grassEmission = grassDust.emission;
                grassEmission.enabled = CurrentSurface.SurfaceType == TrackData.Surface.Grass;
            }

            if (hasSnowDust)
            {
                var dustEmission = tireSnowDust.emission;
                dustEmission.enabled             = CurrentSurface.SurfaceType == TrackData.Surface.Snow;
                // The snow rate is updated even when the surface is not snow and emission has just
                // been turned off.
                dustEmission.rateOverDistance    = snowEmissionRate * Mathf.Max(0.3f, CarPhysics.DriftingPercentage);
                dustEmission.rateOverDistanceMultiplier = emRateMultiplier;
            }
        }

        private void KillDust()
        {
            if (hasTireDust)
            {
                var dustEmission = tireDust.emission;
                dustEmission.enabled = false;
                var dustEm2 = TireDustPebbles.emission;
                dustEm2.enabled = false;
            }

            if (hasGrassDust)
            {
                var grassEmission = grassDust.emission;
                grassEmission.enabled = false;
            }

            if (hasSnowDust)
            {
                var dustEmission = tireSnowDust.emission;
                dustEmission.enabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Subscribes for frag events while enabled; OnDisable unsubscribes and stops all dust and
        /// trail emission.
        /// </summary>
        private void OnEnable()
        {
            Msg.Subscribe("msg.on_ped_frag", new UnityAction<GameObject, GameObject>(OnPedFragged));
        }

        private void OnDisable()
        {
            KillDust();
            KillOilTrail();
            KillTrail();

            Msg.Unsubscribe("msg.on_ped_frag", new UnityAction<GameObject, GameObject>(OnPedFragged));
        }
    }
}
