/*
 * Holds the tunable settings for track and world generation as a Unity asset. These cover surface
 * overrides, track length, road width, point spacing, and the noise, spacing and run-length
 * settings for forests, flowers, observers, walls, tires, cones, lamps, houses and rocks. Many
 * random values are given as a min/max pair, and read-only properties draw a value between them
 * through UnityEngine.Random. Values saved on the asset replace the defaults written here.
 */
using UnityEngine;

public class TrackGenerationParamsSO : ScriptableObject 
{
	public string PathProviderType = "Default";
	public bool ForceGroundSurface = false;
	public bool ForceTrackSurface = false;
	public TrackData.Surface ForcedGroundSurface;
	public TrackData.Surface ForcedTrackSurface;
	/// <summary>
	/// Looks the provider up by PathProviderType on every read, so changing the string changes the
	/// provider returned.
	/// </summary>
	public TrackPathProvider PathProvider => TrackPathProvider.Get(this.PathProviderType);
	public float MinTrackLength = 0;
	public float MaxTrackLength;

	// WORLD GENERATION PARAMS
	public float IslandScale = 1f;
	public float MinDistanceBetweenTrackPoints = 30f;
	public float MaxDistanceBetweenTrackPoints = 60f;
	public float MinForestCelFactor = 0.2f;
	public float MaxForestCelFactor = 0.4f;
	/// <summary>
	/// Each read of this and the other range properties draws a new number, and for floats both
	/// ends are possible. Read once and keep the value if several uses must agree. Example: 0.2 and
	/// 0.4 give any value from 0.2 to 0.4.
	/// </summary>
	public float ForestCellularFactor => Random.Range(MinForestCelFactor, MaxForestCelFactor);
	public float ForestStepMin = 1f;
	public float ForestStepMax = 3f;
	public float ForestStep => Random.Range(ForestStepMin, ForestStepMax);
	public float ForestPositionRand = 0.5f;
	public float ForestNoiseScale = 1.0f;
	public float ForestMaxDistToTrack = 35;
	public FastNoise.NoiseType ForestNoiseType = FastNoise.NoiseType.SimplexFractal;
	public float MinFlowerCelFactor = 0.3f;
	public float MaxFlowerCelFactor = 0.5f;
	public float FlowerCellularFactor => Random.Range(MinFlowerCelFactor, MaxFlowerCelFactor);
	public float FlowerStepMin = 0.3f;
	public float FlowerStepMax = 0.7f;
	public float FlowerStep => Random.Range(FlowerStepMin, FlowerStepMax);
	public float FlowerPositionRand = 0.25f;
	public float FlowerNoiseScale = 3.0f;
	public float FlowerMaxDistToTrack = 25;
	public FastNoise.NoiseType FlowerNoiseType = FastNoise.NoiseType.SimplexFractal;
	public int MaxObserverSequenceMin = 2;
	public int MaxObserverSequenceMax = 5;
	public int MinPauseBetweenObserverSequence = 15;
	/// <summary>
	/// This range straddles zero by default, running from -0.1 to 0.1.
	/// </summary>
	public float MinObserverCelFactor = -0.1f;
	public float MaxObserverCelFactor = 0.1f;
	public float ObserverCellularFactor => Random.Range(MinObserverCelFactor, MaxObserverCelFactor);
	public float ObserverNoiseScale = 5.0f;
	public float ObserverSpacing = 3f;
	public float WallSpacing = 0.5f;
	public float WallNoiseScale = 2.0f;
	public int MaxWallSequenceMin = 3;
	public int MaxWallSequenceMax = 9;
	public float MinWallDistanceMod = 0.3f;
	public float MaxWallDistanceMod = 1f;
	public float WallDistanceModifier => Random.Range(MinWallDistanceMod, MaxWallDistanceMod);
	/// <summary>
	/// Has no initializer, so it is 0 unless the asset sets it; the same holds for
	/// MinConeCelFactor, MinLampCelFactor, MinHouses and MaxTrackLength.
	/// </summary>
	public float MinWallCelFactor;
	public float MaxWallCelFactor = 0.6f;
	public float WallCellularFactor => Random.Range(MinWallCelFactor, MaxWallCelFactor);
	public float WallGapDistance = 3f;
	public float WallGapDistanceMax = 3.3f;
	public float WallMaxAngleDiff = 20;
	public int MinPauseBetweenWallSequence = 20;
	public float TireNoiseFloor = -0.3f;
	public int MaxTireSequenceMin = 10;
	public int MaxTireSequenceMax = 30;
	public int MinPauseBetweenTireSequence = 80;
	public int MaxConeSequenceMin = 10;
	public int MaxConeSequenceMax = 30;
	public int MinPauseBetweenConeSequence = 50;
	public float MinConeCelFactor;
	public float MaxConeCelFactor = 0.2f;
	public float ConeCellularFactor => Random.Range(MinConeCelFactor, MaxConeCelFactor);
	public float ConeNoiseScale = 2.0f;
	public float ConeSpacing = 0.4f;
	public int MaxLampSequenceMin = 10;
	public int MaxLampSequenceMax = 30;
	public int MinPauseBetweenLampSequence = 50;
	public float MinLampCelFactor;
	public float MaxLampCelFactor = 0.2f;
	public float LampCellularFactor => Random.Range(MinLampCelFactor, MaxLampCelFactor);
	public float LampNoiseScale = 2.0f;
	public float LampSpacing = 2f;
	public int MaxHouses = 15;
	public int MinHouses;
	public float MinHouseDist = 2f;
	public float MaxHouseDist = 6f;
	public float MinRockCellFactor = 0.2f;
	public float MaxRockCellFactor = 0.6f;
	public float RockProbability = 0.4f;
	public float RockMaxDistToTrack = 20;
	public float RockCellularFactor => Random.Range(MinRockCellFactor, MaxRockCellFactor);
	public int NumInitPoints = 25;
	public float SizeScaleX = 40;
	public float SizeScaleY = 40;
	public float PushApartMinDist = 10f;
	public int IslandsMin = 1;
	public int IslandsMax = 5;

	public bool IsOpen = false;
	public float MinRoadWidth = 9f;
	public float MaxRoadWidth = 14f;
	public bool ShouldFixAngles = true;
	/// <summary>
	/// These four noise types have no initializer, so they start at the enum's zero value, while
	/// ForestNoiseType and FlowerNoiseType default to SimplexFractal.
	/// </summary>
	public FastNoise.NoiseType LampNoiseType;
	public FastNoise.NoiseType WallNoiseType;
	public FastNoise.NoiseType ConeNoiseType;
	public FastNoise.NoiseType ObserverNoiseType;
	public int PushApartIterations = 2;
}
