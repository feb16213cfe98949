using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Races AI cars around the "Demo" track behind the main menu. Whatever needs the menu's track
/// (quick race and campaign generation, cutscenes) stops it with msg.on_menu_demo_stop and starts
/// it again with msg.on_menu_demo_start; the track editor destroys it.
/// </summary>
[DisallowMultipleComponent]
public class MenuDemoLogic : MonoBehaviour
{
	public static MenuDemoLogic Instance;
	/// <summary>
	/// True while the demo cars are on the track; cleared when the demo stops or the menu is left.
	/// </summary>
	public static bool IsRunning;

	public int NumberOfCars = 6;
	/// <summary>
	/// More laps than the cars drive while the menu is open, so none of them finishes and stops.
	/// </summary>
	public int NumberOfLaps = 100;

	private readonly List<SelteNia.Car> cars = new List<SelteNia.Car>();
	private bool isStopped;

	void Awake()
	{
		Instance = this;
	}

	void OnEnable()
	{
		Msg.Subscribe("msg.on_menu_demo_start", StartDemo);
		Msg.Subscribe("msg.on_menu_demo_stop", StopDemo);
	}

	void OnDisable()
	{
		Msg.Unsubscribe("msg.on_menu_demo_start", StartDemo);
		Msg.Unsubscribe("msg.on_menu_demo_stop", StopDemo);
		StopDemo();
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// The track builds its road in its own Start, so the demo starts a frame later, unless it
	/// was stopped before then.
	/// </summary>
	IEnumerator Start()
	{
		yield return null;
		if (!isStopped)
		{
			StartDemo();
		}
	}

	/// <summary>
	/// Starts the demo again if something stopped it and did not start it.
	/// </summary>
	public void UnstopDemo()
	{
		if (isStopped)
		{
			StartDemo();
		}
	}

	/// <summary>
	/// Loads a copy of the "Demo" track with its objects and lines the cars up two abreast behind
	/// the start line.
	/// </summary>
	private void StartDemo()
	{
		var track = Track.Current;
		if (IsRunning || !isActiveAndEnabled || track == null)
		{
			return;
		}

		// Set first: the road, the start line and the cars read it while they are built.
		IsRunning = true;
		isStopped = false;
		GameRuntime.SetParam(Const.NumberOfLaps, NumberOfLaps);

		track.Data = JsonUtility.FromJson<TrackData>(JsonUtility.ToJson(CachedResources.LoadTrackData("Demo")));
		// Objects left by a track generated in the menu are removed.
		var objects = track.GetComponentInChildren<ObjectsEditor>();
		objects.Clear();
		for (var i = 0; i < track.Data.ObjectTypes.Count; i++)
		{
			objects.AddInLocation(track.Data.ObjectTypes[i], track.Data.ObjectPositions[i], Quaternion.Euler(track.Data.ObjectRotations[i]));
		}
		track.Load(forDemoGame: true);

		var points = track.pc.path.CalculateEvenlySpacedPoints(2.5f, 1f);
		var sideOffset = 0.25f * Mathf.Max(1, track.rc.RoadWidth / 4f);
		for (var i = 0; i < NumberOfCars; i++)
		{
			// Rows are two points apart, counting back from the last point before the line.
			var row = i / 2 * 2 + 1;
			if (row >= points.Length)
			{
				break;
			}
			var back = points[points.Length - 1 - row];
			var ahead = points[points.Length - row];
			var pos = back + Vector2.Perpendicular(back - ahead) * (i % 2 == 0 ? -sideOffset : sideOffset);

			var car = Instantiate(GameResources.Instance.CarTemplatePrefab, transform);
			car.CarSO = CachedResources.GetRandomDemoCar();
			car.CarIntelligence = car.gameObject.AddComponent<SelteNia.CarIntelligenceRaceIdiot>();
			car.transform.position = pos;
			car.transform.rotation = Quaternion.FromToRotation(Vector3.up, ahead - back);
			car.Initialize();
			cars.Add(car);
		}

		Msg.Trigger("msg.on_play_mode", true);
	}

	/// <summary>
	/// Removes the cars; the track stays as it is for whoever stopped the demo.
	/// </summary>
	private void StopDemo()
	{
		foreach (var car in cars)
		{
			if (car != null)
			{
				Destroy(car.gameObject);
			}
		}

		cars.Clear();
		isStopped = true;
		IsRunning = false;
	}
}
