/*
 * Drives an orthographic camera that follows one player's car, pedestrian or helicopter. Each
 * SetTarget overload stores the subject and its CameraTarget, then SetCommonTargetProperties picks
 * the camera mode and zoom from per-player or global configuration, sets the follow and rotate
 * speeds and snaps the view to the target. Each LateUpdate eases position, rotation and
 * orthographic size toward the target, with the size taken from speed and zoom curves. Message-bus
 * handlers, subscribed in OnEnable, switch modes, start shakes and, when the subject finishes,
 * either follow a helicopter or start looping idle tweens. While ZoomInFrom's tween runs,
 * isCinematic holds back the per-frame position and size updates.
 */
using System;
using System.Linq;
using SelteNia;
using JetBrains.Annotations;
using Rewired;
using UnityEngine;
using UnityEngine.Events;

public sealed class CameraFollow : MonoBehaviour {
    /// <summary>
    /// Set only by InitializeForPlayer for player 1; if several cameras are initialized as player
    /// 1, the last one is kept.
    /// </summary>
    public static CameraFollow P1Camera;
    public Camera Cam;
    public CameraTarget Target;
    private Transform targetTransform;
    public CarPhysics CarPhysics;
    private GameObject subject;
    private int playerNumber;
    private Pedestrian pedestrian;

    public Vector3 wantPosition;

    /// <summary>
    /// Both counters must exceed 2, so at least three changes each, before OnDestroy marks the
    /// camera tutorial as seen.
    /// </summary>
    private int zoomChangedTimes;
    private int rotationChangedTimes;
    /// <summary>
    /// wantDistance is the target orthographic size from CalculateWantedZoom; actDistance follows
    /// it at zoomSpeed per second and is what reaches the camera.
    /// </summary>
    private float wantDistance;
    private float actDistance;
    /// <summary>
    /// Indexes followSpeeds and rotateSpeeds, so it must stay in 0..2: 0 keeps its rotation, 1
    /// snaps position to the target, 2 eases both.
    /// </summary>
    private int cameraType;
    private int cameraZoom;
    private bool isCinematic;
    private bool isInTrackEditor;
    private float shakeDuration;
    /// <summary>
    /// Subtracted from the orthographic size for a brief zoom-in and reduced by
    /// orthoShiftReturnSpeed per second in HandleShake; 0.5 at speed 2 takes about 0.25 s.
    /// </summary>
    private float orthoShift;
    public int ForPlayer;
    private bool isFinished;
    /// <summary>
    /// targetZoomMin and targetZoomMax bound the random sizes of the idle Zoom tween after
    /// finishing.
    /// </summary>
    private float targetZoomMin = 10f;
    /// <summary>
    /// Lower clamp on the orthographic size; the car in battle mode and the helicopter scale it
    /// rather than reset it, so the factor applies to whatever value it already held.
    /// </summary>
    private float minimumCameraDistance = 4;
    private float targetZoomMax = 20f;
    /// <summary>
    /// Replaced with the camera's position when the subject finishes; SwayCamera wanders around it.
    /// </summary>
    private Vector3 StartPosition = new Vector3(-52, 25, -150);
    private float followSpeed = 5f;
    private float[] followSpeeds = { 5f, 15f, 5f };
    private float rotateSpeed = 5f;
    private float[] rotateSpeeds = { 0f, 5f, 1f };
    /// <summary>
    /// Maps zoom 0 to 2 and zooms 1 and 2 to 0 for OnWorstCamera.
    /// </summary>
    private int[] OppositeCameraZoom = { 2, 0, 0 };
    private float zoomSpeed = 0.45f;
    private float shakeAmount = 0.25f;
    private float shakeDefaultDuration = 0.1f;
    private float orthoShiftReturnSpeed = 2f;
    public bool IsForACar = true;
    private bool isForHeli;

    private Quaternion wantAngle;
    private Transform audioListener;
    private float velocityMag;
    public bool IsFixed => cameraType == 0;
    /// <summary>
    /// Zero x and y keep the target centred; z pulls the camera back by 5 plus
    /// CameraUtils.OrthographicScale of the current camera.
    /// </summary>
    public Vector3 Offset => new Vector3(0f, 0f, -5f - CameraUtils.OrthographicScale(Cam));
    private float orthoZoomMultiplier = 1f;

