/*
 * Runs the track editor scene and switches between editing with a panning camera and test driving
 * a spawned car. Both test-drive toggles become one "msg.on_ed_test_drive" message. Its handler
 * stops any running DoTestDrive coroutine and starts a new one. That coroutine shows a loading
 * screen, enters or leaves play mode, spawns or removes the car, swaps the camera and player HUD,
 * then fades out. Ground handlers save the track, change its ground data and reload it. Back and
 * pause messages end a running drive through its toggle button. Every message subscription made in
 * OnEnable is removed in OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Serialization;
using TMPro;
using UnityEngine.UI;
using SelteNia;
using UnityEngine.EventSystems;

public class TrackEditor : MonoBehaviour {

	/// <summary>
	/// Set true in Start, false while test driving, true again when a drive ends, and false on
	/// destroy.
	/// </summary>
	public static bool IsEditingMode = false;
	/// <summary>
	/// OnBackButton uses this flag and the AI flag to choose which toggle button to click to end
	/// the drive.
	/// </summary>
	private bool isTestDrivingNow;
	private bool isTestDrivingNowAI;

	public Track Track;
	public RoadCreator RoadCr;
	public PathCreator PathCr;
	public ObjectsEditor ObjectsEd;
	public CameraFollow CameraFoll;
	public CarSO ForceCarSO;
	CameraViewPan CameraPan;

	public static TrackEditor Instance;
	private PlayerCanvasChunk PCanvas;
	
	/// <summary>
	/// Both counters are reset in Awake and sent with each analytics event.
	/// </summary>
	public int SaveCount = 0;
	public int UploadCount = 0;
	public bool UseRandomCar;

	private Car car;
	private Coroutine testDriveRoutine;
    
	/// <summary>
	/// Forces race mode without traffic. Destroys any leftover menu-demo logic and camera at once
	/// so they do not run alongside the editor.
	/// </summary>
	void Awake() {
		Instance = this;

		SaveCount = 0;
		UploadCount = 0;

		PCanvas = FindObjectOfType<PlayerCanvasChunk>();
		GameRuntime.SetParam ( Const.Traffic, false );
		ConfigurationState.RaceModeType = RaceMode.RaceModeType.Race;
        
		if (MenuDemoLogic.Instance != null) {
			DestroyImmediate(MenuDemoLogic.Instance.gameObject);
			MenuDemoLogic.Instance = null;
		}
		if (MenuDemoCamera.Instance != null) {
			DestroyImmediate(MenuDemoCamera.Instance.gameObject);
			MenuDemoCamera.Instance = null;
		}
	}

	private void LogAnalyticsEvent(string ev)
	{
		var d = new Dictionary<string, object>();
		// Whole minutes: 200 seconds gives 3.33, which rounds to 3.
		d.Add("time_in_game_min", Mathf.RoundToInt(Time.realtimeSinceStartup / 60f));
		d.Add("time_in_editor", Mathf.RoundToInt(Time.timeSinceLevelLoad / 60f));
		d.Add("save_count", SaveCount);
		d.Add("workshop_upload_count", UploadCount);

		MiscUtils.LogAnalyticsEvent(ev, d);
	}

	/// <summary>
	/// Ignored while resources or a track are loading. Otherwise it re-broadcasts as a non-AI drive
	/// and switches the Race input category on or off to match.
	/// </summary>
	private void OnTestDriveNonAi(bool driveEnabled)
	{
		if (CachedResources.IsLoading)
			return;

		if (GenerateTrack.IsGeneratingOrLoading)
			return;

		Msg.Trigger("msg.on_ed_test_drive", driveEnabled, false	/* no AI */);

		if (driveEnabled) {
			Msg.Trigger("msg.on_input_activate_cat", "Race");
		} else {
			Msg.Trigger("msg.on_input_deactivate_cat", "Race");
		}
	}

	private void OnPause(string player)
	{
		OnBackButton();
	}

	/// <summary>
	/// The AI toggle skips the loading checks here; DoTestDrive checks them itself.
	/// </summary>
	private void OnTestDriveAi(bool driveEnabled)
	{
		Msg.Trigger("msg.on_ed_test_drive", driveEnabled, true	/* AI */);
	}

	private void OnTestDrive(bool driveEnabled, bool isAi)
	{
		if (testDriveRoutine != null)
			StopCoroutine(testDriveRoutine);
		// Restarting the coroutine means only the latest toggle takes effect.
		testDriveRoutine = StartCoroutine(DoTestDrive(driveEnabled, isAi));
	}

	/// <summary>
	/// Shared by the back and pause messages. During a test drive it clicks the matching toggle, so
	/// the usual toggle path ends the drive.
	/// </summary>
	private void OnBackButton()
	{
		if (LoadingScreen.Instance.IsVisible)
			return;
		if (GenerateTrack.IsGeneratingOrLoading)
			return;
		if (isTestDrivingNow) {
			TrackEditorToggleButton toggleBtn;
			if (isTestDrivingNowAI) {
				toggleBtn = TrackEditorToggleButton.AllByName["msg.on_ed_test_drive_toggle_ai"];
			} else {
				toggleBtn = TrackEditorToggleButton.AllByName["msg.on_ed_test_drive_toggle"];
			}
			toggleBtn.InvokeClick();
			isTestDrivingNow = false;
			isTestDrivingNowAI = false;
		}
	}

    /// <summary>
    /// Each yield return null waits one frame, which lets the loading screen and play-mode
    /// listeners react before the next step.
    /// </summary>
    private IEnumerator DoTestDrive ( bool isDriveEnabled, bool ai )
    {
	    if (GenerateTrack.IsGeneratingOrLoading)
		    yield break;
	    if (CachedResources.IsLoading)
		    yield break;
	    
	    if (isDriveEnabled) {
		    // The count read at the end of this coroutine starts from zero for a new drive.
		    RemoveIfCollidingWithTrack.ClearCounter();
	    }
	    
	    IsEditingMode = !isDriveEnabled;
		
	    LoadingScreen.Instance.ShowNow();
	    Msg.Trigger("msg.on_loading_detail", "Loading track");
	    yield return null;

	    // If a drive is already running, play mode is switched off first, so the new drive starts
	    // from the edit state.
	    if (isTestDrivingNow & isDriveEnabled) {
		    Msg.Trigger("msg.on_play_mode", false);
	    }
	    yield return null;

	    // Track validation before drive
	    if (isDriveEnabled && !TrackValidator.IsValidNow) {
			Msg.Trigger("msg.on_ed_validate_track");
	    }
	    
		Msg.Trigger("msg.on_play_mode", isDriveEnabled );
		yield return null;
		
        if (isDriveEnabled) {
	        isTestDrivingNow = isDriveEnabled;
	        isTestDrivingNowAI = ai;
			// Waits for the road rebuild before placing the car.
			yield return RoadCr.UpdateRoadAsync(gameObject);
			GameRuntime.SetParam(Const.INP_LAPS, 1);
			// Zero human players for an AI drive, one otherwise.
			GameRuntime.SetParam(Const.INP_PLAYERS, ai ? 0 : 1);
			// Closed paths get a lap delay of 100 and open tracks get 1. The value 1 is also
			// restored when a drive ends.
			if (Track.Data.Path.IsClosed) {
				GameRuntime.SetParam(Const.INP_LAPDELAYED, 100);
			} else {
				GameRuntime.SetParam(Const.INP_LAPDELAYED, 1);
			}
			Msg.Trigger("msg.on_ed_no_action");
			// Removes existing cars at once so only the new test car remains.
			var prevCars = FindObjectsOfType<Car>();
	        foreach (var c in prevCars) {
		        DestroyImmediate(c.gameObject);
	        }
	        
	        car = Instantiate(GameResources.Instance.CarTemplatePrefab);
			yield return null;
			
			var go = RoadCr.StartPlace;
			// Uses the start place's x and y, minus 3 times its up vector. For example, a start at
			// (10, 5) facing up (0, 1) gives (10, 2).
			car.transform.position = 
				new Vector3(go.transform.position.x, go.transform.position.y)
				- go.transform.up * 3f;
			car.transform.rotation = go.transform.rotation;
			car.CarSO = CachedResources.GetRandomFactoryCar();
			if (ai) {
				// An AI drive adds a race AI component and uses player number 0. A human drive
				// uses player 1.
				car.CarIntelligence = car.gameObject.AddComponent<CarIntelligenceRaceIdiot>();
				car.PlayerNumber = 0;
			} else {
				car.PlayerNumber = 1;
			}
			car.Initialize();
		    
			yield return null;
		    
			// Switches from the panning camera to following the car for player 1.
			CameraPan.enabled = false;
			CameraFoll.enabled = true;
			CameraFoll.SetTarget(car);
		    CameraFoll.ForPlayer = 1;
		    
			if (car) {
				PCanvas.gameObject.SetActive(true);
				PCanvas.SetPlayer(car);
				PCanvas.SetRaceMode(RaceMode.RaceModeType.Race);
				PCanvas.PlayerCarMarker.SetCar(car);
				PCanvas.Drifto.Target = car;
				PCanvas.Drifto.OnRaceStart();
				PCanvas.Drifto.ResetTimes();
			}
		} else {
			// Hides the HUD, restores the lap delay and returns to the panning camera.
			PCanvas.gameObject.SetActive(false);
			GameRuntime.SetParam ( Const.INP_LAPDELAYED, 1);
			CameraFoll.UnsetTarget();
			CameraFoll.enabled = false;
			CameraPan.enabled = true;

			isTestDrivingNow = false;
			isTestDrivingNowAI = false;

			if (car != null) {
				car.enabled = false;
				car.DestroyDelayed();
				car = null;
			} else {
				Debug.LogWarning("Ended test drive, but car was null!");
			}

			// Trails are hidden at once and their objects are destroyed after one second.
			var trails = FindObjectsOfType<TrailRenderer>();
			foreach (var tr in trails) {
				tr.enabled = false;
				Destroy(tr.gameObject, 1f);
			}
		}
		
		var moved = RemoveIfCollidingWithTrack.InvalidObjectCount;
		// Shown only on a drive start that has a car and at least one invalid object.
		if (isDriveEnabled && car != null && moved > 0) {
			Msg.Trigger("msg.on_car_red_message", car.gameObject, string.Format("There are {0} invalid objects", moved));
		}
		
        LoadingScreen.Instance.FadeOut();
    }

    /// <summary>
    /// Ignores non-EditorAction messages. The action value must name a TrackData.Surface, or
    /// Enum.Parse throws. Setting a new ground also clears the second ground sprite.
    /// </summary>
    void OnGround ( MsgObject mso )
    {
	    if (mso.ObjectType != "EditorAction")
			return;

	    var eo = (EditorAction)mso;

	    Track.Save();

	    // Set new ground
	    Track.Data.GroundSurface = (TrackData.Surface)Enum.Parse(typeof(TrackData.Surface), eo.Value);
	    Track.Data.GroundSpriteName = eo.image.sprite.name;
		Track.Data.GroundSprite2Name = null;
	    
	    Debug.Log("Ground action " + eo.name);

	    Track.Load(true);
	    Msg.Trigger("msg.on_ed_save_state");
    }
    
    void OnGround2 ( MsgObject mso )
    {
	    if (mso.ObjectType != "EditorAction")
			return;

	    var eo = (EditorAction)mso;

	    Track.Save();

	    // Set new ground 2
	    Track.Data.GroundSprite2Name = eo.image.sprite.name;
	    // The blend is random between 0 and 0.4, and the noise scale is random between 0.0005 and
	    // 0.02.
	    Track.Data.GroundSprite2Blend = UnityEngine.Random.Range(0f, 0.4f);
	    Track.Data.GroundSprite2NoiseScale = UnityEngine.Random.Range(0.0005f, 0.02f);
	    
	    Debug.Log("Ground2 action " + eo.name);

	    Track.Load(true);
	    Msg.Trigger("msg.on_ed_save_state");
    }
    
    /// <summary>
    /// Removes the second ground layer and zeroes its blend and noise.
    /// </summary>
    void OnGround2Unset ( MsgObject mso )
    {
	    if (mso.ObjectType != "EditorAction")
			return;

	    var eo = (EditorAction)mso;

	    Track.Save();

	    // Unset ground 2
	    Track.Data.GroundSprite2Name = null;
	    Track.Data.GroundSprite2Blend = 0f;
	    Track.Data.GroundSprite2NoiseScale = 0f;
	    
	    Debug.Log("Ground2 unset action " + eo.name);

	    Track.Load(true);
	    Msg.Trigger("msg.on_ed_save_state");
    }



    void Start () {
        // Moves input from the Menu category to the Editor category and starts in editing mode
        // with the panning camera.
        Msg.Trigger ( "msg.on_input_deactivate_cat", "Menu" );
	    Msg.Trigger ( "msg.on_input_activate_cat", "Editor" );
	    CameraPan = CameraFoll.GetComponent<CameraViewPan>();
	    CameraPan.enabled = true;
	    CameraFoll.enabled = false;
		IsEditingMode = true;
	    
		PCanvas.gameObject.SetActive(false);
	    LoadingScreen.Instance.FadeOut();
	    LogAnalyticsEvent("Track Editor Start");
	    Msg.Trigger("msg.on_discord_activity_instanced", "In Track Editor");
    }

	void OnDestroy() {
		IsEditingMode = false;
		Instance = null;
		LogAnalyticsEvent("Track Editor Exit");
	}

	private void OnVideoTutorial(bool enabled)
	{
		if (enabled) {
			Application.OpenURL("https://video.example/track-editor-tutorial");
		}
	}
	
	void OnEnable () {
		ConfigurationState.DemoMode = 0;
		GameRuntime.SetParam(Const.bEditorMode, true);
		GameRuntime.SetParam(Const.bSpritesAreFine, true);
		Msg.SubscribeBool("msg.on_ed_test_drive_toggle", OnTestDriveNonAi);
		Msg.SubscribeBool("msg.on_ed_test_drive_toggle_ai", OnTestDriveAi);
		Msg.SubscribeBool("msg.on_ed_open_video_tutorial", OnVideoTutorial);
		Msg.SubscribeBool("msg.on_ed_test_drive", OnTestDrive);
		Msg.Subscribe("msg.on_ed_ground_set", OnGround);
		Msg.Subscribe("msg.on_ed_ground2_set", OnGround2);
		Msg.Subscribe("msg.on_ed_ground2_unset", OnGround2Unset);
		Msg.Subscribe("msg.on_show_pause_panel", OnPause);
		Msg.Subscribe("msg.on_menu_back", OnBackButton);
	}

	void OnDisable() {
		CancelInvoke();
		// Stopping coroutines abandons any drive switch that is still in progress.
		StopAllCoroutines();
		
		TrackEditorL2MenuButton.LastSelected = null;
		GameRuntime.SetParam(Const.bEditorMode, false);
		GameRuntime.SetParam(Const.bSpritesAreFine, false);
		Msg.UnsubscribeBool("msg.on_ed_test_drive_toggle", OnTestDriveNonAi);
		Msg.UnsubscribeBool("msg.on_ed_test_drive_toggle_ai", OnTestDriveAi);
		Msg.UnsubscribeBool("msg.on_ed_open_video_tutorial", OnVideoTutorial);
		Msg.UnsubscribeBool("msg.on_ed_test_drive", OnTestDrive);
		Msg.Unsubscribe("msg.on_ed_ground_set", OnGround);
		Msg.Unsubscribe("msg.on_ed_ground2_set", OnGround2);
		Msg.Unsubscribe("msg.on_ed_ground2_unset", OnGround2Unset);
		Msg.Unsubscribe("msg.on_show_pause_panel", OnPause);
		Msg.Unsubscribe("msg.on_menu_back", OnBackButton);
	}
}
