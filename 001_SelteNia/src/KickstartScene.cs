/*
 * Acts as the startup scene. Start applies culture, log filtering, first-run quality settings and
 * frame pacing. Each Update then waits until CachedResources stops loading and switches to the
 * MainMenu scene exactly once.
 */
using System.Globalization;
using System.Threading;
using UnityEngine;

public class KickstartScene : MonoBehaviour
{
	private bool isReady;

#region Unity events
	private void Update()
	{
		if (CachedResources.IsLoading)
			return;

		if (!isReady)
		{
			isReady = true;

			Msg.Trigger("msg.on_switch_scene", "MainMenu");
		}
	}

	private void Start()
	{
		// Invariant culture keeps number formatting and parsing the same on every system locale.
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		if (Debug.isDebugBuild)
			Debug.unityLogger.filterLogType = LogType.Log;
		else
			Debug.unityLogger.filterLogType = LogType.Warning;

		// The key defaults to 1, so a fresh install gets suggested quality settings once, and the
		// flag is then stored as 0.
		if (PlayerPrefs.GetInt("Settings.FirstRun", 1) == 1)
		{
			QualityUtils.SetSuggestedSettings();
			PlayerPrefs.SetInt("Settings.FirstRun", 0);
		}

		// A window smaller than 800x600 in either dimension is forced to the monitor's current
		// resolution in fullscreen-window mode.
		if (Screen.width < 800 || Screen.height < 600)
			Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, FullScreenMode.FullScreenWindow, ConfigurationState.FPSCapValue);

		Application.targetFrameRate = ConfigurationState.FPSCapValue;
		QualitySettings.vSyncCount = ConfigurationState.VSync;
		ConfigurationState.RaceModeType = RaceMode.RaceModeType.Race;
	}
#endregion
}
