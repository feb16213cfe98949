/*
 * Acts as the hub of one racing car. Awake finds the car's sibling and child components and wires
 * their references to each other. Initialize must run after Awake and after CarSO, Racer and
 * PlayerNumber are set: it loads every component from CarSO, names the object, registers the car
 * in the static lists and, for a non-AI car in demo or quick-race-AI mode, may attach an AI.
 * OnDestroy undoes that registration. Message-bus handlers, subscribed in OnEnable and dropped in
 * OnDisable, control the racer-name label and a hit statistic.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SelteNia
{
  public class Car : MonoBehaviour
  {
    /// <summary>
    /// Shared by every car instance; psycho cars are never added here in Initialize and never
    /// removed in OnDestroy.
    /// </summary>
    public static List<Car> CarsInGame = new List<Car>();
    /// <summary>
    /// Gets cars that were not AI when Initialize ran; OnDestroy checks IsAI again before removing.
    /// </summary>
    public static List<Car> PlayerCars = new List<Car>();
    public bool IsPsycho;

    [SerializeField] internal AnimationCurve aiDistanceTargetingCurve;
    public CarSO CarSO;
    public Racer Racer;
    public CarSpeechBubble SpeechBubble;
    public bool IsDestroyed;
    public bool IsEngineRunning = true;
    public Driftometer Driftometer;

    private CarTuning tuning;

    [SerializeField] internal LayerMask aiResetOnHit;
    public TextMeshPro RacerName;
    internal float lastGivenDamageTime;
    internal float lastGivenAccumulatedDamage;
    /// <summary>
    /// Window in seconds: a hit that comes within this time of the previous hit adds to the running
    /// total instead of restarting it.
    /// </summary>
    internal const float GivenDamageAccumulationTimeout = 3f;

    public CarGearboxSO Gearbox;
    public bool Initialized;

    public CarPhysics CarPhysics;
    public Checkpoints Checkpoints;
    public int Position;
    public int PlayerNumber;
    public CameraTarget CarCameraTarget;
    public bool RaceEnded;
    public CarInput CarInput;
    public CarWeapon Weapon;
    public CarSounds CarSounds;

    public CarHealth CarHealth;
    public ICarIntelligence CarIntelligence;
    public CarGraphics CarGraphics;
    public CarWheels CarWheels;
    public CarLights CarLights;
    public CarRaceStats RaceStats;

    public int Frags;
    public int DamageGiven;
    public int DamageTaken;
    public Color HumanNameColor;
    public Color AiNameColor;

    public void StopGhostRecording()
    {
      var recorder = this.Checkpoints.Ghost;
      if (recorder == null)
      {
        Debug.LogWarningFormat("Ghost Recorder is null on car {0}", this.name);
        return;
      }

      if (recorder.IsRecording)
      {
        Debug.LogFormat("Recorder is still recording, going to stop it", this.name);
        recorder.EndRecording();
      }
    }


    public GhostData BestLapGhost
    {
      get
      {
        var recorder = this.Checkpoints.Ghost;
        if (recorder == null)
        {
          Debug.LogWarningFormat("Ghost Recorder is null on car {0}", this.name);
          return null;
        }
        var ghost = recorder.BestOwnGhost;
        if (ghost == null)
        {
          Debug.LogWarningFormat("Best Own Ghost is null on recorder {0}", this.name);
        }

        return ghost;
      }
    }

    /// <summary>
    /// The window counts from the last hit, not the first. Example: 2.5 at t=10 returns "2.5"; 1.5
    /// at t=12 returns "4.0"; 1 at t=16 is 4 s after the last hit, so the total restarts and "1.0"
    /// is returned. The invariant culture always writes '.' as the decimal point.
    /// </summary>
    internal string AccumulateGivenDamage(float damage)
    {
      var timeSinceLastGiven = Time.time - lastGivenDamageTime;

      if (timeSinceLastGiven < GivenDamageAccumulationTimeout)
      {
        lastGivenAccumulatedDamage += damage;
      }
      else
      {
        lastGivenAccumulatedDamage = damage;
      }

      lastGivenDamageTime = Time.time;

      return string.Format(CultureInfo.InvariantCulture, "{0:0.0}", lastGivenAccumulatedDamage);
    }

    /// <summary>
    /// A PlayerNumber of 0 or below means AI. ForceAI makes every car AI, so IsAI and IsPlayer can
    /// both be true for the same car.
    /// </summary>
    public bool IsAI => PlayerNumber < 1 || ConfigurationState.ForceAI;

    public bool IsPlayer => PlayerNumber > 0;

    /// <summary>
    /// Deactivates the car at once so it stops taking part in play, and destroys it 0.1 s later;
    /// OnDestroy then removes it from the static lists.
    /// </summary>
    public void DestroyDelayed()
    {
      IsDestroyed = true;
      this.gameObject.SetActive(false);
      Destroy(gameObject, 0.1f);
    }

    /// <summary>
    /// Assumes every looked-up component exists. Weapon and SpeechBubble are not looked up here;
    /// they come from serialized fields.
    /// </summary>
    void Awake()
    {
      RaceStats = new CarRaceStats();

      CarPhysics = GetComponent<CarPhysics>();
      CarHealth = GetComponent<CarHealth>();
      CarGraphics = GetComponentInChildren<CarGraphics>();

      CarSounds = GetComponentInChildren<CarSounds>();
      CarSounds.Car = this;

      CarWheels = GetComponentInChildren<CarWheels>();
      Checkpoints = GetComponent<Checkpoints>();
      CarIntelligence = GetComponent<ICarIntelligence>();

      CarWheels.CarSounds = CarSounds;
      CarWheels.Car = this;


      CarLights = GetComponentInChildren<CarLights>();
      CarLights.Car = this;

      CarCameraTarget = GetComponentInChildren<CameraTarget>();
      Weapon.SpeechBubble = SpeechBubble;
      CarInput = GetComponent<CarInput>();
      CarCameraTarget.CarPhysics = CarPhysics;
      CarPhysics.CarWheels = CarWheels;
      CarPhysics.CarInput = CarInput;
      CarPhysics.RaceStats = RaceStats;
      CarPhysics.CarSounds = CarSounds;
      CarPhysics.CarGraphics = CarGraphics;
      CarPhysics.CarLights = CarLights;
      CarHealth.CarGraphics = CarGraphics;
      CarGraphics.CarPhysics = CarPhysics;
      CarGraphics.CarWheels = CarWheels;
      CarGraphics.Weapon = Weapon;
    }

    void Start()
    {
      if (this.CarSO == null)
      {
        UnityEngine.Debug.LogWarning("CarSO not set for " + this.name);
        return;
      }
    }

    /// <summary>
    /// The int argument is ignored. The label shows only when names are enabled and either the race
    /// mode value is below 30 or the racer is human; in every other case it is hidden.
    /// </summary>
    private void OnToggleRacerNames(int a)
    {
      if (Racer != null && ConfigurationState.ShowRacerNames == 1)
      {
        if (GameRuntime.GetInt(Const.RaceMode) < 30 || Racer.IsHuman)
        {
          RacerName.gameObject.SetActive(true);

          RacerName.SetText(TextUtils.ShortName(Racer.Name));
          // Places the label just past the collider's half width; for example, a capsule 2 wide
          // gives an x offset of 1.5.
          RacerName.rectTransform.anchoredPosition = new Vector2(CarSO.CapsuleColliderSize.x * 0.5f + 0.5f, 0f);

          if (Racer.IsHuman)
          {
            RacerName.color = this.HumanNameColor;
          }
          else
          {
            RacerName.color = this.AiNameColor;
          }
          return;
        }
      }

      RacerName.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clones CarSO before scaling it, so the object other cars may hold is not changed. Example:
    /// times 1.5 and EnginePower 200 give 300. Rigidbody mass is multiplied by its current value,
    /// so a second call compounds. Only CarPhysics receives the new CarSO; components loaded
    /// earlier keep their old values.
    /// </summary>
    public void Resize(float times, float powerAdjustment = 1.0f, float steerAdjustment = 1.0f)
    {
      transform.localScale = new Vector3(times, times, times);
      this.GetComponent<Rigidbody>().mass *= times;

      var resizedSO = this.CarSO.Clone();
      resizedSO.EnginePower = Mathf.RoundToInt(resizedSO.EnginePower * times * powerAdjustment);
      resizedSO.BaseSteerPower = Mathf.RoundToInt(resizedSO.BaseSteerPower * times * steerAdjustment);
      resizedSO.MaxSteerPower = Mathf.RoundToInt(resizedSO.MaxSteerPower * times * steerAdjustment);

      resizedSO.MassKG = Mathf.RoundToInt(resizedSO.MassKG * times);
      this.CarSO = resizedSO;

      this.CarPhysics.CarSO = resizedSO;
    }

    public void Initialize()
    {
      // Load comes first because the name and the later steps read values the components take from
      // CarSO. A null Racer leaves the name ending with an empty segment.
      Load(this.CarSO);
      name = string.Format("Car_{0}_P{1}_{2}", CarSO.Model, PlayerNumber, Racer?.Name);

      if (Racer?.Mission != null)
      {
        RaceStats.SetMission(Racer.Mission);
      }

      SpeechBubble.SetPerson(Racer);
      OnToggleRacerNames(0);

      if (!IsPsycho)
      {
        CarsInGame.Add(this);
      }

      // Enable shadow
      GetComponentInChildren<WithShadow>().Initialize();

      // Setup ghost recorder
      Checkpoints.Ghost = GetComponent<CarGhostRecorder>();

      CarInput.Initialize();

      // For a non-AI car in demo or quick-race-AI mode, an AI is added only when none was found in
      // Awake. Battle mode gets the battle AI and other modes get the race AI.
      if (!IsAI)
      {
        if (ConfigurationState.DemoMode == 1 || GameRuntime.GetBool(Const.QuickRaceAI))
        {
          if (this.CarIntelligence == null)
          {
            Debug.LogWarningFormat("Demo mode, only race AI is being set!");
            if (RaceMode.IsBattle)
            {
              CarIntelligence = this.gameObject.AddComponent<CarIntelligenceBattle>();
            }
            else
            {
              CarIntelligence = this.gameObject.AddComponent<CarIntelligenceRaceIdiot>();
            }
            CarIntelligence.Load(this);
          }
        }
        PlayerCars.Add(this);
      }

      // Only player cars keep their camera target, unless the DemoPlayer2AndUp flag is set.
      if (!IsPlayer && !GameRuntime.GetBool(Const.DemoPlayer2AndUp))
      {
        Destroy(CarCameraTarget.gameObject);
      }

      Initialized = true;
    }

    /// <summary>
    /// Also writes the tuning onto the current CarSO object, so anything that reads CarSO.Tuning
    /// sees it.
    /// </summary>
    public void ApplyTuning(CarTuning t)
    {
      this.tuning = t;
      this.CarSO.Tuning = t;
    }

    private void OnPedFragged(GameObject ped, GameObject car)
    {
      // The stat is counted only when this car made the hit, the car is not AI and the
      // WhichCarIsPlayer flag is set.
      if (car == gameObject && !IsAI)
      {
        if (GameRuntime.GetBool(Const.WhichCarIsPlayer))
        {
          Msg.Trigger("msg.on_increment_stat", "STAT_NUM_PEOPLE_HIT");
        }
      }
    }

    /// <summary>
    /// Gearbox gets its own instance of the shared gearbox resource, so InitializeFor on one car
    /// does not overwrite another car's curves.
    /// </summary>
    private void Load(CarSO so)
    {
      CarPhysics.Load(this);
      CarGraphics.Load(so, IsPlayer);
      CarWheels.Load(so);
      CarLights.Load(so);
      CarSounds.Load(this);
      CarHealth.Load(so);
      if (CarIntelligence != null)
      {
        CarIntelligence.Load(this);
      }

      Weapon.Load(this);

      // Copy shared gearbox thingies
      Gearbox = Instantiate(GameResources.Instance.Gearbox);
      Gearbox.InitializeFor(so);
    }

    private void OnDestroy()
    {
      IsDestroyed = true;
      Initialized = false;

      if (!IsPsycho)
      {
        CarsInGame.Remove(this);
      }
      if (!IsAI)
      {
        PlayerCars.Remove(this);
      }
    }

    /// <summary>
    /// Trails are removed before the teleport so no wheel mark is drawn across the jump. The
    /// transform and the rigidbody are both moved, and the old motion is cleared.
    /// </summary>
    public void MoveTo(Vector2 position)
    {
      CarWheels.KillAllTrails();
      this.transform.position = position;
      CarPhysics.RB.MovePosition(position);
      CarPhysics.ResetInertia();
    }

    public void MoveTo(Vector2 position, Quaternion rotation)
    {
      CarWheels.KillAllTrails();
      this.transform.position = position;
      this.transform.localRotation = rotation;
      CarPhysics.RB.MovePosition(position);
      CarPhysics.RB.MoveRotation(rotation);
      CarPhysics.ResetInertia();
    }

    /// <summary>
    /// When the label is hidden, this re-applies the name rules, so the label can stay hidden.
    /// </summary>
    private void OnToggleUi()
    {
      if (this.RacerName.gameObject.activeSelf)
      {
        this.RacerName.gameObject.SetActive(false);
      }
      else
      {
        OnToggleRacerNames(0);
      }
    }

    void OnEnable()
    {
      Msg.Subscribe("msg.on_toggle_show_racer_names", new UnityAction<int>(OnToggleRacerNames));
      Msg.Subscribe("msg.on_ped_frag", new UnityAction<GameObject, GameObject>(OnPedFragged));
      Msg.Subscribe("msg.on_toggle_whole_ui", new UnityAction(OnToggleUi));
    }

    void OnDisable()
    {
      // Stops pending Invoke calls and coroutines together with the unsubscribes, so nothing runs
      // on a disabled car.
      CancelInvoke();
      StopAllCoroutines();
      Msg.Unsubscribe("msg.on_toggle_show_racer_names", new UnityAction<int>(OnToggleRacerNames));
      Msg.Unsubscribe("msg.on_ped_frag", new UnityAction<GameObject, GameObject>(OnPedFragged));
      Msg.Unsubscribe("msg.on_toggle_whole_ui", new UnityAction(OnToggleUi));
    }

    /// <summary>
    /// The air time from the physics drives both the jump animation and the input lock. Trails and
    /// drift smoke stop so no marks are left while airborne.
    /// </summary>
    public void Jump()
    {
      float airTime = CarPhysics.InitiateJump();
      CarGraphics.AnimateJump(airTime);
      CarInput.IsJumpingFor(airTime);
      CarWheels.StopTrailingFront();
      CarWheels.StopTrailingRear();
      CarWheels.StopDriftSmoke();
    }

    public void FallOff()
    {
      CarPhysics.FallOff();
    }
  }
}
