/*
 * Holds the game's settings as public static fields shared by every caller, with PlayerPrefs as
 * their store under keys of the form "Settings.Name". LoadState pulls each persisted field in,
 * mostly using the field's current value as the fallback. SaveState writes the same set back. Both
 * apply RunInBackground to Application.runInBackground. The ByName methods read or write a public
 * field through reflection, and the properties at the end turn stored values into ones callers use
 * directly, such as a frame cap or a speed factor.
 */
using UnityEngine;

public class ConfigurationState {

	static public int RunInBackground = 0; 	// [ int ] 1 or 0
	static public int _bloodLevel = 1;	// [ int ] 0, 1, 2
	/// <summary>
	/// One entry per player slot, indexes 0 to 3, stored under keys ending .1 to .4 by LoadCameras
	/// and SaveCameras; -1 is the starting value of every slot.
	/// </summary>
	static public int[] PlayerCamera = new int[]{ -1,-1,-1,-1 };
	static public int[] PlayerCameraZoom = new int[]{ -1,-1,-1,-1 };
	static public TrackData.Surface CustomTrackSurface = TrackData.Surface.Tarmac;
	static public TrackData.Surface CustomGroundSurface = TrackData.Surface.Grass;

	/// <summary>
	/// Besides the listed words, any string int.TryParse accepts works here; FPSCapValue turns this
	/// text into a number.
	/// </summary>
	static public string FPSCap = "Auto";		// [ "Auto" , "Unlimited" , "30" , "60" , "120" , "144" , "240" ]
	static public float ParticleMultiplier = 1f;	// [ 1f , 0.5f , 0.1f ]
    static public int DemoMode = 0;


    static public int Vibration = 1;			// [int - 0, 1, 2]
	static public int MinimapPosition = 1;  	// [int - 0, 1, 2]
	static public int MinimapScale = 2; 		// [int - default 2]
	static public int ShowTutorials = 1; 		// [int - default 1]
	static public int CameraType = 0;
	static public int CameraZoom = 1;                 // [ int ] 0, 1, 2
	static public int CameraSpeedZoom = 1; 	        // [ int ] 0, 1, 2
	static public int CameraShake = 0; 			// [ int ] 0, 1

	static public float Difficulty = 0.5f;		// [float - default 0.5f]
	static public float UIScale = 1f;		// [float - default 1]
	
	static public int LeaderboardType = 0; 		// [ int ] 0 - global, 1 - friends only
	static public int ShowRacerNames = 1; 		// [ int ] 0 - hidden, 1 - show
	static public int ShowControls = 0;		// [ int ] 0 - hidden, 1 - show
	static public int PostToDiscord = 1;		// [ int ] 0 ,1
	
	static public float TimeScale = 1f;
	static public int SpeedUnits = 1;			// [int] 0 - mph, 1 - kph
	static public int VSync = 1; 				// [int] - default 1
	static public int ShowSpeechBubbles = 1;	// [int] 0 - no bubbles, 1 - show bubbles
	static public int ShowCutscenes = 1; 		// [int] 0 - disable, 1 - enable
	static public int EnableCensorship = 0; 	// [int] 0 - disable, 1 - enable
	static public int PostProcessing = 1; 		// [int] 0 - disable, 1 - enable
	static public int ShowTireTrails = 1; 	// [int] 0 - disable, 1 - enable
	static public int ShowBrakeLights = 1; 		// [int] 0 - disable, 1 - enable
	static public int ShowClouds = 1; 			// [int] 0 ,1
	static public int ShowWeatherEffects = 1; 	// [int] 0 ,1
	static public int ShowCarSmokeEffects = 1; 	// [int] 0 ,1
	static public int ShowDynamicBackgrounds = 1; 	// [int] 0 ,1
	static public int PedestriansTakeScreenshots = 0; 	// [int] 0 ,1
	static public int ReduceParticlesMultiRace = 1; 	// [int] 0 ,1


	public static RaceMode.RaceModeType RaceModeType = RaceMode.RaceModeType.Race;
	public static int NumberOfLaps = 2;

