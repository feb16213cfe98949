/*
 * An AI helicopter that chases a car on the track and may carry a weapon. Start is a coroutine: it
 * waits for resources and track generation, rolls difficulty-based chances to arm or remove the
 * chopper, and randomizes spawn point, sprite and tuning. It then sets canInitialize, which gates
 * Update and FixedUpdate. Update ties audio to time scale and picks a target car plus a random
 * offset. FixedUpdate steers toward that point with forces, eases the shadow height, schedules
 * rants and starts ShootForSome bursts. Current is set on enable and cleared on disable, and
 * day-time messages toggle the spotlight.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace SelteNia
{
    public class Helicopter : MonoBehaviour
    {
        public static Helicopter Current;
        public float ShadowSpeed = 1f;
        public float SteerSpeed = 0.5f;
        public float SteerSpeedMin = 0.3f;
        public float SteerSpeedMax = 0.7f;
        public float SteerForce = 3;
        public float SteerForceMin = 2f;
        public float SteerForceMax = 4f;
        public float EngineForce = 800;
        public float EngineForceMin = 400;
        public float EngineForceMax = 1000;
        public float SpotlightHeightModifier = -0.2f;
        public float SpotlightYOffset = 8f;
        public CarSpeechBubble SpeechBubble;
        public CameraTarget CameraTarget;
        public IPerson Pilot;
        public Transform Target = null;
        public Car Car = null;
        public Vector2 ActualTarget;
        public Vector2 RandomOffset;
        [SerializeField] GameObject minimapIcon = null;
        public AnimationCurve ShadowHeightCurve;
        public WithShadow[] Shadows;
        public Sprite[] BodySprites;
        public SpriteRenderer BodyRenderer;
        /// <summary>
        /// Starts at -1 so the first FixedUpdate pushes a height to the shadows.
        /// </summary>
        float lastShadowHeight = -1;

        static readonly string[] BadMoodTexts = {
            $"Brace Stone is in bad mood. Watch out for the chopper!",
            $"People are looking at the chopper with fear in their eyes...",
            $"Avoid the helicopter, it seems to have a weapon!",
            $"Brace Stone is bored today. Watch out for the chopper!",
            $"It's totally unfair, but Brace Stone is flying with a weapon!",
            $"Be careful, Brace Stone is raging in his chopper!",
            $"Brace Stone seems to be trigger happy today!",
            $"Watch out for the raging psychopath in the sky!",
        };

        AudioSource aSource;
        BaseWeapon weapon;

        public bool TargetCamera;

        float ShadowWantHeight;
        float ShadowHeight;
        public float wantEngineForce;
        public float actEngineForce;
        public SpriteRenderer Spotlight;
        /// <summary>
        /// Counted down in FixedUpdate; at zero the pilot speaks, and it resets to 20–60 seconds.
        /// </summary>
        float timeTillNextRant = 0f;
        float wantSteer;
        float actSteer;
        public bool IsControlled = false;
        bool hasWeapon = false;
        /// <summary>
        /// Grace period before an armed chopper may fire, counted down in FixedUpdate.
        /// </summary>
        float timeTillCanShoot = 0;
        /// <summary>
        /// Used only in race mode: when it runs out, Target is cleared so Update picks the current
        /// leader again.
        /// </summary>
        float timeTillRetarget = 0;
        /// <summary>
        /// Stays false until Start finishes, so Update and FixedUpdate never touch an unset audio
        /// source or rigidbody.
        /// </summary>
        bool canInitialize = false;
        Rigidbody rb;
        /// <summary>
        /// True for the whole ShootForSome burst, so a new burst cannot start while one runs.
        /// </summary>
        bool isShooting = false;
        private float difficulty;

        IEnumerator Start()
        {
            // Polls every 0.1 s until loading and track generation are done.
            while (CachedResources.IsLoading || GenerateTrack.IsGeneratingOrLoading)
            {
                yield return new WaitForSeconds(0.1f);
            }
            yield return new WaitForSeconds(0.1f);
            // Difficulty comes from the campaign, else the quick race, else 0.5.
            if (Campaign.Current != null)
            {
                difficulty = Campaign.Current.Difficulty;
            }
            else if (QuickRace.Current != null)
            {
                difficulty = QuickRace.Current.Difficulty;
            }
            else
            {
                difficulty = 0.5f;
            }
            // Outside the menu demo and time attack, the chance of being armed equals difficulty,
            // for example 50% at 0.5.
            hasWeapon = MenuDemoLogic.IsRunning || (Random.value < difficulty && !RaceMode.IsTimeAttack);
            // At difficulty below 0.7, a human pedestrian in the race always leaves the chopper
            // unarmed.
            if (difficulty < 0.7f && BaseRace.HasHumanPedestrian)
            {
                Debug.LogWarning("Disabling heli weapon because of human pedestrian");
                hasWeapon = false;
            }
            // An unarmed chopper is removed with chance 1 − difficulty. At 0.5 with no pedestrian
            // override: 50% unarmed × 50% = 25% of spawns vanish.
            if (!hasWeapon && Random.value > difficulty)
            {
                gameObject.SetActive(false);
                yield break;
            }
            aSource = GetComponentInChildren<AudioSource>();
            if (hasWeapon)
            {
                StartCoroutine(NotifyChopperMood());
                // The first possible shot comes 10–15 seconds after setup.
                timeTillCanShoot = Random.Range(10f, 15f);
                hasWeapon = true;
                weapon = Instantiate(
                    Campaign.Current != null ? Campaign.Current.DifficultyLevel == 0 ? GameResources.Instance.HelicopterWeaponEasyPrefabs.RandomFrom() : Campaign.Current.DifficultyLevel == 1 ? GameResources.Instance.HelicopterWeaponPrefabs.RandomFrom() : GameResources.Instance.HelicopterWeaponHardPrefabs.RandomFrom() : GameResources.Instance.HelicopterWeaponEasyPrefabs.RandomFrom()
                    , transform);
                weapon.transform.localPosition = new Vector2(0, 4.5f);
                weapon.transform.localScale = new Vector3(2, 2, 2);
                // The helicopter's weapon never runs out of ammo.
                weapon.InfiniteBullets = true;
                weapon.IsForHelicopter = true;
                minimapIcon.SetActive(true);
            }
            else
            {
                minimapIcon.SetActive(false);
            }
            if (Pilot == null)
            {
                Pilot = Characters.VPofDiversity;
            }

            timeTillNextRant = Random.Range(20, 60);
            SpeechBubble.SetPerson(Pilot);
            // Spawns in a random direction 50–200 units from the world origin, with a random
            // heading.
            transform.position = Random.insideUnitCircle.normalized * Random.Range(50f, 200f);
            transform.rotation = Quaternion.Euler(0, 0, Random.Range(0, 360));
            rb = GetComponent<Rigidbody>();
            CameraTarget.Rigidbody = rb;
            if (TargetCamera)
            {
                // In camera mode the chopper follows the main camera, and Update never retargets
                // it.
                Target = Camera.main.transform;
            }

            BodyRenderer.sprite = BodySprites[Random.Range(0, BodySprites.Length)];
            // Each chopper draws its own engine, steer force and steer speed within the min/max
            // fields.
            EngineForce = Random.Range(EngineForceMin, EngineForceMax);
            SteerForce = Random.Range(SteerForceMin, SteerForceMax);
            SteerSpeed = Random.Range(SteerSpeedMin, SteerSpeedMax);

            // The spotlight starts off until a day-time message with a positive value arrives.
            OnDayTime(0);
            if (MenuDemoLogic.IsRunning)
            {
                // In the menu demo the chopper can be dragged with the mouse through an added
                // trigger box.
                var mouseDrag = gameObject.AddComponent<MouseDraggable>();
                mouseDrag.EnableAchievement = false;
                var boxCol = gameObject.AddComponent<BoxCollider>();
                boxCol.size = new Vector3(1f, 2f, 3f);
                boxCol.isTrigger = true;
            }
            canInitialize = true;
        }

        IEnumerator NotifyChopperMood()
        {
            // Announces the armed chopper after 7 seconds, through a HUD message on the player-one
            // car, if one exists.
            yield return new WaitForSeconds(7f);
            var humanRacer = Car.CarsInGame.FirstOrDefault(c => c.PlayerNumber == 1);
            yield return null;
            if (humanRacer != null)
            {
                Msg.Trigger("msg.on_slow_hud_message", humanRacer.gameObject, BadMoodTexts.RandomFrom());
            }
        }

        void OnDrawGizmos()
        {
            if (Target)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawWireCube(Target.position + (Vector3)RandomOffset, Vector3.one);
            }
        }

        void SetRandomOffset(float min, float max)
        {
            // Without a target the previous offset is kept.
            if (!Target)
            {
                return;
            }
            RandomOffset = Random.insideUnitCircle * Random.Range(min, max);
        }

        void Update()
        {
            if (!canInitialize)
            {
                return;
            }
            var timeScale = Time.timeScale;
            // Pitch follows time scale. Volume is full at time scale 1 or below, half at 5.5 and
            // silent from 10 upward, because InverseLerp clamps.
            aSource.pitch = timeScale;
            aSource.volume = Mathf.InverseLerp(10, 1, timeScale);
            if (TargetCamera)
            {
                return;
            }
            if (RaceMode.IsRace && timeTillRetarget > 0)
            {
                timeTillRetarget -= Time.deltaTime;
                // When the retarget timer expires, the next lines in Update choose a new target in
                // the same frame.
                if (timeTillRetarget <= 0)
                {
                    Target = null;
                }
            }
            // This also fires when the target object was destroyed, since Unity treats destroyed
            // objects as null.
            if (Target == null)
            {
                SetTarget();
                SetRandomOffset(5, 15);
            }
        }

        void SetTarget()
        {
            // Targeting falls through three steps: the race leader, then the first car that has
            // not finished, then any car.
            if (RaceMode.IsRace)
            {
                SetRaceModeTarget();
            }
            if (Car == null)
            {
                SetCarTargetUnfinished();
            }
            if (Car == null)
            {
                SetCarTargetAny();
            }

            // Restarts the race-mode retarget timer at 3–7 seconds.
            timeTillRetarget = Random.Range(3f, 7f);
        }

        void SetRaceModeTarget()
        {
            var winnerCheckpoints = RaceTracker.Instance.WinnerCheckpoints;
            if (winnerCheckpoints != null)
            {
                Car = winnerCheckpoints.Car;
                if (Car != null)
                {
                    Target = Car.transform;
                }
            }
        }

        void SetCarTargetUnfinished()
        {
            Car = Car.CarsInGame.FirstOrDefault(c => !c.Checkpoints.IsFinished);
            if (Car != null)
            {
                Target = Car.transform;
            }
        }

        void SetCarTargetAny()
        {
            Car = Car.CarsInGame.FirstOrDefault();
            if (Car != null)
            {
                Target = Car.transform;
            }
        }

        private void FixedUpdate()
        {
            if (!canInitialize)
            {
                return;
            }
            var dt = Time.fixedDeltaTime;
            if (timeTillNextRant > 0)
            {
                timeTillNextRant -= dt;
            }

            if (Target == null)
            {
                return;
            }
            // The chopper aims at the target plus its offset, not at the target itself.
            ActualTarget = (Vector2)Target.position + RandomOffset;
            var distance = Vector2.Distance(ActualTarget, transform.position);
            // The curve maps distance to target onto shadow height, which is eased so the chopper
            // appears to climb or descend smoothly.
            ShadowWantHeight = ShadowHeightCurve.Evaluate(distance);
            ShadowHeight = Mathf.SmoothStep(ShadowHeight, ShadowWantHeight, ShadowSpeed * dt);
            Spotlight.transform.localPosition = new Vector3(0, SpotlightYOffset, SpotlightHeightModifier * ShadowHeight);
            // Shadows must hold at least two entries; they are updated only when the height
            // changed.
            if (ShadowHeight != lastShadowHeight)
            {
                Shadows[0].SetHeight(ShadowHeight);
                Shadows[1].SetHeight(ShadowHeight);
                lastShadowHeight = ShadowHeight;
            }
            // On getting within 10 units of the aim point, a new offset is picked so the chopper
            // keeps moving around the target. Camera mode uses a wider 30–80 ring.
            if (distance < 10)
            {
                if (TargetCamera)
                {
                    SetRandomOffset(30, 80);
                }
                else
                {
                    SetRandomOffset(10, 30);
                }
            }
            // Thrust scales with distance, capped at 100 units. At distance 50, InverseLerp gives
            // 49/99 ≈ 0.49 of EngineForce. At distance 10 the value 0.09 is clamped up to 0.2.
            wantEngineForce = EngineForce * Mathf.Clamp(Mathf.InverseLerp(1, 100, Mathf.Min(100, distance)), 0.2f, 1f);
            actEngineForce = Mathf.SmoothStep(actEngineForce, wantEngineForce, dt * 5f);
            float angleToTarget = Vector2.SignedAngle(transform.up, ActualTarget - (Vector2)rb.position); // the steering direction
            // Within one degree of the target the previous wantSteer is kept.
            if (Mathf.Abs(angleToTarget) > 1)
            {
                wantSteer = angleToTarget;
            }
            actSteer = Mathf.Lerp(actSteer, wantSteer, dt * SteerSpeed);
            rb.AddForce(transform.up * actEngineForce); // accelerate
            // Angular speed is SteerForce·2/100·actSteer. With SteerForce 3 and actSteer 45 that
            // gives 2.7 around z.
            rb.angularVelocity = new Vector3(0, 0, SteerForce * 2 * 1 / 100 * actSteer); // turn

            if (timeTillNextRant <= 0)
            {
                // The pilot insults the car 60% of the time and otherwise shows a happy bubble.
                if (Random.value > 0.4f)
                {
                    SpeechBubble.SayTo(Car, Pilot.RandomShortInsult(100));
                }
                else
                {
                    SpeechBubble.ShowHappy(Car);
                }
                timeTillNextRant = Random.Range(20, 60);
            }
            if (hasWeapon)
            {
                if (timeTillCanShoot > 0)
                {
                    timeTillCanShoot -= dt;
                    // Returning here only skips the shooting check, because it is the last step of
                    // FixedUpdate.
                    return;
                }
                if (!isShooting && weapon.TargetInSightFor())
                {
                    StartCoroutine(ShootForSome());
                }
            }
        }

        IEnumerator ShootForSome()
        {
            // Lower difficulty stretches every delay: 2 − 0.5 = 1.5× at difficulty 0.5, and 1× at
            // difficulty 1.
            var diffadj = 2f - difficulty;
            isShooting = true;
            // Burst timeline: wait 0–0.5 s, hold fire 0.5–2.5 s, then cool down 1–5 s, each scaled
            // by diffadj.
            yield return new WaitForSeconds(Random.Range(0f, 0.5f) * diffadj);
            weapon.FirePressed();
            SpeechBubble.SayTo(Car, Pilot.RandomShortInsult(100));
            yield return new WaitForSeconds(Random.Range(0.5f, 2.5f) * diffadj);
            weapon.FireReleased();
            yield return new WaitForSeconds(Random.Range(1f, 5f) * diffadj);
            isShooting = false;
        }

        void OnDayTime(int dt)
        {
            // The spotlight is on only for positive day-time values.
            Spotlight.enabled = dt > 0;
        }

        private void OnEnable()
        {
            Current = this;
            Msg.Subscribe("msg.on_day_time_changed", (UnityEngine.Events.UnityAction<int>)OnDayTime);
        }
        private void OnDisable()
        {
            Current = null;
            Msg.Unsubscribe("msg.on_day_time_changed", (UnityEngine.Events.UnityAction<int>)OnDayTime);
        }
    }
}