    public void RestoreRaceCamera() {
        isCinematic = false;
    }

    private void Awake() {
        // The listener is a child at the camera's origin; LateUpdate moves it onto the subject for
        // player 1 and in the editors.
        audioListener = new GameObject("AudioListener", typeof(AudioListener)).transform;
        audioListener.SetParent(transform);
        audioListener.transform.localPosition = new Vector3(0, 0, 0);
        this.Cam = this.GetComponent<Camera>();
    }

    /// <summary>
    /// Players above 1 lose their listener so only one is active; the culling mask drops the
    /// Default layer and, of the four player layers, keeps only this player's. With playerNum 2,
    /// layer 2 is added and layers 1, 3 and 4 are removed.
    /// </summary>
    public void InitializeForPlayer(int playerNum, Rect viewport) {
        this.ForPlayer = playerNum;
        this.Cam.rect = viewport;
        if (playerNum == 1) {
            P1Camera = this;
        }

        if (playerNum > 1) {
            audioListener.gameObject.SetActive(false);
        }

        Cam.cullingMask &= ~(1 << LayerMask.NameToLayer("Default"));
        for (int i = 1; i <= 4; i++) {
            int layer = GameResources.GetPlayerCameraLayer(i);
            if (i == playerNum) {
                Cam.cullingMask |= 1 << layer;
            } else {
                Cam.cullingMask &= ~(1 << layer);
            }
        }
    }

    /// <summary>
    /// For a car, wantPosition is left at the target transform's parent position; subject and
    /// pedestrian stay set.
    /// </summary>
    public void UnsetTarget() {
        this.orthoZoomMultiplier = 1f;
        if (CarPhysics != null) {
            this.wantPosition = this.targetTransform.parent.position;
        }

        if (this.Target != null) {
            this.Target.Camera = null;
            this.Target = null;
        }

        this.targetTransform = null;
        this.CarPhysics = null;
    }

    /// <summary>
    /// A pedestrian is not a car, so SetCommonTargetProperties forces mode 0; the 0.75 multiplier
    /// and a minimum of 6 frame it closer than a car.
    /// </summary>
    public void SetTarget(Pedestrian ped) {
        Debug.Log("Setting cam target to pedestrian: " + ped.Racer.Name);
        this.pedestrian = ped;
        this.subject = ped.gameObject;
        this.playerNumber = ped.PlayerNumber;
        this.Target = ped.CameraTarget;
        this.IsForACar = false;
        this.orthoZoomMultiplier = 0.75f;
        this.minimumCameraDistance = 6f;
        this.SetCommonTargetProperties();
    }

    /// <summary>
    /// The car's z scale becomes the zoom multiplier, so a car scaled 2 asks for twice the
    /// orthographic size. The battle factor is applied after the common setup.
    /// </summary>
    public void SetTarget(Car targetCar) {
        if (targetCar == null) {
            return;
        }

        this.subject = targetCar.gameObject;
        this.playerNumber = targetCar.PlayerNumber;
        this.Target = targetCar.CarCameraTarget;
        this.CarPhysics = targetCar.CarPhysics;
        this.IsForACar = true;
        this.orthoZoomMultiplier = targetCar.transform.localScale.z;
        this.SetCommonTargetProperties();
        Debug.Log("Setting cam target");
        if (RaceMode.IsBattle) {
            this.minimumCameraDistance *= 1.5f;
        }
    }

    /// <summary>
    /// playerNumber keeps its earlier value. followSpeed is set after the common setup because
    /// SetCameraMotionProperties would otherwise overwrite it from followSpeeds.
    /// </summary>
    public void SetTarget(Helicopter heli) {
        this.subject = heli.gameObject;
        this.Target = heli.CameraTarget;
        this.minimumCameraDistance *= 3;
        heli.IsControlled = true;
        heli.Target = null;
        this.IsForACar = false;
        this.isForHeli = true;
        this.SetCommonTargetProperties();
        this.followSpeed = 0.1f;
    }

