/*
 * Runs one car's audio: layered engine sound, skid loop, crash and bump one-shots, and nitro. Load
 * instantiates the engine sound as a child and, depending on tuning, sound names and opponent
 * count, adds muffler, supercharger and turbo layers. SetEngineSounds feeds speed, RPM and pedal
 * state to the engine. The drift methods pick skid clips by track surface, and Update ends a drift
 * once the car has nearly stopped. In fields of more than 15 opponents, Start may switch a car's
 * sound off and deactivate its object.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityRandom = UnityEngine.Random;

namespace SelteNia
{
    public class CarSounds : MonoBehaviour
    {
        public AudioSource SkidLoopAudio;

        [SerializeField] private AudioMixerGroup carSoundMixerGroup;

        public AudioClip[] CrashSounds;
        public AudioClip[] BumpSounds;
        public AudioClip[] SkidSoundsTarmac;
        public AudioClip[] SkidSoundsDirt;
        public AudioClip[] SkidSoundsSnow;

        /// <summary>
        /// Set in Start to a random integer from -200 to 199 and added to the RPM limit in Load, so
        /// engines of the same type rev to slightly different limits.
        /// </summary>
        private float RPMVariance = 0;

        public float SwitchMinTimeMin = 1f;
        public float SwitchMinTimeMax = 4f;
        /// <summary>
        /// Read from GameRuntime on every access.
        /// </summary>
        private int numOpponents => GameRuntime.GetInt(Const.OPPONENTS);

        /// <summary>
        /// Above 15 opponents, a car with PlayerNumber 0 is silenced when a random value exceeds
        /// 0.1+InverseLerp(50,15,n). At n=16 the threshold is about 1.07, so a car is never
        /// silenced; at n=30 it is about 0.67 (about a third silenced); at 50 it is 0.1 (90%
        /// silenced).
        /// </summary>
        private void Start()
        {
            if (numOpponents > 15)
            {
                if (Car.PlayerNumber == 0 && UnityRandom.value > 0.1f + Mathf.InverseLerp(50f, 15f, numOpponents))
                {
                    gameObject.SetActive(false);
                    noSound = true;
                }
                else
                {
                    noSound = false;
                }
            }
            else
            {
                noSound = false;
            }

            RPMVariance = UnityRandom.Range(-200, 200);
        }

        private float skidPitch = 1f;
        private CarPhysics carPhysics;
        private CarInput carInput;

        /// <summary>
        /// Starts true, so the guarded sound methods do nothing until Start has run.
        /// </summary>
        private bool noSound = true;
        internal Car Car;

        /// <summary>
        /// Does nothing until Load has set carInput.
        /// </summary>
        private void Update()
        {
            if (null == carInput)
            {
                return;
            }

			if (IsPlayingNitro)
			{
                this.nitroAudioSource.transform.position = transform.position;
			}

            // Skid pitch follows timeScale, so slow motion lowers it.
            SkidLoopAudio.pitch = skidPitch * Time.timeScale;
            isHandbrakeInUse = carInput.GetHandbrake();
            isThrottleOpen = carInput.GetAccelerationAxis() > 0.1f;
            // A drift ends only when the handbrake or the throttle is released and speed has
            // dropped below 0.19.
            if (isDrifting)
            {
                if (!isHandbrakeInUse || !isThrottleOpen)
                {
                    if (carPhysics.VelocityMagnitude < 0.19f)
                    {
                        StopDrift();
                    }
                }
            }
        }

        public RealisticEngineSound RESound;
        public TurboCharger RETurbo;
        public SuperCharger RESuperCharger;
        public Muffler REMuffler;
        public ShiftingSound REShifter;

        private float nextSwitchTime = 0;

        private bool isHandbrakeInUse;
        private bool isThrottleOpen;
        private AudioClip[] SkidSounds;
        private GameObject car;
        private bool isDrifting;
        private float timeToDriftEngineSound;
        private int LastCrashSound;
        private int LastBumpSound;
        private int LastSkidSound;
        private PoolableAudioSource nitroAudioSource;
        public bool IsPlayingNitro;

        /// <summary>
        /// Picks a random clip other than the last one. After 12 rerolls that all hit the last
        /// index, it falls back to index 0, which ends the loop for a single-clip array. At least
        /// one clip is needed.
        /// </summary>
        private AudioClip NextCrashSound()
        {
            int index = UnityRandom.Range(0, CrashSounds.Length);
            int tries = 0;
            while (index == LastCrashSound)
            {
                index = UnityRandom.Range(0, CrashSounds.Length);
                if (tries++ > 10)
                {
                    index = 0;
                    break;
                }
            }
            LastCrashSound = index;
            return CrashSounds[index];
        }

        /// <summary>
        /// Same non-repeating pick as NextCrashSound, over BumpSounds.
        /// </summary>
        private AudioClip NextBumpSound()
        {
            int index = UnityRandom.Range(0, BumpSounds.Length);
            int tries = 0;
            while (index == LastBumpSound)
            {
                index = UnityRandom.Range(0, BumpSounds.Length);
                if (tries++ > 10)
                {
                    index = 0;
                    break;
                }
            }
            LastBumpSound = index;
            return BumpSounds[index];
        }

        /// <summary>
        /// Same pick over SkidSounds, so SetDriftSounds must have chosen a surface set first.
        /// </summary>
        private AudioClip NextSkidSound()
        {
            int index = UnityRandom.Range(0, SkidSounds.Length);
            int tries = 0;
            while (index == LastSkidSound)
            {
                index = UnityRandom.Range(0, SkidSounds.Length);
                if (tries++ > 10)
                {
                    index = 0;
                    break;
                }
            }
            LastSkidSound = index;
            return SkidSounds[index];
        }

        /// <summary>
        /// The skid clip is loaded whatever the speed, but it plays only above 0.2 speed or with
        /// the handbrake on.
        /// </summary>
        public void StartDrift(TrackData.Surface surface)
        {
            if (noSound)
            {
                return;
            }
            SetDriftSounds(surface);
            isDrifting = true;
            timeToDriftEngineSound = UnityRandom.Range(0.3f, 1.2f);
            SkidLoopAudio.clip = NextSkidSound();
            if (carPhysics.VelocityMagnitude > 0.2f || isHandbrakeInUse)
            {
                SkidLoopAudio.Play();
            }
            else
            {
                SkidLoopAudio.Stop();
            }
        }

        public void StopDrift()
        {
            if (noSound)
            {
                return;
            }
            isDrifting = false;
            SkidLoopAudio.Stop();
        }

        /// <summary>
        /// Volume goes back to 1 before Tarmac halves it. A surface not listed keeps the previous
        /// SkidSounds array.
        /// </summary>
        private void SetDriftSounds(TrackData.Surface surface)
        {
            SkidLoopAudio.volume = 1f;

            switch (surface)
            {
                case TrackData.Surface.Tarmac:
                SkidSounds = SkidSoundsTarmac;
                SkidLoopAudio.volume = 0.5f;
                break;
                case TrackData.Surface.Grass:
                case TrackData.Surface.Dirt:
                case TrackData.Surface.Gravel:
                SkidSounds = SkidSoundsDirt;
                break;
                case TrackData.Surface.Snow:
                SkidSounds = SkidSoundsSnow;
                break;
            }
        }

        /// <summary>
        /// On a surface change mid-drift, swaps to a clip from the new set and restarts the loop.
        /// </summary>
        internal void ResetDriftSound(TrackData.Surface surface)
        {
            if (noSound)
            {
                return;
            }

            SetDriftSounds(surface);
            if (isDrifting)
            {
                SkidLoopAudio.clip = NextSkidSound();
                SkidLoopAudio.Play();
            }
        }

        public void Crash()
        {
            if (noSound)
            {
                return;
            }

            // Crash and bump one-shots play only while the car's graphics are rendered.
            if (Car.CarGraphics.IsRendered)
            {
                AudioResources.PlayEffect(NextCrashSound(), transform.position, 1.0f);
            }
        }

        public void Bump()
        {
            if (noSound)
            {
                return;
            }

            if (Car.CarGraphics.IsRendered)
            {
                AudioResources.PlayEffect(NextBumpSound(), transform.position, 1.0f);
            }
        }

        public void PlayNitro(AudioClip clip)
        {
            if (noSound)
            {
                return;
            }

			if (Car.CarGraphics.IsRendered)
			{
				this.IsPlayingNitro = true;
				// The completion callback passed to PlayEffect clears both the source and the
				// flag; StopNitro only stops the source.
				this.nitroAudioSource = AudioResources.PlayEffect(clip, transform.position, 1.0f, () => { this.nitroAudioSource = null; this.IsPlayingNitro = false; });
			}
        }
        public void StopNitro()
        {
            if (noSound)
            {
                return;
            }

			if (this.IsPlayingNitro && this.nitroAudioSource != null)
			{
                this.nitroAudioSource.Audio.Stop();
			}
        }

        /// <summary>
        /// Destroys the existing engine, muffler, supercharger and turbo layers immediately, so
        /// Load can rebuild them.
        /// </summary>
        public void Reload(Car car)
        {
            if (noSound)
            {
                return;
            }

            DestroyImmediate(RESound);
            DestroyImmediate(REMuffler);
            DestroyImmediate(RESuperCharger);
            DestroyImmediate(RETurbo);
            Load(car);
        }

        private void OnMufflerFireOn(float len)
        {
            carPhysics.OnMufflerFireOn(len);
        }

        private void OnMufflerFireOff(float len)
        {
            carPhysics.OnMufflerFireOff(len);
        }

        /// <summary>
        /// Reads both the car argument and the Car field, so Car must be assigned before Load runs.
        /// </summary>
        internal void Load(Car car) {
            this.carPhysics = car.CarPhysics;
            this.carInput = car.CarInput;

            // Doppler is 0.99, or 0.9 for the player when VARIETY_IN_MATCH is above 1; the menu
            // demo later forces 0.9.
            float doppler = .99f;
            if (GameRuntime.GetInt(Const.VARIETY_IN_MATCH, 1) > 1 && Car.IsPlayer)
            {
                doppler = .9f;
            }

            RealisticEngineSound engineSound = GameResources.Instance.EngineSoundByName(car.CarSO.SoundType, car.CarSO.Tuning.Engine);

            RESound = Instantiate(engineSound, transform.position, Quaternion.identity, transform);
            // The player's car, or any car in battle mode, is heard from further away and louder
            // (4 to 60, volume 0.9) than other cars (2 to 50, volume 0.8).
            if (car.IsPlayer || RaceMode.IsBattle)
            {
                RESound.minDistance = 4f;
                RESound.maxDistance = 60f;
                RESound.masterVolume = .9f;
            }
            else
            {
                RESound.minDistance = 2f;
                RESound.maxDistance = 50f;
                RESound.masterVolume = .8f;
            }
            RESound.optimisationLevel = 0.05f;
            RESound.dopplerAmount = doppler;
            
            if (MenuDemoLogic.IsRunning)
            {
				RESound.dopplerAmount = 0.9f;
				RESound.masterVolume = .5f;
			}

            RESound.MixerGroup = carSoundMixerGroup;
            RESound.enableReverseGear = false;
            // Example: MaxRPM 7000 with a variance of -150 gives a limit of 6850.
            RESound.maxRPMLimit = Car.CarSO.MaxRPM + RPMVariance;
            RESound.gasPedalValueSetting = RealisticEngineSound.GasPedalValue.Constant;
            RESound.useRPMLimit = true;
            RESound.Initialize();

            // With fewer than 10 opponents, a muffler is always added when a name is set.
            // Otherwise the player always gets one and other cars get one with about 75% chance.
            // Its fire events go to the physics.
            if ((numOpponents < 10 || UnityRandom.value > 0.25f || Car.IsPlayer)
                && string.IsNullOrWhiteSpace(car.CarSO.SoundTypeMuffler) == false)
            {
                var muffler = GameResources.Instance.MufflerSoundByName(car.CarSO.SoundTypeMuffler);
                REMuffler = Instantiate(muffler, transform.position, Quaternion.identity, transform);
                REMuffler.masterVolume = 1.0f;
                REMuffler.dopplerAmount = doppler;
                REMuffler.MixerGroup = carSoundMixerGroup;
                REMuffler.Initialize(RESound);
                REMuffler.AddFireCallbacks(OnMufflerFireOn, OnMufflerFireOff);
            }
            // Turbo tuning above 2 adds a supercharger layer and above 0 a turbo layer, so Turbo 3
            // gets both. Each layer is initialised against the already initialised engine sound.
            if (car.CarSO.Tuning.Turbo > 2 && string.IsNullOrWhiteSpace(car.CarSO.SoundTypeSuperCharger) == false)
            {
                var superCharger = GameResources.Instance.SuperChargerSoundByName(car.CarSO.SoundTypeSuperCharger);
                RESuperCharger = Instantiate(superCharger, transform.position, Quaternion.identity, transform);
                RESuperCharger.dopplerAmount = doppler;
                RESuperCharger.masterVolume = 0.5f;
                RESuperCharger.MixerGroup = carSoundMixerGroup;
                RESuperCharger.Initialize(RESound);
            }
            if (car.CarSO.Tuning.Turbo > 0 && string.IsNullOrWhiteSpace(car.CarSO.SoundTypeTurbo) == false)
            {
                var turbo = GameResources.Instance.TurboSoundByName(car.CarSO.SoundTypeTurbo);
                RETurbo = Instantiate(turbo, transform.position, Quaternion.identity, transform);
                RETurbo.dopplerAmount = doppler;
                RETurbo.masterVolume = 0.5f;
                RETurbo.MixerGroup = carSoundMixerGroup;
                RETurbo.Initialize(RESound);
            }
        }

        /// <summary>
        /// Caches the parent car's GameObject, which the track messages are compared against, and
        /// gives each car a skid pitch between 0.92 and 1.08.
        /// </summary>
        private void Awake()
        {
            car = GetComponentInParent<Car>().gameObject;
            skidPitch = UnityRandom.Range(.92f, 1.08f);
            SkidLoopAudio.pitch = skidPitch * Time.timeScale;
        }

        public void DisableSpatial()
        {
            if (noSound)
            {
                return;
            }
            // Moves the skid loop partly towards 2D; a spatialBlend of 1 would be fully 3D.
            SkidLoopAudio.spatialBlend = .8f;
        }

        /// <summary>
        /// Negative engine force counts as reversing. The pedal counts as pressed only when the
        /// accelerator is positive and no shift is under way, and its value is clamped to 0.3–0.7,
        /// so 1.0 is sent as 0.7.
        /// </summary>
        public void SetEngineSounds(float speedKMH, float currentRPM, float engineForce, bool isShifting, float acceleratorValue) {
            RESound.carCurrentSpeed = speedKMH;
            RESound.isReversing = engineForce < 0f;
            RESound.gasPedalPressing = acceleratorValue > 0 && !isShifting;
            RESound.gasPedalValue = Mathf.Clamp(acceleratorValue, 0.3f, 0.7f);

            RESound.engineCurrentRPM = currentRPM;
            RESound.isShifting = isShifting;
            RESound.gasPedalSimSpeed = .1f;
        }

        private void ResetSwitchTime()
        {
            // AI cars get a random delay between SwitchMinTimeMin and SwitchMinTimeMax; other cars
            // get 0.
            if (Car.IsAI)
            {
                nextSwitchTime = UnityRandom.Range(SwitchMinTimeMin, SwitchMinTimeMax);
            }
            else
            {
                nextSwitchTime = 0;
            }
        }

        private void OnTrackEnter(GameObject c)
        {
            // Track messages arrive for every car, so only those about this car's GameObject
            // change the skid loop.
            if (c == car && isDrifting)
            {
                SkidLoopAudio.Play();
            }
        }

        private void OnTrackLeave(GameObject c)
        {
            if (c == car && isDrifting)
            {
                SkidLoopAudio.Stop();
            }
        }

        private void OnPause()
        {
            if (noSound)
            {
                return;
            }

            // The engine sound is always present here; the other layers are checked first because
            // each exists only for some cars.
            RESound.enabled = false;
            if (REMuffler)
            {
                REMuffler.enabled = false;
            }

            if (RETurbo)
            {
                RETurbo.enabled = false;
            }

            if (REShifter)
            {
                REShifter.enabled = false;
            }

            if (RESuperCharger)
            {
                RESuperCharger.enabled = false;
            }

            SkidLoopAudio.Pause();
        }

        private void OnUnpause()
        {
            if (noSound)
            {
                return;
            }

            RESound.enabled = true;
            if (REMuffler)
            {
                REMuffler.enabled = true;
            }

            if (RETurbo)
            {
                RETurbo.enabled = true;
            }

            if (REShifter)
            {
                REShifter.enabled = true;
            }

            if (RESuperCharger)
            {
                RESuperCharger.enabled = true;
            }

            SkidLoopAudio.UnPause();
        }

        /// <summary>
        /// Subscriptions follow the enabled state, so deactivating the object in Start also
        /// unsubscribes these handlers.
        /// </summary>
        private void OnEnable()
        {
            Msg.Subscribe("msg.on_car_enter_track", OnTrackEnter);
            Msg.Subscribe("msg.on_car_leave_track", OnTrackLeave);
            Msg.Subscribe("msg.on_pause", OnPause);
            Msg.Subscribe("msg.on_unpause", OnUnpause);
        }

        private void OnDisable()
        {
            Msg.Unsubscribe("msg.on_car_enter_track", OnTrackEnter);
            Msg.Unsubscribe("msg.on_car_leave_track", OnTrackLeave);
            Msg.Unsubscribe("msg.on_pause", OnPause);
            Msg.Unsubscribe("msg.on_unpause", OnUnpause);
        }
    }
}
