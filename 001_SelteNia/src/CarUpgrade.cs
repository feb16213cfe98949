/*
 * Describes one car upgrade as a category and a level, with a display name per category and a cost
 * looked up from the current level and the car.
 */
using System;
using SelteNia;

[Serializable]
public struct CarUpgrade
{
	public enum UpgradeType
	{
		ENGINE, TURBO, TRANSMISSION, AERO, GRIP
	}

	public UpgradeType TheType;
	public int Level;

	public string UpgradeName {
		get {
			switch (TheType) {
				case UpgradeType.ENGINE: return "Engine";
				case UpgradeType.TURBO: return "Turbocharger";
				case UpgradeType.TRANSMISSION: return "Transmission";
				case UpgradeType.AERO: return "Aerodynamics";
				case UpgradeType.GRIP: return "Grip";
				default: return "Something Unknown";
			}
		}
	}

	public bool MaxedOut {
		// Level 3 and above counts as maxed.
		get { return Level > 2; }
	}

	public int Cost(CarSO car)
	{
		return ProgressionLock.GetUpgradeCost(Level, car);
	}
}
