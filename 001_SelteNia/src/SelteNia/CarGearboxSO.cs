/*
 * Maps speed to gear and RPM with animation curves. InitializeFor builds a straight speed-to-gear
 * line and its inverse. Example: MaxSpeedKMH 200, FinalGearMaxSpeedPercent 0.8 and 5 gears put
 * gear 5 at speed 16; inverting gives gear 2 starting at 4 and gear 3 at 8. EvaluateRPM then eases
 * a stored RPM fraction toward a target at 2 per second, so a full sweep takes 0.5 s.
 */
using UnityEngine;

namespace SelteNia
{
  public class CarGearboxSO : ScriptableObject
  {
    public int NumberOfGears = 5;
    public float FinalGearMaxSpeedPercent = 0.8f;
    public AnimationCurve DriftBySpeedMultiplierCurve;

    public AnimationCurve MaxAccelerationByGearCurve;

    public AnimationCurve VelocityToGearCurve;
    public AnimationCurve GearToVelocityCurve;


    public AnimationCurve[] VelocityToRPMByGearCurve;

    private CarSO carSO;
    private float maxSpeedKMH;

    public void InitializeFor(CarSO cs)
    {
      this.carSO = cs;
      this.maxSpeedKMH = this.carSO.MaxSpeedKMH;

      this.VelocityToGearCurve = AnimationCurve.Linear(
        0,
        1.0f,
        this.maxSpeedKMH * 0.1f * this.FinalGearMaxSpeedPercent,
        this.NumberOfGears);

      var firstKey = this.VelocityToGearCurve.keys[0];
      var secondKey = this.VelocityToGearCurve.keys[1];
      // Swaps each key's time and value, so the gear-to-speed curve inverts the speed-to-gear
      // line.
      this.GearToVelocityCurve = AnimationCurve.Linear(firstKey.value, firstKey.time, secondKey.value, secondKey.time);
    }



    private float currentRPMPercent;


    public float EvaluateRPM(int gear,
      float speedKMHTenth,
      float inputAcceleration,
      float dt,
      bool isAi, bool isInAir)
    {
      // In neutral or in the air the speed curves are skipped: an AI car on the ground falls back
      // to idle, and otherwise RPM follows the throttle.
      if (gear == 0 | isInAir)
      {
        if (isAi && !isInAir)
        {
          currentRPMPercent = Mathf.MoveTowards(currentRPMPercent, 0.0f, 2.0f * dt);
        }
        else
        {
          currentRPMPercent = Mathf.MoveTowards(currentRPMPercent, inputAcceleration, 2.0f * dt);
        }
      }
      else
      {
        // Indexed by gear number, so VelocityToRPMByGearCurve needs NumberOfGears + 1 entries.
        currentRPMPercent = Mathf.MoveTowards(currentRPMPercent,
          this.VelocityToRPMByGearCurve[gear].Evaluate(SpeedPercent(gear, speedKMHTenth)), 2.0f * dt);

      }
      return Mathf.Lerp(carSO.IdleRPM, carSO.MaxRPM, currentRPMPercent);
    }

    private float SpeedPercent(int gear, float speedKMHTenth)
    {
      // InverseLerp clamps the result, so speeds outside the gear's band read as 0 or 1.
      return Mathf.InverseLerp(
        this.GearStartSpeed(gear),
        this.GearEndSpeed(gear, speedKMHTenth),
        speedKMHTenth);
    }

    public float EvaluateDriftRPMMultiplier(int gear,
     float speedKMHTenth)
    {
      return DriftBySpeedMultiplierCurve.Evaluate(SpeedPercent(gear, speedKMHTenth));
    }

    private float GearStartSpeed(int gear)
    {
      if (gear == 1)
      {
        return 0f;
      }
      return this.GearToVelocityCurve.Evaluate(gear);
    }

    private float GearEndSpeed(int gear, float speedKMHTenth)
    {
      if (gear == this.NumberOfGears)
      {
        // The top gear's band ends just above the current speed, capped by the max-speed limit;
        // for example, MaxSpeedKMH 200 gives a cap of 19.
        return Mathf.Min(speedKMHTenth * 1.2f,  this.maxSpeedKMH * 0.095f);
      }
      return this.GearToVelocityCurve.Evaluate(gear + 1);
    }
  }
}
