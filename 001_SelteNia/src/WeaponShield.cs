/*
 * Force-field pickup that lasts up to 30 seconds. On pickup it marks the car's WeaponMadFaxTarget
 * as shielded, attaches the WeaponShieldForceField and makes the car invincible; on drop it undoes
 * all three. The remaining seconds count down each physics step and are also cut by ReduceTime
 * when the field deflects bullets. ShotsLeft reports these seconds against a maximum of 30.
 */
using SelteNia;
using UnityEngine;

public class WeaponShield : BaseWeapon
{
    public WeaponPosition currentPosition;
    public override WeaponPosition Position => currentPosition;
    public override bool CanFire => false;
    public override float ShotsLeft 
        => timeLeft;

    public override int ShotsMax
        => 30;

    public override string Title 
        => "Force Field";
    public override string Hint
        => $"{timeLeft:0} seconds left";

    private float timeLeft = 30;
    private WeaponMadFaxTarget madFaxTarget;
    private Car car;

    public void ReduceTime(float by)
    {
        // Clamped at zero, so a big hit empties the timer and the next FixedUpdate tick takes it
        // below zero and drops the shield.
        timeLeft -= by;
        if (timeLeft < 0)
            timeLeft = 0;
    }
    
    private void FixedUpdate()
    {
        if (IsBeingDropped) return;
        // With InfiniteBullets set, the per-step countdown stops and ReduceTime is the only drain
        // left.
        if (InfiniteBullets) return;
        
        timeLeft -= Time.fixedDeltaTime;
        if (timeLeft < 0) Drop();
    }

    protected override void OnDrop()
    {
        ForceField.Disable();
        
        if (madFaxTarget != null)
        {
            madFaxTarget.IsShielded = false;
        }
        car.CarHealth.ForceInvincible = false;
    }

    public WeaponShieldForceField ForceField;
    protected override void OnPickup(Car car)
    {
        this.car = car;
        if (car.IsPlayer)
        {
            StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.WEAPON_SHIELD, 1f, true));
        }
        madFaxTarget = car.GetComponentInChildren<WeaponMadFaxTarget>();
        if (madFaxTarget != null)
        {
            madFaxTarget.IsShielded = true;
        }
        ForceField.AttachTo(car, carCollider, currentPosition, this);
        car.CarHealth.ForceInvincible = true;
    }

    public override bool OnCarCollision(Collision col)
    {
        return true;
    }

    public override bool TargetInSightFor()
    {
        return false;
    }
}