	/// <summary>
	/// Each key falls back to the field's present value, so a missing key leaves that field
	/// unchanged; Blood, Vibration and LeaderboardType instead fall back to the literals 1, 1 and
	/// 0. DemoMode, TimeScale, RaceModeType, the custom surfaces, ForceAI, FreeDrive and
	/// LastUsedMenuInputIsJoystick are not read here and not written by SaveState, so they only
	/// hold in-memory values.
	/// </summary>
	static public void LoadState() {
		_bloodLevel = PlayerPrefs.GetInt("Settings.Blood", 1);
		Vibration = PlayerPrefs.GetInt("Settings.Vibration", 1);
		LeaderboardType = PlayerPrefs.GetInt("Settings.LeaderboardType", 0);
		ShowRacerNames = PlayerPrefs.GetInt ("Settings.ShowRacerNames", ShowRacerNames);
		ShowTutorials = PlayerPrefs.GetInt ("Settings.ShowTutorials", ShowTutorials);
		ShowSpeechBubbles = PlayerPrefs.GetInt ("Settings.ShowSpeechBubbles", ShowSpeechBubbles);
		ShowCutscenes = PlayerPrefs.GetInt ("Settings.ShowCutscenes", ShowCutscenes);	
		EnableCensorship = PlayerPrefs.GetInt ("Settings.EnableCensorship", EnableCensorship);
		PostToDiscord = PlayerPrefs.GetInt ("Settings.PostToDiscord", PostToDiscord);		
		FPSCap = PlayerPrefs.GetString ("Settings.FPSCap", FPSCap);	
		ParticleMultiplier = PlayerPrefs.GetFloat ("Settings.ParticleMultiplier", ParticleMultiplier);	
		PostProcessing = PlayerPrefs.GetInt ("Settings.PostProcessing", PostProcessing);	
		ShowTireTrails = PlayerPrefs.GetInt ("Settings.ShowTireTrails", ShowTireTrails);	
		ShowBrakeLights = PlayerPrefs.GetInt ("Settings.ShowBrakeLights", ShowBrakeLights);	
		ShowClouds = PlayerPrefs.GetInt ("Settings.ShowClouds", ShowClouds);	
		VSync = PlayerPrefs.GetInt ("Settings.VSync", VSync);	
		ShowWeatherEffects = PlayerPrefs.GetInt ("Settings.ShowWeatherEffects", ShowWeatherEffects);	
		ShowCarSmokeEffects = PlayerPrefs.GetInt ("Settings.ShowCarSmokeEffects", ShowCarSmokeEffects);	
		ShowDynamicBackgrounds = PlayerPrefs.GetInt ("Settings.ShowDynamicBackgrounds", ShowDynamicBackgrounds);	
		ShowControls = PlayerPrefs.GetInt ("Settings.ShowControls", ShowControls);
		ReduceParticlesMultiRace = PlayerPrefs.GetInt ("Settings.ReduceParticlesMultiRace", ReduceParticlesMultiRace);
				

		SpeedUnits = PlayerPrefs.GetInt("Settings.SpeedUnits", SpeedUnits);

		PedestriansTakeScreenshots = PlayerPrefs.GetInt("Settings.PedestriansTakeScreenshots", PedestriansTakeScreenshots);

		Difficulty = PlayerPrefs.GetFloat ("Settings.Difficulty", Difficulty);
		UIScale = PlayerPrefs.GetFloat ("Settings.UIScale", UIScale);

		MinimapPosition = PlayerPrefs.GetInt ("Settings.MinimapPosition", MinimapPosition);
		MinimapScale = PlayerPrefs.GetInt ("Settings.MinimapScale", MinimapScale);

		NumberOfLaps = PlayerPrefs.GetInt ("Settings.NumberOfLaps", NumberOfLaps);

		CameraType = PlayerPrefs.GetInt ("Settings.CameraType", CameraType);
		CameraZoom = PlayerPrefs.GetInt ("Settings.CameraZoom", CameraZoom);
		CameraSpeedZoom = PlayerPrefs.GetInt ("Settings.CameraSpeedZoom", CameraSpeedZoom);
		CameraShake = PlayerPrefs.GetInt ("Settings.CameraShake", CameraShake);
		RunInBackground = PlayerPrefs.GetInt ("Settings.RunInBackground", RunInBackground);
		LoadCameras ();
		// Only the stored value 1 turns background running on; 0 or any other number turns it off.
		Application.runInBackground = RunInBackground == 1 ? true : false;
	}
	/// <summary>
	/// Reads the four per-player camera choices and four zoom levels; a missing key keeps the
	/// slot's current value, which starts as -1.
	/// </summary>
	static public void LoadCameras() {
		PlayerCamera [0] = PlayerPrefs.GetInt ("Settings.PlayerCamera.1", PlayerCamera [0]);
		PlayerCamera [1] = PlayerPrefs.GetInt ("Settings.PlayerCamera.2", PlayerCamera [1]);
		PlayerCamera [2] = PlayerPrefs.GetInt ("Settings.PlayerCamera.3", PlayerCamera [2]);
		PlayerCamera [3] = PlayerPrefs.GetInt ("Settings.PlayerCamera.4", PlayerCamera [3]);
		PlayerCameraZoom [0] = PlayerPrefs.GetInt ("Settings.PlayerCameraZoom.1", PlayerCameraZoom [0]);
		PlayerCameraZoom [1] = PlayerPrefs.GetInt ("Settings.PlayerCameraZoom.2", PlayerCameraZoom [1]);
		PlayerCameraZoom [2] = PlayerPrefs.GetInt ("Settings.PlayerCameraZoom.3", PlayerCameraZoom [2]);
		PlayerCameraZoom [3] = PlayerPrefs.GetInt ("Settings.PlayerCameraZoom.4", PlayerCameraZoom [3]);
	}

