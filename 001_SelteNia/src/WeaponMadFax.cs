/*
 * Fax weapon with three prints and a 3 s cooldown. Each shot starts the electricity and paper
 * particle systems. On a car it also credits a spam-distribution mission, then either schedules
 * the drop or plays the reload sound.
 */
using SelteNia;
using UnityEngine;
using UnityEngine.Scripting;

public class WeaponMadFax : BaseWeapon
{
	private int shotsLeft = 3;
	private float shotTimeoutLeft;

	private const float ShotTimeout = 3f;

	public ParticleSystem ElectricityFx;
	public ParticleSystem FaxParticlesTop;
	public ParticleSystem FaxParticlesBottom;

	public override WeaponPosition Position => WeaponPosition.CENTER_TOP;

	public override bool CanFire => shotTimeoutLeft <= 0f;

	public override float ShotsLeft => shotsLeft;

	public override int ShotsMax => 3;

	public override string Title => "Mad Fax";

	public override string Hint => $"{shotsLeft} prints left";

	protected override void OnPickup(Car car)
	{
		if (car.IsPlayer)
		{
			StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.WEAPON_MAD_FAX, 3f));
		}
	}

	protected override void OnFire()
	{
		shotTimeoutLeft = 3f;
		if (!InfiniteBullets)
		{
			shotsLeft--;
		}
		ElectricityFx.Play();
		FaxParticlesTop.Play();
		FaxParticlesBottom.Play();
		if (!IsForHelicopter)
		{
			CheckDistributeSpamMission();
			if (shotsLeft == 0)
			{
				// Delayed by the full cooldown so the last print's effects can play before the
				// weapon is dropped.
				Invoke("Drop", 3f);
			}
			else
			{
				Invoke("PlayReloadSound", 0.2f);
			}
		}
	}

	private void CheckDistributeSpamMission()
	{
		Mission mission = Car.Racer.Mission;
		// Only a mission of type DISTRIBUTE_SPAM gains one unit per print; a racer without a
		// mission is skipped.
		if (mission != null && mission.MissionType == Mission.Type.DISTRIBUTE_SPAM)
		{
			mission.AddAmount(1);
		}
	}

	private void FixedUpdate()
	{
		if (shotTimeoutLeft > 0f)
		{
			shotTimeoutLeft -= Time.fixedDeltaTime;
		}
	}

	public override bool OnCarCollision(Collision col)
	{
		return true;
	}

	public override bool TargetInSightFor()
	{
		// Checks a sphere of radius 5 centred 10 units against the weapon's up axis, the opposite
		// direction from the one the other guns aim along.
		return Physics.CheckSphere(base.transform.position + base.transform.up * -10f, 5f, carLayerMask, QueryTriggerInteraction.Ignore);
	}
}
