/*
 * Holds a car's five upgrade levels, derives its performance figures from them and cycles levels
 * through upgrades. Levels run 0 to 3: Random draws from that range and ApplyUpgrade wraps modulo
 * 4. GetNextUpgradeFor reports a part's current level and ApplyUpgrade writes that level plus one
 * back.
 */
using System;
using UnityEngine;

namespace SelteNia {

    [Serializable]
    public class CarTuning {
        public int Engine;
        public int Turbo;
        public int Aero;
        public int Grip;
        public int Transmission;

        /// <summary>
        /// Example: Engine 2, Turbo 1, Transmission 3 gives 8 + 2 + 3 = 13.
        /// </summary>
        public int EnginePower => Engine * 4 + Turbo * 2 + Transmission;
        /// <summary>
        /// Example: Engine 2, Aero 1, Turbo 1, Transmission 3 gives 10 + 3 + 2 + 3 = 18.
        /// </summary>
        public int MaxSpeed => (Engine * 5 + Aero * 3 + Turbo * 2 + Transmission);
        /// <summary>
        /// Negative, growing with level: Transmission 3 gives -0.09.
        /// </summary>
        public float ShiftTime => (Transmission * -.03f);

        /// <summary>
        /// Each access builds a new instance, so callers may change the result freely; the same
        /// holds for TimeTrial and Random.
        /// </summary>
        public static CarTuning Blank => new CarTuning();

        public static CarTuning TimeTrial => new CarTuning {
            Engine = 1,
            Turbo = 1,
            Aero = 1,
            Grip = 1,
            Transmission = 1,
        };

        /// <summary>
        /// TimeTrial gives 5; Blank gives 0.
        /// </summary>
        public int UpgradeCount => Engine + Turbo + Aero + Grip + Transmission;

        public override int GetHashCode() {
            // Uses the same five fields as Equals, so equal tunings hash alike.
            return 147 + Engine * 7 + Turbo * 13 + Aero * 17 + Grip * 23 + Transmission * 27;
        }

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }
            if (!(obj is CarTuning)) {
                return false;
            }
            // Equality compares every part level, so tunings with colliding hashes stay distinct.
            CarTuning other = (CarTuning)obj;
            return other.Engine == Engine && other.Turbo == Turbo && other.Aero == Aero
                && other.Grip == Grip && other.Transmission == Transmission;
        }

        /// <summary>
        /// Range with int bounds excludes the maximum, so each level is 0 to 3.
        /// </summary>
        public static CarTuning Random => new CarTuning {
            Engine = UnityEngine.Random.Range(0, 4),
            Turbo = UnityEngine.Random.Range(0, 4),
            Aero = UnityEngine.Random.Range(0, 4),
            Grip = UnityEngine.Random.Range(0, 4),
            Transmission = UnityEngine.Random.Range(0, 4),
        };

        public CarTuning Clone() => new CarTuning {
            Engine = this.Engine,
            Turbo = this.Turbo,
            Aero = this.Aero,
            Grip = this.Grip,
            Transmission = this.Transmission
        };

        public CarUpgrade GetNextUpgradeFor(CarUpgrade.UpgradeType upType) {
            CarUpgrade upgrade = new CarUpgrade();
            upgrade.TheType = upType;
            switch (upType) {
                case CarUpgrade.UpgradeType.AERO:
                    // Level holds the current level; ApplyUpgrade adds one when this upgrade is
                    // applied. A type outside these cases keeps Level at its default.
                    upgrade.Level = Aero;
                    break;
                case CarUpgrade.UpgradeType.ENGINE:
                    upgrade.Level = Engine;
                    break;
                case CarUpgrade.UpgradeType.TURBO:
                    upgrade.Level = Turbo;
                    break;
                case CarUpgrade.UpgradeType.GRIP:
                    upgrade.Level = Grip;
                    break;
                case CarUpgrade.UpgradeType.TRANSMISSION:
                    upgrade.Level = Transmission;
                    break;
            }

            return upgrade;
        }

        public void ApplyUpgrade(CarUpgrade upgrade) {
            switch (upgrade.TheType) {
                case CarUpgrade.UpgradeType.AERO:
                    // Level 3 wraps to 0, so applying past the top resets the part.
                    Aero = (upgrade.Level + 1) % 4;
                    break;
                case CarUpgrade.UpgradeType.ENGINE:
                    Engine = (upgrade.Level + 1) % 4;
                    break;
                case CarUpgrade.UpgradeType.TURBO:
                    Turbo = (upgrade.Level + 1) % 4;
                    break;
                case CarUpgrade.UpgradeType.GRIP:
                    Grip = (upgrade.Level + 1) % 4;
                    break;
                case CarUpgrade.UpgradeType.TRANSMISSION:
                    Transmission = (upgrade.Level + 1) % 4;
                    break;
            }
        }

        public override string ToString() {
            // The order is Engine, Turbo, Transmission, Aero, Grip: Engine 1, Turbo 2, Aero 3,
            // Grip 0, Transmission 1 prints "CarTuning: [12130]".
            return string.Format("CarTuning: [{0}{1}{2}{3}{4}]", Engine, Turbo, Transmission, Aero, Grip);
        }
    }
}
