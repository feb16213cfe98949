/*
 * Runs one roadside pedestrian as a physics body that wanders, turns to face or runs from the
 * nearest car of its ObserverArea, takes photos, waves, falls when hit and dies above a speed
 * threshold. It can also be turned into a projectile fired from a car and explode. Start rolls
 * per-instance traits. FixedUpdate moves the rigid body. Update plays out the fall, lie and get-up
 * timers that collision handling sets, and schedules photos and waves. Shared Msg events connect
 * pedestrians, so one death can make nearby ones scream, and they also deliver pause and
 * blood-level changes; OnEnable subscribes once and OnDestroy unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelteNia;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

#pragma warning disable 618
public class Observer : MonoBehaviour
{
    #region Public Fields

    public GameObject Graphics;
    public CarSpeechBubble SpeechBubble;
    public bool IsBullet;
    public bool hasExploded;
    public TrailRenderer BulletTrail;
    public ObserverArea ObArea;
    public bool IsAutonomous = true;
    public Animator AliveAnimator;
    public WithShadow ObserverShadow;
    public SpriteRenderer SpriteBase;
    public Rigidbody rbAlive;
    public SpriteRenderer CameraFlash;
    public AudioClip[] CameraSounds;
    public AudioClip[] ScreamSounds;
    /// <summary>
    /// Rate per second at which ClampForce ramps the applied force toward its target.
    /// </summary>
    public float MotionForceAcceleration = 5f;
    /// <summary>
    /// Threshold compared against the scaled relative collision speed in OnCollisionEnter; any
    /// value above it kills.
    /// </summary>
    public float KillSpeedKMH = 40f;
    /// <summary>
    /// Recomputed every FixedUpdate from isAlive, then cleared by the fall, wave and photo timers;
    /// only controllable autonomous peds steer themselves.
    /// </summary>
    public bool IsControllable = true;

    public bool isAlive = true;

    public Color[] SwapColors;
    public ParticleSystem Blood;
    public ParticleSystem BloodSplash;
    public Color32 ColorHair;
    public Color32 ColorTorso;
    public Color32 ColorLegs;

    /// <summary>
    /// Incremented once per Start, shared by all instances.
    /// </summary>
    public static int Count;

    #endregion

    #region Private Fields

    /// <summary>
    /// Set for the lifetime of one Scream coroutine; guards the shared ScreamingPeopleCount so it
    /// is decremented exactly once.
    /// </summary>
    private bool isScreaming;
    private bool IsBeingShot;
    /// <summary>
    /// Seconds since FireFromCannon, used by FixedUpdate to decide when the projectile explodes.
    /// </summary>
    private float shootingTime;
    private bool isBrave;
    private float rotateSpeed;

    /// <summary>
    /// Counts OnEnable calls so the first enable can be told apart from later re-enables.
    /// </summary>
    private int enableCount;

    /// <summary>
    /// Number of Racetrack triggers currently overlapped, kept by OnTriggerEnter/OnTriggerExit.
    /// </summary>
    private int trackCollisions;
    private int safeDist;
    private int safeDistSqr;
    private int safeSpeed;
    /// <summary>
    /// Extra multiplier on force ramp-up used only while fleeing a car.
    /// </summary>
    private float hurryMagnifier;

    private bool isFacingCar = true;

    private float MaxForceLimit = 50f;
    /// <summary>
    /// MaxForceLimit scaled by body mass in Start, the cap ClampForce applies to any requested
    /// force.
    /// </summary>
    private float MaxForce;
    private float MaxForceSquared;
    private float wantForce;
    /// <summary>
    /// Current applied force magnitude, carried over between ClampForce calls so wandering,
    /// returning and fleeing all ramp from the same value.
    /// </summary>
    private float curForce;
    /// <summary>
    /// Centre of the ObserverArea trigger last exited, the target when steering back.
    /// </summary>
    private Vector3 origin;

    private Texture2D colorSwapTex;
    private Color[] spriteColors;

    private const string DeadObserverTag = "DeadObserver";

    private float fallingDownTimeout;
    private float fallenTimeout;
    private float gettingUpTimeout;

    private float timeToNextMove = -1f;
    private float timeToNextPhoto = -1f;
    private float disableAnimatorAfter = -1f;
    private float timeToNextUpdate = 0.1f;
    /// <summary>
    /// Starts at 1, so a new pedestrian stands still for its first second as if taking a photo.
    /// </summary>
    private float timeTillPhotoTaken = 1f;

    private bool isPaused;
    private float audioPitch = 1f;
    private float lastAudioPitch = -1f;

    private int cameraType;
    private Vector2 randomForce;
    private float randomForceTimeLeft;
    private float timeToNextWave;
    private float timeTillWaving;

    /// <summary>
    /// Squared distance to the car's predicted position; starts large so no photo fires before the
    /// first measurement.
    /// </summary>
    private float sqrDistToCar = 20000f;

    private Vector3 myPosition;

    private float randomSleepTime;
    private float randomActTime;

    bool isSubscribed;

    bool leftArea;

    bool hasObArea;

    Collider[] explosionVictims = new Collider[16];

    #region Reuse

    private Vector2 carEscapeForce;
    private bool isEscapingCar;
    /// <summary>
    /// Last Speed value sent to the animator; -1 forces the first send.
    /// </summary>
    private float lastAnimatorSpeed = -1f;

    private const string CarTag = "Car";
    private const string ColdWeaponTag = "ColdWeapon";

    private float velMagnitude;

    /// <summary>
    /// Shared delay that lines up the shutter sound with the flash tween's 0.15 s delay in
    /// TakePhoto.
    /// </summary>
    private static readonly WaitForSeconds CameraSoundDelay = new WaitForSeconds(0.15f);

    #endregion

    #endregion

    #region MonoBehaviour'

    /// <summary>
    /// Rolls this pedestrian's traits. For a non-autonomous ped, MaxForce = 40 * 0.25 = 10, so
    /// MaxForceSquared = 100; autonomous ones draw mass 0.15–0.35 and limit 30–49. About one in
    /// five becomes brave and never flees.
    /// </summary>
    private void Start()
    {
        BulletTrail.gameObject.SetActive(false);
        Count++;

        if (IsAutonomous)
        {
            rbAlive.mass = Random.Range(0.15f, 0.35f);
            MaxForceLimit = Random.Range(30, 50);
        } else {
            MaxForceLimit = 40;
            rbAlive.mass = 0.25f;
        }
        isBrave = Random.value > 0.8f;
        MaxForce = MaxForceLimit * rbAlive.mass;
        MaxForceSquared = MaxForce * MaxForce;
        safeDist = Random.Range(10, 20);
        timeToNextPhoto = Time.time + Random.Range(1f, 15f);
        safeDistSqr = safeDist * safeDist;
        safeSpeed = Random.Range(15, 50);
        rotateSpeed = Random.Range(1.5f, 10f);
        hurryMagnifier = Random.Range(2f, 4f);
        cameraType = Random.Range(0, CameraSounds.Length);
        timeToNextWave = Random.Range(0f, 3f);
        timeToNextMove = Random.Range(0f, 5f);
        timeToNextPhoto = Random.Range(1f, 5f);
        AliveAnimator.SetFloat("DeathOffset", Random.Range(0, 4));
        AliveAnimator.SetBool("Mirror", Random.value > 0.5f);

        ApplyMaterialBlock();

        rbAlive = GetComponent<Rigidbody>();
        if (rbAlive == null)
        {
            Debug.LogError("Rigidbody null for observer!");
        }
        // Particles are stopped here and only restarted by Die, so a live ped shows no blood.
        Blood.Stop();
        BloodSplash.Stop();
        hasObArea = ObArea != null;
    }

    /// <summary>
    /// Why not use MaterialPropertyBlock to swap a color, you might ask?
    /// - Because MaterialPropertyBlock's value seems to not pass to the shader program due to unknown bug probably.
    /// Modifying material's color actually works as a workaround, but it sacrifices a small bit of performance
    /// because it is instanced now.
    ///
    /// So basically we create a color swap texture instead.
    /// </summary>
    private void SwapColor(Color32 from, Color to)
    {
        // Only the red channel of the source colour selects the lookup entry; entries r-3 to r+2
        // are overwritten, e.g. red 100 fills 97 through 102, and indices outside 0–255 are
        // skipped.
        int baseR = from.r;
        for (int r = baseR - 3; r < (baseR + 3); r++)
        {
            if (r < 0 || r > 255) continue;
            spriteColors[r] = to;
            colorSwapTex.SetPixel(r, 0, to);
        }
    }


    /// <summary>
    /// Why not use MaterialPropertyBlock to swap a color, you might ask?
    /// - Because MaterialPropertyBlock's value seems to not pass to the shader program due to unknown bug probably.
    /// Modifying material's color actually works as a workaround, but it sacrifices a small bit of performance
    /// because it is instanced now.
    ///
    /// So basically we create a color swap texture instead.
    /// </summary>
    public void ApplyMaterialBlock()
    {
        new MaterialPropertyBlock();

        // The texture is a 256-entry lookup indexed by red value; point filtering keeps
        // neighbouring entries from blending.
        colorSwapTex = new Texture2D(256, 1, TextureFormat.RGBA32, false, false)
        {
            filterMode = FilterMode.Point
        };

        // Entries start fully transparent, so only the swapped ranges carry a replacement colour.
        for (int i = 0; i < colorSwapTex.width; i++)
        {
            colorSwapTex.SetPixel(i, 0, new Color(0f, 0f, 0f, 0f));
        }

        spriteColors = new Color[colorSwapTex.width];

        // Swap colors for each body part
        SwapColor(ColorHair, GameResources.Instance.RandomPedHairColor());
        SwapColor(ColorTorso, GameResources.Instance.RandomPedBodyColor());
        SwapColor(ColorLegs, GameResources.Instance.RandomPedBodyColor());

        // Call apply at the last to push texture info to GPU,
        // Note: doing right after SetPixel could be slow.
        colorSwapTex.Apply();

        // Let the SpriteRenderer know about the swap.
        SpriteBase.material.SetTexture("_SwapTex", colorSwapTex);
    }

    private Vector4 ColorToVector(Color col)
    {
        return new Vector4(col.r, col.g, col.b, col.a);
    }

    /// <summary>
    /// Editor aid: magenta shows the tracked car, green shows the escape vector computed by the
    /// last FixedUpdate (isEscapingCar is reset each physics step).
    /// </summary>
    private void OnDrawGizmos()
    {
        if (hasObArea && ObArea.HasClosestCar)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(transform.position, ObArea.ClosestCarPos);
        }

        if (isEscapingCar)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(myPosition, myPosition + (Vector3) carEscapeForce);
        }
    }

    /// <summary>
    /// Shared death path for collisions (other set) and Kill (both null). A null car retags the
    /// object as DeadObserver. The push and fall trigger are skipped only when a collision arrives
    /// while a fall is already playing.
    /// </summary>
    private void Die(Collision other, SelteNia.Car car)
    {
        DetachFromArea();

        if (car == null)
        {
            gameObject.tag = DeadObserverTag;
        }

        if (fallingDownTimeout <= 0f || other == null)
        {
            if (other != null)
            {
                // The knock-back is a fifth to three-tenths of the collision's relative velocity;
                // the higher drag makes the body slide to a stop.
                rbAlive.AddForce(other.relativeVelocity * Random.Range(0.2f, 0.3f), ForceMode.Impulse);
                rbAlive.drag = Random.Range(1.5f, 2f);
            }

            AliveAnimator.speed = 1f;
            AliveAnimator.SetTrigger("Fall");

            if (lastAnimatorSpeed > 0f)
            {
                lastAnimatorSpeed = 0f;
                AliveAnimator.SetFloat("Speed", 0f);
            }

            if (Random.value > 0.9f)
            {
                SpeechBubble.SayTo(car, text: RandomText.RandomShortInsult(swearWord: true, distributionMagnifier: Random.value * 0.7f));
            }

            // Integer Random.Range excludes its maximum, so this picks -1 or 0.
            AliveAnimator.SetInteger("HitDirection", Random.Range(-1, 1));

            fallingDownTimeout = 0.5f;
        }

        AliveAnimator.SetBool("Alive", false);

        if (!IsBullet && Random.value > 0.9f)
        {
            SpeechBubble.ShowTo(car, "Dead");
        }

        // Every pedestrian, this one included, receives this event in PedFragged; the sender is
        // filtered out there.
        Msg.Trigger("msg.on_ped_frag", gameObject, other != null ? other.gameObject : null);
        isAlive = false;

        // With blood below 1 the method returns here, so the animator is never scheduled for
        // disabling and IsBullet stays as it was.
        if (ConfigurationState.BloodLevel < 1)
        {
            return;
        }

        Blood.gameObject.SetActive(true);
        Blood.Play();
        BloodSplash.gameObject.SetActive(true);
        BloodSplash.Play();

        IsBullet = false;

        // Update counts this down and then switches off both the animator and this component.
        disableAnimatorAfter = 5f;
    }

    /// <summary>
    /// Projectiles ignore contact with the car that fired them. Any other contact explodes them,
    /// and handling then continues with the normal hit checks below.
    /// </summary>
    private void OnCollisionEnter(Collision other)
    {
        if (IsBullet)
        {
            var bullet = GetComponent<WeaponBullet>();
            if (bullet.Shooter == other.gameObject)
            {
                return;
            }
            else
            {
                ExplodePed();
            }
        }

        if (!isAlive)
        {
            return;
        }

        Car shittyCar = null;

        if (other.gameObject.CompareTag(CarTag))
        {
            shittyCar = other.gameObject.GetComponent<Car>();
        }

        // Relative speed is scaled by 10.8 before comparing with KillSpeedKMH, and cut to a fifth
        // against light or static bodies. A 5 m/s hit gives 54 (kill at the default 40) against a
        // body of mass 3 or more, but only 10.8 against a lighter one. Anything tagged ColdWeapon
        // kills regardless of speed.
        float lol = other.relativeVelocity.magnitude * 10.8f;
        if (other.rigidbody == null || other.rigidbody.mass < 3f)
        {
            lol *= 0.2f;
        }

        if (lol > KillSpeedKMH || other.gameObject.CompareTag(ColdWeaponTag))
        {
            Die(other, shittyCar);
            return;
        }

        // A non-lethal hit knocks the ped over only when its squared relative speed beats a random
        // 4–16 and no fall or lie is already running; Update then walks through the fall, lie and
        // get-up stages.
        if (other.relativeVelocity.sqrMagnitude > Random.Range(4f, 16f) && fallingDownTimeout <= 0f && fallenTimeout <= 0f)
        {
            rbAlive.AddForce(other.relativeVelocity * 0.2f, ForceMode.Impulse);

            AliveAnimator.speed = 1f;
            AliveAnimator.SetTrigger("Fall");
            if (Random.value > 0.9f)
            {
                if (Random.value > 0.5f)
                {
                    SpeechBubble.Say(text: RandomText.RandomShortInsult(swearWord: true, distributionMagnifier: Random.value * 0.7f));
                }
                else
                {
                    SpeechBubble.Say(text: RandomText.RandomCurseWord());
                }
            }
            else
            {
                SpeechBubble.ShowAngry(shittyCar);
            }

            AliveAnimator.SetInteger("HitDirection", Random.Range(-1, 1));

            if (lastAnimatorSpeed > 0f)
            {
                lastAnimatorSpeed = 0f;
                AliveAnimator.SetFloat("Speed", 0f);
            }

            fallingDownTimeout = 0.5f;
            fallenTimeout = Random.Range(0.1f, 1f);
        }
    }

    /// <summary>
    /// Runs at most once per ped. The blood emitters are unparented first so they survive hiding
    /// the graphics and the delayed Destroy.
    /// </summary>
    private void ExplodePed()
    {
        if (hasExploded)
        {
            return;
        }

        hasExploded = true;

        Blood.transform.SetParent(null);
        BloodSplash.transform.SetParent(null);

        // The shooter's Car, if any, is passed along with the explosion position.
        PhysicsUtils.CreateExplosion(GetComponent<WeaponBullet>()?.Shooter?.GetComponent<Car>(), transform.position, 10, 50);

        IsBullet = false;
        GetComponent<Collider>().enabled = false;
        Graphics.SetActive(false);
        Destroy(gameObject, 3f);
    }

    public void Kill()
    {
        if (isAlive)
        {
            Die(null, null);
        }
    }

    /// <summary>
    /// Hands the ped's swapped-colour material to the bullet sprite, attaches a WeaponBullet that
    /// remembers its shooter, and deactivates the object until FireFromCannon reactivates it.
    /// </summary>
    public void MakeBullet(SpriteRenderer bulletSpriteRen, GameObject carGO, bool isForHeli)
    {
        DetachFromArea();
        bulletSpriteRen.material = SpriteBase.material;
        AliveAnimator.SetBool("IsBullet", true);
        var weaponBullet = gameObject.AddComponent<WeaponBullet>();
        weaponBullet.IsHeliBullet = isForHeli;
        weaponBullet.Shooter = carGO;
        bulletSpriteRen.enabled = true;
        IsBullet = true;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Removes the ped from its area's roster at most once; clearing hasObArea stops all later
    /// closest-car lookups.
    /// </summary>
    private void DetachFromArea()
    {
        if (hasObArea)
        {
            ObArea.RemovePedestrian(this);
            hasObArea = false;
            ObArea = null;
        }
    }

    /// <summary>
    /// Animation-side state machine. Each stage (dead countdown, falling, lying, getting up)
    /// returns early, so later stages and the photo and wave scheduling wait until the earlier
    /// timers expire.
    /// </summary>
    private void Update()
    {
        var dt = Time.deltaTime;

        var pitch = audioPitch * Time.timeScale;
        if (lastAudioPitch != pitch)
        {
            audioPitch = pitch;
            lastAudioPitch = pitch;
        }

        // not the most optimal, but should suffice
        if (disableAnimatorAfter > 0f)
        {
            disableAnimatorAfter -= dt;
            if (disableAnimatorAfter <= 0f)
            {
                AliveAnimator.enabled = false;
                enabled = false;
            }
            return;
        }

        // Falling lasts the 0.5 s set by the hit. Afterwards the shadow drops and control returns
        // only if still alive.
        if (fallingDownTimeout > 0f)
        {
            IsControllable = false;

            fallingDownTimeout -= dt;
            if (fallingDownTimeout <= 0f)
            {
                ObserverShadow.SetHeight(0.6f);
                IsControllable = isAlive;
            }

            return;
        }

        // Lying lasts the random 0.1–1 s set on a non-lethal hit, then triggers the get-up
        // animation for 1.5 s.
        if(fallenTimeout > 0f)
        {
            fallenTimeout -= dt;
            IsControllable = false;


            if (fallenTimeout <= 0)
            {
                AliveAnimator.SetTrigger("GetUp");

                gettingUpTimeout = 1.5f;
            }

            return;
        }
        
        if (gettingUpTimeout > 0f)
        {
            gettingUpTimeout -= dt;
            IsControllable = false;

            if (gettingUpTimeout <= 0)
            {
                ObserverShadow.SetHeight(1.8f);
                IsControllable = true;
            }

            return;
        }

        // Playback rate follows walking speed, clamped to 1–2, e.g. velocity 1 gives 1.5. The
        // Speed parameter is only re-sent when it changes by more than 0.03.
        AliveAnimator.speed = Mathf.Min(2f, Mathf.Max(1f, velMagnitude * 1.5f));
        if (Mathf.Abs(lastAnimatorSpeed - velMagnitude) > 0.03f)
        {
            lastAnimatorSpeed = velMagnitude;
            AliveAnimator.SetFloat("Speed", velMagnitude);
        }

        if (!IsAutonomous)
        {
            return;
        }

        var curtime = Time.time;

        // A photo needs the ped facing the car within a squared distance of 200 (about 14 units).
        // Taking a photo and waving each push both schedules forward, so the two rarely overlap.
        if (timeToNextPhoto <= curtime && isFacingCar && sqrDistToCar < 200)
        {
            TakePhoto();
            timeToNextPhoto = curtime + Random.Range(5f, 15f);
            timeToNextWave = curtime + Random.Range(4f, 15f);
        }

        if (timeToNextWave < curtime)
        {
            Wave();
            timeToNextWave = curtime + Random.Range(4f, 15f);
            timeToNextPhoto = curtime + Random.Range(5f, 15f);
        }
    }

    /// <summary>
    /// Adjusts the shared visibleObservers counter and logs the new total.
    /// </summary>
    private void OnBecomeVisible()
    {
        visibleObservers++;
        Debug.LogErrorFormat("Observer is now visible: {0}", visibleObservers);
    }

    private void OnBecomeInvisible()
    {
        visibleObservers--;
        Debug.LogErrorFormat("Observer is now visible: {0}", visibleObservers);
    }

    /// <summary>
    /// Physics-side behaviour: projectile timing, then wave and photo freezes, random wandering,
    /// and reaction to the closest car.
    /// </summary>
    private void FixedUpdate()
    {
        var sceneTime = Time.time;

        isEscapingCar = false;

        if (isPaused || hasExploded)
        {
            return;
        }

        var dt = Time.fixedDeltaTime;

        if (IsBeingShot)
        {
            shootingTime += dt;
        }

        IsControllable = isAlive;

        if (!isAlive && !IsBullet)
        {
            return;
        }

        velMagnitude = rbAlive.velocity.magnitude;

        // A projectile explodes after 0.5 s of flight, or once it has flown over 0.1 s and slowed
        // below 5 units per second.
        if ((IsBullet && IsBeingShot && shootingTime > 0.5f) || (shootingTime > 0.1f && velMagnitude < 5f))
        {
            ExplodePed();
        }

        if (timeTillWaving > 0f)
        {
            timeTillWaving -= dt;
            IsControllable = false;
            return;
        }

        if(timeTillPhotoTaken > 0f)
        {
            timeTillPhotoTaken -= dt;
            IsControllable = false;
            return;
        }
        
        if (!IsAutonomous || !IsControllable || IsBullet)
        {
            return;
        }

        // A wander cycle picks a random direction with magnitude 15–150 times mass, e.g. 3.75–37.5
        // at mass 0.25, before ClampForce caps it. It pushes for 0.1–3 s, and the next cycle
        // starts 1–5 s after the push ends.
        if (timeToNextMove <= 0f)
        {
            // instantly modify force values to prevent CPU wasting time for No reasons.
            randomForce = Random.insideUnitCircle.normalized * Random.Range(5f, 50f) * 3f * rbAlive.mass;
            randomForceTimeLeft = Random.Range(0.1f, 3f);
            timeToNextMove = randomForceTimeLeft + Random.Range(1f, 5f);
        } else
        {
            timeToNextMove -= dt;
        }


        // time to move. let's do this.
        if (randomForceTimeLeft > 0f)
        {
            rbAlive.AddForce(ClampForce(randomForce, dt));
            randomForceTimeLeft -= dt;
        }


        myPosition = transform.position;

        if (!hasObArea || !ObArea.HasClosestCar)
        {
            return;
        }

        // Everything below needs an area that currently tracks a car.
        var closestCar = ObArea.ClosestCar;
        var cp = closestCar.CarPhysics;
        var closestCarPos = ObArea.ClosestCarPos;

        // The distance is refreshed when the random update interval runs out, or every step once
        // it has lapsed; the branches below re-arm the interval.
        if (timeToNextUpdate > 0f)
        {
            timeToNextUpdate -= dt;
            if (timeToNextUpdate <= 0f)
            {
                // Measured against the car's position plus its velocity vector, so fast cars look
                // closer.
                sqrDistToCar = Vectors.QuickSqrMagnitude((Vector2)closestCarPos + cp.Velocity, (Vector2)myPosition);
            }
        } else
        {
            sqrDistToCar = Vectors.QuickSqrMagnitude((Vector2)closestCarPos + cp.Velocity, (Vector2)myPosition);
        }

        // The ped stays put and turns toward the car unless three things hold at once: it is
        // timid, the car is within safeDist (e.g. 15 gives 225 squared), and the car is faster
        // than safeSpeed. Otherwise it flees.
        if (isBrave || sqrDistToCar > safeDistSqr || cp.SpeedKMH < safeSpeed)
        {
            // smoothly rotate observer towards the car
            rbAlive.MoveRotation(Quaternion.Lerp(rbAlive.rotation, Quaternion.LookRotation(Vector3.forward, closestCarPos - myPosition), dt * rotateSpeed));
            isFacingCar = true;

            if (leftArea)
            {
                // get back to area step-by-step
                rbAlive.AddForce(ClampForce(origin - myPosition, dt));
            }

            // don't update it often, to save CPU time :p
            if (timeToNextUpdate <= 0f)
            {
                timeToNextUpdate = Random.Range(0.05f, 0.25f);
            }
        } else
        {
            // Fleeing disables photos through isFacingCar; roughly 1% of physics steps show a
            // scared or insulting bubble.
            isFacingCar = false;

            if (Random.value < 0.01f)
            {
                if (Random.value > 0.5f)
                {
                    SpeechBubble.ShowScared(ObArea.ClosestCar);
                } else
                {
                    SpeechBubble.SayTo(ObArea.ClosestCar,
                        text: RandomText.RandomShortInsult(swearWord: true,
                            distributionMagnifier: Random.value * 0.7f));
                }
            }

            // car coming to hit me? let's scape then!
            var scapeForce = -(closestCarPos - myPosition) * Random.Range(0.3f, 5f);
            carEscapeForce = scapeForce;
            isEscapingCar = true;
            rbAlive.MoveRotation(Quaternion.Lerp(rbAlive.rotation, Quaternion.LookRotation(Vector3.forward, scapeForce), dt * 2));
            rbAlive.AddForce(ClampForce(scapeForce, dt, true), ForceMode.Force);

            if (timeToNextUpdate <= 0f)
            {
                timeToNextUpdate = Random.Range(0.1f, 0.3f);
            }
        }
    }

    /// <summary>
    /// Ignored while a wave is already playing; otherwise it freezes movement for 1.5 s and cancels
    /// any wander push.
    /// </summary>
    public void Wave()
    {
        if (timeTillWaving > 0f) return;

        AliveAnimator.SetTrigger("Wave");
        AliveAnimator.speed = Random.Range(0.7f, 1f);
        timeTillWaving = 1.5f;
        randomForceTimeLeft = 0f;
    }

    /// <summary>
    /// Caps the magnitude at MaxForce and eases curForce toward it. With MaxForce 10, dt 0.02 and
    /// acceleration 5, curForce rises 0.1 per step, or 0.3 with a hurry magnifier of 3. The
    /// returned vector keeps the requested direction.
    /// </summary>
    public Vector2 ClampForce(Vector2 force, float dt, bool hurry = false)
    {
        var mag = force.magnitude;
        if (mag > MaxForce)
        {
            mag = MaxForce;
        }
        wantForce = mag;
        var sMagnitude = hurry ? hurryMagnifier : 1f;
        curForce = Mathf.MoveTowards(curForce, wantForce, dt * MotionForceAcceleration * sMagnitude);
        return force.normalized * curForce;
    }

    /// <summary>
    /// Takes a photo (if isn't already doing it)
    /// </summary>
    /// <returns>true, if photo started being taken, false otherwise</returns>
    public bool TakePhoto()
    {
        // Returns false while the previous 1 s photo freeze is still running.
        if (timeTillPhotoTaken > 0f) return false;

        timeTillPhotoTaken = 1f;
        randomForceTimeLeft = 0f;
        AliveAnimator.speed = 1f;

        if (lastAnimatorSpeed > 0f)
        {
            AliveAnimator.SetFloat("Speed", 0f);
            lastAnimatorSpeed = 0f;
        }

        AliveAnimator.SetTrigger("TakePhoto");
        if (hasObArea && Random.value > 0.9f)
        {
            SpeechBubble.ShowHappy(ObArea.ClosestCar);
        }

        StartCoroutine(PlayCameraSound());

        // The flash alpha tweens from 1 to 0 over 0.25 s, starting after the same 0.15 s delay as
        // the shutter sound.
        var anim = LeanTween.value(gameObject, 1f, 0f, 0.25f);
        anim.delay = 0.15f;
        anim.setOnUpdate(UpdateCameraFlash);

        return true;
    }

    private IEnumerator PlayCameraSound()
    {
        yield return CameraSoundDelay;

        AudioResources.PlayPedestrianEffect(CameraSounds[cameraType], transform.position, 1f);

        if (ConfigurationState.PedestriansTakeScreenshots == 1)
        {
            // taking screenshot here to avoid including the player's twitter message sound (since it also uses AudioSource)
            TakeScreenshot();
        }
    }

    /// <summary>
    /// Never fires in photo mode. A ped whose closest car is the player triggers it half the time;
    /// a non-autonomous ped always does.
    /// </summary>
    private void TakeScreenshot()
    {
        if (GameRuntime.GetBool(Const.PHOTO_MODE))
        {
            return;
        }

        if (IsAutonomous)
        {
            if (ObArea != null && ObArea.ClosestCar.IsPlayer && Random.value > 0.5f)
            {
                SteamStats.TakeScreenshot();
            }
        } else // I take my own photo
        {
            SteamStats.TakeScreenshot();
        }
    }

    /// <summary>
    /// Reactivates the ped deactivated by MakeBullet and starts the flight timer read by
    /// FixedUpdate. Each call multiplies the sphere collider radius by 3.
    /// </summary>
    public void FireFromCannon()
    {
        gameObject.SetActive(true);

        // body go boom boom boom... heheheh~~!
        IsBeingShot = true;
        BulletTrail.gameObject.SetActive(true);

        AudioResources.PlayPedestrianEffect(ScreamSounds.RandomFrom(), transform.position, 1f);
        GetComponent<SphereCollider>().radius *= 3;
        
    }

    private void UpdateCameraFlash(float f)
    {
        CameraFlash.color = new Color(1f, 1f, 1f, f);
    }

    /// <summary>
    /// Re-entering an ObserverArea trigger stops the pull back toward origin in FixedUpdate.
    /// </summary>
    private void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.CompareTag("Racetrack"))
        {
            trackCollisions++;

            return;
        }

        if (col.gameObject.CompareTag("ObserverArea"))
        {
            leftArea = false;
        }
    }

    private void OnTriggerExit(Collider col)
    {
        if (col.gameObject.CompareTag("Racetrack"))
        {
            trackCollisions--;

            return;
        }

        if (col.gameObject.CompareTag("ObserverArea"))
        {
            origin = col.transform.position;

            leftArea = true;
        }
    }

    /// <summary>
    /// A different pedestrian's death within 5 units (squared 25) makes this one scream 30% of the
    /// time. This needs blood on, an active object, an autonomous non-projectile ped not already
    /// screaming, and fewer than five screamers overall.
    /// </summary>
    private void PedFragged(GameObject ped, GameObject car)
    {
        if (ConfigurationState.BloodLevel < 1 || !gameObject.activeInHierarchy)
        {
            return;
        }

        if (ped != gameObject && IsAutonomous && !IsBullet && !isScreaming && Random.value > 0.7f && ScreamingPeopleCount < 5 &&
            Vectors.QuickSqrMagnitude((Vector2)ped.transform.position, (Vector2)gameObject.transform.position) < 25.0f)
        {
            StartCoroutine(Scream(Random.Range(0, 2f)));
        }
    }

    /// <summary>
    /// Screams with a delay.
    /// </summary>
    /// <param name="delay">delay in seconds</param>
    private IEnumerator Scream(float delay)
    {
        isScreaming = true;
        ScreamingPeopleCount++;

        yield return new WaitForSeconds(delay);

        var audio = ScreamSounds.RandomFrom();
        AudioResources.PlayPedestrianEffect(audio, transform.position, 0.5f);

        yield return new WaitForSeconds(audio.length);

        if (isScreaming)
        {
            ScreamingPeopleCount--;
            isScreaming = false;
        }
    }

    /// <summary>
    /// Waits, then decrements the shared scream counter with no isScreaming check.
    /// </summary>
    private IEnumerator DecreaseScreamingPeopleCountAfter(float time)
    {
        yield return new WaitForSeconds(time);

        ScreamingPeopleCount--;
    }

    #endregion

    #region Messages

    private bool subscribedToPause;

    private void OnPause()
    {
        isPaused = true;
    }

    private void OnUnpause()
    {
        isPaused = false;
    }

    /// <summary>
    /// Switching blood to 0 revives a dead ped: it undoes what Die turned off, re-enabling the
    /// animator, this component and the collider, and clears existing blood particles.
    /// </summary>
    private void OnBloodToggle(int bloodLevel)
    {
        if (bloodLevel == 0 && !isAlive)
        {
            isAlive = true;
            disableAnimatorAfter = -1f;
            AliveAnimator.enabled = true;
            enabled = true;

            AliveAnimator.SetBool("Alive", true);

            GetComponent<SphereCollider>().enabled = true;

            Blood.Stop();
            Blood.Clear(true);
            BloodSplash.Stop();
            BloodSplash.Clear(true);
        }
    }

    public static int ScreamingPeopleCount = 0;

    public static int visibleObservers = 0;

    /// <summary>
    /// Coroutines are stopped here, so a pending Scream never reaches its own decrement; the
    /// isScreaming check does it instead.
    /// </summary>
    private void OnDestroy()
    {
        isAlive = false;
        CancelInvoke();
        StopAllCoroutines();

        if (isScreaming)
        {
            ScreamingPeopleCount--;
            isScreaming = false;
        }

        Msg.Unsubscribe("msg.on_ped_frag", PedFragged);

        // Pause handlers are removed only if OnEnable actually added them.
        if (subscribedToPause)
        {
            Msg.Unsubscribe("msg.on_pause", OnPause);
            Msg.Unsubscribe("msg.on_unpause", OnUnpause);
        }

        Msg.Unsubscribe("msg.on_toggle_blood", OnBloodToggle);
    }

    // reuse
    private void OnEnable()
    {
        if (hasObArea)
        {
            if (enableCount++ > 0 && ObArea.HasClosestCar)
            {
                rbAlive.MoveRotation(
                    Quaternion.LookRotation(Vector3.forward, ObArea.ClosestCarPos - transform.position));
            }
        }

        timeToNextUpdate = 0f;

        // Subscribes once per object lifetime even though OnEnable can run many times; OnDestroy
        // undoes these subscriptions.
        if (!isSubscribed)
        {
            isSubscribed = true;

            Msg.Subscribe("msg.on_ped_frag", PedFragged);

            if (GameRuntime.GetBool(Const.OBSERVERS_PAUSABLE))
            {
                Msg.Subscribe("msg.on_pause", OnPause);
                Msg.Subscribe("msg.on_unpause", OnUnpause);
                subscribedToPause = true;
            }

            Msg.Subscribe("msg.on_toggle_blood", OnBloodToggle);
        }
    }
    #endregion
}