	/// <summary>
	/// Writes every setting LoadState reads, under the same keys, so a save followed by a load
	/// brings each of them back unchanged.
	/// </summary>
	static public void SaveState() {
		// While a factory reset is pending the whole save is skipped, so keys cleared for the
		// reset are not written back and runInBackground is not reapplied.
		if (FactoryResetButton.IsDeletePending) {
			return;
		}

		PlayerPrefs.SetFloat ("Settings.Difficulty", Difficulty);	
		PlayerPrefs.SetFloat ("Settings.UIScale", UIScale);	
		PlayerPrefs.SetInt ("Settings.Blood", _bloodLevel);
		PlayerPrefs.SetInt ("Settings.Vibration", Vibration);	
		PlayerPrefs.SetInt ("Settings.LeaderboardType", LeaderboardType);
		PlayerPrefs.SetInt ("Settings.ShowRacerNames", ShowRacerNames);
		PlayerPrefs.SetInt ("Settings.ShowControls", ShowControls);
		PlayerPrefs.SetInt ("Settings.ShowTutorials", ShowTutorials);
		PlayerPrefs.SetInt ("Settings.ReduceParticlesMultiRace", ReduceParticlesMultiRace);		
		PlayerPrefs.SetInt ("Settings.SpeedUnits", SpeedUnits);
		PlayerPrefs.SetInt ("Settings.ShowCutscenes", ShowCutscenes);
		PlayerPrefs.SetInt ("Settings.EnableCensorship", EnableCensorship);
		PlayerPrefs.SetInt ("Settings.PostToDiscord", PostToDiscord);		
		PlayerPrefs.SetString ("Settings.FPSCap", FPSCap);	
		PlayerPrefs.SetFloat ("Settings.ParticleMultiplier", ParticleMultiplier);
		PlayerPrefs.SetInt ("Settings.PostProcessing", PostProcessing);
		PlayerPrefs.SetInt ("Settings.ShowTireTrails", ShowTireTrails);	
		PlayerPrefs.SetInt ("Settings.ShowBrakeLights", ShowBrakeLights);	
		PlayerPrefs.SetInt ("Settings.ShowClouds", ShowClouds);
		PlayerPrefs.SetInt ("Settings.VSync", VSync);
		PlayerPrefs.SetInt ("Settings.ShowWeatherEffects", ShowWeatherEffects);	
		PlayerPrefs.SetInt ("Settings.ShowCarSmokeEffects", ShowCarSmokeEffects);
		PlayerPrefs.SetInt ("Settings.ShowDynamicBackgrounds", ShowDynamicBackgrounds);
		PlayerPrefs.SetInt ("Settings.ShowSpeechBubbles", ShowSpeechBubbles);
		PlayerPrefs.SetInt ("Settings.PedestriansTakeScreenshots", PedestriansTakeScreenshots);

		PlayerPrefs.SetInt ("Settings.MinimapPosition", MinimapPosition);
		PlayerPrefs.SetInt ("Settings.MinimapScale", MinimapScale);

		PlayerPrefs.SetInt ("Settings.NumberOfLaps", NumberOfLaps);

		PlayerPrefs.SetInt ("Settings.CameraType", CameraType);
		PlayerPrefs.SetInt ("Settings.CameraZoom", CameraZoom);
		PlayerPrefs.SetInt ("Settings.CameraSpeedZoom", CameraSpeedZoom);	
		PlayerPrefs.SetInt ("Settings.CameraShake", CameraShake);


		PlayerPrefs.SetInt ("Settings.RunInBackground", RunInBackground);

		SaveCameras ();
		// Applies the setting at once, with the same rule as LoadState: 1 is on, anything else is
		// off.
		Application.runInBackground = RunInBackground == 1 ? true : false;
	}

