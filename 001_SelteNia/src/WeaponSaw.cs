/*
 * Timed saw that lasts 30 s unless bullets are infinite. At pickup it mounts its disc on the car,
 * and it detaches the disc on drop.
 */
using SelteNia;
using UnityEngine;
using UnityEngine.Scripting;

public class WeaponSaw : BaseWeapon
{
	public WeaponSawDisc SawDisc;

	private float timeLeft = 30f;
	public WeaponPosition currentPosition = WeaponPosition.FRONT_TOP;

	public override WeaponPosition Position => currentPosition;

	public override bool CanFire => false;

	public override float ShotsLeft => timeLeft;

	public override int ShotsMax => 30;

	public override string Title => "Saw";

	/// <summary>
	/// Rounded to whole seconds, so 12.6 shows as 13.
	/// </summary>
	public override string Hint => $"{timeLeft:0} seconds left";

	private void FixedUpdate()
	{
		if (!IsBeingDropped && !InfiniteBullets)
		{
			timeLeft -= Time.fixedDeltaTime;
			if (timeLeft < 0f)
			{
				Drop();
			}
		}
	}

	protected override void OnDrop()
	{
		SawDisc.Detach();
	}

	protected override void OnPickup(Car car)
	{
		if (car.IsPlayer)
		{
			StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.WEAPON_SAW, 1f));
		}
		// Front mount when the car is placed worse than third and an 80% roll passes, when the
		// global flag is set, or in battle; otherwise the saw goes on the rear.
		if ((car.Position > 3 && Random.value > 0.2f) || GameRuntime.GetBool(Const.ENABLE_TOP_SAWS_EVERYWHERE) || RaceMode.IsBattle)
		{
			currentPosition = WeaponPosition.FRONT_TOP;
		}
		else
		{
			currentPosition = WeaponPosition.REAR_TOP;
			// Flipping the y scale turns the saw around for the rear mount.
			base.transform.localScale = new Vector3(1f, -1f, 1f);
		}
		SawDisc.AttachTo(car, carCollider, currentPosition);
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
