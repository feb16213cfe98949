/*
 * Defines a car as a Unity asset: physics, wheel and light layout, engine sound names and
 * graphics, plus a paint job and tuning that are not serialised. The *Tuned properties add tuning
 * offsets to the base values. SpeedIndex and SpeedIndexTuned fold speed, power per tonne,
 * steering, shift time and grip into one number, which drives comparisons, RequiredLevel and,
 * through it, Price. Clone builds a new instance with the fields copied, and equality and hashing
 * go by Id alone.
 */
using System;
using UnityEngine;

namespace SelteNia
{
	[Serializable]
	public class CarSO : ScriptableObject
	{
		public const int VERSION = 3;
		/// <summary>
		/// Not serialised with the asset, so Clone copies it explicitly.
		/// </summary>
		[NonSerialized]
		public ulong WorkshopId;
		public int EditorVersion;
		
		public string Id;
		public string Model;
		public string Description;

        // Car physics
		public float GearShiftTime = 0.3f;
		public int MaxSpeedKMH = 150;
		public int BaseSteerPower = 100;
		public int MaxSteerPower = 200;
		public float DriftFactorSticky = 0.65f;
		public float DriftFactorSlippy = 0.99f;
		public float MaxStickyVelocity = 1.5f;

		public Vector2 CenterOfMass = new Vector2(0.0f, -0.4f);
		public Vector2 CapsuleColliderSize = new Vector2(0.62f, 1.43f);
		public int MaxHealth = 100;
		
		public Vector2 WheelFL = new Vector2(-0.29f, 0.475f);
		public Vector2 WheelFR = new Vector2(0.29f, 0.475f);
		public Vector2 WheelRL = new Vector2(0.29f, -0.546f);
		public Vector2 WheelRR = new Vector2(-0.29f, -0.546f);
		public Vector2 LightFL = new Vector2(-0.29f, 0.475f);
		public Vector2 LightFR = new Vector2(0.29f, 0.475f);
		public Vector2 LightRL = new Vector2(0.29f, -0.546f);
		public Vector2 LightRR = new Vector2(-0.29f, -0.546f);

		/// <summary>
		/// True only when the asset's EditorVersion equals VERSION (3).
		/// </summary>
		public bool Valid => EditorVersion == VERSION;

		public const int NumGears = 6;
		public int EnginePower;
		public int MaxRPM;
		public int IdleRPM;
		public string SoundType;
		public string SoundTypeMuffler;
		public string SoundTypeSuperCharger;
		public string SoundTypeTurbo;

        // Visuals
		public int MassKG;
		public string GraphicsType;
		public int SpritePixelsPerUnit;
		public Vector2 InteriorOffset;
		public Vector2[] Exhausts;
		public bool IsExhaustAboveCar;
		[NonSerialized]
		public CarPaintJob PaintJob = CarPaintJob.Blank;
		[NonSerialized]
		public CarTuning Tuning = CarTuning.Blank;
		/// <summary>
		/// Level 0 gives ceil(0.5)=1 and 9900; level 3 gives ceil(2)=2 and 19800; level 4 gives
		/// ceil(2.5)=3 and 29700.
		/// </summary>
		public int Price => Mathf.CeilToInt(9900 * Mathf.CeilToInt((this.RequiredLevel + 1) * 0.5f));
		/// <summary>
		/// Returns 0 when no GameResources instance exists. Otherwise SpeedIndex is placed between
		/// the worst and best cars (clamped to 0..1), mapped to 1..10, then to round(-2+3*f2).
		/// Values above 1 drop by one, so the worst car gets 1, the best 27, and a car halfway gets
		/// f2=5.5, round(14.5)=14, and level 13.
		/// </summary>
		public int RequiredLevel
		{
			get
			{
				var gameResources = GameResources.Instance;
				if (gameResources == null)
				{
					return 0;
				}
				int min = gameResources.WorstCar.SpeedIndex;
				int max = gameResources.BestCar.SpeedIndex;
				float f1 = Mathf.InverseLerp(min, max, SpeedIndex);
				float f2 = Mathf.Lerp(1, 10, f1);
				var LEVEL_RANGE = 3;
				int level = Mathf.RoundToInt(-2 + LEVEL_RANGE * f2);
				return level <= 1 ? level : level - 1;
			}
		}

		/// <summary>
		/// Tuning can move the shift time only within 0.05 to 1.0 seconds.
		/// </summary>
		public float GearShiftTimeTuned => Mathf.Clamp(GearShiftTime + Tuning.ShiftTime, 0.05f, 1.0f);

        /// <summary>
        /// A car unlocks when its RequiredLevel is at most three above maxRacerLevel; RequiredLevel
        /// 10 needs maxRacerLevel 7 or more.
        /// </summary>
        public bool IsCarUnlockedOutsideCampaign(int maxRacerLevel) 
        {
            return RequiredLevel - 3 <= maxRacerLevel;
        }
        