    /// <summary>
    /// A per-player entry of 0 or more overrides the global setting; a negative entry falls back to
    /// it. Motion properties come first because they need Target, and the rotation is set last from
    /// targetTransform.
    /// </summary>
    private void SetCommonTargetProperties() {
        if (this.Target == null) {
            return;
        }

        this.targetTransform = this.Target.transform;
        this.Target.Camera = this;
        if (IsForACar) {
            // User settings may be overriden per player
            if (playerNumber > 0 && ConfigurationState.PlayerCamera[playerNumber - 1] >= 0) {
                this.cameraType = ConfigurationState.PlayerCamera[playerNumber - 1];
                this.cameraZoom = ConfigurationState.PlayerCameraZoom[playerNumber - 1];
            } else {
                this.cameraType = ConfigurationState.CameraType;
                this.cameraZoom = ConfigurationState.CameraZoom;
            }
        } else {
            this.cameraType = 0;
            if (playerNumber > 0 && ConfigurationState.PlayerCamera[playerNumber - 1] >= 0) {
                this.cameraZoom = ConfigurationState.PlayerCameraZoom[playerNumber - 1];
            } else {
                this.cameraZoom = ConfigurationState.CameraZoom;
            }
        }

        this.SetCameraMotionProperties();
        this.PrepareTarget();
        this.SetInitialRotation();
    }

    /// <summary>
    /// Repeats target setup for a target assigned before Start; with no target it only reads the
    /// track editor flag.
    /// </summary>
    private void Start() {
        this.PrepareTarget();
    }

    /// <summary>
    /// Only the rotation is snapped here; position is left for LateUpdate to ease toward
    /// wantPosition.
    /// </summary>
    private void PrepareTarget() {
        this.isInTrackEditor = GameRuntime.GetBool(Const.IS_IN_TRACK_EDITOR);
        if (this.Target != null) {
            this.wantAngle = this.targetTransform.rotation;
            this.wantPosition = this.targetTransform.position;
            this.transform.localRotation = wantAngle;

            this.SetShakeParams();
        }
    }

    private void SetShakeParams() {
        // Any other setting value leaves the previous shake values in place.
        switch (ConfigurationState.CameraShake) {
            case 0: // Default
                this.shakeAmount = 0.2f;
                this.shakeDefaultDuration = 0.1f;
                break;
            case 1: // Half
                this.shakeAmount = 0.1f;
                this.shakeDefaultDuration = 0.05f;
                break;
            case 2: // Off
                this.shakeAmount = 0f;
                this.shakeDefaultDuration = 0f;
                break;
        }
    }

    /// <summary>
    /// Jumps to frame the bounds, then over 3 s tweens to the subject and to the size a stationary
    /// target would get, clamped to between minimumCameraDistance and 50. LateUpdate skips position
    /// and size while isCinematic is set, but still rotates.
    /// </summary>
    public void ZoomInFrom(Bounds bounds) {
        if (this.subject == null) {
            Debug.LogWarning("Subject is null for camera!", gameObject);
            return;
        }

        this.isCinematic = true;
        Transform carTransform = this.subject.transform;
        Cam.transform.position = new Vector3(bounds.center.x, bounds.center.y, -25f);
        // The size is 1.1 times the larger half-extent, capped at 50; extents of 30 by 20 give 33.
        Cam.orthographicSize = Mathf.Min(50f, Mathf.Max(bounds.extents.x, bounds.extents.y) * 1.1f);

        LeanTween.value(gameObject, Cam.transform.position, carTransform.position + this.Offset, 3f)
                 .setEase(LeanTweenType.easeInOutQuad)
                 .setOnUpdateVector3(this.PosUpdate)
                 .setOnComplete(this.PosComplete);

        this.wantDistance = GraphicsResources.Instance.CameraVelocityDistanceCurve.Evaluate(0);
        this.wantDistance *= GraphicsResources.Instance.CameraZoomMultiplierCurve.Evaluate(ZoomType());
        this.wantDistance *= this.orthoZoomMultiplier;

        LeanTween.value(gameObject, Cam.orthographicSize, Mathf.Clamp(this.wantDistance, this.minimumCameraDistance, 50f), 3f)
                 .setEase(LeanTweenType.easeInOutQuad)
                 .setOnUpdate(this.ZoomUpdate);
    }

