/*
 * Replays a recorded lap as a see-through car. FixedUpdate advances one recorded sample per
 * physics step unless controls are locked by message. Update places the ghost between the previous
 * and current sample by how far time has moved through the current fixed step, so playback matches
 * a recorder that stores one sample per FixedUpdate. The ghost fades near the player: at distance
 * 2 or less alpha is 0.01, at 15 or more it is 1, and at 8.5 it is about 0.5.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SelteNia
{

  public class CarGhost : MonoBehaviour
  {
    private Car playerCar;
    private int frame;
    private GhostData data;
    public TextMeshPro GhostNameText;
    public CarGraphics Graphics;
    public Transform MinimapIcon;
    private bool loaded;
    private float fixedRealtime;
    private float realtime;
    private bool controlsLocked;

    void Awake()
    {
      Graphics.IsGhost = true;
    }

    public void Replay(GhostData ghost, bool ctrlLocked, Car sourceCar)
    {
      playerCar = sourceCar;
      controlsLocked = ctrlLocked;
      // Keeps its own copy, so later changes the recorder makes to the same lap do not affect
      // playback.
      this.data = ghost.Copy;

      GhostNameText.SetText(TextUtils.ShortName(ghost.GhostName));

      GhostNameText.rectTransform.anchoredPosition = new Vector2(ghost.CarSO.CapsuleColliderSize.x * 0.5f + 0.5f, 0f);

      frame = 0;
      // Graphics load only once; on later laps only the data and frame change. The paint job is
      // the inverse of the source car's.
      if (!loaded)
      {
        Graphics.gameObject.SetActive(true);
        var carSOCopy = Instantiate(CachedResources.GetCar(ghost.CarId));
        carSOCopy.PaintJob = sourceCar.CarGraphics.PaintJob.Negative;

        Graphics.PaintJob = carSOCopy.PaintJob;

        Graphics.Load(carSOCopy, false);
        Graphics.CopyMinimapIconSizeFrom(sourceCar);

        loaded = true;
        fixedRealtime = realtime = Time.time;
      }
    }

    /// <summary>
    /// Swaps the data without resetting frame, so playback continues from the same sample index.
    /// </summary>
    public void Replace(GhostData ghost)
    {
      this.data = ghost.Copy;
      if (ConfigurationState.ShowRacerNames == 1)
      {
        GhostNameText.SetText(TextUtils.ShortName(ghost.GhostName));
      }
      else
      {
        GhostNameText.SetText("");
      }
    }

    void Update()
    {
      var dt = Time.fixedDeltaTime;
      if (data == null)
      {
        this.Graphics.gameObject.SetActive(false);
        return;
      }
      SetTransparencyRelativeToDistanceToPlayer();
      realtime += Time.deltaTime;
      // At frame 0 the ghost does not move; once frame passes the last sample, it stays at its
      // last placed pose.
      if (this.frame > 0 && this.frame < data.Positions.Count)
      {
        // The fraction of the current fixed step that has elapsed, from 0 to 1.
        var div = (Time.time - Time.fixedTime) / dt;
        this.transform.position = Vector3.Lerp(data.Positions[frame - 1], data.Positions[frame], div);
        this.transform.rotation = Quaternion.Lerp(data.Rotations[frame - 1], data.Rotations[frame], div);
      }
    }
    private void SetTransparencyRelativeToDistanceToPlayer()
    {
      var distance = Vector2.Distance(this.transform.position, this.playerCar.transform.position);
      var alpha = Mathf.InverseLerp(2f, 15f, distance);
      Graphics.SetAlpha(Mathf.Lerp(0.01f, 1.0f, alpha));
    }

    void FixedUpdate()
    {
      if (controlsLocked)
      {
        return;
      }

      if (data == null)
      {
        Debug.LogWarningFormat("No data, disabling ghost");
        this.gameObject.SetActive(false);
        return;
      }

      fixedRealtime += Time.fixedDeltaTime;
      frame++;
    }

    private void LockControls()
    {
      controlsLocked = true;
    }

    private void UnlockControls()
    {
      controlsLocked = false;
    }

    void OnEnable()
    {
      Msg.Subscribe("msg.on_lock_controls", new UnityAction(LockControls));
      Msg.Subscribe("msg.on_unlock_controls", new UnityAction(UnlockControls));
    }

    void OnDisable()
    {
      Msg.Unsubscribe("msg.on_lock_controls", new UnityAction(LockControls));
      Msg.Unsubscribe("msg.on_unlock_controls", new UnityAction(UnlockControls));
    }
  }
}
