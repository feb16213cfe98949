/*
 * Runs an unattended demo race. On the first Update it loads a track, either a stored one or a
 * generated copy of the demo track. It then spawns AI cars in a staggered two-wide grid and fades
 * out the loading screen. The static IsRunning flag gates this one-time start; it is cleared on
 * disable or on a Space reload, so the next scene instance starts the demo again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public class DemoLogic : MonoBehaviour
{
	public string DemoTrackName;
	public bool IsCustomTrack;
	public bool RemoveSomeObjects;
	public bool RemoveAllObjects;
	public static bool IsDemoBuild;
	public bool IsProcedural;
	public PlayerCanvasChunk pc;
	public Track track;
	public RoadCreator roadCr;
	private PathCreator pathCr;
	private Vector2[] AllTrackPoints;
	public ObjectsEditor objectEditor;
	public SelteNia.CarSO TrainingCarSO;

	public float TimeScale = 100f;
	public int NumberOfCars = 10;

	public static bool IsRunning;
	public int Seed;

	void StartEverything()
	{
		ConfigurationState.NumberOfLaps = 10;
		GameRuntime.SetParam(Const.NumberOfLaps, ConfigurationState.NumberOfLaps);
		Msg.Trigger("msg.on_input_activate_cat", "Race");

		track = Track.Current;
		pathCr = track.pc;
		track.Data.Path = new CurvePath(Vector2.zero, track.Data.RoadWidth, false);

		LoadTrack(DemoTrackName, IsCustomTrack);

		StartDemo();
	}

	private void LoadTrack(string trackName, bool isCustom)
	{
		GenerateTrack generateTrack = track.GetComponent<GenerateTrack>();

		if (Seed != 0)
		{
			generateTrack.TrackSeed = Seed;
		}
		
		if (IsProcedural)
		{
			// A copy, so that generating does not clear and overwrite the cached factory track.
			track.Data = JsonUtility.FromJson<TrackData>(JsonUtility.ToJson(CachedResources.LoadTrackData("Demo", false)));

			objectEditor.Clear();

			roadCr.RoadWidth = track.Data.RoadWidth;

			track.Load(forDemoGame: true);

			//then generate new track
			generateTrack.Params = GameResources.Instance.GenerationParams("Default");
			generateTrack.Generate();
		}
		else
		{
			track.Data = CachedResources.LoadTrackData(trackName, isCustom);

			objectEditor.Clear();

			// ObjectPositions and ObjectRotations are read at the same index, so they must be at
			// least as long as ObjectTypes.
			for (var i = 0; i < track.Data.ObjectTypes.Count; i++)
			{
				if (string.IsNullOrEmpty(track.Data.ObjectTypes[i]))
				{
					Debug.LogWarning("Trying to load unknown item!");
					continue;
				}

				objectEditor.AddInLocation(track.Data.ObjectTypes[i], track.Data.ObjectPositions[i],
					Quaternion.Euler(track.Data.ObjectRotations[i]));
			}

			roadCr.RoadWidth = track.Data.RoadWidth;

			track.Load(forDemoGame: true);
			
			if (track.Data.IsRandom)
			{
				generateTrack.Params = GameResources.Instance.GenerationParams(track.Data.TrackGenerationTemplate);
				generateTrack.Generate();
			}
		}

		// The start grid reads these points, which are spaced 2.5 apart. On an open path there
		// must be at least car count / 2 + 3 of them.
		AllTrackPoints = roadCr.GetComponent<PathCreator>().path.CalculateEvenlySpacedPoints(2.5f, 1f);
	}

	void StartDemo()
	{
		// Random.Range with ints excludes the upper bound, so this gives 10 to 49 cars; a training
		// car forces a single car.
		NumberOfCars = Random.Range(10, 50);

		if (TrainingCarSO != null)
		{
			NumberOfCars = 1;
		}
		
		for (var i = 0; i < NumberOfCars; i++)
		{
			InstantiateOpponentCar(i);
		}

		Msg.Trigger("msg.on_play_mode", true);

		LoadingScreen.Instance.FadeOut();

		IsDemoBuild = true;
	}

	SelteNia.Car InstantiateOpponentCar(int place)
	{
		SelteNia.Car carTemplate = GameResources.Instance.CarTemplatePrefab;

		var carSO = GameResources.Instance.GetRandomDemoCar();
		
		if (TrainingCarSO != null)
		{
			carSO = TrainingCarSO;
		}
		
		var instCar = Instantiate(carTemplate);
		instCar.CarSO = carSO;
		instCar.CarIntelligence = instCar.gameObject.AddComponent<SelteNia.CarIntelligenceRaceIdiot>();
		instCar.transform.SetParent(transform);
		var pair = NextCarOffset();
		var pos = pair[0];
		var end = pair[1];
		instCar.transform.position = pos;
		// Turns the car's local up axis toward the next track point, so the car faces along the
		// road.
		instCar.transform.rotation = Quaternion.FromToRotation(Vector3.up, end - pos);
		instCar.Initialize();

		// Each new car is bound to the player canvas in turn, so the last car spawned is the one
		// shown.
		pc.gameObject.SetActive(true);
		pc.SetPlayer(instCar);
		pc.PlayerCarMarker.SetCar(instCar);
		pc.Drifto.Target = instCar;
		pc.Drifto.OnRaceStart();

		return instCar;
	}

	int currentCarIndex = 0;

	Vector2[] NextCarOffset()
	{
		var result = new Vector2[2];

		// Incremented before use, so the first car is 1 and gets +0.25, the second gets -0.25, and
		// so on, alternating sides.
		currentCarIndex++;
		var offset = currentCarIndex % 2 == 0 ? -0.25f : 0.25f;
		// Wider roads push cars further out: a road width of 8 gives a factor of 2, so the offset
		// is ±0.5.
		offset *= Mathf.Max(1, roadCr.RoadWidth / 4f);

		if (pathCr.path.IsClosed)
		{
			var lastIndex = AllTrackPoints.Length - 1;

			// Closed tracks fill backward from the last point, two cars per point. Car 1 sits at
			// last, cars 2 and 3 at last-1, cars 4 and 5 at last-2. index2 wraps around to point
			// 0.
			var index1 = lastIndex - (currentCarIndex / 2);
			var index2 = (index1 + 1) % AllTrackPoints.Length;

			result[0] = AllTrackPoints[index1];
			result[1] = AllTrackPoints[index2];

			// The perpendicular of the backward direction, scaled by offset, shifts both points
			// sideways, so the heading stays the same.
			var off = Vector2.Perpendicular(result[0] - result[1]) * offset;
			result[0] += off;
			result[1] += off;
		}
		else
		{
			var index1 = currentCarIndex / 2;

			result[0] = AllTrackPoints[index1];
			result[1] = AllTrackPoints[index1 + 1];

			var off = Vector2.Perpendicular(result[0] - result[1]) * offset;
			result[0] += off;
			result[1] += off;

			// Open tracks fill forward from the start, and every call moves the start place one
			// point ahead of the newest car.
			roadCr.RepositionStartPlace(AllTrackPoints[index1 + 1], AllTrackPoints[index1 + 2]);
		}

		return result;
	}

	void Update()
	{
		if (!IsRunning)
		{
			IsRunning = true;
			StartEverything();
		}

		// IsRunning is cleared so that the reloaded scene's DemoLogic starts the demo again.
		if (Input.GetKeyDown(KeyCode.Space))
		{
			LoadingScreen.Instance.ShowNow();
			LoadingScreen.Instance.HideProgress();
			SceneManager.LoadScene("Demo");
			IsRunning = false;
			LoadingScreen.Instance.FadeOut();
		}
		
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			LeaveDemo();
		}
	}

	private void LeaveDemo()
	{
		Msg.Trigger("msg.on_switch_scene", "MainMenu");
	}

	void OnEnable()
	{
		Msg.Subscribe("msg.on_hide_pause_panel", LeaveDemo);
	}

	void OnDisable()
	{
		IsRunning = false;
		Msg.Unsubscribe("msg.on_hide_pause_panel", LeaveDemo);
	}
}
