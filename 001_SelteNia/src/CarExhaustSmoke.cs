/*
 * Drives a car's exhaust particle effects. Initialize turns the whole object off when smoke
 * effects are disabled, or for a non-player car in a race of 50 or more cars. FixedUpdate scales
 * the exhaust emission with engineRevs, and OnMufflerFireOff plays the muffler burst.
 */
using UnityEngine;

public class CarExhaustSmoke : MonoBehaviour
{
  public float engineRevs;
  private float exhaustRate = 0.003f;
  private float exhaustRevs;
  [SerializeField]
  private ParticleSystem exhaust;
  [SerializeField]
  private ParticleSystem mufflerShot;

  public void Initialize(bool isPlayer)
  {
    // Off for all cars when smoke effects are disabled, and for non-player cars when the race has
    // 50 cars or more.
    if (!isPlayer && GameRuntime.GetInt(Const.R_NUM_CARS_IN_RACE) >= 50 || ConfigurationState.ShowCarSmokeEffects != 1)
      this.gameObject.SetActive(false);
  }

  public void OnMufflerFireOn(float len)
  {
  }

  public void OnMufflerFireOff(float len)
  {
    if (!this.mufflerShot.isPlaying)
    {
      ParticleSystem.MainModule main = this.mufflerShot.main;
      main.duration = len;
    }
    this.mufflerShot.Play();
  }

  private void FixedUpdate()
  {
    if (!this.exhaust)
    {
      this.gameObject.SetActive(false);
    }
    else
    {
      // The emission rate is only rewritten once revs move more than 1000 from the last applied
      // value. For example, at 6000 revs the rate is 6000 * 0.003 = 18, times ParticleMultiplier.
      if (Mathf.Abs(this.exhaustRevs - this.engineRevs) <= 1000f)
        return;
      this.exhaustRevs = this.engineRevs;
      ParticleSystem.EmissionModule emission = this.exhaust.emission;
      emission.rateOverTime = this.engineRevs * this.exhaustRate * ConfigurationState.ParticleMultiplier;
    }
  }
}
