/*
 * Holds driving values for a track surface: Slippyness is read from a dry or rainy table keyed by
 * the surface enum, and Penalty comes from CurrentPenalty. Start picks the dry table, and while
 * the component is enabled, rain messages from Msg swap tables. Setting SurfaceType recomputes
 * both values and the trail flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class DrivableSurface : MonoBehaviour
{
	public TrackData.Surface surfaceType;
	public TrackData.Surface SurfaceType
	{
		get
		{
			return surfaceType;
		}

		set
		{
			if (value != surfaceType)
			{
				// The setter can run before Start, when no table is picked yet, so it falls back
				// to the dry one to give CurrentSlippyness a table to read.
				if (SurfaceSlippyness == null)
				{
					SurfaceSlippyness = SurfaceSlippynessDry;
				}

				surfaceType = value;
				Penalty = CurrentPenalty();
				Slippyness = CurrentSlippyness();

				SetPermanentTrail();
			}
		}
	}

	public float Penalty;
	public float Slippyness;

	[System.NonSerialized]
	public bool HasPermanentTrail;

	readonly Dictionary<int, float> SurfacePenalties = new Dictionary<int, float>() {
		{(int) TrackData.Surface.Tarmac, 0.0f },
		{(int) TrackData.Surface.Dirt, 0.12f },
		{(int) TrackData.Surface.Gravel, 0.2f },
		{(int) TrackData.Surface.Snow, 0.1f },
	};

	readonly Dictionary<int, float> SurfaceSlippynessDry = new Dictionary<int, float>() {
		{(int) TrackData.Surface.Dirt, 0.5f },
		{(int) TrackData.Surface.Gravel, 0.6f },
		{(int) TrackData.Surface.Snow, 0.6f },
		{(int) TrackData.Surface.Tarmac, 0f },
	};

	readonly Dictionary<int, float> SurfaceSlippynessRainy = new Dictionary<int, float>() {
		{(int) TrackData.Surface.Dirt, 0.6f },
		{(int) TrackData.Surface.Gravel, 0.7f },
		{(int) TrackData.Surface.Snow, 0.6f },
		{(int) TrackData.Surface.Tarmac, 0.07f },
	};

	Dictionary<int, float> SurfaceSlippyness;

	void Start()
	{
		SurfaceSlippyness = SurfaceSlippynessDry;
		Penalty = CurrentPenalty();
		Slippyness = CurrentSlippyness();
		SetPermanentTrail();
	}

	/// <summary>
	/// Snow, dirt and gravel get a permanent trail; tarmac and any other value leave it false.
	/// </summary>
	private void SetPermanentTrail()
	{
		HasPermanentTrail = false;
		if (surfaceType == TrackData.Surface.Snow)
		{
			HasPermanentTrail = true;
		}

		if (surfaceType == TrackData.Surface.Dirt)
		{
			HasPermanentTrail = true;
		}

		if (surfaceType == TrackData.Surface.Gravel)
		{
			HasPermanentTrail = true;
		}
	}

	private void OnWeatherEnabled(string w)
	{
		// Only "Rain" changes anything; other weather names are ignored.
		if (w == "Rain")
		{
			SurfaceSlippyness = SurfaceSlippynessRainy;
			Slippyness = CurrentSlippyness();
		}
	}

	private void OnWeatherDisabled(string w)
	{
		if (w == "Rain")
		{
			SurfaceSlippyness = SurfaceSlippynessDry;
			Slippyness = CurrentSlippyness();
		}
	}

	float CurrentPenalty()
	{
		return 0;
	}

	float CurrentSlippyness()
	{
		float ret = 0;
		// A surface missing from the table leaves ret at 0, so it counts as not slippery.
		SurfaceSlippyness.TryGetValue((int) SurfaceType, out ret);
		return ret;
	}

	public string DebugData()
	{
		return SurfaceType + "-" + Penalty + "-" + Slippyness;
	}

	private void OnEnable()
	{
		// Subscriptions are paired with OnDisable, so a disabled surface stops reacting to weather
		// and keeps its last table.
		Msg.Subscribe("msg.on_weather_enabled", OnWeatherEnabled);
		Msg.Subscribe("msg.on_weather_disabled", OnWeatherDisabled);
	}

	private void OnDisable()
	{
		Msg.Unsubscribe("msg.on_weather_enabled", OnWeatherEnabled);
		Msg.Unsubscribe("msg.on_weather_disabled", OnWeatherDisabled);
	}
}
