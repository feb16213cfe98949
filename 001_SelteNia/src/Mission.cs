/*
 * Represents one race objective for a racer, from setup through progress tracking to its final
 * reward or punishment. The constructor rolls a weighted reward and punishment. InitializeFor or
 * InitializeForAI then writes the per-type text, reserves scene targets and subscribes to `Msg`
 * events. TrackStat, TrackPhoto, AddAmount and the event handlers count progress and end the
 * mission through Complete or Fail, which a shared flag lets run only once. FinalizeMission runs
 * after the stage, turns any RANDOM outcome into a concrete one, and applies it to the Player and
 * the StageResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine;
using SelteNia;

using Random = UnityEngine.Random;

[Serializable]
public class Mission
{
	public Racer Player;
	public bool IsPedestrian;
	public Racer SwitchWithRacer;
	
	public Racer TargetRacer;
	public Racer ChallengingRacer;
	public GovernmentAgent ResponsibleAgent;
	
	public string Tip;
	public string Backdrop;
	
	public string Id;
	
	/// <summary>
	/// Set by InitializeForAI; it makes the init methods randomize amounts instead of touching
	/// scene objects, and it silences analytics and sounds.
	/// </summary>
	public bool IsFakeAiMission;
	
	/// <summary>
	/// Modifier missions are challenges such as tiny car or full throttle, with no reward or
	/// punishment; FinalizeMission always marks them completed.
	/// </summary>
	public bool IsModifier { get; private set; }
	
	/// <summary>
	/// Set by Fail on a negative mission; FinalizeMission reads it to decide success, since
	/// negative missions never call Complete.
	/// </summary>
	private bool IsNegativeFailed;
	
	public bool IsInitialized;
	/// <summary>
	/// Guards Complete and Fail so that only the first of them to run takes effect, whichever it
	/// is.
	/// </summary>
	private bool completeOrFailedCalled;
	
	public Type MissionType;
	public RewardType CompleteRewardType;
	public PunishmentType FailPunishmentType;
	
	public bool InDrift;
	public bool IsCompleted;
	
	public int RewardAmount;
	public int PunishmentAmount;

	/// <summary>
	/// A negative mission fails once the counted amount goes past HitObjectTargetAmount and
	/// otherwise succeeds at finalization.
	/// </summary>
	public bool IsNegative;
	public string HitObjectType;
	public string HitObjectTypeDisplay;
	/// <summary>
	/// Its meaning depends on the type: a count of hits, photos or damage, seconds off-road for
	/// STAY_ON_TRACK, or a placing for FINISH_XTH, where a negative value means the bottom places.
	/// </summary>
	public int HitObjectTargetAmount;
	private int hitObjectAmount;
	
	public string ProgressTitleText;
	public string ProgressValueFormat;
	
	public string Description;
	public string ShortDescription;
	
	private Car car;
	private Pedestrian pedestrian;
	
	public List<HittableObject> HitTargets;
	public List<HittableObject> OptionalHitTargets;
	
	public MissionCutscene Cutscene;
	
	/// <summary>
	/// Also reached from the off-road, camera-switch and over-limit checks; it releases optional
	/// targets and unsubscribes events so no further callbacks arrive.
	/// </summary>
	public void Fail()
	{
		if(completeOrFailedCalled)
		{
			return;
		}

		completeOrFailedCalled = true;

		IsCompleted = false;

		if (IsNegative)
		{
			IsNegativeFailed = true;
		}

		Msg.Trigger("msg.on_mission_failed", Id);

		ClearOptHitTargets();
		UnsubscribeEvents();
		
		LogAnalyticsEvent("Mission Fail");
		
		MaybePlaySound(complete: false);
	}
	
	public void SetCutscene(MissionCutscene cut)
	{
		// Links the cutscene back to this mission so both sides refer to each other.
		cut.Mission = this;
		Cutscene = cut;
	}
	
	public bool HasReward => CompleteRewardType != RewardType.NONE;
	public bool HasPunishment => FailPunishmentType != PunishmentType.NONE;
	
	/// <summary>
	/// Looks at the reward side after success and the punishment side after failure, matching
	/// PointsReward.
	/// </summary>
	public bool RewardsPoints => 
		IsCompleted ? 
		CompleteRewardType == RewardType.POINTS :
		FailPunishmentType == PunishmentType.POINTS;
	
	/// <summary>
	/// A failure always gives a negative value, whatever the sign of PunishmentAmount; for example,
	/// a punishment of 25 gives -25.
	/// </summary>
	public int PointsReward =>
		IsCompleted ? 
		RewardAmount :
		-Mathf.Abs(PunishmentAmount) ;
	
	
	/// <summary>
	/// Applies the car-side effect of modifier and weapon missions; types without a case leave the
	/// car untouched.
	/// </summary>
	public void ApplyFor(Car car)
	{
		switch(MissionType)
		{
			case Type.TINY_CAR:
				car.Resize(0.5f, 1f, 0.5f);
				break;
			case Type.HUGE_CAR:
				car.Resize(2f, 1.1f, 1.5f);
				break;
			case Type.FULL_THROTTLE:
				car.CarInput.ForceFullThrottle = true;
				break;
			case Type.INVERSE_STEERING:
				car.CarInput.ForceInverseSteering = true;
				break;
			case Type.SHIELD:
				var shield = GameResources.Instance.WeaponShieldInstance;
				shield.InfiniteBullets = true;
				shield.PickUp(car);
				break;
			case Type.DISTRIBUTE_SPAM:
				var madFax = GameResources.Instance.WeaponMadFaxInstance;
				madFax.InfiniteBullets = true;
				madFax.PickUp(car);
				break;
			case Type.MAKE_SURE_CAR_X_COMES_LAST:
				// Finds the scene car of TargetRacer by comparing racer Ids.
				var veryCar = Car.CarsInGame.FirstOrDefault(c => c.Racer.Id == TargetRacer.Id);

				var weapon = GameResources.Instance.RandomFirearmInstance;
				weapon.InfiniteBullets = true;
				weapon.PickUp(car);

				// Only human racers get the target marking; AI cars with this mission still
				// receive the infinite-ammo weapon.
				if (veryCar != null && car.Racer.IsHuman)
				{
					veryCar.GetComponent<HittableObject>().MarkAsTargetFor(car, this, 1);
				}
				break;
		}
	}
	
	
	
	/// <summary>
	/// The try/catch keeps an analytics failure from breaking the start, complete or fail flow that
	/// calls this method.
	/// </summary>
	private void LogAnalyticsEvent(string ev)
	{
		try
		{
			if (IsFakeAiMission)
			{
				return;
			}

			var analResults = new Dictionary<string,object>
			{
				{ "mission", MissionType },
				{ "is_negative", IsNegative },
				{ "target_amount", HitObjectTargetAmount },
				{ "done_amount", HitObjectAmount },
				{ "player_level", Player?.Level },
				{ "reward_type", CompleteRewardType },
				{ "punishment_type", FailPunishmentType }
			};

			MiscUtils.LogAnalyticsEvent(ev, analResults);
		}
		catch (Exception e)
		{
			Debug.LogErrorFormat("Exception while logging mission analytics event: {0}", e.Message);
			Debug.LogError(e);
		}
	}
	
	
	public Mission(Type type, Racer owner, bool isModifier=false)
	{
		IsModifier = isModifier;
		// A new GUID per mission is the Id carried by every mission `Msg` event.
		Id = Guid.NewGuid().ToString(); 
		// Random.Range with ints excludes the maximum, so the multiplier is 10 to 14; level 5
		// gives 50 to 70 XP.
		xpReward = owner.Level * Random.Range(10, 15);

		MissionType = type;

		if (owner != null)
		{
			Player = owner;
			owner.Mission = this;
		}
		
		// Must come after Player is set, because the reward and punishment amounts read
		// Player.Level, UsableCash and PointsTotal.
		RandomizeRewardAndPunishment();
		SetCutscene(MissionCutscene.ForMission(type));
	}

	/// <summary>
	/// Resets the progress state and binds the pedestrian that MaybePlaySound later checks; only
	/// the two pedestrian types have setup code.
	/// </summary>
	public void InitializeFor(Pedestrian assignee)
	{
		OptionalHitTargets = null;
		HitTargets = null;
		IsCompleted = false;
		hitObjectAmount = 0;
		pedestrian = assignee;

		switch(MissionType)
		{
			case Type.BE_A_PED:
				InitializeBePedestrian();
				break;
			case Type.YOUR_CAR_STOLEN:
				InitializeYourCarStolen();
				break;
			default:
				Debug
					.LogWarningFormat("Unhandled ped mission type in description: {0}", MissionType);
				break;            
		}
	}
	
	public int HitObjectAmount => hitObjectAmount;

	/// <summary>
	/// Resets progress, binds the car that the trackers and event handlers compare against, and
	/// runs the per-type setup before marking the mission initialized.
	/// </summary>
	public void InitializeFor(Car assignee)
	{
		OptionalHitTargets = null;
		HitTargets = null;
		IsCompleted = false;
		hitObjectAmount = 0;
		car = assignee;

		switch(MissionType)
		{
			case Type.HIT_OBJ:
				InitializeHitObj();
				break;
			case Type.TAKE_DMG:
				InitializeTakeDamage();
				break;
			case Type.FINISH_XTH:
				InitializeFinishXth();
				break;
			case Type.MAKE_SURE_CAR_X_COMES_LAST:
				InitializeMakeSureCarComesLast();
				break;
			case Type.ASSASSINATE:
				InitializeAssassinate();
				break;
			case Type.STAY_ON_TRACK:
				InitializeStayOnTrack();
				break;
			case Type.LOCKED_CAMERA:
				InitializeLockedCamera();
				break;
			case Type.DISTRIBUTE_SPAM:
				InitializeDistributeSpam();
				break;
			// WEAPONIZE needs no setup here; its description comes from MaybeShortenDescription.
			case Type.WEAPONIZE:
				break;
			default: 
				Debug
					.LogWarningFormat("Unhandled mission type in description: {0}", MissionType);
				break;
		}

		IsInitialized = true;
		LogAnalyticsEvent("Mission Start");
	}
	
	/// <summary>
	/// No car is bound on this path, so TrackStat returns early, and the init methods skip scene
	/// lookups and event subscriptions.
	/// </summary>
	public void InitializeForAI()
	{
		IsFakeAiMission = true;
		OptionalHitTargets = null;
		HitTargets = null;
		IsCompleted = false;
		hitObjectAmount = 0;

		switch(MissionType)
		{
			case Type.HIT_OBJ:
				InitializeHitObj();
				break;
			case Type.TAKE_DMG:
				InitializeTakeDamage();
				break;
			case Type.FINISH_XTH:
				InitializeFinishXth();
				break;
			case Type.STAY_ON_TRACK:
				InitializeStayOnTrack();
				break;
			case Type.ASSASSINATE:
				InitializeAssassinate();
				break;
			case Type.LOCKED_CAMERA:
				InitializeLockedCamera();
				break;
			case Type.DISTRIBUTE_SPAM:
				InitializeDistributeSpam();
				break;
			case Type.MAKE_SURE_CAR_X_COMES_LAST:
				InitializeMakeSureCarComesLast();
				break;
			default: 
				Debug
					.LogWarningFormat(
						"Unhandled mission type in description: {0}", 
						MissionType
						);
				break;
		}
		
		IsInitialized = true;
	}


	
	/// <summary>
	/// An expression-bodied property, so it builds a fresh dictionary on each read and always uses
	/// the current campaign difficulty. At difficulty 0.5, NONE weighs 10 and NEXT_CAR weighs 2
	/// after the int cast; hardcore sets NONE to 100 and NEXT_CAR to 0.
	/// </summary>
	private Dictionary<RewardType, int> rewardWeights => new Dictionary<RewardType, int>
	{
		{ RewardType.CASH, 100 },
		{ RewardType.NONE, (int)(Campaign.Current.IsHardcore ? 
					      100f : 
						  Mathf.Lerp(0f, 20f, Campaign.Current.Difficulty)
						  ) },
		{ RewardType.POINTS, 50 },
		{ RewardType.RANDOM, 75 },
		
		{ RewardType.NEXT_CAR, (int)(Campaign.Current.IsHardcore ? 
					      0f : 
						  Mathf.Lerp(3f, 1f, Campaign.Current.Difficulty)
						  ) },
		{ RewardType.UPGRADE_AERO, 3 },
		{ RewardType.UPGRADE_TURBO, 3 },
		{ RewardType.UPGRADE_ENGINE, 3 },
		{ RewardType.UPGRADE_GEARS, 3 },
		{ RewardType.UPGRADE_GRIP, 3 }
	};
	
	
	/// <summary>
	/// Also rebuilt on each read. At difficulty 0.5, NONE weighs 60 and LOSE_CURRENT_CAR weighs 3;
	/// hardcore removes NONE (0) and raises LOSE_CURRENT_CAR to 10.
	/// </summary>
	private Dictionary<PunishmentType, int> punishWeights => new Dictionary<PunishmentType, int>
	{
		{ PunishmentType.CASH, 100 },
		{ PunishmentType.NONE, (int)(Campaign.Current.IsHardcore ? 
					      0f : 
						  Mathf.Lerp(100f, 20f, Campaign.Current.Difficulty)
						  ) },
		{ PunishmentType.POINTS, 50 },
		{ PunishmentType.RANDOM, 75 },
		
		{ PunishmentType.LOSE_CURRENT_CAR, (int)(Campaign.Current.IsHardcore ? 
					      10f : 
						  Mathf.Lerp(1f, 5f, Campaign.Current.Difficulty)
						  ) },
		{ PunishmentType.DEGRADE_AERO, 5 },
		{ PunishmentType.DEGRADE_TURBO, 5 },
		{ PunishmentType.DEGRADE_ENGINE, 5 },
		{ PunishmentType.DEGRADE_GEARS, 5 },
		{ PunishmentType.DEGRADE_GRIP, 5 }
	};
	
	
	
	private void RandomizeRewardAndPunishment()
	{
		if (IsModifier)
		{
			CompleteRewardType = RewardType.NONE;
			FailPunishmentType = PunishmentType.NONE;
			return;
		}
		
		// Reward and punishment are drawn independently, then rerolled while the pair is an
		// unwanted combination.
		CompleteRewardType = MiscUtils.RandomWeighted(rewardWeights);
		FailPunishmentType = MiscUtils.RandomWeighted(punishWeights);
		
		int maxRolls = 10;

		while ((CompleteRewardType == RewardType.NONE && 
				FailPunishmentType == PunishmentType.NONE) ||  
				
				(CompleteRewardType == RewardType.CASH && 
				FailPunishmentType == PunishmentType.CASH) || 
				
				(CompleteRewardType == RewardType.POINTS && 
				FailPunishmentType == PunishmentType.POINTS) &&
				maxRolls-- > 0
			  ) // always want at least one to not be empty
		{
			CompleteRewardType = MiscUtils.RandomWeighted(rewardWeights);
			FailPunishmentType = MiscUtils.RandomWeighted(punishWeights);
		}
		
		// RANDOM has no case in either setter, so its amount stays at the default until
		// FinalizeMission resolves it.
		SetRewardValue();
		SetPunishmentValue();
	}
	
	private void SetRewardValue()
	{
		// AI racers keep a POINTS reward only 10% of the time; otherwise it becomes CASH.
		if (Player.IsAI && 
			CompleteRewardType == RewardType.POINTS && 
			Random.value > 0.1f)
		{
			CompleteRewardType = RewardType.CASH;
		}
		
		switch (CompleteRewardType)
		{
			case RewardType.CASH:
				/* Calc reward by formula, then round to nearest 500.
				 * Formula is based of quadric regression of the
				 * cash progressions per level for legendary races */
				 var c = 684.109f;
				 var b = 1826.67f;
				 var a = -9.98577f;
				 // The level is clamped at 50. Level 10 gives 684.109 + (1826.67 - 99.86) * 10 ≈
				 // 17952, which the integer division truncates down to 17500.
				 int level = Mathf.Min(Player.Level, 50);
				 float amount = c + (b + a * level) * level;
				 RewardAmount = (Mathf.RoundToInt(amount)/500)*500;
				break;
			case RewardType.POINTS:
				RewardAmount = Random.Range(10, 30);
				break;
		}
	}
	
	private void SetPunishmentValue()
	{
		switch (FailPunishmentType)
		{
			case PunishmentType.CASH:
				// A random share of 2% to 7% of the player's usable cash.
				int amount = Mathf.RoundToInt(Random.Range(
					Player.UsableCash * 0.02f,
					Player.UsableCash * 0.07f
					));
				// Rounds up to the next multiple of 500, strictly above: 1200 becomes 1500, and
				// 1000 also becomes 1500.
				amount = (amount/500+1) * 500;
				
				PunishmentAmount = Mathf.Max(amount, 500);
				break;
			case PunishmentType.POINTS:
				PunishmentAmount = Mathf.RoundToInt(Random.Range(
					10f,
					Player.PointsTotal * 0.1f
					));
				break;
		}
	}
	
	private void MaybeShortenDescription()
	{
		switch(MissionType)
		{
			case Type.FULL_THROTTLE:
				Description = "Challenge: Full Throttle";
				break;
			case Type.TINY_CAR:
				Description = "Challenge: Tiny Car";
				break;
			case Type.HUGE_CAR:
				Description = "Challenge: Huge Car";
				break;
			case Type.INVERSE_STEERING:
				Description = "Challenge: Inverted Steering";
				break;
			case Type.SHIELD:
				Description = "Challenge: Force Field";
				break;
			case Type.WEAPONIZE:
				Description = "Challenge: Weaponized Race";
				break;
		}
	}

	/// <summary>
	/// Call once after the stage. For positive missions, IsCompleted was already set by Complete
	/// during play; for negative ones it is derived here from whether Fail ran.
	/// </summary>
	public void FinalizeMission(StageResult res)
	{
		if (IsModifier)
		{
			IsCompleted = true;
			MaybeShortenDescription();
			return;
		}
		
		if (IsNegative)
		{
			IsCompleted = !IsNegativeFailed;
		}
		
		if (IsCompleted)
		{
			bool randomWasRolled = CompleteRewardType == RewardType.RANDOM;
			// Rerolls until a concrete type comes up; RANDOM keeps weight 75, so several rolls may
			// be needed.
			while(CompleteRewardType == RewardType.RANDOM)
			{
				CompleteRewardType = MiscUtils.RandomWeighted(rewardWeights);
			}

			// A RANDOM outcome had no amount computed at construction, so one is computed now for
			// the type that was drawn.
			if (randomWasRolled)
			{
				SetRewardValue();
			}

			ApplyReward(res);
		}
		else
		{
			bool randomWasRolled = FailPunishmentType == PunishmentType.RANDOM;
			while(FailPunishmentType == PunishmentType.RANDOM)
			{
				FailPunishmentType = MiscUtils.RandomWeighted(punishWeights);
			}

			if (randomWasRolled)
			{
				SetPunishmentValue();
			}

			ApplyPunishment(res);
		}
	}

	/// <summary>
	/// CASH has no case here; the cash amount is only exposed through CashReward.
	/// </summary>
	private void ApplyReward(StageResult res)
	{
		switch(CompleteRewardType)
		{
			case RewardType.NEXT_CAR:
				
				var next = Campaign.Current.NextUnownedCarFor(Player);
				if (next == null)
				{
					Debug.LogFormat("Should receive a new car, but already has all");
					return;
				}
				var owned = new OwnedCar(next);
				owned.PaintJob = CarPaintJob.Random();
				owned.Tuning = CarTuning.Blank;
				Player.OwnedCars.Add(owned);
				// The new car also becomes the selected car.
				Player.SelectedCarId = owned.Id;
				break;
			case RewardType.POINTS:
				res.BonusPoints += RewardAmount;
				break;
			case RewardType.UPGRADE_AERO:
				var aero = Player.CurrentCar;
				// Tuning levels are capped at 3, so an upgrade already at the cap does nothing.
				if (aero.Tuning.Aero < 3 )
				{
					aero.Tuning.Aero++;
				}
				break;
			case RewardType.UPGRADE_TURBO:
				var turbo = Player.CurrentCar;
				if (turbo.Tuning.Turbo < 3 )
				{
					turbo.Tuning.Turbo++;
				}
				break;
			case RewardType.UPGRADE_ENGINE:
				var engine = Player.CurrentCar;
				if (engine.Tuning.Engine < 3 )
				{
					engine.Tuning.Engine++;
				}
				break;
			case RewardType.UPGRADE_GEARS:
				var gears = Player.CurrentCar;
				if (gears.Tuning.Transmission < 3 )
				{
					gears.Tuning.Transmission++;
				}
				break;
			case RewardType.UPGRADE_GRIP:
				var grip = Player.CurrentCar;
				if (grip.Tuning.Grip < 3 )
				{
					grip.Tuning.Grip++;
				}
				break;
		}
	}
	
	private void ApplyPunishment(StageResult res)
	{
		switch(FailPunishmentType)
		{
			case PunishmentType.LOSE_CURRENT_CAR:
				var loosingCar = Player.CurrentCar;

				if(loosingCar == null)
				{
					// With no current car, a random owned car is lost instead, by ordering on
					// Random.value.
					loosingCar = Player.OwnedCars.OrderBy(c => Random.value).FirstOrDefault();
				}

				if(loosingCar != null)
				{
					Player.RemoveCar(loosingCar);

					// If the removed car was selected, the selection moves to BestCar, or to null
					// when none is left.
					if(loosingCar.Id == Player.SelectedCarId)
					{
						Player.SelectedCarId = Player.BestCar?.Id;
					}
				}
				break;
			case PunishmentType.POINTS:
				res.BonusPoints -= Mathf.Abs(PunishmentAmount);
				break;
			case PunishmentType.DEGRADE_AERO:
				var degAero = Player.CurrentCar;

				// Tuning levels do not go below 0, and a null current car skips the degrade.
				if (degAero != null && degAero.Tuning.Aero > 0)
				{
					degAero.Tuning.Aero--;
				}
				break;
			case PunishmentType.DEGRADE_GRIP:
				var degGrip = Player.CurrentCar;

				if (degGrip != null && degGrip.Tuning.Grip > 0)
				{
					degGrip.Tuning.Grip--;
				}
				break;
			case PunishmentType.DEGRADE_TURBO:
				var degTurbo = Player.CurrentCar;

				if (degTurbo != null && degTurbo.Tuning.Turbo > 0)
				{
					degTurbo.Tuning.Turbo--;
				}
				break;
			case PunishmentType.DEGRADE_ENGINE:
				var degEngine = Player.CurrentCar;

				if (degEngine != null && degEngine.Tuning.Engine > 0)
				{
					degEngine.Tuning.Engine--;
				}
				break;
			case PunishmentType.DEGRADE_GEARS:
				var degGears = Player.CurrentCar;

				if (degGears != null && degGears.Tuning.Transmission > 0)
				{
					degGears.Tuning.Transmission--;
				}
				break;
		}
	}
	
	
	
	/// <summary>
	/// Returns null for NONE so callers can hide the label, and "???" while the outcome is still
	/// RANDOM.
	/// </summary>
	public string RewardShortText
	{
		get
		{
			switch(CompleteRewardType)
			{
				case RewardType.NONE:
					return null;
				case RewardType.CASH:
					return $"${RewardAmount}";
				case RewardType.POINTS:
					return $"{RewardAmount} PTS";
				case RewardType.NEXT_CAR:
					return "NEW CAR";
				case RewardType.RANDOM:
					return "???";
				case RewardType.UPGRADE_AERO:
					return "AERO +1";
				case RewardType.UPGRADE_ENGINE:
					return "ENGINE +1";
				case RewardType.UPGRADE_GEARS:
					return "GEARS +1";
				case RewardType.UPGRADE_TURBO:
					return "TURBO +1";
				case RewardType.UPGRADE_GRIP:
					return "GRIP +1";
				default:
					return "UNKNOWN";
			}
		}
	}
	
	public string PunishmentShortText
	{
		get
		{
			switch(FailPunishmentType)
			{
				case PunishmentType.NONE:
					return null;
				case PunishmentType.CASH:
					return $"-${PunishmentAmount}";
				case PunishmentType.POINTS:
					return $"-{PunishmentAmount} PTS";
				case PunishmentType.LOSE_CURRENT_CAR:
					return "LOSE CAR";
				case PunishmentType.RANDOM:
					return "???";
				case PunishmentType.DEGRADE_AERO:
					return "AERO -1";
				case PunishmentType.DEGRADE_ENGINE:
					return "ENGINE -1";
				case PunishmentType.DEGRADE_GEARS:
					return "GEARS -1";
				case PunishmentType.DEGRADE_TURBO:
					return "TURBO -1";
				case PunishmentType.DEGRADE_GRIP:
					return "GRIP -1";
				default:
					return "UNKNOWN";
			}
		}
	}
	
	public string InDriftText => InDrift ? "while drifting" : "";

	private void InitializeAssassinate()
	{
		if (!IsFakeAiMission)
		{
			HitTargets = new List<HittableObject>();

			var possibles = ObjectsEditor
							.Instance
							.ObjectsContainer
							.GetComponentsInChildren<ObserverArea>()
							.OrderBy(a => Random.value);
							
			// Take stops early when there are fewer observer areas than requested.
			var objectives = possibles.Take(HitObjectTargetAmount);
			
			foreach (var area in objectives)
			{
				var target = area
					.GetComponentInChildren<Observer>()
					.GetComponent<HittableObject>();
					
				target.MarkAsTargetFor(car, this, HitObjectTargetAmount);
				// Consuming this target by accident fails the mission instead of counting as a
				// hit.
				target.FailOnAccidentalConsume = true;
				HitTargets.Add(target);

				Debug.LogWarning("Selected hit target", target);
			}
		}
		else
		{
			// AI missions have no scene targets: 20% of the time there is one named target,
			// otherwise 1 to 3 targets named by a random insult.
			if (Random.value < 0.2f)
			{
				HitObjectTargetAmount = 1;
				HitObjectTypeDisplay = RandomText.FullName(true);
			}
			else
			{
				HitObjectTargetAmount = Random.Range(1, 4);
				HitObjectTypeDisplay = RandomText
					.RandomShortInsult(
						HitObjectTargetAmount == 1, 
						Characters.VPofDiversity.CurseProbability,
						Characters.VPofDiversity.CurseHarshness
						);
			}
		}

		if(HitObjectTargetAmount > 1)
		{
			Description = $"Assassinate {HitObjectTargetAmount} {HitObjectTypeDisplay} {InDriftText}";
		}
		else
		{
			Description = $"Assassinate {HitObjectTypeDisplay} {InDriftText}";;
		}
		
		ProgressTitleText = TextUtils.CleanupSentences(
				$"{HitObjectTypeDisplay} assassinated",
				false
				);

		SetStandardValueFormat();
	}

	private int xpReward;
	/// <summary>
	/// With an xpReward of 120, a failure yields 24.
	/// </summary>
	public int XPReward => IsCompleted ? 
		xpReward : 
		Mathf.RoundToInt(xpReward*0.2f); // get only fifth of xp on fail
	
	public int CashReward
	{
		get 
		{
			if (IsCompleted)
			{
				return CompleteRewardType == RewardType.CASH ? RewardAmount : 0;
			}
			else
			{
				// The penalty is always negative: a punishment of 1500 gives -1500.
				return FailPunishmentType != PunishmentType.CASH ? 0 : -Mathf.Abs(PunishmentAmount);
			}
		}
	}
	
	
	public string RewardAmountFormat 
	{
		get
		{
			if (IsCompleted)
			{
				return RewardShortText;
			}
			else
			{
				return PunishmentShortText;
			}
		}
	}

	private void InitializeYourCarStolen()
	{
		InitializeBePedestrian();
	}

	private void InitializeBePedestrian()
	{
		// A target of 0 or less leaves Description and ProgressTitleText unchanged.
		if (HitObjectTargetAmount > 1)
		{
			Description = $"Take {HitObjectTargetAmount} close-up car photos";
			ProgressTitleText = $"{HitObjectTypeDisplay} car photos taken";
		}
		else if (HitObjectTargetAmount == 1)
		{
			Description = $"Take one close-up car photo";
			ProgressTitleText = "Photo taken";
		}

		SetStandardValueFormat();
	}

	public void InitializeFinishXth()
	{
		// A placing of 3 reads "Finish in top 3"; -3 reads "Finish in bottom 3".
		if(HitObjectTargetAmount > 0)
		{
			Description = ProgressTitleText = $"Finish in top {HitObjectTargetAmount}";
		}
		else
		{
			Description = ProgressTitleText = $"Finish in bottom {-HitObjectTargetAmount}";
		}
		
		ProgressValueFormat = null;
	}
	
	private void InitializeMakeSureCarComesLast()
	{
		string racerName = TargetRacer != null ? TargetRacer.Name : "somebody";
		Description = ProgressTitleText = $"Make sure {racerName} finishes in bottom 3";
		ProgressValueFormat = null;
	}

	private void InitializeTakeDamage()
	{
		Description = $"Take {HitObjectTargetAmount} damage";
		ProgressTitleText = "Damage taken";

		SetStandardValueFormat();
	}
	
	private void InitializeDistributeSpam()
	{
		Description = $"Distribute {HitObjectTargetAmount} batches of flyers";
		ProgressTitleText = "Batched of flyers distributed";

		SetStandardValueFormat();
	}

	private void InitializeStayOnTrack()
	{
		// A negative mission: it fails from OnCarEnteredTrack and otherwise succeeds at
		// finalization.
		IsNegative = true;

		Description = ProgressTitleText = $"Do not go off-road for over {HitObjectTargetAmount} seconds";
		ProgressValueFormat = null;

		if (IsFakeAiMission) return;

		// This flag tells UnsubscribeEvents to remove the two handlers added below.
		subscribedCarWentOffroad = true;
		Msg.Subscribe("msg.on_car_leave_track", OnCarLeftTrack);
		Msg.Subscribe("msg.on_car_enter_track", OnCarEnteredTrack);
	}

	/// <summary>
	/// These checks ignore events for other cars, for destroyed or inactive cars, and for cars that
	/// have finished; every one must pass before the leave time is recorded.
	/// </summary>
	private void OnCarLeftTrack(GameObject carGO)
	{
		if (MissionType != Type.STAY_ON_TRACK) return;
		if (car.IsDestroyed) return;
		if (MiscUtils.IsDestroyed(carGO)) return;
		if (!car.gameObject.activeInHierarchy) return;
		if (car.gameObject != carGO) return;
		if (car.Checkpoints.IsFinished) return;

		LeftTrack();
	}

	private void OnCarEnteredTrack(GameObject carGO)
	{
		if (MissionType != Type.STAY_ON_TRACK) return;
		if (car == null) return;
		if (MiscUtils.IsDestroyed(carGO) || car.IsDestroyed) return;
		if (!car.gameObject.activeInHierarchy) return;
		if (car.gameObject != carGO) return;
		if (car.Checkpoints.IsFinished) return;

		ReturnedToTrack();
	}
	/// <summary>
	/// The time of the latest track exit; each exit overwrites it.
	/// </summary>
	private float leftTrackAt;

	private void LeftTrack()
	{
		leftTrackAt = Time.time;
	}

	private void ReturnedToTrack()
	{
		// The limit is only checked when the car returns. Leaving at 12.0 and returning at 17.5
		// with a target of 5 gives 5.5 > 5, so the mission fails.
		if ( (Time.time - leftTrackAt) > HitObjectTargetAmount)
		{
			Fail();
		}
	}

	private void InitializeLockedCamera()
	{
		IsNegative = true;
		Description = "Do not change camera settings";
		ProgressTitleText = "Do not change camera settings";
		ProgressValueFormat = null;

		if (IsFakeAiMission) return;
		
		// PlayerNumber is 1-based, so the camera configuration arrays are indexed with
		// PlayerNumber - 1.
		subscribedCameraSwitch = true;
		var camSetup = ConfigurationState.PlayerCamera[car.PlayerNumber - 1];
		var zoomSetup = ConfigurationState.PlayerCameraZoom[car.PlayerNumber - 1];
		
		// Forces this car onto the worst camera first; the subscriptions that follow fail the
		// mission on any later camera or zoom switch for this car.
		Msg.Trigger("msg.on_worst_camera", car.gameObject);
		Msg.Subscribe("msg.on_switch_camera", OnCameraSwitch);
		Msg.Subscribe("msg.on_switch_zoom", OnCameraSwitch);
	}
	
	private void OnCameraSwitch(GameObject carGO)
	{
		// Switch messages from other cars' players are ignored.
		if (car && car.gameObject == carGO)
		{
			Debug.LogErrorFormat("Failing switch camera mission for car {0}", carGO.name);
			Fail();
		}
	}

	private void InitializeHitObj()
	{

		if (IsNegative)
		{
			if (HitObjectTargetAmount == 0)
				Description = $"Do not hit a single {HitObjectTypeDisplay} {InDriftText}";
			else
				Description = $"Do not hit more than {HitObjectTargetAmount} {HitObjectTypeDisplay} {InDriftText}";
		}
		else
		{
			Description = $"Hit {HitObjectTargetAmount} {HitObjectTypeDisplay} {InDriftText}";
		}

		ProgressTitleText = $"{HitObjectTypeDisplay} Hit";

		SetStandardValueFormat();

		// Every scene object whose ObjectType matches HitObjectType is registered as an optional
		// target, so ClearOptHitTargets can release them later.
		if (!IsFakeAiMission)
		{
			OptionalHitTargets = new List<HittableObject>();

			var hits = ObjectsEditor
							.Instance
							.ObjectsContainer
							.GetComponentsInChildren<HittableObject>();
							
			foreach (var obj in hits)
			{
				if (obj.ObjectType == HitObjectType)
				{
					OptionalHitTargets.Add(obj);
					obj.MarkAsOptionalTarget(car, this);
				}
			}
		}
		else
		{
			// Difficulty won't be configured by default, so randomize here.
			HitObjectTargetAmount = UnityEngine.Random.Range(1,10);
		}
	}
	
	private void ClearOptHitTargets()
	{
		// AI missions and non-hit types never create the list, so a null list means there is
		// nothing to release.
		if (OptionalHitTargets == null) return;
		
		foreach (var target in OptionalHitTargets)
		{
			target.ClearForMission(this);
		}
	}

	private void SetStandardValueFormat()
	{
		// The doubled braces keep a literal {0:0} placeholder for the caller to fill; a target of
		// 10 produces "{0:0} / 10".
		ProgressValueFormat = $"{{0:0}} / {HitObjectTargetAmount:0}";
	}
	
	public void TrackPhoto(float photoValue)
	{
		if (IsCompleted) return;
		
		hitObjectAmount++;
				
		// Completes on the exact photo that reaches the target; later photos are ignored because
		// IsCompleted is then true.
		if (hitObjectAmount == HitObjectTargetAmount)
		{
			Complete();
		}
		
		Msg.Trigger("msg.on_mission_stats_updated", Id);
	}
	
	public void TrackStat(HitStat stat, bool inDrift)
	{
		// A positive mission with a target of 0 ignores stats, while a negative one with target 0
		// fails on the first hit.
		if (HitObjectTargetAmount == 0 && !IsNegative) return;
		if (car == null) return;
		if (IsCompleted) return;
		// When InDrift is set, hits made outside a drift are not counted.
		if (InDrift && !inDrift) return;
			
		if (stat.TrackObject == HitObjectType)
		{
			Debug.LogWarningFormat(
					"Increasing hit object amount, stat track ob: {0}, target ob {1}",
					stat.TrackObject,
					HitObjectType
				);
			hitObjectAmount++;
		}
		else if (stat.IsTargetOf(car))
		{
			hitObjectAmount++;
		}
		else
		{
			return;
		}
				
		// The equality test fires only once, on the exact step that reaches the target, or for a
		// negative mission the step that first exceeds it. Further hits go past it without
		// triggering again.
		if (hitObjectAmount == (IsNegative ? HitObjectTargetAmount + 1 : HitObjectTargetAmount))
		{
			if (IsNegative)
			{
				Fail(); // fail if hit target more than target amount
			}
			else
			{
				Complete(stat);
			}
		}
		
		Msg.Trigger("msg.on_mission_stats_updated", Id);
	}
	
	/// <summary>
	/// The &gt;= test can be true on many calls; Complete and Fail ignore every call after the
	/// first, so only the first crossing has an effect.
	/// </summary>
	public void AddAmount(int amount)
	{
		hitObjectAmount += amount;
				
		if (hitObjectAmount >= HitObjectTargetAmount)
		{
			
			if (IsNegative)
			{
				Fail(); // fail if hit target more than target amount
			}
			else
			{
				Complete();
			}
		}
		
		Msg.Trigger("msg.on_mission_stats_updated", Id);
	}

	public void Complete()
	{
		if(completeOrFailedCalled)
		{
			return;
		}

		completeOrFailedCalled = true;

		IsCompleted = true;
		Msg.Trigger("msg.on_mission_completed", Id);
		UnsubscribeEvents();
		ClearOptHitTargets();
		LogAnalyticsEvent("Mission Complete");
		MaybePlaySound(complete: true);
	}

	/// <summary>
	/// Plays only for the pedestrian or a player-controlled car, and only when the mission sound
	/// setting is on.
	/// </summary>
	private void MaybePlaySound(bool complete)
	{
		if (IsFakeAiMission) return;
		if (pedestrian != null || (car != null && car.IsPlayer))
		{
			if (GameRuntime.GetBool(Const.MISSION_SOUND_ON))
			{
				AudioResources.PlayMissionEffect(complete);
			}
		}
	}
	
	/// <summary>
	/// The stat is not used; the call forwards to Complete.
	/// </summary>
	private void Complete(HitStat stat)
	{
		Complete();
	}
	
	private void UnsubscribeEvents()
	{
		if (subscribedCameraSwitch)
		{
			// Each flag is cleared as its handlers are removed, so a second call removes nothing
			// again.
			subscribedCameraSwitch = false;
			Msg.Unsubscribe("msg.on_switch_camera", OnCameraSwitch);
			Msg.Unsubscribe("msg.on_switch_zoom", OnCameraSwitch);
		}
		
		if (subscribedCarWentOffroad)
		{
			subscribedCarWentOffroad = false;
			Msg.Unsubscribe("msg.on_car_leave_track", OnCarLeftTrack);
			Msg.Unsubscribe("msg.on_car_enter_track", OnCarEnteredTrack);
		}

		
	}
	
	public override string ToString()
	{
		// JsonUtility writes the serializable fields, so the private counters and flags that are
		// not marked serializable are left out.
		return JsonUtility.ToJson(this);
	}

	private bool subscribedCarWentOffroad;
	private bool subscribedCameraSwitch;

	/// <summary>
	/// JsonUtility writes enums as their integer values, so changing these numbers would change how
	/// stored missions read back.
	/// </summary>
	public enum PunishmentType
	{
		NONE = 0,
		CASH = 1,
		DEGRADE_ENGINE = 2,
		DEGRADE_AERO = 3,
		DEGRADE_TURBO = 4,
		DEGRADE_GRIP = 5,
		DEGRADE_GEARS = 6,
		LOSE_CURRENT_CAR = 7,
		RANDOM = 8,
		POINTS = 9,
	}

	public enum RewardType
	{
		NONE = 0,
		CASH = 1,
		UPGRADE_ENGINE = 2,
		UPGRADE_AERO = 3,
		UPGRADE_TURBO = 4,
		UPGRADE_GRIP = 5,
		UPGRADE_GEARS = 6,
		NEXT_CAR = 7,
		RANDOM = 8,
		POINTS = 9,
	}

	public enum Type
	{
		NONE = 0,
		ASSASSINATE = 1,
		HIT_OBJ = 2,
		TAKE_DMG = 3,
		DELIVER_PACKAGE = 4,
		HIT_CAR_X = 5,
		BE_A_PED = 6,
		YOUR_CAR_STOLEN = 7,
		MAKE_SURE_CAR_X_COMES_LAST = 8,
		FINISH_XTH = 9,
		WIN_AS_CAR_X = 10,
		DRIVE_NEXT_TO_X_FOR_X_SECONDS = 11,
		LOCKED_CAMERA = 12,
		STAY_ON_TRACK = 13,
		TINY_CAR = 14,
		HUGE_CAR = 15,
		INVERSE_STEERING = 16,
		FULL_THROTTLE = 17,
		WEAPONIZE = 18,
		SHIELD = 19,
		DISTRIBUTE_SPAM = 20,
	}
}