    /// <summary>
    /// Same framing as ZoomInFrom with no cap, no tween and no cinematic flag, so the next
    /// LateUpdate resumes following.
    /// </summary>
    public void ShowBounds(Bounds bounds) {
        Cam.transform.position = new Vector3(
                bounds.center.x,
                bounds.center.y,
                -25f);
        Cam.orthographicSize = Mathf.Max(bounds.extents.x, bounds.extents.y) * 1.1f;
    }

    private void PosUpdate(Vector3 v) {
        // The tweened z is discarded and recomputed from the current size, as Offset does.
        Cam.transform.position = new Vector3(v.x, v.y, -5f - CameraUtils.OrthographicScale(Cam));
    }

    private void ZoomUpdate(float o) {
        Cam.orthographicSize = o;
    }

    /// <summary>
    /// Only the position tween clears the flag; the zoom tween has the same 3 s length.
    /// </summary>
    private void PosComplete() {
        this.isCinematic = false;
    }

    /// <summary>
    /// Cycles 0, 1, 2, 0 for cars only, stores the new mode in the player's config slot and shows
    /// it on the HUD.
    /// </summary>
    public void ToggleCameraType() {
        if (!IsForACar) {
            return;
        }

        this.cameraType++;
        this.cameraType %= 3;

        this.SetCameraMotionProperties();
        if (ForPlayer > 0) {
            Msg.Trigger("msg.on_hud_message", this.subject, "Camera Mode", CameraModeName());
            ConfigurationState.PlayerCamera[ForPlayer - 1] = cameraType;
        }
        this.rotationChangedTimes++;        
    }

    /// <summary>
    /// CalculateWantedZoom reads the zoom level through ZoomType from ConfigurationState, so the
    /// stored per-player value is what changes the distance; copying it into actDistance applies
    /// the zoom at once.
    /// </summary>
    public void ToggleCameraZoom() {
        this.cameraZoom++;
        this.cameraZoom %= 3;
        if (ForPlayer > 0) {
            Msg.Trigger("msg.on_hud_message", this.subject, "Camera Zoom", CameraZoomName());
            ConfigurationState.PlayerCameraZoom[ForPlayer - 1] = cameraZoom;
        }

        this.CalculateWantedZoom();
        this.actDistance = wantDistance;
        this.zoomChangedTimes++;
    }

    /// <summary>
    /// A negative zoom falls back to the global setting. Target must be non-null, since its
    /// CameraType is written.
    /// </summary>
    private void SetCameraMotionProperties() {
        this.followSpeed = followSpeeds[cameraType];
        this.rotateSpeed = rotateSpeeds[cameraType];
        if (cameraZoom < 0) {
            this.cameraZoom = ConfigurationState.CameraZoom;
        }
        Target.CameraType = cameraType;
    }

    public string CameraModeName() {
        switch (this.cameraType) {
            case 0:
                return "Fixed Road";
            case 1:
                return $"Fixed {(pedestrian == null ? "Car" : "Person")}";
            case 2:
                return "Floating";
        }
        return "Uknown";
    }

    public string CameraZoomName() {
        switch (this.cameraZoom) {
            case 0:
                return "Near";
            case 1:
                return "Medium";
            case 2:
                return "Far";
        }
        return "Unknown";
    }


    /// <summary>
    /// Requires targetTransform, which SetCommonTargetProperties assigns first.
    /// </summary>
    private void SetInitialRotation() {
        this.transform.localRotation = targetTransform.rotation;
    }

