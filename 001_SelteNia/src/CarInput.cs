/*
 * Supplies a car's driving inputs, either from an ICarIntelligence component or from a Rewired
 * Player, and weakens them according to a stackable side-effect count. Initialize must run first.
 * It decides between AI and human control, and for a positive PlayerNumber it binds Rewired player
 * PlayerNumber - 1, switches input categories to Race and checks the bindings. Callers poll the
 * Get methods each step, Update handles one-shot buttons, and LateUpdate applies the vibration
 * gathered that frame. In photo mode, the values captured by OnPause replace live input.
 */
using SelteNia;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarInput : MonoBehaviour
{
  private SelteNia.Car car;
  private ICarIntelligence carAi;
  private bool ai;
  public Player Player;
  public AnimationCurve AccelerationCurve;
  public bool ForceFullThrottle;
  public bool ForceInverseSteering;
  public float MaxSteeringSideEffect = 0.25f;
  private float steeringSideEffect;
  private bool hasPlayer;
  private bool isJumping;
  private int sideEffects;
  private int rewiredPlayerNumber;
  private float sideEffectDirection;
  private bool isControllerInUse;
  private bool canUseNitro;
  private float vibration;
  private float lastForcedVibrationTime;
  private float lastAccel;
  private float prevSteering;
  private float pauseSteering;
  private float pauseAcceleration;
  private bool pauseNitroPressed;
  private bool isSubscribedInputChange;

  public bool SideEffectAllows
  {
    get
    {
      // With n side effects, the input only passes when a random value beats Lerp(0.2, 1, n *
      // 0.1). For n = 3 the threshold is 0.44, so the input passes about 56% of the time. At 10 or
      // more the threshold is 1, and Random.value never exceeds 1. Each call rolls again.
      return this.sideEffects == 0 || UnityEngine.Random.value > Mathf.Lerp(0.2f, 1f, (float) this.sideEffects * 0.1f);
    }
  }

  public void AddSideEffect()
  {
    ++this.sideEffects;
    // Every added side effect picks the drift direction again at random, either +1 or -1, and
    // GetSteeringAfterSideEffects uses it.
    this.sideEffectDirection = Mathf.Sign(UnityEngine.Random.value - 0.5f);
  }

  public void RemoveSideEffect()
  {
    --this.sideEffects;
    // Calls are expected to pair with AddSideEffect. The count is not clamped, and an error is
    // only logged once it drops below zero.
    if (this.sideEffects >= 0)
      return;
    Debug.LogError("Car physics Sideeffects is negative!", this.gameObject);
  }

  /// <summary>
  /// While the coroutine runs, brake and steering return 0 and the handbrake returns false.
  /// </summary>
  internal void IsJumpingFor(float duration) => this.StartCoroutine(this.JumpFor(duration));

  private IEnumerator JumpFor(float duration)
  {
    this.isJumping = true;
    yield return new WaitForSeconds(duration);
    this.isJumping = false;
  }

  public void AddVibration(float amt)
  {
    // Keeps only the strongest request since the last LateUpdate, which consumes the value and
    // resets it to zero.
    if (!this.isControllerInUse || ConfigurationState.Vibration == 0 || amt <= this.vibration)
      return;
    this.vibration = amt;
  }

  public void Initialize()
  {
    this.canUseNitro = RaceMode.CanUseNitro;
    this.car = this.GetComponent<SelteNia.Car>();
    // AI also drives human cars in demo mode or in the debug fast-AI race, and carAi is only
    // fetched in that case.
    this.ai = this.car.IsAI || ConfigurationState.DemoMode == 1 || GameRuntime.GetBool(Const.R_DEBUG_FAST_AI_RACE, false);
    if (this.ai)
      this.carAi = this.GetComponent<ICarIntelligence>();
    // A car with no positive PlayerNumber gets no Rewired Player, so the human branches of the
    // getters return neutral values.
    if (this.car.PlayerNumber <= 0)
      return;
    this.rewiredPlayerNumber = this.car.PlayerNumber - 1;
    this.hasPlayer = true;
    Msg.Trigger("msg.on_input_activate_cat", "Race");
    Msg.Trigger("msg.on_input_deactivate_cat", "Menu");
    Msg.Trigger("msg.on_input_deactivate_cat", "Pedestrian");
    // This flag tells OnDisable whether the input-mapper subscription has to be removed.
    this.isSubscribedInputChange = true;
    Msg.Subscribe("msg.on_input_mapper_hidden", new UnityEngine.Events.UnityAction(this.OnInputChanged));
    // Called once here to fetch the Player and check bindings. It runs again every time the input
    // mapper closes.
    this.OnInputChanged();
  }

  private void ValidateBindings()
  {
    List<ActionElementMap> actionElementMapList = new List<ActionElementMap>();
    bool throttleBound = this.Player.controllers.maps.GetElementMapsWithAction(1, true, actionElementMapList) > 0;
    bool brakeBound = this.Player.controllers.maps.GetElementMapsWithAction(2, true, actionElementMapList) > 0;
    bool steerBound = this.Player.controllers.maps.GetElementMapsWithAction(0, true, actionElementMapList) > 0;
    bool pauseBound = this.Player.controllers.maps.GetElementMapsWithAction(3, true, actionElementMapList) > 0;
    // If any of the four checked actions has no element map, the dialog coroutine is started.
    if (throttleBound && brakeBound && steerBound && pauseBound)
      return;
    this.StartCoroutine(this.ShowMissingInputDialog());
  }

  private IEnumerator ShowMissingInputDialog()
  {
    // Waits one second, then checks every 0.1 s until no loading screen, dialog, tutorial or photo
    // mode is showing.
    yield return new WaitForSeconds(1f);
    while (LoadingScreen.Instance.IsVisible || DialogInput.Instance.IsVisible || TutorialPanel.IsVisible || GameRuntime.GetBool(Const.R_PHOTO_MODE))
      yield return new WaitForSeconds(0.1f);
    Msg.Trigger("msg.on_show_pause_panel", "Incomplete Bindings");
    // WaitForSecondsRealtime still advances when Time.timeScale is 0.
    yield return new WaitForSecondsRealtime(0.2f);
    DialogInput.Instance.ShowInformationDialog(string.Format("Hey, looks like Player {0} ({1}) is missing some controller bindings! Go to Settings > Input and review Race controls to fix this!", this.car.Racer.PlayerNumber, this.car.Racer.Name), null);
    DialogInput.Instance.Shake();
  }

  private void OnFirePressed(InputActionEventData data)
  {
    // The call is skipped when time is nearly frozen, controls are locked or there is no weapon.
    // When side effects block the input, AI cars never fire, but player cars still fire about half
    // the time.
    if (Time.timeScale <= 0.01f || this.car.CarPhysics.ControlsLocked || this.car.Weapon == null || !this.SideEffectAllows && (!this.car.IsPlayer || UnityEngine.Random.value <= 0.5f))
      return;
    this.car.Weapon.FirePressed();
  }

  private void OnFireReleased(InputActionEventData data)
  {
    if (this.car.Weapon == null)
      return;
    this.car.Weapon.FireReleased();
  }

  public void Vibrate(float amount, float duration = 0.2f)
  {
    // Only fires when the last active controller was a joystick and the vibration setting equals
    // the enable value. Both motors, 0 and 1, get the same amount.
    if (!this.hasPlayer || !this.isControllerInUse || ConfigurationState.Vibration != const_int.VIBRATION_ENABLE)
      return;
    this.Player.SetVibration(0, amount, duration);
    this.Player.SetVibration(1, amount, duration);
  }

  private void OnResetCar() => Msg.Trigger("msg.on_reset_car", this.gameObject);

  private void OnShowCar(InputActionEventData data)
  {
    Msg.Trigger("msg.on_show_car_in_race", this.gameObject);
  }

  private void OnChangeCamera()
  {
    if (GameRuntime.GetBool(Const.R_IS_IN_TRACK_EDITOR))
      return;
    Msg.Trigger("msg.on_switch_camera", this.gameObject);
  }

  private void OnChangeCameraZoom()
  {
    Msg.Trigger("msg.on_switch_zoom", this.gameObject);
  }

  public float GetAccelerationAxis()
  {
    // Full throttle bypasses both the input source and the side effects.
    if (this.ForceFullThrottle)
      return 1f;
    if (this.ai)
      this.lastAccel = this.carAi.GetAcceleration();
    else if (this.hasPlayer)
      this.lastAccel = !GameRuntime.GetBool(Const.R_PHOTO_MODE) ? this.Player.GetAxis(1) : this.pauseAcceleration;
    // Pulls the value toward half. A human with 5 side effects and input 1 gets Lerp(1, 0.5, 0.05)
    // = 0.975, and an AI gets 0.9375. Because Lerp clamps, the reduction stops at half.
    if (this.sideEffects > 0)
      this.lastAccel = Mathf.Lerp(this.lastAccel, this.lastAccel * 0.5f, (float) this.sideEffects * (!this.ai ? 0.01f : 0.025f));
    return this.lastAccel;
  }

  public float GetBrakeAxis()
  {
    if (this.isJumping)
      return 0.0f;
    if (this.ai)
      return this.carAi.GetBrake();
    if (!this.hasPlayer)
      return 0.0f;
    // Under forced full throttle, human braking is halved. AI braking is not affected.
    return this.ForceFullThrottle ? this.Player.GetAxis(2) * 0.5f : this.Player.GetAxis(2);
  }

  public bool GetHandbrake()
  {
    // Returns false for cars with neither AI nor a human player.
    if (!this.SideEffectAllows || this.ForceFullThrottle || this.isJumping || !this.ai && !this.hasPlayer)
      return false;
    return this.ai ? this.carAi.GetHandbrake() : this.Player.GetButton(5);
  }

  public bool GetNitro()
  {
    if (!this.canUseNitro || !this.SideEffectAllows)
      return false;
    if (this.ai)
      return this.carAi.GetNitro();
    if (!this.hasPlayer)
      return false;
    return !GameRuntime.GetBool(Const.R_PHOTO_MODE) ? this.Player.GetButton(18) : this.pauseNitroPressed;
  }

  public float GetSteeringAxis()
  {
    if (this.isJumping)
      return 0.0f;
    if (this.ai)
    {
      // prevSteering keeps the value before side effects, which is what OnPause freezes for photo
      // mode.
      this.prevSteering = this.carAi.GetSteering();
      return this.GetSteeringAfterSideEffects(this.prevSteering);
    }
    if (!this.hasPlayer)
      return 0.0f;
    if (GameRuntime.GetBool(Const.R_PHOTO_MODE))
    {
      this.prevSteering = this.pauseSteering;
    }
    else
    {
      this.prevSteering = !this.ForceInverseSteering ? this.Player.GetAxisRaw(0) : -this.Player.GetAxisRaw(0);
    }
    return this.GetSteeringAfterSideEffects(this.prevSteering);
  }

  private float GetSteeringAfterSideEffects(float steering)
  {
    float clampedSteering = Mathf.Clamp(steering, -1f, 1f);
    if (this.sideEffects > 0)
    {
      // For example, a human with 3 side effects and direction -1 gets -0.06, so full right
      // steering 1 becomes 0.94. An AI with 3 side effects gets 0.27, which is clamped to
      // MaxSteeringSideEffect, 0.25 by default.
      this.steeringSideEffect = Mathf.Clamp(this.sideEffectDirection * (float) this.sideEffects * (!this.ai ? 0.02f : 0.09f), -this.MaxSteeringSideEffect, this.MaxSteeringSideEffect);
      return Mathf.Clamp(clampedSteering + this.steeringSideEffect, -1f, 1f);
    }
    return clampedSteering;
  }

  private void OnPause(string who)
  {
    // Only human cars with at least one joystick capture the last steering, acceleration and nitro
    // state. The getters return these captured values while photo mode is on.
    if (!this.hasPlayer || this.Player.controllers.joystickCount <= 0)
      return;
    this.Player.StopVibration();
    this.pauseSteering = this.prevSteering;
    this.pauseAcceleration = this.lastAccel;
    this.pauseNitroPressed = this.GetNitro();
  }

  private void OnEnable()
  {
    Msg.Subscribe("msg.on_show_pause_panel", new UnityEngine.Events.UnityAction<string>(this.OnPause));
  }

  private void LateUpdate() => this.HandlePassiveVibration();

  private void HandlePassiveVibration()
  {
    // A motor only gets a 0.1 s pulse if it is idle, so a running Vibrate call is not overridden.
    // Clearing the value afterwards means AddVibration must be called again every frame.
    if (!this.hasPlayer || !this.isControllerInUse || this.vibration < 0.001f)
      return;
    float vibration1 = this.Player.GetVibration(0);
    float vibration2 = this.Player.GetVibration(1);
    if (vibration1 < 0.001f)
      this.Player.SetVibration(0, this.vibration, 0.1f);
    if (vibration2 < 0.001f)
      this.Player.SetVibration(1, this.vibration, 0.1f);
    this.vibration = 0.0f;
  }

  private void Update()
  {
    // Nothing is read without a human player or while time is nearly frozen.
    if (!this.hasPlayer || Time.timeScale < 0.01f)
      return;
    // The controller type is checked again every 30 frames. isControllerInUse gates all vibration
    // and is true only for a joystick.
    if (Time.frameCount % 30 == 0)
    {
      Controller lastActiveController = this.Player.controllers.GetLastActiveController();
      this.isControllerInUse = lastActiveController != null && lastActiveController.type == ControllerType.Joystick;
    }
    if (this.Player.GetButtonDown(17))
      this.OnChangeCameraZoom();
    if (this.Player.GetButtonDown(4))
      this.OnChangeCamera();
    // Camera buttons work while controls are locked, but reset, nitro, weapon fire and drop do
    // not.
    if (this.car.CarPhysics.ControlsLocked)
      return;
    if (this.Player.GetButtonDown(6))
      this.OnResetCar();
    if (this.canUseNitro && this.Player.GetButtonDown(18))
      this.car.CarSounds.PlayNitro(AudioResources.Instance.NitroClickClip);
    if (this.Player.GetButtonDown(27))
    {
      if (!this.SideEffectAllows)
        Msg.Trigger("msg.on_hud_message", this.gameObject, "Cannot fire weapon when windshield is covered with flyers!");
      else if (this.car.Weapon.IsEquipped)
        this.car.Weapon.FirePressed();
      else
        Msg.Trigger("msg.on_hud_message", this.gameObject, "Cannot fire weapon, not equipped!");
    }
    if (this.Player.GetButtonUp(27))
      this.car.Weapon.FireReleased();
    if (!this.Player.GetButtonDown(44))
      return;
    if (this.car.Weapon.IsEquipped)
      this.car.Weapon.Weapon.Drop();
    else
      Msg.Trigger("msg.on_hud_message", this.gameObject, "Cannot drop weapon, not equipped!");
  }

  private void OnInputChanged()
  {
    // The Player is fetched again by index, so any change made in the input mapper takes effect.
    this.Player = ReInput.players.GetPlayer(this.rewiredPlayerNumber);
    this.ValidateBindings();
  }

  private void OnDisable()
  {
    // Stops the jump timer and any pending bindings dialog.
    this.CancelInvoke();
    this.StopAllCoroutines();
    Msg.Unsubscribe("msg.on_show_pause_panel", new UnityEngine.Events.UnityAction<string>(this.OnPause));
    if (!this.isSubscribedInputChange)
      return;
    Msg.Unsubscribe("msg.on_input_mapper_hidden", new UnityEngine.Events.UnityAction(this.OnInputChanged));
  }
}
