/*
 * Passive pickup that never fires. For 5 s it adds HealRate times each fixed step to the car's
 * nitro, about 25 in total at the default rate of 5, then drops itself.
 */
using SelteNia;
using UnityEngine;
using UnityEngine.Scripting;

public class WeaponNitro : BaseWeapon
{
	private Car car;

	public float HealRate = 5f;

	private float timeLeft = 5f;

	public override WeaponPosition Position => WeaponPosition.CENTER_TOP;

	public override bool CanFire => false;

	/// <summary>
	/// Remaining seconds, reported against a ShotsMax of 5.
	/// </summary>
	public override float ShotsLeft => timeLeft;

	public override int ShotsMax => 5;

	public override string Title => "Nitro Refill";

	public override string Hint => "Refilling Nitro...";

	private void FixedUpdate()
	{
		if (!IsBeingDropped)
		{
			timeLeft -= Time.fixedDeltaTime;
			car.CarPhysics.AddNitro(HealRate * Time.fixedDeltaTime);
			if (timeLeft < 0f)
			{
				Drop();
			}
		}
	}

	protected override void OnPickup(Car car)
	{
		// Stored for FixedUpdate, which adds nitro to this car.
		this.car = car;
		if (car.IsPlayer)
		{
			StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.WEAPON_NITRO, 1f));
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