    /// <summary>
    /// Runs after movement so the target's final position for the frame is used. Rotation is eased
    /// before the cinematic check, so it keeps tracking during ZoomInFrom.
    /// </summary>
    private void LateUpdate() {
        if (isFinished) {
            return;
        }
        if (this.Target == null) {
            return;
        }

        float dt = Time.deltaTime;
        Vector3 carPos = this.subject.transform.position;
        wantPosition = targetTransform.position + Offset;
        wantAngle = targetTransform.rotation;
        if (ForPlayer == 1 || isInTrackEditor|| CarEditor.IsInEditor) {
            // The listener sits over the subject, pulled back by an eighth of the orthographic
            // size.
            audioListener.position = new Vector3(carPos.x, carPos.y, -Cam.orthographicSize / 8f);
        }

        // Mode 0 never rotates, and neither does any mode in the garage.
        if (cameraType > 0 && IsForACar && !GameRuntime.GetBool(Const.IS_IN_GARAGE)) {
            transform.localRotation = Quaternion.Lerp(transform.localRotation, wantAngle, dt * rotateSpeed);
        }

        if (this.isCinematic) {
            return;
        }

        if (IsForACar) {
            this.velocityMag = CarPhysics.ForwardVelocityMagnitude;
        } else {
            // Non-car speed is scaled onto the curve's input: a speed of 2 gives 6 + 10 = 16.
            this.velocityMag = 6 + this.Target.Rigidbody.velocity.magnitude * 5;
        }

        // The fraction eased each frame is dt times followSpeed; at 60 fps with speed 5 about 8%
        // of the gap closes per frame.
        transform.position = Vector3.Lerp(transform.position, wantPosition, dt * followSpeed);

        CalculateWantedZoom();

        // The shake offset is added after the ease, so the next frame's ease pulls it back.
        HandleShake();

        actDistance = Mathf.Lerp(actDistance, wantDistance, dt * zoomSpeed);

        // Mode 1 overrides the ease and any shake offset by snapping to the target.
        if (cameraType == 1) {
            transform.position = wantPosition;
        }

        // The size is clamped to between minimumCameraDistance and 100 before orthoShift is taken
        // off.
        Cam.orthographicSize = Mathf.Clamp(actDistance, minimumCameraDistance, 100f) - orthoShift;
    }

    /// <summary>
    /// With speed zoom off, the curve is read at a fixed speed of 20. The zoom-level curve and the
    /// target's multiplier then scale the result.
    /// </summary>
    private void CalculateWantedZoom() {
        if (ConfigurationState.CameraSpeedZoom == 1) {
            wantDistance = GraphicsResources.Instance.CameraVelocityDistanceCurve.Evaluate(this.velocityMag);
        } else {
            wantDistance = GraphicsResources.Instance.CameraVelocityDistanceCurve.Evaluate(20);// Max zoomout
        }

        wantDistance *= GraphicsResources.Instance.CameraZoomMultiplierCurve.Evaluate(ZoomType());
        wantDistance *= this.orthoZoomMultiplier;
    }

    /// <summary>
    /// Player cameras use their own zoom unless it is negative; a camera with ForPlayer 0 uses the
    /// global zoom.
    /// </summary>
    private float ZoomType() {
        if (ForPlayer > 0) {
            int camZoom = ConfigurationState.PlayerCameraZoom[ForPlayer - 1];
            if (camZoom < 0) {
                camZoom = ConfigurationState.CameraZoom;
            }

            return camZoom;
        }

        return ConfigurationState.CameraZoom;
    }

    /// <summary>
    /// Setting 2 returns before both the shake and the orthoShift decay.
    /// </summary>
    private void HandleShake() {
        if (ConfigurationState.CameraShake == 2) {// This is 'off' setting is for motion sickness
            return;
        }

        if (shakeDuration > 0) {
            // The offset lies inside a circle of radius shakeAmount and is scaled by timeScale, so
            // a paused game does not shake.
            Vector2 v = UnityEngine.Random.insideUnitCircle * shakeAmount * Time.timeScale;
            transform.localPosition += new Vector3(v.x, v.y);
            shakeDuration -= Time.deltaTime;
        }

        if (orthoShift > 0f) {
            orthoShift -= Time.deltaTime * orthoShiftReturnSpeed;
        }
    }

    /// <summary>
    /// These handlers act only on messages about this camera's subject.
    /// </summary>
    private void OnSwitchCamera(GameObject targetCar) {
        if (IsForACar && this.subject == targetCar) {
            this.ToggleCameraType();
        }
    }

    private void OnSwitchZoom(GameObject targetCar) {
        if (this.subject == targetCar) {
            this.ToggleCameraZoom();
        }
    }

