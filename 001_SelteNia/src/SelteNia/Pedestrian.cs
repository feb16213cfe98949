/*
 * Controls one pedestrian participant: a human player walks it with PedestrianInput and takes
 * photos, while an AI pedestrian only gets random photo statistics. Initialize must run first; it
 * registers the instance in PedsInGame, wires camera and input, and caches the minimap icon scale
 * that OnMinimapZoom builds on. Each physics step checks all cars for close calls, and each photo
 * is paid by how near cars are. Msg events handle death, race end, waving, name display and
 * minimap zoom.
 */
using System;
using System.Collections.Generic;
using GameInput;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelteNia
{
	public class Pedestrian : MonoBehaviour
	{
		public CameraTarget CameraTarget;
		public TMP_Text RacerName;
		public Racer Racer;
		public Color HumanNameColor;
		public Observer Observer;
		public PedestrianInput Input;

		public Transform MinimapIcon, MinimapArrow;
		public int GoodPhotosTaken = 0;
		public int PhotosTaken = 0;
		public int NearMisses = 0;
		public int PhotosCashBonus = 0;
		public int CloseCalls = 0;
		/// <summary>
		/// There is no partial damage: a pedestrian is either fully healthy or dead.
		/// </summary>
		public float HealthPercent => Racer.IsDead ? 0 : 1;
		
		private float rotationSpeed = 5f, dynamicRotationSpeed = 2f;
		private float moveSpeed = 500f;

		private Vector2 pushForcePosition;
		/// <summary>
		/// Seconds left, per car, before that car can count as another close call.
		/// </summary>
		private Dictionary<Car, float> nearMissCarCooldown = new Dictionary<Car, float>();
		private List<Car> doneTimeouts = new List<Car>();

		public CrowdCircle Location;
		public Rigidbody Rigidbody;

		public float SteerInputMultiplier = 0.2f;
		public float SteerForce = 1f;
		public float SpeedForce = 1f;

		/// <summary>
		/// Multiplier on photo cash. It shrinks by a tenth after every photo, so repeated photos
		/// pay less.
		/// </summary>
		private float nextPhotoRewardMod = 1.0f;

		public static List<Pedestrian> PedsInGame = new List<Pedestrian>();

		public float MinimapScale = 1f;
		private Vector3 initScale;

		public void Initialize()
		{
			PedsInGame.Add(this);
			pushForcePosition = new Vector2(0, -0.1f);

			OnToggleRacerNames(0);

			CameraTarget.Rigidbody = Rigidbody;

			if (Racer.IsHuman)
			{
				Input.Racer = Racer;
				Input.Initialize();
			}
			else
			{
				Input.enabled = false;
			}

			Observer.IsAutonomous = !Racer.IsHuman;

			// Integer Range excludes its maximum, so PhotosTaken is 5 to 49. For example, 20
			// photos at factor 0.5 give 10 good ones, paying 10 × 100..249 cash.
			if (Racer.IsAI)
			{
				PhotosTaken = UnityEngine.Random.Range(5, 50);
				GoodPhotosTaken = Mathf.RoundToInt(PhotosTaken * UnityEngine.Random.Range(0.2f, 1f));
				PhotosCashBonus = GoodPhotosTaken * UnityEngine.Random.Range(100, 250);
			}

			// Must be read before any minimap zoom message arrives, since OnMinimapZoom scales
			// from this value.
			initScale = MinimapIcon.transform.localScale;
		}

		private void FixedUpdate()
		{
			CheckForNearMiss();
		}

		private void Update()
		{
			// Counter-rotates the minimap icon by the body's z angle every frame.
			MinimapIcon.localRotation = Quaternion.Euler(0, 0, -transform.localEulerAngles.z);

			// AI, uncontrollable or locked pedestrians neither move nor take photos. A photo is
			// paid only when Observer.TakePhoto reports success.
			if (!Observer.IsControllable || Observer.IsAutonomous || Input.IsLocked)
			{
				return;
			}

			HandleMove();

			if (Input.TakePhoto())
			{
				if (Observer.TakePhoto())
				{
					RewardForPhoto();
				}
			}
		}

		private void HandleMove()
		{
			var moveAxis = Input.Direction();

			// Dead zone on squared magnitude: input shorter than about 0.32 is ignored.
			if (moveAxis.sqrMagnitude < 0.1f)
			{
				return;
			}

			var dts = Time.deltaTime;
			// With a fixed camera, input is turned into camera space and capped at length 1; the
			// body both turns toward that direction and is pushed along it.
			if (CameraTarget.Camera.IsFixed)
			{
				moveAxis = CameraTarget.Camera.transform.TransformVector(moveAxis);
				if (moveAxis.sqrMagnitude > 1f)
				{
					moveAxis = moveAxis.normalized;
				}

				Rigidbody.MoveRotation(Quaternion.Lerp(transform.rotation,
					Quaternion.LookRotation(Vector3.forward, moveAxis),
					dts * rotationSpeed));
				Rigidbody.AddForce(moveAxis * moveSpeed * dts);
			}
			else
			{
				// Otherwise steering is relative: vertical input pushes along the body's facing,
				// and the whole input turns it at the slower dynamic rotation speed.
				var input = moveAxis.y;
				Rigidbody.AddForce(transform.up * input * dts * moveSpeed);
				Rigidbody.MoveRotation(
					Quaternion.Lerp(
						transform.rotation,
						Quaternion.LookRotation(Vector3.forward, transform.TransformVector(moveAxis)),
						dts * dynamicRotationSpeed));
			}
		}

		/// <summary>
		/// A car counts as a close call when this pedestrian is alive, the car goes over 30 km/h
		/// and it is under 2 units away, measured on the XY plane. The car then enters a 5-second
		/// cooldown, reduced by the fixed delta time each step; once it runs out, the entry is
		/// dropped and the car is tested again in the same step.
		/// </summary>
		private void CheckForNearMiss()
		{
			var dts = Time.fixedDeltaTime;
			var cars = Car.CarsInGame;
			var position = transform.position;
			for (var i = 0; i < cars.Count; i++)
			{
				var car = cars[i];
				// Was close to this car
				if (nearMissCarCooldown.TryGetValue(car, out var timeout))
				{
					timeout -= dts;
					if (timeout > 0f)
					{
						nearMissCarCooldown[car] = timeout;
						continue;
					}

					nearMissCarCooldown.Remove(car);
				}

				var carPhysics = car.CarPhysics;
				var p = carPhysics.Position;
				if (Observer.isAlive && carPhysics.SpeedKMH > 30f && Vector2.Distance(position, p) < 2f)
				{
					NearMisses++;
					nearMissCarCooldown.Add(car, 5f);
					Msg.Trigger("msg.on_hud_message", gameObject, "Close Call!");
				}
			}
		}

		/// <summary>
		/// Each car closer than 20 units adds 1000 divided by its distance: 200 at 5 units, just
		/// over 50 near 20. So any photo with one car in range counts as good. Only the first ten
		/// cars in the list are looked at. Cash is the sum times the decaying modifier, so 200 on
		/// the third photo pays round(200 × 0.81) = 162; the mission receives the unscaled sum.
		/// </summary>
		private void RewardForPhoto()
		{
			var cars = Car.CarsInGame;
			var position = transform.position;
			var reward = 0f;
			var safety = 10;
			int roundedReward;
			for (var i = 0; i < cars.Count; i++)
			{
				var car = cars[i];
				var dist = Vector2.Distance(car.CarPhysics.Position, position);
				if (dist < 20)
				{
					reward += 100 * (10f / dist);
				}

				if (--safety <= 0)
				{
					break;
				}
			}

			roundedReward = Mathf.RoundToInt(reward * nextPhotoRewardMod);
			nextPhotoRewardMod *= 9f / 10f;

			PhotosCashBonus += roundedReward;
			PhotosTaken++;
			if (reward > 50f)
			{
				GoodPhotosTaken++;
				Observer.SpeechBubble.ShowHappy(null);

				SteamStats.UnlockAchievement("ACH_PHOTOGRAPHER");
				if (Racer.Mission != null && Racer.Mission.HitObjectType == "Photo" &&
				    Racer.Mission.HitObjectTargetAmount > 0)
				{
					Racer.Mission.TrackPhoto(reward);
				}
			}

			Input.Vibrate(.1f);
			Msg.Trigger("msg.on_hud_message", gameObject, $"Reward for photo: ${roundedReward}");
		}

		private void OnCollisionEnter(Collision other)
		{
			// Vibration strength follows impact speed.
			Input.Vibrate(other.relativeVelocity.magnitude);
		}

		public int PlayerNumber => Racer.PlayerNumber;

		/// <summary>
		/// Every frag message arrives here, but only this pedestrian's is acted on, and none when
		/// crash help is on. Death locks input, hides the minimap markers, reports zero health and
		/// a totalled vehicle, and switches input to the Menu category. A human with fewer than two
		/// crashes gets a dialog 5 seconds later, which CancelInvoke in OnDisable cancels.
		/// </summary>
		private void OnPedFragged(GameObject ped, GameObject car)
		{
			if (ped == gameObject)
			{
				if (GameRuntime.GetBool(Const.HelpWhenCrash))
				{
					return;
				}

				Racer.IsDead = true;
				Input.IsLocked = true;
				MinimapIcon.gameObject.SetActive(false);
				MinimapArrow.gameObject.SetActive(false);

				Input.Vibrate(1, 2f);
				Msg.Trigger("msg.on_car_health_changed", gameObject, 0);
				Msg.Trigger("msg.on_car_totalled", gameObject);
				Msg.Trigger("msg.on_input_activate_cat", "Menu");
				if (!Observer.IsAutonomous && GameRuntime.GetInt(Const.CrashCount) < 2)
				{
					Invoke(nameof(ShowItIsOkDialog), 5f);
				}
			}
		}

		private void ShowItIsOkDialog()
		{
			// Shown only on the world map with a single human racer; confirming leaves the
			// campaign race, clears the menu stack and loads the Campaign scene.
			if (GameRuntime.GetBool(Const.IsInWorldMap) && Campaign.Current.HumanRacerCount == 1)
			{
				DialogInput.Instance.ShowInformationDialog("We need medics over here! Some "
				                                           + RandomText.RandomShortInsult(true, 1f, 1f)
				                                           + " got wasted! Let's hope he has enough cash to pay the medical bills!",
					_ =>
					{
						Msg.Trigger("msg.on_exit_campaign_race");
						MenuSwitch.MenuStack.Clear();
						Msg.Trigger("msg.on_switch_scene", "Campaign");
					});
			}
		}

		private void OnRaceEnd()
		{
			Input.IsLocked = true;
		}

		private void OnWave(GameObject obj)
		{
			if (obj == gameObject && Observer.IsControllable)
			{
				Observer.Wave();
			}
		}

		private void OnDestroy()
		{
			PedsInGame.Remove(this);
		}

		/// <summary>
		/// The argument is unused; the current setting decides. Names show only when the setting
		/// equals 1, and human racers get HumanNameColor.
		/// </summary>
		private void OnToggleRacerNames(int a)
		{
			if (Racer != null && ConfigurationState.ShowRacerNames == 1)
			{
				RacerName.gameObject.SetActive(true);
				RacerName.SetText(TextUtils.ShortName(Racer.Name));
				if (Racer.IsHuman)
				{
					RacerName.color = HumanNameColor;
				}
			}
			else
			{
				RacerName.gameObject.SetActive(false);
			}
		}

		private void OnMinimapZoom(int zoom)
		{
			// Guards the division below against a zero setting. Example: initScale 1, MinimapScale
			// 1, zoom 2 and setting 4 give scale 0.5 and an arrow offset of 0.175.
			if (ConfigurationState.MinimapScale > 0)
			{
				var scale = initScale * this.MinimapScale * zoom / ConfigurationState.MinimapScale;
				this.MinimapIcon.transform.localScale = scale;
				this.MinimapArrow.transform.localScale = scale;
				this.MinimapArrow.transform.localPosition = new Vector2(0, scale.y * .35f);
			}
		}

		private void OnEnable()
		{
			Msg.Subscribe("msg.on_toggle_show_racer_names", OnToggleRacerNames);
			Msg.Subscribe("msg.on_ped_frag", OnPedFragged);
			Msg.Subscribe("msg.on_race_end_all_finish", OnRaceEnd);
			Msg.Subscribe("msg.on_show_car_in_race", OnWave);
			Msg.Subscribe("msg.on_minimap_zoom", OnMinimapZoom);
		}

		private void OnDisable()
		{
			CancelInvoke();
			StopAllCoroutines();
			Msg.Unsubscribe("msg.on_toggle_show_racer_names", OnToggleRacerNames);
			Msg.Unsubscribe("msg.on_ped_frag", OnPedFragged);
			Msg.Unsubscribe("msg.on_race_end_all_finish", OnRaceEnd);
			Msg.Unsubscribe("msg.on_show_car_in_race", OnWave);
			Msg.Unsubscribe("msg.on_minimap_zoom", OnMinimapZoom);
		}
	}
}
