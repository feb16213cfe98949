/*
 * Records the car's pose on each physics step into CurrentGhost while recording and while controls
 * are unlocked. At each lap boundary and at the end it keeps the fastest non-blank lap in both
 * BestGhost and BestOwnGhost. BestGhost can also be replaced from outside through the leader-ghost
 * message. Lap ties replace the stored lap, because the comparison uses >=. NewLap also shows the
 * ghost car and replays BestGhost.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SelteNia
{

  [DisallowMultipleComponent]
  public class CarGhostRecorder : MonoBehaviour
  {
    public bool IsRecording;
    public CarGhost CarGhost;
    public GhostData CurrentGhost;
    public GhostData BestGhost;
    public GhostData BestOwnGhost;
    private Car car;
    private Transform trans;

    private void Awake()
    {
      this.car = this.GetComponent<Car>();
      this.trans = this.car.transform;
    }

    public void StartRecording()
    {
      if (IsRecording)
      {
        return;
      }
      this.IsRecording = true;

      // Uses the racer's name unless the platform gives a non-blank player name.
      var name = this.car.Racer.Name;
      var playerName = PlatformUtils.GetPlayerName();

      if (!string.IsNullOrWhiteSpace(playerName))
      {
        name = playerName;
      }

      this.CurrentGhost = new GhostData(Track.Current.Data.Title, this.car.CarSO.Id, name);
    }

    public void NewLap()
    {
      if (CurrentGhost != null && !CurrentGhost.IsBlank)
      {
        if (BestGhost == null || BestGhost.IsBlank || BestGhost.Time >= CurrentGhost.Time)
        {
          BestGhost = CurrentGhost.Copy;
        }
        if (BestOwnGhost == null || BestOwnGhost.IsBlank || BestOwnGhost.Time >= CurrentGhost.Time)
        {
          BestOwnGhost = CurrentGhost.Copy;
        }

      }

      // The ghost car appears at the first lap boundary, with its minimap icon copying the car's
      // icon scale.
      if (!CarGhost.gameObject.activeSelf)
      {
        CarGhost.gameObject.SetActive(true);
        this.CarGhost.MinimapIcon.localScale = this.car.GetComponentInChildren<CarMinimapTag>().transform.localScale;
      }
      if (BestGhost != null)
      {
        CarGhost.Replay(BestGhost, car.CarPhysics.ControlsLocked, car);
      }

      // The first NewLap with no lap in progress starts recording and returns, so no fresh lap is
      // made here.
      if (this.CurrentGhost == null)
      {
        this.StartRecording();
        return;
      }

      // Later laps keep the name of the first lap.
      CurrentGhost = new GhostData(CurrentGhost.TrackName, CurrentGhost.CarId, CurrentGhost.GhostName);
    }

    public void EndRecording()
    {
      if (!IsRecording)
      {
        return;
      }
      IsRecording = false;

      if (CurrentGhost != null && !CurrentGhost.IsBlank)
      {

        if (BestGhost == null || BestGhost.IsBlank || BestGhost.Time >= CurrentGhost.Time)
        {
          BestGhost = CurrentGhost.Copy;
        }
        if (this.BestOwnGhost == null || this.BestOwnGhost.IsBlank || this.BestOwnGhost.Time >= CurrentGhost.Time)
        {
          BestOwnGhost = CurrentGhost.Copy;
        }

      }
      // Clearing CurrentGhost means the next NewLap starts recording again.
      this.CurrentGhost = null;
      this.CarGhost.gameObject.SetActive(false);
    }

    void FixedUpdate()
    {
      if (IsRecording && this.CurrentGhost != null && !this.car.CarPhysics.ControlsLocked)
      {
        // Inside FixedUpdate, Time.deltaTime equals the fixed step, so Time stays about
        // Positions.Count times fixedDeltaTime.
        CurrentGhost.Time += Time.deltaTime;
        CurrentGhost.Positions.Add(trans.position);
        CurrentGhost.Rotations.Add(trans.rotation);
      }
    }


    private IEnumerator OnGhostSetAsync()
    {

      // Waits one frame before taking the ghost. RemoveObject takes it out of GameRuntime, so each
      // ghost is used only once.
      yield return null;
      var ghost = GameRuntime.RemoveObject<GhostData>(Const.DebugTempGhost);
      if (ghost != null)
      {
        this.BestGhost = ghost;
        if (this.CarGhost == null || this.car == null)
        {
          Debug.LogFormat("Car or Car ghost is not set yet, we will wait");
          // wait for it to be set in SetCarGhost
        }
        else
        {
          this.LoadBestGhost();
        }

      }
    }

    private void OnGhostSet()
    {

      StartCoroutine(this.OnGhostSetAsync());
    }

    /// <summary>
    /// A hidden ghost car is shown only once a lap has been completed; its replay then starts at
    /// the next NewLap. A visible ghost car switches to the new data at once.
    /// </summary>
    void LoadBestGhost()
    {
      if (!CarGhost.gameObject.activeSelf)
      {
        if (this.car.Checkpoints.CurrentLap > 0)
        {
          CarGhost.gameObject.SetActive(true);
          this.CarGhost.MinimapIcon.localScale = this.car.GetComponentInChildren<CarMinimapTag>().transform.localScale;
        }
      }
      else
      {
        CarGhost.Replace(BestGhost);
      }
    }

    /// <summary>
    /// Picks up a BestGhost that arrived before the ghost car was assigned.
    /// </summary>
    public void SetCarGhost(CarGhost ghost)
    {
      CarGhost = ghost;
      if (BestGhost != null)
      {
        LoadBestGhost();
      }
    }

    void OnEnable()
    {
      Msg.Subscribe("msg.on_leader_ghost_set", new UnityAction(OnGhostSet));
    }

    void OnDisable()
    {
      Msg.Unsubscribe("msg.on_leader_ghost_set", new UnityAction(OnGhostSet));
    }
  }
}
