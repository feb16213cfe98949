/*
 * Holds one racer's statistics for one campaign stage and derives the stage points, prize cash and
 * XP from them. The derived values are computed on each read from Position, RacerCount, DNF,
 * AbruptExit and BonusPoints, so a later change to any of these fields changes what is returned
 * afterwards. The constructor copies RacerCount from the current campaign when one exists;
 * otherwise it stays 0 and the short points table is used.
 */
using System;
using UnityEngine;

/// <summary>
/// Result object containing relevant data of stage
/// </summary>
[Serializable]
public class StageResult {

	// The default points awarded to each position
	private static readonly int[] pointRewards = { 0, 25, 18, 15, 12, 10, 8, 6, 4, 2, 1 };

	public string CarId;
	public int Week;
	public int StageNum;
	public int Position; // position in which player finished the stage
	public int Attempts;
	public int Kills;
	public int Frags;
	public bool MostKills;
	public int CornersCut;
	public int Drifts;
	public bool MostDrifts;
	public float UnusedNitro;
	public float LongestDriftTime;
	public bool LongestDrift;
	public bool IsFinished;
	public bool CarUpgradePerformed;
	public float FastestLapTime;
	public int Jumps;
	public int LongestJump;
	public float CarDamageTaken;
	public float CarDamageGiven;
	public float TotalTime;
	public int BonusPoints;
	public bool WasPedestrian;
	public int PhotosTaken;
	public int PhotosCashBonus;
	public bool AbruptExit;
	public int PedestrianNearMisses;
	public int GoodPhotosTaken;
	public int RacerCount;
	public bool DNF;

	/// <summary>
	/// The total points awarded
	/// </summary>
	public int Points {
		get { return PointsWithoutBonus + BonusPoints; }
	}
	/// <summary>
	/// The total points awarded without bonuses
	/// </summary>
	public int PointsWithoutBonus {
		get {
			if (DNF)
				return 0;

			// With 20 or more racers, every racer also earns one point per racer finishing behind
			// them. For example, 20 racers and 1st place gives 20 - 1 + 25 = 44, while 15th place
			// gives 5 + 0 because 15 is past the table.
			if (RacerCount >= 20) {
				int pointsNew = RacerCount - Position;
				if (Position < pointRewards.Length)
					pointsNew += pointRewards[Position];
				return pointsNew;
			}

			// With fewer than 20 racers only the table counts, so 11th place or worse earns 0.
			return Position < pointRewards.Length ? pointRewards[Position] : 0;
		}
	}
	public int PrizeCash {
		get {
			// Position 0 must be excluded here, because Log(0 + 1) is 0 and the divisions below
			// would divide by zero.
			if (DNF || Position == 0 || AbruptExit) {
				return 0;
			}
			var SCv = 40;
			var difficultyCoef = 0.002f;
			float prezillionGrowth = 0.16f;
			float positionGrowth = 6.8f;
			int prezillion = 731;
			int numOfPlayers = 15;
			var position = Position;
			// This term grows with the campaign season and the stage index and drives both the
			// difficulty multiplier and the growth term. For example, with a product of 0 the
			// multiplier below is sqrt(40 * 0.002) ≈ 0.283.
			int archivementsGained = Campaign.Current.CurrentSeason * CampaignStage.StageIndex(Week, StageNum);
			float difficultyCoef1 = Mathf.Sqrt((archivementsGained + SCv) * difficultyCoef);
			// Mathf.Log is the natural log, so a better position gives a smaller divisor. For 1st
			// place Log(2) ≈ 0.693, giving a top prize of 731 * 15 / 0.693 ≈ 15820; with the
			// growth term ≈ 1236 added, the total rounds to about 4820 cash at a 0.283 multiplier.
			float TopPrize = prezillion * numOfPlayers / Mathf.Log(position + 1);
			float CurrPrize = 1 + numOfPlayers * (archivementsGained + 10) * prezillionGrowth / Mathf.Log(position + 1);
			float CurrPrize1 = prezillion * Mathf.Pow(CurrPrize, 1 / positionGrowth);
			return Mathf.RoundToInt(difficultyCoef1 * (TopPrize + CurrPrize1));
		}
	}
	/// <summary>
	/// The total xp awarded
	/// </summary>
	public int XP {
		get {
			if (AbruptExit)
				return 0;
			// An abrupt exit earns nothing, while a DNF or an unplaced finish still earns a flat
			// 10 XP.
			if (DNF || Position == 0)
				return 10;
			// Bonus points are included, e.g. 25 points → 28.5 → 29 XP.
			return Mathf.CeilToInt(Points * 1.14f);
		}
	}

	public StageResult(int week, int stage) {
		Week = week;
		StageNum = stage;
		if (Campaign.Current != null)
			RacerCount = Campaign.Current.RacerCount;
	}
}
