/*
 * A dropdown that sets the surface for either the custom track or the ground; option indices
 * follow the order of Surfaces.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TrackSurfaceDropdown: MonoBehaviour
{
	public TMP_Dropdown Dropdown;
	public bool IsForTrack;
	public TrackData.Surface[] Surfaces;
	List<TrackData.Surface> surfaces;

	void Start()
	{
		surfaces = new List<TrackData.Surface>(Surfaces);
		if (IsForTrack)
		{
			// IndexOf returns -1 if the current surface is not in the list.
			Dropdown.value = surfaces.IndexOf(ConfigurationState.CustomTrackSurface);
			return;
		}

		Dropdown.value = surfaces.IndexOf(ConfigurationState.CustomGroundSurface);
	}

	void OnValueChanged(int newValue)
	{
		if (newValue >= surfaces.Count || newValue < 0)
		{
			Debug.LogError("Track surface value is somehow set to "+newValue+" it is out of bounds");
			// Debug.Break pauses the editor player; the setting is left unchanged.
			Debug.Break();
			return;
		}

		if (IsForTrack)
		{
			ConfigurationState.CustomTrackSurface = surfaces[newValue];
			return;
		}

		// The choice is only stored in ConfigurationState; nothing here saves it.
		ConfigurationState.CustomGroundSurface = surfaces[newValue];
	}

	void OnEnable()
	{
		Dropdown.onValueChanged.AddListener(OnValueChanged);
	}

	void OnDisable()
	{
		Dropdown.onValueChanged.RemoveListener(OnValueChanged);
	}
}