    /// <summary>
    /// Forces mode 0 and flips the zoom through OppositeCameraZoom, saving both into the slot for
    /// ForPlayer, which must be at least 1 here.
    /// </summary>
    private void OnWorstCamera(GameObject targetCar) {
        if (!IsForACar) {
            return;
        }

        if (this.subject == targetCar) {
            Debug.LogFormat("Camera before: {0}-{1}", cameraType, cameraZoom);
            this.cameraType = 0;
            ConfigurationState.PlayerCamera[ForPlayer - 1] = cameraType;
            this.SetCameraMotionProperties();
            // cameraZoom must be 0..2 to index the table; Near becomes Far.
            this.cameraZoom = OppositeCameraZoom[cameraZoom];
            ConfigurationState.PlayerCameraZoom[ForPlayer - 1] = cameraZoom;
            Debug.LogFormat("Camera after: {0}-{1}", cameraType, cameraZoom);
        }
    }

    /// <summary>
    /// A global zoom change updates only the field; the computed distance still goes through
    /// ZoomType.
    /// </summary>
    private void OnSettingChanged(string settingName) {
        switch (settingName) {
            case "CameraType":
                if (IsForACar) {
                    this.cameraType = ConfigurationState.CameraType;
                    SetCameraMotionProperties();
                }

                break;
            case "CameraZoom":
                this.cameraZoom = ConfigurationState.CameraZoom;
                break;
            case "CameraShake":
                SetShakeParams();
                break;
        }
    }

    /// <summary>
    /// Handles both totalled and finished messages. Editors keep following. An uncontrolled
    /// helicopter takes over the view; otherwise isFinished stops LateUpdate and three idle tweens
    /// repeat by method name every 5, 7 and 10 s.
    /// </summary>
    private void OnCarFinished(GameObject car) {
        if (car != this.subject) {
            return;
        }

        if (this.isInTrackEditor || CarEditor.IsInEditor) {
            return;
        }

        if (Helicopter.Current != null && !Helicopter.Current.IsControlled) {
            SetTarget(Helicopter.Current);
        } else {
            isFinished = true;
            StartPosition = transform.position;
            InvokeRepeating("SwayCamera", 0f, 5f);
            InvokeRepeating("RotateCamera", 0f, 7f);
            InvokeRepeating("Zoom", 0f, 10f);
        }

        if (Car.PlayerCars.Count > 1) {
            GiveAudioListenerToAnotherPlayer();
        }
    }

    /// <summary>
    /// Passes the listener to the first other player car still racing. If that car has no camera,
    /// the loop stops with this listener already off.
    /// </summary>
    private void GiveAudioListenerToAnotherPlayer() {
        foreach (var car in Car.PlayerCars) {
            if (car.gameObject != subject && !car.RaceEnded) {
                audioListener.gameObject.SetActive(false);

                if (!car.CarCameraTarget.Camera) {
                    break;
                }

                GameObject el = car.CarCameraTarget.Camera.audioListener.gameObject;
                el.SetActive(true);
                // The listener goes back to its camera's origin, so it stays there until
                // LateUpdate moves it, which happens only for player 1 or in the editors.
                el.transform.localPosition = Vector3.zero;
                return;
            }
        }
    }

    /// <summary>
    /// Moves x and y toward StartPosition plus up to 5 on each axis. The tween ignores time scale,
    /// and dividing by TimeScale shortens it: at TimeScale 2 it lasts 2.5 s.
    /// </summary>
    private void SwayCamera() {
        // Idle camera
        LeanTween.value(gameObject, new Vector2(transform.position.x, transform.position.y),
                        new Vector2(StartPosition.x + UnityEngine.Random.value * 5, StartPosition.y + UnityEngine.Random.value * 5), 5f / ConfigurationState.TimeScale)
                 .setEase(LeanTweenType.easeInOutQuad)
                 .setIgnoreTimeScale(true)
                 .setOnUpdateVector2(this.UpdatePosition);
    }

    /// <summary>
    /// Turns up to 15 degrees either way about z over 3 s.
    /// </summary>
    private void RotateCamera() {
        LeanTween.value(gameObject, transform.localEulerAngles.z, transform.localEulerAngles.z + UnityEngine.Random.Range(-15f, 15f), 3f / ConfigurationState.TimeScale)
                 .setEase(LeanTweenType.easeInOutQuad)
                 .setIgnoreTimeScale(true)
                 .setOnUpdate(this.UpdateRotation);
    }

