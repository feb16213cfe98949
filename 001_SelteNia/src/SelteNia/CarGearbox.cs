/*
 * Simulates engine RPM and automatic gear changes on each physics step, using throttle and speed
 * passed in through SetInputs and SpeedKMH. PowerOutput turns them into drive output.
 * InitializeFor must be called first; until then FixedUpdate does nothing.
 */
using UnityEngine;

namespace SelteNia
{
  internal class CarGearbox : MonoBehaviour
  {
    public AnimationCurve EngineTorqueCurve;
    internal float CurrentRPM;
    internal float WantedRPM;
    internal float IdleRPM;
    internal float MaxRPM;
    internal bool IsReverseGear;
    internal int CurrentGear;
    internal float SpeedKMH;
    /// <summary>
    /// Divides by MaxRPM, which is zero until InitializeFor runs.
    /// </summary>
    internal float CurrentRPMPercent => this.CurrentRPM / this.MaxRPM;
    internal bool IsShifting => this.timeSinceJustShifted < this.carSO.GearShiftTimeTuned;
    internal CarInput CarInput;
    internal bool IsAutomatic = true;

    private float acceleration;
    private float velocityMagnitude;
    internal float EnginePower;
    public float DifferentialRatio;
    public float[] GearRatios;
    public float WheelRadius = 0.165f;
    public float PowerAdjustmentConstant = 0.1f;
    public float VelocityToRPMConstant = 0.4f;
    private CarSO carSO;
    private float timeSinceJustShifted;

    /// <summary>
    /// Gear 0 borrows the ratio at index 1, so neutral and first share it. Gears can climb to 6, so
    /// GearRatios needs at least 7 entries.
    /// </summary>
    private float CurrentGearRatio => this.GearRatios[this.CurrentGear > 0 ? this.CurrentGear : this.CurrentGear + 1];

    public void InitializeFor(CarSO so)
    {
      this.carSO = so;
      this.MaxRPM = so.MaxRPM;
      this.EnginePower = so.EnginePowerTuned;
      this.IdleRPM = so.IdleRPM;
      this.CurrentRPM = so.IdleRPM;
      this.timeSinceJustShifted = so.GearShiftTimeTuned;
      this.CurrentGear = 0;
    }

    public void SetInputs(float acceleration, float velocityMagnitude)
    {
      this.acceleration = acceleration;
      this.velocityMagnitude = velocityMagnitude;
    }

    private float TransmissionEfficiency = 0.7f;

    public float PowerOutput(float dt, out bool isShifting)
    {
      isShifting = this.IsShifting;

      // The result is the product of all the factors, so zero throttle gives zero output. During a
      // gear change the output drops to 70%.
      var output =
            this.PowerAdjustmentConstant
            * this.EnginePower
            * this.EngineTorqueCurve.Evaluate(this.CurrentRPMPercent)
            * this.CurrentGearRatio
            * this.DifferentialRatio
            * this.TransmissionEfficiency
            * this.WheelRadius
            * this.acceleration;

      if (isShifting)
      {
        output *= 0.7f;
      }


      return output;
    }

    private void FixedUpdate()
    {
      if (this.carSO == null)
      {
        return;
      }
      var dt = Time.fixedDeltaTime;

      var angularWheelSpeed = this.velocityMagnitude * 2.0f / this.WheelRadius;

      // RPM comes from road speed through the current ratios, not from torque, and is then clamped
      // to the range below.
      CurrentRPM =
            this.VelocityToRPMConstant
            * angularWheelSpeed
            * this.CurrentGearRatio
            * this.DifferentialRatio
            * 60.0f
            / Mathf.PI * 2.0f;

      if (CurrentRPM < IdleRPM)
      {
        CurrentRPM = IdleRPM;
      }

      // RPM is cut back to MaxRPM only after it passes MaxRPM by a random 100–200, drawn again
      // each step, so readings a little over MaxRPM can remain.
      if (CurrentRPM > MaxRPM + UnityEngine.Random.Range(100f, 200f))
      {
        CurrentRPM = MaxRPM;
      }

      // Speed alone moves the car between neutral and first; the automatic logic below never
      // shifts below first.
      if (this.SpeedKMH > 1.0f && this.CurrentGear == 0)
      {
        this.CurrentGear = 1;
      }
      else if (this.SpeedKMH < 1.0f && this.CurrentGear == 1)
      {
        this.CurrentGear = 0;
      }

      // Nothing shifts until the shift time has passed since the last change. Throttle above 0.5
      // with RPM above 90% shifts up, to at most gear 6. Throttle below 0.5 with RPM below 60%
      // shifts down, to no lower than 1. At exactly 0.5 neither happens.
      if (this.IsAutomatic)
      {
        this.timeSinceJustShifted += dt;
        if (this.timeSinceJustShifted > this.carSO.GearShiftTimeTuned)
        {

          if (this.acceleration > 0.5f && this.CurrentRPMPercent > 0.9f && this.CurrentGear < 6)
          {
            this.timeSinceJustShifted = 0.0f;
            this.CurrentGear++;
          }

          if (this.acceleration < 0.5f && this.CurrentRPMPercent < 0.6f && this.CurrentGear > 1)
          {
            this.timeSinceJustShifted = 0.0f;
            this.CurrentGear--;
          }
        }

      }


    }
  }
}