	/// <summary>
	/// Mirror of LoadCameras: array index 0 goes to key suffix .1, up to index 3 going to .4.
	/// </summary>
	static public void SaveCameras() {
		PlayerPrefs.SetInt ("Settings.PlayerCamera.1", PlayerCamera [0]);
		PlayerPrefs.SetInt ("Settings.PlayerCamera.2", PlayerCamera [1]);
		PlayerPrefs.SetInt ("Settings.PlayerCamera.3", PlayerCamera [2]);
		PlayerPrefs.SetInt ("Settings.PlayerCamera.4", PlayerCamera [3]);	
		PlayerPrefs.SetInt ("Settings.PlayerCameraZoom.1", PlayerCameraZoom [0]);
		PlayerPrefs.SetInt ("Settings.PlayerCameraZoom.2", PlayerCameraZoom [1]);
		PlayerPrefs.SetInt ("Settings.PlayerCameraZoom.3", PlayerCameraZoom [2]);
		PlayerPrefs.SetInt ("Settings.PlayerCameraZoom.4", PlayerCameraZoom [3]);	
	}
	
	/// <summary>
	/// DeleteAll removes every PlayerPrefs key, not only the Settings ones, and leaves the static
	/// fields as they are. Because LoadState falls back to current field values, loading afterwards
	/// keeps the in-memory settings for most keys; only Blood, Vibration and LeaderboardType return
	/// to their literal defaults.
	/// </summary>
	static public void ResetToDefaults() {
		PlayerPrefs.DeleteAll();	
	}

	
	/// <summary>
	/// The name must match a public field of this class exactly, such as "Difficulty"; an unknown
	/// name makes GetField return null and the call throw, and a field of another type fails the
	/// cast. Properties like FPSCapValue are not fields and cannot be reached this way.
	/// </summary>
	static public float GetFloatValueByName(string name) {
		return (float)(typeof(ConfigurationState).GetField(name).GetValue(null));
	}

	/// <summary>
	/// SetValue needs the named field to be a float; a name of an int or string field makes it
	/// throw ArgumentException.
	/// </summary>
	static public void SetFloatValueByName(string name, float value) {
		typeof(ConfigurationState).GetField(name).SetValue(null, value);
	}

	/// <summary>
	/// Same lookup as GetFloatValueByName; FPSCap is the one string field in this class.
	/// </summary>
	static public string GetStringValueByName(string name) {
		return (string)(typeof(ConfigurationState).GetField(name).GetValue(null));
	}

	static public void SetStringValueByName(string name, string value) {
		typeof(ConfigurationState).GetField(name).SetValue(null, value);
	}

	static public int GetIntValueByName(string name) {
		return (int)(typeof(ConfigurationState).GetField(name).GetValue(null));
	}

	/// <summary>
	/// Changes only the in-memory field; SaveState has to run for the value to reach PlayerPrefs.
	/// </summary>
	static public void SetIntValueByName(string name, int value) {
		typeof(ConfigurationState).GetField(name).SetValue(null, value);
	}


	public static bool ForceAI = false;
	static public bool LastUsedMenuInputIsJoystick = false;
	public static bool FreeDrive = false;

	
	/// <summary>
	/// Read-only view of _bloodLevel, which LoadState fills from "Settings.Blood".
	/// </summary>
	static public int BloodLevel {
		get {
			return _bloodLevel;
		}
	}

	/// <summary>
	/// "Auto" follows the current display refresh rate, "Unlimited" maps to 500, and other text is
	/// parsed as a number. For example "144" gives 144, while an unparseable "abc" logs an error
	/// and gives 60.
	/// </summary>
	static public int FPSCapValue {
		get {
			if (FPSCap == "Auto") {
				return Screen.currentResolution.refreshRate;
			}

			if (FPSCap == "Unlimited") {
				return 500;
			}

			int number = 60;
			// TryParse sets number to 0 when it fails, so it is put back to 60 after logging.
			if(!int.TryParse(FPSCap, out number)) { 
				Debug.LogErrorFormat ("Failed parsing FPS int from string: {0}", FPSCap);
				number = 60;
			}
			return number;
		}
	}

	/// <summary>
	/// 1 means kilometres per hour and keeps speeds as they are; any other value converts to miles,
	/// so 100 becomes about 62.14.
	/// </summary>
	static public float SpeedUnitsMultiplier {
		get {
			return SpeedUnits == 1 ? 1f : 0.621371f; // km/h : mph
		}
	}
}
