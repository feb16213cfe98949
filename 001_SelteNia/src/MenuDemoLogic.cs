using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Races AI cars around the "Demo" track behind the main menu. Whatever needs the menu's track
/// (quick race and campaign generation, cutscenes) stops it with msg.on_menu_demo_stop and starts
/// it again with msg.on_menu_demo_start.
/// </summary>
[DisallowMultipleComponent]
public class MenuDemoLogic : MonoBehaviour
{
	public static MenuDemoLogic Instance;
	public static bool IsRunning;

	public int NumberOfCars = 6;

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

	void Start()
	{
		StartDemo();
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

	private void StartDemo()
	{
		var track = Track.Current;
		if (IsRunning || track == null)
		{
			return;
		}

		track.Data = CachedResources.LoadTrackData("Demo");
		track.Load(forDemoGame: true);

		var points = track.pc.path.CalculateEvenlySpacedPoints(2.5f, 1f);
		for (var i = 0; i < NumberOfCars && 2 * i + 1 < points.Length; i++)
		{
			var pos = points[points.Length - 1 - 2 * i];
			var next = points[(points.Length - 2 * i) % points.Length];
			var car = Instantiate(GameResources.Instance.CarTemplatePrefab, transform);
			car.CarSO = CachedResources.GetRandomDemoCar();
			car.transform.position = pos;
			car.transform.rotation = Quaternion.FromToRotation(Vector3.up, next - pos);
			car.Initialize();
			cars.Add(car);
		}

		IsRunning = true;
		isStopped = false;
		Msg.Trigger("msg.on_play_mode", true);
	}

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
		isStopped = IsRunning;
		IsRunning = false;
	}
}