    private void UpdateRotation(float value) {
        // Only the z angle is kept; any x or y rotation is dropped.
        transform.localRotation = Quaternion.Euler(0, 0, value);
    }

    /// <summary>
    /// Picks a random size between targetZoomMin and targetZoomMax over 7 s, restarted every 10 s.
    /// </summary>
    private void Zoom() {
        LeanTween.value(gameObject, Cam.orthographicSize, UnityEngine.Random.Range(targetZoomMin, targetZoomMax), 7f / ConfigurationState.TimeScale)
                 .setEase(LeanTweenType.easeInOutQuad)
                 .setIgnoreTimeScale(true)
                 .setOnUpdate(this.UpdateZoom);
    }

    private void UpdateZoom(float value) {
        Cam.orthographicSize = value;
    }

    private void UpdatePosition(Vector2 val) {
        // Unlike Offset, z has no extra 5 units of pull-back.
        transform.position = new Vector3(val.x, val.y, -CameraUtils.OrthographicScale(Cam));
    }

    /// <summary>
    /// A kill by this subject gives a default-length shake and a 0.5 zoom-in.
    /// </summary>
    private void OnPedFragged(GameObject ped, GameObject carGO) {
        if (this.subject == carGO) {
            this.shakeDuration = this.shakeDefaultDuration;
            this.orthoShift = 0.5f;
        }
    }

    private void OnShake(GameObject carGO, int millis) {
        if (this.subject == carGO) {
            // Milliseconds become seconds, so 250 gives 0.25 s at the current shakeAmount.
            this.shakeDuration = millis / 1000f;
        }
    }

    private void OnEnable() {
        Msg.Subscribe("msg.on_ped_frag", new UnityAction<GameObject, GameObject>(this.OnPedFragged));
        Msg.Subscribe("msg.on_car_totalled", new UnityAction<GameObject>(this.OnCarFinished));
        Msg.Subscribe("msg.on_shake_camera", new UnityAction<GameObject, int>(this.OnShake));
        Msg.Subscribe("msg.on_switch_camera", new UnityAction<GameObject>(this.OnSwitchCamera));
        Msg.Subscribe("msg.on_worst_camera", new UnityAction<GameObject>(this.OnWorstCamera));
        Msg.Subscribe("msg.on_switch_zoom", new UnityAction<GameObject>(this.OnSwitchZoom));
        // OnCarFinished serves both the totalled and the finished message.
        Msg.Subscribe("msg.on_car_finished", new UnityAction<GameObject>(this.OnCarFinished));
        Msg.Subscribe("msg.on_setting_changed", new UnityAction<string>(this.OnSettingChanged));
    }

    private void OnDisable() {
        Msg.Unsubscribe("msg.on_ped_frag", new UnityAction<GameObject, GameObject>(this.OnPedFragged));
        Msg.Unsubscribe("msg.on_car_totalled", new UnityAction<GameObject>(this.OnCarFinished));
        Msg.Unsubscribe("msg.on_shake_camera", new UnityAction<GameObject, int>(this.OnShake));
        Msg.Unsubscribe("msg.on_switch_camera", new UnityAction<GameObject>(this.OnSwitchCamera));
        Msg.Unsubscribe("msg.on_worst_camera", new UnityAction<GameObject>(this.OnWorstCamera));
        Msg.Unsubscribe("msg.on_switch_zoom", new UnityAction<GameObject>(this.OnSwitchZoom));
        Msg.Unsubscribe("msg.on_car_finished", new UnityAction<GameObject>(this.OnCarFinished));
        Msg.Unsubscribe("msg.on_setting_changed", new UnityAction<string>(this.OnSettingChanged));
        // Cancels every tween on this object, including the cinematic and idle ones.
        LeanTween.cancel(this.gameObject);
    }

    private void OnDestroy() {
        // Needs at least three zoom changes and three mode changes.
        if (this.zoomChangedTimes > 2 && this.rotationChangedTimes > 2) {
            Progression.MarkTutorialAsSeen(TutorialItemId.CAMERA_CONTROLS);
        }
    }
}
