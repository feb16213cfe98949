/*
 * Repair pickup that heals its car at HealRate per second for five seconds and then drops itself,
 * about 25 health at the defaults. It swings the wrench sprite while active. OnPickup must store
 * the car before FixedUpdate can heal it.
 */
using SelteNia;
using UnityEngine;

public class WeaponWrench : BaseWeapon
{
    public override WeaponPosition Position => WeaponPosition.CENTER_TOP;
    public override bool CanFire => false;

    public override float ShotsLeft
        => timeLeft;

    public override int ShotsMax
        => 5;
    public string WrenchName = "Wrench";
    public override string Title
        => WrenchName;

    public override string Hint
        => "Fixing you up...";

    public float HealRate = 5;
    private float timeLeft = 5;

    private Car car;

    private void FixedUpdate()
    {
        if (IsBeingDropped) return;

        timeLeft -= Time.fixedDeltaTime;
        car.CarHealth.Heal(HealRate * Time.fixedDeltaTime);
        // The heal still happens in the step where the timer runs out.
        if (timeLeft < 0)
            Drop();
    }

    private void Update()
    {
        if (!IsBeingDropped)
            MainSprite.transform.localRotation = Quaternion.Euler(0f, 0f, 30f + Mathf.Sin(Time.timeSinceLevelLoad * 6) * 45f);
    }

    protected override void OnPickup(Car car)
    {
        this.car = car;
        if (car.IsPlayer)
        {
            StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.WEAPON_WRENCH, 1f, true));
        }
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