        /// <summary>
        /// Example with MaxSpeedKMH 150, EnginePower 200, MassKG 1000, MaxSteerPower 200,
        /// GearShiftTime 0.3 and Grip 1.86: 300+200+100-15+18.6=603.6, then 603.6*1.7*0.3 rounds to
        /// 308. MassKG must be non-zero for the power term.
        /// </summary>
        public int SpeedIndexTuned => Mathf.RoundToInt(1.7f * (MaxSpeedKMHTuned * 2 + (EnginePowerTuned / (0.001f * MassKGTuned)) + MaxSteerPowerTuned * 0.5f - (50 * GearShiftTimeTuned) + GripTuned * 10) * 0.3f);
		public int SpeedIndex => Mathf.RoundToInt(1.7f * (MaxSpeedKMH * 2 + (EnginePower / (0.001f * MassKG)) + MaxSteerPower * 0.5f - (50 * GearShiftTime) + Grip * 10) * 0.3f);

		public int MaxSpeedKMHTuned => MaxSpeedKMH + Tuning.MaxSpeed;
		public float MaxSpeedMPSTuned => MaxSpeedKMHTuned / 3.6f;

		public int EnginePowerTuned => EnginePower + Tuning.EnginePower;
		/// <summary>
		/// Each Grip tuning step adds 5 to both steer powers, takes 0.01 off the sticky drift
		/// factor and adds 0.1 to the sticky velocity, so GripTuned rises 0.11 per step.
		/// </summary>
		public int BaseSteerPowerTuned => BaseSteerPower + (Tuning.Grip * 5);
		public int MaxSteerPowerTuned => MaxSteerPower + (Tuning.Grip * 5);
		public float DriftFactorStickyTuned => DriftFactorSticky - (Tuning.Grip * 0.01f);
		public float MaxStickyVelocityTuned => MaxStickyVelocity + (Tuning.Grip * 0.1f);

		/// <summary>
		/// With the default fields: 1.5+(1-0.65)+(1-0.99)=1.86.
		/// </summary>
		public float Grip => MaxStickyVelocity + (1f - DriftFactorSticky) + (1f - DriftFactorSlippy);
		public float GripTuned => MaxStickyVelocityTuned + (1f - DriftFactorStickyTuned) + (1f - DriftFactorSlippy);

		/// <summary>
		/// Each Aero tuning step removes 15 kg, which raises the power-per-tonne term of
		/// SpeedIndexTuned.
		/// </summary>
		public int MassKGTuned => MassKG - (Tuning.Aero * 15);

		public bool IsFasterThan(CarSO other)
		{
			return this.SpeedIndexTuned > other.SpeedIndexTuned;
		}

		public CarSO Clone()
		{
			var clone = ScriptableObject.CreateInstance<CarSO>();
			clone.name = this.name + " Copy";
			clone.WorkshopId = WorkshopId;
			clone.Id = Id;
			clone.EditorVersion = EditorVersion;
			clone.Model = Model;
			clone.Description = Description;
			
			clone.GearShiftTime = GearShiftTime;
			clone.MaxSpeedKMH = MaxSpeedKMH;
			clone.EnginePower = EnginePower;
			clone.MaxRPM = MaxRPM;
			clone.IdleRPM = IdleRPM;
			clone.SoundType = SoundType;
			clone.SoundTypeMuffler = SoundTypeMuffler;
			clone.SoundTypeSuperCharger = SoundTypeSuperCharger;
			clone.SoundTypeTurbo = SoundTypeTurbo;
			
			clone.BaseSteerPower = BaseSteerPower;
			clone.MaxSteerPower = MaxSteerPower;
			clone.DriftFactorSlippy = DriftFactorSlippy;
			clone.DriftFactorSticky = DriftFactorSticky;
			clone.MaxStickyVelocity = MaxStickyVelocity;
			clone.MassKG = MassKG;
			clone.CenterOfMass = CenterOfMass;
			clone.CapsuleColliderSize = CapsuleColliderSize;
			clone.MaxHealth = MaxHealth;
			
			clone.WheelFL = WheelFL;
			clone.WheelFR = WheelFR;
			clone.WheelRR = WheelRR;
			clone.WheelRL = WheelRL;
			clone.LightFL = LightFL;
			clone.LightFR = LightFR;
			clone.LightRR = LightRR;
			clone.LightRL = LightRL;

			clone.GraphicsType = GraphicsType;
			clone.SpritePixelsPerUnit = SpritePixelsPerUnit;
			clone.InteriorOffset = InteriorOffset;

			// The clone gets its own array, so editing one car's exhausts does not touch the
			// other's. Exhausts must not be null here.
			clone.Exhausts = new Vector2[Exhausts.Length];
			for (int i = 0; i < Exhausts.Length; i++)
			{
				clone.Exhausts[i] = Exhausts[i];
			}

			clone.IsExhaustAboveCar = IsExhaustAboveCar;

			// Tuning and PaintJob are copied through their own Clone methods.
			clone.Tuning = Tuning.Clone();
			clone.PaintJob = PaintJob.Clone();

			return clone;
		}

		/// <summary>
		/// Two CarSO objects with the same Id count as equal whatever their other fields hold.
		/// </summary>
		public override bool Equals(System.Object other)
		{
			return other != null && other is CarSO && this.GetHashCode() == other.GetHashCode();
		}

		public override int GetHashCode()
		{
			// Id must be set; a null Id throws here.
			return this.Id.GetHashCode();
		}

		public override string ToString()
		{
			return $"CarSO: [{Model}, {SpeedIndex}, {SpeedIndexTuned}]";
		}
	}
}
