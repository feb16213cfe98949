/*
 * Static rules for what a racer's level unlocks. Each upgrade type has three ascending racer
 * levels, indexed by upgrade tier 0 to 2, at which each tier opens. RequiredLevelFor and CanGet
 * read those levels directly. WillUnlockUpgrade and WillUnlockPaintJobs compare what is open
 * before and after levels are gained. Prices and paint-job counts come from formulas.
 */
using UnityEngine;

public static class ProgressionLock
{
	#region Upgrade Unlock Matrices
	/// <summary>
	/// Listed for how many levels a car upgrade unlocks
	/// </summary>
	private static readonly int[] upgradeMatrixEngine = {3, 9, 12};
	private static readonly int[] upgradeMatrixTurbo = {2, 7, 14};
	private static readonly int[] upgradeMatrixGears = {4, 10, 16};
	private static readonly int[] upgradeMatrixAero = {6, 11, 15};
	private static readonly int[] upgradeMatrixGrip = {5, 8, 13};
	#endregion

	/// <summary>
	/// Checks against upgrade matrices whether something is locked or unlocked at given level
	/// </summary>
	public static bool CanGet(int level, CarUpgrade u)
	{
		return level >= RequiredLevelFor(u);
	}

	public static int WillUnlockUpgrade(int beforeLevel, int levelsGained, CarUpgrade.UpgradeType upType)
	{
		// Gaining zero levels cannot unlock anything, so the lookups are skipped.
		if (levelsGained == 0)
		{
			return 0;
		}
		
		int levelAfter = beforeLevel + levelsGained;

		int valueBefore = 0;
		int valueAfter = 0;
		
		switch (upType)
		{
			case CarUpgrade.UpgradeType.ENGINE:
			{
				valueBefore = ValueAtLevel(upgradeMatrixEngine, beforeLevel);
				valueAfter = ValueAtLevel(upgradeMatrixEngine, levelAfter);
				break;
			}

			case CarUpgrade.UpgradeType.TURBO:
			{
				valueBefore = ValueAtLevel(upgradeMatrixTurbo, beforeLevel);
				valueAfter = ValueAtLevel(upgradeMatrixTurbo, levelAfter);
				break;
			}
			
			case CarUpgrade.UpgradeType.TRANSMISSION:
			{
				valueBefore = ValueAtLevel(upgradeMatrixGears, beforeLevel);
				valueAfter = ValueAtLevel(upgradeMatrixGears, levelAfter);
				break;
			}
			
			case CarUpgrade.UpgradeType.AERO:
			{
				valueBefore = ValueAtLevel(upgradeMatrixAero, beforeLevel);
				valueAfter = ValueAtLevel(upgradeMatrixAero, levelAfter);
				break;
			}
			
			case CarUpgrade.UpgradeType.GRIP:
			{
				valueBefore = ValueAtLevel(upgradeMatrixGrip, beforeLevel);
				valueAfter = ValueAtLevel(upgradeMatrixGrip, levelAfter);
				break;
			}
			
			default:
				Debug.LogErrorFormat("Trying to chekc unlock level for unknown upgrade type: {0}", upType.ToString());
				return -1;
		}

		// This returns the number of tiers open at the new level, not the number gained. For
		// engine, going from level 8 to 10 gives 1 then 2, so it returns 2. If nothing changes it
		// returns 0.
		if (valueBefore < valueAfter)
		{
			return valueAfter;
		}

		return 0;
	}

	public static int GetUpgradeCost(int level, SelteNia.CarSO car)
	{
		// The cost is 1000 × sqrt(price × 0.00015) × sqrt(level + 1), rounded. For a car priced
		// 100000 that is 3873 at level 0 and 7746 at level 3.
		float _tempPrice = Mathf.Sqrt(car.Price * 0.001f * 0.15f);
		float _tempLevel = Mathf.Pow(level+1, 0.5f);
		return Mathf.RoundToInt(_tempPrice * _tempLevel * 1000f);
	}

	/// <summary>
	/// Gets the required level to unlock car parts (level 0, 1 or 2)
	/// </summary>
	/// <param name="u">Car upgrade to check</param>
	public static int RequiredLevelFor(CarUpgrade u)
	{
		// Only tiers 0 to 2 exist in the matrices; higher tiers log a warning and return -1.
		if (u.Level > 2)
		{
			Debug.LogWarningFormat("Trying to check required level for upgrade of level {0}", u.Level);
			return -1;
		}
		switch (u.TheType)
		{
			case CarUpgrade.UpgradeType.ENGINE:
				return upgradeMatrixEngine[u.Level];
			case CarUpgrade.UpgradeType.TURBO:
				return upgradeMatrixTurbo[u.Level];
			case CarUpgrade.UpgradeType.TRANSMISSION:
				return upgradeMatrixGears[u.Level];
			case CarUpgrade.UpgradeType.AERO:
				return upgradeMatrixAero[u.Level];
			case CarUpgrade.UpgradeType.GRIP:
				return upgradeMatrixGrip[u.Level];
			default:
				Debug.LogErrorFormat("Trying to get level for unknown upgrade type: {0}", u.TheType.ToString());
				return -1;
		}
	}
	
	
	
	public static int WillUnlockPaintJobs(int beforeLevel, int levelsGained)
	{
		int currentPaintsUnlocked = UnlockedPaintJobs(beforeLevel);
		int nextUnlocks = UnlockedPaintJobs(beforeLevel + levelsGained);
		return nextUnlocks - currentPaintsUnlocked;
	}
	
	public static int UnlockedPaintJobs(int level)
	{
		int paintCount = GraphicsResources.Instance.PaintJobs.Length;
		// Mathf.Lerp clamps its factor, so level 0 gives 15 and level 15 or above gives every
		// paint job. With 30 paint jobs, level 5 gives 20.
		return Mathf.CeilToInt(Mathf.Lerp(
			15f,
			paintCount,
			level / 15f));
	}
	
	private static int ValueAtLevel(int[] matrix, int level)
	{
		// Counts the thresholds reached. With {3, 9, 12}, level 10 gives 2 and level 2 gives 0.
		int valueAtLevel = 0;
		for (int i = 0; i < matrix.Length; i++)
		{
			if (level >= matrix[i])
			{
				valueAtLevel = i + 1;
			}
		}

		return valueAtLevel;
	}
}
