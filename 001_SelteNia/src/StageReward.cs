/*
 * Turns a racer's stage or campaign result into a list of display-ready rewards, each with a type,
 * a label, an amount with its format, cash and XP. GetInitialRewardsForStage picks which factory
 * methods to call from the StageResult and returns them in display order. ApplyFor then pays a
 * reward's cash and XP to the racer and returns follow-up rewards for any levels gained: a
 * level-up notice, then car, upgrade and paint job unlocks. Every XP amount passes through the XP
 * setter, which scales it by the campaign difficulty and XP modifier, so Campaign.Current must
 * exist whenever a reward with XP is built.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reward received after completing stage.
/// </summary>
public struct StageReward {
	/// <summary>
	/// Written only through the XP setter, so it always holds the already scaled amount.
	/// </summary>
	private int xp;

	public enum Type {
		DRIFT_LONGEST, // takes the biggest longest drift seconds from whole stage (seconds)
		DRIFT_COUNT, // takes the total drifts from whole stage (drift count)
		KILLS, // number of kills (kill count)
		POSITION, // final stage position 
		BEST_LAP_RECORD, // takes the fastest lap from driven laps of stage (seconds)
		LEVEL_UP, // shows the level up information ( level number )
		UNLOCK_UPGRADE_ENGINE, // holds the level of unlocked engine ( level number )
		UNLOCK_UPGRADE_TURBO, // holds the level of unlocked turbo ( level number )
		UNLOCK_UPGRADE_AERO, // holds the level of unlocked aero ( level number )
		UNLOCK_UPGRADE_GEARS, // holds the level of unlocked transmission ( level number )
		UNLOCK_UPGRADE_GRIP, // holds the level of unlocked grip ( level number )
		UNLOCK_CAR, // shows information about unlocked car 
		UNLOCK_PAINT_JOB, // shows information about unlocked paint job 
		UNLOCK_AVATAR, // shows information about unlocked avatar
		UNLOCK_TRACK, // show information about unlocked track
		MOST_KILLS, // most kills in stage
		MOST_DRIFTS, // most drifts in stage
		MOST_LONGEST_DRIFT, // most longest drift in stage
		MOST_FASTEST_LAP, // most fastest time in stage
		POSITION_1,
		POSITION_TOP3,
		CAR_DAMAGE_TAKEN,
		MISSION_SUCCESS,
		MISSION_FAIL,
		GOOD_PHOTOS_TAKEN,
		PED_SURVIVAL,
		CORNER_CUTTING,
		UNUSED_NITRO,
		JUMPS,
		LONGEST_JUMP,
		FRAGS,
		CAR_DAMAGE_GIVEN,
		PED_NEAR_MISS
	};

	/// <summary>Additional XP</summary>
	public int XP {
		get { return xp; }
		set {
			// Modify the amount of XP for difficulty and XP multiplier
			xp = Mathf.RoundToInt(value * (0.5f + Campaign.Current.Difficulty * 0.5f));
			xp = Mathf.RoundToInt(xp * Campaign.XPModifier);
		}
	}

	/// <summary>Additional Cash</summary>
	public int Cash;

	/// <summary>If this reward contains points for the position screen</summary>
	public bool AddsPoints;

	/// <summary>If the reward. Just for UI.</summary>
	public float AmountValue;
	public string AmountFormat;
	public string Reward;
	public int Position;
	public Type RewardType;

	/// <summary>
	/// Returns only the rewards caused by levelling up, not this reward itself; the list is empty
	/// when the XP gained no level. The level is read before XP is given, so the unlock window can
	/// be computed from it.
	/// </summary>
	public List<StageReward> ApplyFor(Racer racer) {
		var chain = new List<StageReward>();

		int levelBefore = racer.Level;
		racer.GiveCash(Cash);
		int levelDiff = racer.GiveXP(XP);

		if (levelDiff > 0) {
			// The level-up notice is added first so it comes before the unlocks it causes.
			chain.Add(ForLevelUp(levelDiff, racer));
			AddAllUnlockables(levelBefore, levelDiff, chain, racer);
		}

		return chain;
	}

	/// <summary>
	/// Generate all the unlockable notifications.
	/// </summary>
	/// <param name="levelBefore">What level did player have before XP was given.</param>
	/// <param name="levelDiff">Number of levels player gained.</param>
	/// <param name="chain">Chain of rewards to fill.</param>
	public void AddAllUnlockables(int levelBefore, int levelDiff, List<StageReward> chain, Racer racer) {

		AddAllCars(levelBefore, levelDiff, chain);
		AddAllUpgrades(levelBefore, levelDiff, chain, racer);

		int paintjobAmount = ProgressionLock.WillUnlockPaintJobs(levelBefore, levelDiff);
		if (paintjobAmount > 0) { chain.Add(ForPaintJobUnlock(paintjobAmount)); }
	}

	private void AddAllCars(int levelBefore, int levelDiff, List<StageReward> chain) {
		foreach (var car in CachedResources.CampaignCars) {
			int requiredXP = car.RequiredLevel;
			// Unlocks cars whose required level lies in (levelBefore, levelBefore + levelDiff].
			// For example, going from level 4 up by 2 unlocks cars needing level 5 or 6, but not
			// level 4, which was already reached.
			if (requiredXP > levelBefore && requiredXP <= levelBefore + levelDiff) {
				chain.Add(ForCarUnlock(car));
			}
		}
	}

	private void AddAllUpgrades(int levelBefore, int levelDiff, List<StageReward> chain, Racer racer) {
		// Asks about every upgrade type; a positive result is the unlocked level and is shown as
		// the reward amount.
		foreach (CarUpgrade.UpgradeType upType in System.Enum.GetValues(typeof(CarUpgrade.UpgradeType))) {
			int result = ProgressionLock.WillUnlockUpgrade(levelBefore, levelDiff, upType);
			if (result > 0) { chain.Add(ForUpgradeUnlock(upType, result, racer)); }
		}
	}

	#region GetRewardsForStage

	/// <summary>
	/// The order of the calls matters: ForPosition may set res.DNF, and the later damage penalty
	/// reads it. ForMission finalizes the racer's mission against res before any other reward is
	/// built.
	/// </summary>
	public static List<StageReward> GetInitialRewardsForStage(StageResult res, Racer racer) {
		var list = new List<StageReward>();
		var stage = Campaign.Current.GetStage(res.Week, res.StageNum);

		if (racer.Mission != null) {
			list.Add(ForMission(res, racer));
		}

		// Living AI racers without a mission, and not playing as a pedestrian, get one generated
		// and resolved when the stage has a mission or a challenge is active.
		if (racer.IsAI && racer.Mission == null && racer.IsAlive && !res.WasPedestrian) {
			// If this is a stage with a mission or challenge is active.
			if (stage.HasMission || GameRuntime.GetBool(Const.CHALLENGE_ACTIVE)) {
				list.Add(ForAIMission(res, racer));
			}
		}

		// A living pedestrian who did not exit abruptly gets photo, near-miss and survival rewards
		// instead of a position reward. Every other case, including a dead pedestrian, gets the
		// position reward.
		if (res.WasPedestrian && racer.IsAlive && !res.AbruptExit) {
			if (res.GoodPhotosTaken > 0) {
				list.Add(ForPedestrianPhotos(res));
			}

			if (res.PedestrianNearMisses > 0) {
				list.Add(ForPedestrianNearMisses(res));
			}

			list.Add(ForPedestrianSurvival());
		} else {
			list.Add(ForPosition(res, racer));
		}

		if (res.Frags > 0) {
			list.Add(ForFrags(res));
		}

		if (res.CarDamageGiven > 0f) {
			list.Add(ForCarDamageGiven(res));
		}

		if (res.CarDamageTaken > 0f) {
			list.Add(ForCarDamage(res, racer, stage));
		}

		if (res.Kills > 0) {
			list.Add(ForKills(res));

			if (res.MostKills) {
				list.Add(ForMostKills(res));
			}
		}

		if (res.UnusedNitro > 0f) {
			list.Add(ForUnusedNitro(res));
		}

		if (res.Drifts > 0) {
			list.Add(ForDrifts(res));

			if (res.MostDrifts) {
				list.Add(ForMostDrifts(res));
			}

			// The longest-drift reward is only given when at least one drift happened.
			list.Add(ForLongestDrift(res));

			if (res.LongestDrift) {
				list.Add(ForMostLongestDrift(res));
			}
		}

		if (res.Jumps > 0) {
			list.Add(ForJumps(res));
			list.Add(ForLongestJump(res));
		}

		if (res.CornersCut > 0) {
			list.Add(ForCuttingCorners(res));
		}

		return list;
	}

	/// <summary>
	/// Builds the campaign-end list: the final placing, then the payout for total points.
	/// </summary>
	public static List<StageReward> GetInitialRewardsForCampaign(Racer racer, int finalPosition) {
		var list = new List<StageReward>();

		list.Add(ForCampaignEndPosition(finalPosition));
		list.Add(ForCampaignEndPoints(racer));

		return list;
	}

	private static StageReward ForCarUnlock(SelteNia.CarSO car) {
		return new StageReward {
			RewardType = Type.UNLOCK_CAR,
			Reward = "Car Unlocked: " + car.Model
		};
	}

	private static StageReward ForCampaignEndPoints(Racer racer) {
		return new StageReward {
			RewardType = Type.LEVEL_UP,
			Cash = racer.PointsTotal * 500,
			XP = racer.PointsTotal * 10,
			Reward = "Total Points",
		};
	}

	private static StageReward ForCarDamage(StageResult res, Racer racer, CampaignStage stage) {
		var reward = new StageReward();
		reward.RewardType = Type.CAR_DAMAGE_TAKEN;
		reward.Reward = "Damage Taken";
		// XP is capped at 20 before scaling, e.g. 100 damage → ceil(18) = 18.
		reward.XP = Mathf.Min(Mathf.CeilToInt(res.CarDamageTaken * 0.18f), 20);

		// Outside battle stages, a DNF costs 10% of the car price; otherwise the cost is price *
		// 0.0001 * damage + damage. For example, a 50000 car with 100 damage costs 500 + 100 =
		// 600. On battle stages the cost is a flat 5 per damage point.
		if (!stage.IsBattle) {
			if (res.DNF) {
				reward.Cash = -Mathf.CeilToInt(CachedResources.GetCar(res.CarId).Price * 0.1f);
			}
			else {
				reward.Cash = -Mathf.CeilToInt(
					CachedResources.GetCar(res.CarId).Price * 0.0001f * res.CarDamageTaken + res.CarDamageTaken);
			}
		} else {
			reward.Cash = -Mathf.CeilToInt(res.CarDamageTaken * 5);
		}

		reward.AmountFormat = "{0}";
		reward.AmountValue = Mathf.Abs(res.CarDamageTaken);

		// The achievement needs a human racer on the podium whose damage taken exceeds 90% of the
		// car's max health.
		if (res.Position > 0 && res.Position < 4 && racer.IsHuman && racer.CurrentCar != null && res.CarDamageTaken > racer.CurrentCar.Car.MaxHealth * 0.9f) {
			SteamStats.UnlockAchievement("ACH_WIN_DAMAGED_CAR");
		}
		return reward;
	}

	private static StageReward ForCarDamageGiven(StageResult res) {
		return new StageReward {
			RewardType = Type.CAR_DAMAGE_GIVEN,
			Reward = "Damage Given",
			XP = Mathf.CeilToInt(res.CarDamageGiven * 0.033f),
			Cash = Mathf.CeilToInt(res.CarDamageGiven * 7f),
			AmountFormat = "{0}",
			AmountValue = Mathf.Abs(res.CarDamageGiven)
		};
	}

	private static StageReward ForUnusedNitro(StageResult res) {
		return new StageReward {
			RewardType = Type.UNUSED_NITRO,
			Reward = "Unused Nitro",
			XP = Mathf.CeilToInt((res.UnusedNitro) * 5.9f),
			Cash = Mathf.CeilToInt((res.UnusedNitro) * 500f),
			AmountFormat = "{0:0}%",
			AmountValue = Mathf.Abs(res.UnusedNitro * 100f)
		};
	}

	private static StageReward ForCuttingCorners(StageResult res) {
		return new StageReward {
			RewardType = Type.CORNER_CUTTING,
			Reward = "Corner Cutting",
			XP = Mathf.CeilToInt((res.CornersCut) * 4.7f),
			Cash = -Mathf.CeilToInt((res.CornersCut) * 500),
			AmountFormat = "{0}",
			AmountValue = (res.CornersCut)
		};
	}

	private static StageReward ForPedestrianPhotos(StageResult res) {
		return new StageReward {
			RewardType = Type.GOOD_PHOTOS_TAKEN,
			AmountValue = res.GoodPhotosTaken,
			AmountFormat = "{0}",
			Reward = "Quality Photos Taken",
			XP = Mathf.Min(Mathf.CeilToInt(res.GoodPhotosTaken * 6.4f), 500),
			Cash = Mathf.Min(res.PhotosCashBonus, 10000)
		};
	}

	private static StageReward ForPedestrianNearMisses(StageResult res) {
		return new StageReward {
			RewardType = Type.PED_NEAR_MISS,
			AmountValue = res.PedestrianNearMisses,
			AmountFormat = "{0}",
			Reward = "Close Calls",
			XP = Mathf.CeilToInt(res.PedestrianNearMisses * 8.2f),
			Cash = res.PedestrianNearMisses * 300
		};
	}

	private static StageReward ForPedestrianSurvival() {
		return new StageReward {
			RewardType = Type.PED_SURVIVAL,
			Reward = "Survival Bonus",
			XP = 10,
			Cash = 1000
		};
	}

	private static StageReward ForPosition(StageResult res, Racer racer) {
		var type = Type.POSITION;

		if (!res.DNF && res.Position != 0) {
			// The type escalates: podium places get POSITION_TOP3, and 1st place then overrides it
			// with POSITION_1. Human racers also bump the matching win stats.
			if (res.Position < 4) {
				type = Type.POSITION_TOP3;
				if (racer.IsHuman) {
					Msg.Trigger("msg.on_increment_stat", "STAT_NUM_WINS");
				}
			}
			if (res.Position == 1) {
				type = Type.POSITION_1;
				if (racer.IsHuman) {
					Msg.Trigger("msg.on_increment_stat", "STAT_NUM_WINS_1ST");
				}
			}
		}

		var reward = new StageReward {
			RewardType = type
		};

		// Instant DNF triggers when racer placed on last place.
		if (res.Position == 0) {
			// This writes to the shared result, so later reads of res.XP, res.PrizeCash and
			// res.PointsWithoutBonus, and the damage penalty built afterwards, all treat the racer
			// as DNF.
			res.DNF = true;
		}

		if (!res.DNF) {
			reward.Reward = string.Format("{0} Place", TextUtils.Position(res.Position));
		}
		else {
			reward.Reward = "DNF";
		}

		reward.XP = res.XP;
		reward.Cash = res.PrizeCash;
		reward.AmountFormat = "{0} pts";
		reward.Position = res.Position;
		// Shows points without the bonus, while AddsPoints flags the reward for the position
		// screen.
		reward.AmountValue = res.PointsWithoutBonus;
		reward.AddsPoints = true;

		return reward;
	}

	private static StageReward ForCampaignEndPosition(int finalPosition) {
		var type = Type.POSITION;

		// Same type escalation as ForPosition, but with no DNF or zero-position handling. The XP
		// and cash come from the campaign's final bonus tables.
		if (finalPosition < 4) {
			type = Type.POSITION_TOP3;
		}
		if (finalPosition == 1) {
			type = Type.POSITION_1;
		}

		return new StageReward {
			RewardType = type,
			Reward = string.Format("{0} Place", TextUtils.Position(finalPosition)),
			XP = Campaign.Current.FinalXPBonus(finalPosition),
			Cash = Campaign.Current.FinalCashBonus(finalPosition),
			Position = finalPosition
		};
	}

	private static StageReward ForMission(StageResult res, Racer racer) {
		var mission = racer.Mission;

		// AI missions are initialized here if still needed; FinalizeMission must run before
		// IsCompleted is read.
		if (racer.IsAI && !mission.IsInitialized) {
			mission.InitializeForAI();
		}

		mission.FinalizeMission(res);

		var reward = new StageReward {
			RewardType = mission.IsCompleted ? Type.MISSION_SUCCESS : Type.MISSION_FAIL
		};

		// The label falls back from the cleaned progress title to the description, and then to a
		// fixed text with an error log, before the SUCCESS/FAIL prefix is added.
		reward.Reward = TextUtils.CleanupSentences(mission.ProgressTitleText, false);
		if (string.IsNullOrWhiteSpace(reward.Reward)) {
			reward.Reward = mission.Description;
		}
		if (string.IsNullOrWhiteSpace(reward.Reward)) {
			Debug.LogErrorFormat("Mission text empty for mission: {0}", mission.MissionType.ToString());
			reward.Reward = "Uknown Challenge";
		}

		if (mission.IsCompleted) {
			reward.Reward = string.Format("SUCCESS: {0}", reward.Reward);
		}
		else {
			reward.Reward = string.Format("FAIL: {0}", reward.Reward);
		}

		reward.XP = mission.XPReward;

		// Modifier missions give XP only: no cash, no amount and no points.
		if (!mission.IsModifier) {
			reward.Cash = mission.CashReward;
			reward.AmountFormat = mission.RewardAmountFormat;
			reward.AddsPoints = mission.RewardsPoints;

			if (mission.RewardsPoints) {
				reward.AmountValue = mission.PointsReward;
			} else {
				reward.AmountValue = mission.HitObjectTargetAmount;
			}
		}
		else {
			reward.AddsPoints = false;
		}

		return reward;
	}

	/// <summary>
	/// Generate the mission for AI and then create it's reward based on
	/// finish position and AI skill.
	/// </summary>
	private static StageReward ForAIMission(StageResult res, Racer racer) {
		// Generates a fresh mission for this AI racer on the stage, then forces it to succeed or
		// fail by a skill-based roll.
		GenerateMission.ForStage(Campaign.Current.GetStage(res.Week, res.StageNum), racer, null, true);
		racer.Mission.InitializeForAI();

		// How often will AI succeed based purely on his skill
		// and if he finished the stage.
		float chance = Mathf.Min(0.3f + racer.AiSkill * 1.5f, 0.97f);

		if (Random.value < chance && !res.DNF) {
			if (racer.Mission.MissionType == Mission.Type.FINISH_XTH) {
				// For finish-position missions on success, the target is rewritten around the
				// actual position. In the front half of the living racers it becomes position plus
				// 0 to 2 (the upper bound of Random.Range is exclusive), e.g. 2nd place → 2, 3 or
				// 4; otherwise it is the negated form.
				if (res.Position < Campaign.Current.AliveRacers.Count / 2) {
					racer.Mission.HitObjectTargetAmount = res.Position + Random.Range(0, 3);
					racer.Mission.InitializeFinishXth();
				}
				else {
					racer.Mission.HitObjectTargetAmount = -res.Position - Random.Range(0, 3);
					racer.Mission.InitializeFinishXth();
				}
			}

			racer.Mission.Complete();
		} else {
			// Adjust the missions so that they cannot be the same as players
			if (racer.Mission.MissionType == Mission.Type.FINISH_XTH) {
				if (res.Position < Campaign.Current.AliveRacers.Count / 2) {
					racer.Mission.HitObjectTargetAmount = - res.Position - Random.Range(1, 3);
					racer.Mission.InitializeFinishXth();
				}
				else {
					racer.Mission.HitObjectTargetAmount = res.Position - Random.Range(1, 3);
					racer.Mission.InitializeFinishXth();
				}

				racer.Mission.InitializeFinishXth();
			}

			racer.Mission.Fail();
		}
		// The displayed reward is then built from the forced outcome in the same way as for any
		// mission.
		return ForMission(res, racer);
	}

	private static StageReward ForKills(StageResult res) {
		return new StageReward {
			RewardType = Type.KILLS,
			Reward = "Lethal Accidents",
			XP = Mathf.FloorToInt(res.Kills * 0.17f),
			Cash = res.Kills * 50,
			AmountFormat = "{0}",
			AmountValue = res.Kills
		};
	}

	private static StageReward ForFrags(StageResult res) {
		return new StageReward {
			RewardType = Type.FRAGS,
			Reward = "Frags",
			XP = Mathf.FloorToInt(res.Frags * 7.4f),
			Cash = res.Frags * 500,
			AmountFormat = "{0}",
			AmountValue = res.Frags
		};
	}

	private static StageReward ForJumps(StageResult res) {
		return new StageReward {
			RewardType = Type.JUMPS,
			Reward = "Ramp Jumps",
			XP = res.Jumps * 2,
			Cash = res.Jumps * 100,
			AmountFormat = "{0}",
			AmountValue = res.Jumps
		};
	}

	private static StageReward ForLongestJump(StageResult res) {
		return new StageReward {
			RewardType = Type.LONGEST_JUMP,
			Reward = "Longest Jump",
			XP = Mathf.RoundToInt(res.LongestJump * 0.09f),
			Cash = res.LongestJump * 10,
			AmountFormat = "{0}m",
			AmountValue = res.LongestJump
		};
	}

	private static StageReward ForMostKills(StageResult res) {
		return new StageReward {
			RewardType = Type.MOST_KILLS,
			Reward = "Most Lethal Accidents",
			XP = Mathf.FloorToInt(res.Kills * 0.15f),
			Cash = res.Kills * 50,
			AmountFormat = "{0}",
			AmountValue = res.Kills
		};
	}

	private static StageReward ForDrifts(StageResult res) {
		return new StageReward {
			RewardType = Type.DRIFT_COUNT,
			Reward = "Drifts",
			XP = Mathf.Min(Mathf.FloorToInt(res.Drifts * 0.21f), 50),
			Cash = Mathf.Min(res.Drifts * 50, 5000),
			AmountFormat = "{0}",
			AmountValue = res.Drifts
		};
	}

	private static StageReward ForLongestDrift(StageResult res) {
		return new StageReward {
			RewardType = Type.DRIFT_LONGEST,
			Reward = "Longest Drift",
			XP = Mathf.Min(Mathf.FloorToInt(res.LongestDriftTime * 1.18f), 250),
			Cash = Mathf.Min(Mathf.FloorToInt(res.LongestDriftTime * 50), 3000),
			AmountFormat = "{0:2}s",
			AmountValue = res.LongestDriftTime
		};
	}

	private static StageReward ForMostLongestDrift(StageResult res) {
		return new StageReward {
			RewardType = Type.MOST_LONGEST_DRIFT,
			Reward = "Most Longest Drift",
			XP = Mathf.Min(Mathf.FloorToInt(res.LongestDriftTime * 0.74f), 150),
			Cash = Mathf.Min(Mathf.FloorToInt(res.LongestDriftTime * 25), 1500),
			AmountFormat = "{0:2}s",
			AmountValue = res.LongestDriftTime
		};
	}

	private static StageReward ForMostDrifts(StageResult res) {
		return new StageReward {
			RewardType = Type.MOST_DRIFTS,
			Reward = "Most Drifts",
			XP = Mathf.Min(Mathf.FloorToInt(res.Drifts * 0.15f), 50),
			Cash = Mathf.Min(res.Drifts * 25, 2500),
			AmountFormat = "{0}",
			AmountValue = res.Drifts
		};
	}

	#endregion

	/// <summary>
	/// Creates level up reward based on racer level and level difference.
	/// </summary>
	private static StageReward ForLevelUp(int levelDiff, Racer racer) {
		// Called after GiveXP, so racer.Level is already the new level: 100 cash per level
		// reached, and no XP, so the level-up itself cannot chain further.
		int cash = racer.Level * 100;
		return new StageReward {
			RewardType = Type.LEVEL_UP,
			Reward = "Level Up",
			Cash = cash,
			AmountFormat = "{0}",
			AmountValue = racer.Level
		};
	}

	private static StageReward ForUpgradeUnlock(CarUpgrade.UpgradeType upType, int level, Racer racer) {
		// Defaults to aero, so any upgrade type not matched by the switch is shown as an aero
		// unlock.
		Type enumType = Type.UNLOCK_UPGRADE_AERO;
		string reward = "Aero Upgrade Unlocked";
		switch (upType) {
			case CarUpgrade.UpgradeType.ENGINE:
				enumType = Type.UNLOCK_UPGRADE_ENGINE;
				reward = "Engine Upgrade Unlocked";
				break;
			case CarUpgrade.UpgradeType.GRIP:
				enumType = Type.UNLOCK_UPGRADE_GRIP;
				reward = "Handling Upgrade Unlocked";
				break;
			case CarUpgrade.UpgradeType.TRANSMISSION:
				enumType = Type.UNLOCK_UPGRADE_GEARS;
				reward = "Transmission Upgrade Unlocked";
				break;
			case CarUpgrade.UpgradeType.TURBO:
				enumType = Type.UNLOCK_UPGRADE_TURBO;
				reward = "Turbo Upgrade Unlocked";
				break;
		}
		// Unlock notices carry no cash or XP; ApplyFor only adds them to the chain for display.
		return new StageReward {
			RewardType = enumType,
			Reward = reward,
			AmountFormat = "Level {0}",
			AmountValue = level,
		};
	}

	private static StageReward ForPaintJobUnlock(int amount) {
		return new StageReward {
			RewardType = Type.UNLOCK_PAINT_JOB,
			Reward = "Unlocked New Paint Jobs",
			AmountFormat = "+{0}",
			AmountValue = amount,
		};
	}
}
