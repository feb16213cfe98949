/*
 * Tracks a car's hit points and what follows from them. TakeDamage ignores a hit when controls are
 * locked, the race has ended, the car is invincible, totalled or finished, or it was already hit
 * in this physics step. Otherwise it credits the attacker, raises HUD messages, schedules oil
 * spills as health crosses one half and one quarter, and at zero starts a five-second respawn
 * coroutine. UpdatePercent runs after each health change and pushes the new fraction into
 * CarGraphics.DamagePercent, the HUD and the smoke. FixedUpdate clears the per-step hit flag, ends
 * short invincibility and applies damage outside the battle arena.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;
using UnityEngine.Events;

namespace SelteNia
{
	public class CarHealth : MonoBehaviour
	{
		public Puddle[] OilSpillPrefabs;
		private bool isPendingRespawn;
		[SerializeField]
		private float MaxHealth;
		public float Health;
		[SerializeField]
		private float healthPercent;
		public bool Invincible;
		private float timeInvincible = 0;
		public bool Totalled = false;
		public bool ForceInvincible;
		private bool isOilSpilledOut = false;
		private bool wasDamaged90pct = false;
		private float MaxParticles = 150;

		public AnimationCurve DifficultyDamageCurve;
		public AnimationCurve DifficultyAIDamageCurve;
		public ParticleSystem Smoke;
		internal Checkpoints Checkpoints;
		/// <summary>
		/// This is not assigned in this class; it must be set from outside before UpdatePercent
		/// runs.
		/// </summary>
		internal CarGraphics CarGraphics;
		internal Car Car;

		private CarInput input;
		private HittableObject Hittable;
		private float lastDamageTime;
		private float accumulatedDamage;

		public float HealthPercent => Mathf.Clamp01(healthPercent);

		public float DamageTaken => MaxHealth - Health;

		private void Awake()
		{
			this.Hittable = GetComponent<HittableObject>();
			this.Checkpoints = GetComponent<Checkpoints>();
			Car = GetComponent<Car>();
			var emissions = Smoke.emission;
			emissions.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
		}

		internal void Load(CarSO so)
		{
			MaxHealth = so.MaxHealth;
			this.Health = this.MaxHealth;
			this.UpdatePercent();
			this.input = this.Car.CarInput;
		}

		/// <summary>
		/// Health is capped at MaxHealth. The repair achievement needs a player car above 99.9%
		/// health after UpdatePercent once saw it between 1% and 10%.
		/// </summary>
		public void Heal(float amount)
		{
			this.Health = Mathf.Min(this.Health + amount, this.MaxHealth);
			if (Car.IsPlayer && this.Health / this.MaxHealth > 0.999f && wasDamaged90pct)
			{
				SteamStats.UnlockAchievement("ACH_REPAIR_90_CAR");
			}
			this.UpdatePercent();
			
		}

		/// <summary>
		/// This runs through a delayed Invoke and reads healthPercent at that moment. The spill
		/// chance is 1 - healthPercent, so 40% health gives a 60% chance. The flag is never
		/// cleared, so a car spills oil at most once.
		/// </summary>
		public void MakeOilSpill()
		{
			if (isOilSpilledOut)
			{
				return;
			}
			if (UnityEngine.Random.value > healthPercent)
			{
				isOilSpilledOut = true;
				Puddle oil = Instantiate(MiscUtils.RandomFrom(OilSpillPrefabs));
				oil.IgnoreCollisionWith(Car.CarWheels, 10f);
				oil.transform.SetParent(ObjectsEditor.Instance.ObjectsContainer);
				oil.transform.localScale = new Vector3(0f, 0f, 0f);
				oil.transform.position = transform.position;
				oil.transform.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0, 360));
				oil.AnimateSpill();
				oil.SetTemporary();
			}
		}
		private const float DamageAccumulationTimeout = 3.0f;
		/// <summary>
		/// Hits less than 3 s after the previous hit are added together, and every hit restarts the
		/// window. The total is formatted with one decimal; for example, 4.5 then 2 one second
		/// later gives "6.5".
		/// </summary>
		private string AccumulateDamage(float damage)
		{
			float curTime = Time.time;
			if (curTime - this.lastDamageTime < DamageAccumulationTimeout)
			{
				this.accumulatedDamage += damage;
			}
			else
			{
				this.accumulatedDamage = damage;
			}
			this.lastDamageTime = curTime;
			return string.Format(CultureInfo.InvariantCulture, "{0:0.0}", this.accumulatedDamage);
		}
		private bool tookDamageThisFrame = false;
		/// <summary>
		/// Only the first hit in each physics step counts, and later hits in that step are dropped.
		/// Stats use the rounded damage, while Health loses the exact amount. A hit with no other
		/// car as its source and an amount above 1 also gives 0.05 s of invincibility.
		/// </summary>
		public void TakeDamage(Car fromCar, float amount)
		{
			if (Car.CarPhysics.ControlsLocked)
			{
				return;
			}
			if (Car.RaceEnded)
			{
				return;
			}
			if (ForceInvincible || this.Invincible || this.Totalled || Checkpoints.IsFinished || tookDamageThisFrame)
			{
				return;
			}
			tookDamageThisFrame = true;
			int damage = Mathf.RoundToInt(amount);
			if (fromCar != null && fromCar != Car)
			{
				fromCar.DamageGiven += damage;
				if (fromCar.IsPlayer && damage > 3)
				{
					Msg.Trigger("msg.on_hud_message", fromCar.gameObject, "Inflicted Damage", fromCar.AccumulateGivenDamage(amount));
				}
			}
			else if (amount > 1f)
			{
				this.Invincible = true;
				this.timeInvincible = 0.05f;
			}
			Car.DamageTaken += damage;
			if (Car.IsPlayer)
			{
				this.input.Vibrate(amount * 0.3f, 0.2f);
			}
			// With a CarSO MaxHealth of 100, the thresholds are 50 and 25. A hit must land
			// strictly below a threshold to cross it. Because of the else-if, a single hit that
			// crosses both only triggers the first branch.
			float oilSpillThreshold = Car.CarSO.MaxHealth / 2f;
			float cockpitDestroyThreshold = Car.CarSO.MaxHealth / 4f;
			if (this.Health > oilSpillThreshold && this.Health - amount < oilSpillThreshold)
			{
				if (Car.IsPlayer)
				{
					Msg.Trigger("msg.on_hud_message", gameObject, "Damage Warning", "Over 50%");
				}
				Invoke("MakeOilSpill", UnityEngine.Random.Range(0.2f, 2f));
			}
			else if (this.Health > cockpitDestroyThreshold && this.Health - amount < cockpitDestroyThreshold)
			{
				if (Car.IsPlayer)
				{
					Msg.Trigger("msg.on_hud_message", gameObject, "Damage Warning", "Over 75%");
					StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CAR_DAMAGE, 1f, true));
				}
				Invoke("MakeOilSpill", UnityEngine.Random.Range(0.2f, 2f));
			}
			this.Health -= amount;
			var mission = Car.Racer?.Mission;
			if (mission != null && mission.MissionType == Mission.Type.TAKE_DMG)
			{
				mission.AddAmount(damage);
			}
			if (Car.IsPlayer && amount >= 1f)
			{
				// The shake scales linearly up to an amount of 30; for example, 15 gives 150 and
				// anything at or above 30 gives 300.
				Msg.Trigger("msg.on_shake_camera", Car.gameObject, Mathf.RoundToInt(300f * Mathf.InverseLerp(0f, 30f, amount)));
				Msg.Trigger("msg.on_car_red_message", this.gameObject, "Damage", AccumulateDamage(amount));
			}
			if (this.Health <= 0f)
			{
				wasDamaged90pct = false;
				this.CarGraphics.DeadSprite.SetActive(true);
				// The frag stat is counted only when no respawn is already pending, so repeated
				// zero-health hits are not counted twice.
				if (fromCar != null && fromCar.IsPlayer && fromCar != Car && !isPendingRespawn)
				{
					Msg.Trigger("msg.on_increment_stat", "STAT_FRAGS");
				}
				InitiateRespawn(fromCar);
				Car.IsEngineRunning = false;
				this.Totalled = true;
				this.Health = 0f;
				Car.CarPhysics.KillEngine();
				if (Car.IsPlayer && !RaceMode.IsBattle && RaceMode.IsCampaign)
				{
					SteamStats.UnlockAchievement("ACH_WRECK_CAR");
				}
			}
			this.UpdatePercent();
		}

		/// <summary>
		/// In the menu demo no respawn starts, so a totalled car stays totalled. The attacker gains
		/// a frag, a car that caused its own death loses one, and a null source changes nothing.
		/// </summary>
		private void InitiateRespawn(Car fromCar)
		{
			if (MenuDemoLogic.IsRunning)
			{
				return;
			}
			if (this.isPendingRespawn)
			{
				return;
			}
			if (fromCar != null)
			{
				if (fromCar != Car)
				{
					fromCar.Frags++;
				}
				else
				{
					Car.Frags--;
				}
			}
			this.isPendingRespawn = true;
			UpdatePercent();
			StartCoroutine(RespawnCar(RaceMode.IsBattle));
		}

		/// <summary>
		/// The countdown shows 5 down to 1 with a 1-second scaled wait after each. It then clears
		/// the HUD message and restores the engine, health and position.
		/// </summary>
		IEnumerator RespawnCar(bool isBattle)
		{
			int ttl = 5;
			while (ttl > 0)
			{
				if (Car.IsPlayer)
				{
					Msg.Trigger("msg.on_hud_message", gameObject, "YOU DIED!", $"Respawning in {ttl}s");
				}
				ttl--;
				yield return new WaitForSeconds(1f);
			}
			Msg.Trigger("msg.on_hud_message", gameObject, null, null);
			this.Car.CarPhysics.StartEngine();
			this.Smoke.Clear();
			this.Totalled = false;
			this.Health = this.MaxHealth;
			this.UpdatePercent();
			if (isBattle)
			{
				this.Car.CarPhysics.BattleRespawn();
			} 
			else
			{
				Car.Checkpoints.ForceResetCar();
			}
			this.CarGraphics.DeadSprite.SetActive(false);
			this.isPendingRespawn = false;
		}

		private void UpdatePercent()
		{
			if (RaceMode.IsBattle)
			{
				Msg.Trigger("msg.on_car_position_change");
			}

			this.healthPercent = Health / MaxHealth;
			this.CarGraphics.DamagePercent = Mathf.Clamp01(1f - healthPercent);
			if (this.Car.IsPlayer || GameRuntime.GetBool(Const.EDITOR_CYCLE_MODE))
			{
				Msg.Trigger("msg.on_car_health_changed", gameObject, Mathf.RoundToInt(this.Health));
			}
			if (this.Car.IsPlayer && healthPercent > 0.01f && healthPercent < 0.1f)
			{
				wasDamaged90pct = true;
			}
			// Smoke is adjusted only when the setting is 1 and the FPS value is below 50;
			// otherwise a playing smoke system is stopped. Below half health the rate is
			// MaxParticles × 0.5 - healthPercent, so 30% health gives 74.7.
			if (ConfigurationState.ShowCarSmokeEffects == 1 && GameRuntime.GetInt(Const.FPS) < 50)
			{
				var emissions = Smoke.emission;
				if (Totalled)
				{
					emissions.rateOverTime = new ParticleSystem.MinMaxCurve(this.MaxParticles);
				}
				else
				{
					if (healthPercent < 0.5f)
					{
						emissions.rateOverTime = new ParticleSystem.MinMaxCurve(this.MaxParticles * 0.5f - healthPercent);
					}
					else
					{
						emissions.rateOverTime = 0f;
					}
				}
			}
			else
			{
				if (Smoke.isPlaying)
				{
					Smoke.Stop();
				}
			}
		}

		/// <summary>
		/// Clearing the flag here lets TakeDamage accept one hit per physics step. In battle mode,
		/// a car outside the area takes 10 damage each step.
		/// </summary>
		private void FixedUpdate()
		{
			tookDamageThisFrame = false;
			if (timeInvincible > 0f)
			{
				timeInvincible -= Time.fixedDeltaTime;
				if (this.timeInvincible <= 0f)
				{
					this.Invincible = false;
				}
			}

			if (RaceMode.IsBattle && !MenuDemoLogic.IsRunning)
			{
				if (BattleAreaWall.IsOutside(transform.position))
				{
					TakeDamage(null, 10f);
				}
			}
		}

		private void OnDisable()
		{
			// This drops any pending MakeOilSpill and a running respawn countdown.
			CancelInvoke();
			StopAllCoroutines();
		}
	}
}
