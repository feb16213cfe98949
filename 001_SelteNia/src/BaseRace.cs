/*
 * Sets up and starts one race on the current track, with subclasses supplying the racers, their
 * cars and the stage. Initialize caches the track's components. LaunchRace then runs PrepareStage,
 * samples the track path, spawns a car or pedestrian for each living racer, places battle weapon
 * zones or forces one lap on open tracks, and starts a coroutine that waits on canLaunchRace
 * before the countdown. Time attack leaderboard loading clears canLaunchRace, and the Steam
 * callbacks set it again once a ghost download ends or no ghost can be used. HasHumanPedestrian,
 * allSpawnPoints and HittableObjectCounts are static, so every race instance shares them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Steamworks;
using System;
using SelteNia;
using Rewired;
using System.Text;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public abstract class BaseRace : MonoBehaviour
{
	/// <summary>
	/// NextCarOffset adds 3 before using this value, so the first grid slot uses index 4, modulo
	/// the number of track points.
	/// </summary>
	protected int currentCarIndex = 1;
	protected Track Track;
	RoadCreator RoadCreator;
	PathCreator PathCreator;
	protected ObjectsEditor ObjectsEditor;
	RaceCameras RaceCameras;
	/// <summary>
	/// Filled in LaunchRace before PrepareRacers, because NextCarOffset indexes into it while cars
	/// are placed.
	/// </summary>
	protected Vector2[] allTrackPoints;
	bool isReady;
	/// <summary>
	/// LoadTimeAttackLeaderboard sets this to false and the leaderboard or download callbacks set
	/// it back to true. DoLaunchRace polls it until it is true or its timeout runs out.
	/// </summary>
	bool canLaunchRace = true;
	int origVelocityIterations, origPositionIterations;
	float origVelocityTreshold, origLinearSleepTolerance, origAngularSleepTolerance;
	/// <summary>
	/// Only PrepareCarBattlePositions fills this list, so RandomRespawnPoint has points only after
	/// a car battle has been prepared.
	/// </summary>
	static List<Vector2> allSpawnPoints;
	Queue<Vector2> carSpawnPoints;
	bool alreadyLaunched;
	/// <summary>
	/// Makes sure the time attack shift of 30 in NextCarOffset happens at most once for this
	/// instance.
	/// </summary>
	bool indexShifted;

	// Provide a dictionary count of all hittable item types on the track when the track is loaded
	public static Dictionary<string, int> HittableObjectCounts = new Dictionary<string, int>();

	/// <summary>
	/// Inits all the variables for the new race
	/// </summary>
	public void Initialize()
	{
		Track = Track.Current;
		RoadCreator = Track.GetComponentInChildren<RoadCreator>();
		ObjectsEditor = Track.GetComponentInChildren<ObjectsEditor>();
		PathCreator = Track.GetComponentInChildren<PathCreator>();
		RaceCameras = RaceCameras.Instance;
	}

	/// <summary>
	/// Checked in this order: campaign, then random race (always 1), then quick race, then a
	/// positive override count, and 1 otherwise. A campaign race with no current campaign gives 0.
	/// </summary>
	public static int HumanCount {
		get {
			if (GameRuntime.GetBool(Const.IS_CAMPAIGN_RACE)) {
				if (Campaign.Current != null) {
					return Campaign.Current.HumanRacerCount;
				} else {
					Debug.LogWarning("Trying to get human count in campaign race, but campaign is null!");
					return 0;
				}
			}
			if (GameRuntime.GetBool(Const.IS_RANDOM_RACE)) {
				return 1;
			}
			if (QuickRace.Current != null) {
				return QuickRace.Current.HumanRacerCount;
			}
			// The demo menu's example race (RaceEnabler picks it in this same order).
			if (GameRuntime.GetInt(Const.Override_PLAYER_COUNT) > 0) {
				return GameRuntime.GetInt(Const.Override_PLAYER_COUNT);
			}
			return 1;
		}
	}

	public static bool HasHumanPedestrian;

	public static Vector2 RandomRespawnPoint {
		get {
			// The int overload of Random.Range excludes its maximum, so the index covers 0 to
			// Count-1 before BattleAreaWall adjusts the point.
			return BattleAreaWall.AdjustSpawnPoint(allSpawnPoints[UnityEngine.Random.Range(0, allSpawnPoints.Count)]);
		}
	}

	abstract protected string RaceType { get; }
	abstract protected void PrepareStage();
	abstract protected OwnedCar CarFor(Racer racer);
	/// <summary>
	/// A property, so each use of Racers in this class reads it again rather than reusing one
	/// enumeration.
	/// </summary>
	abstract protected IOrderedEnumerable<Racer> Racers { get; }
	protected bool isTimeAttack {
		get {
			return RaceMode.IsTimeAttack;
		}
	}
	protected bool isCarBattle {
		get {
			return RaceMode.IsBattle;
		}
    }

    /// <summary>
    /// Poisson disc samples a square and shuffles the samples by sorting on Random.value, then
    /// shifts them so they sit around the origin. With 20 racers or fewer the square is 200 wide
    /// with spacing 30 and shift -100, giving points from -100 to 100. With more racers it is 400
    /// wide with spacing 10 and shift -200. A sample is skipped when a radius 5 sphere there
    /// touches the Objects or Forest layers. Each accepted point goes both into the static respawn
    /// list and into the queue that InstantiateCar draws from.
    /// </summary>
    private void PrepareCarBattlePositions() {
        int areaSize = 200;
        int carSpawnOffsetX = -100;
        int carSpawnOffsetY = 30;
        if (Racers.Count() > 20) {
            areaSize = 400;
            carSpawnOffsetX = -200;
            carSpawnOffsetY = 10;
        }
        var count = Racers.Count();
        var points = PoissonDiscSampling.GeneratePoints(carSpawnOffsetY, new Vector2(areaSize, areaSize)).OrderBy(i => UnityEngine.Random.value);
        // The same value is used for both axes, so the sampled square is centered on the origin.
        var offset = new Vector2(carSpawnOffsetX, carSpawnOffsetX);
        var layerMask = LayerMask.GetMask("Objects", "Forest");
        var en = new Queue<Vector2>(points);
        carSpawnPoints = new Queue<Vector2>();
        allSpawnPoints = new List<Vector2>();
        for (var i = 0; i < Racers.Count(); i++)
        {
            var point = en.Dequeue() + offset;
            while (Physics.CheckSphere(point, 5.0f, layerMask, QueryTriggerInteraction.Ignore)) {
                point = en.Dequeue() + offset;
            }
            allSpawnPoints.Add(point);
            carSpawnPoints.Enqueue(point);
        }
    }
    /// <summary>
    /// Blocks the launch until a leaderboard callback re-enables it. For a daily race the day comes
    /// from the current leaderboard name; if it does not parse, no request is sent, canLaunchRace
    /// stays false, and only DoLaunchRace's timeout lets the race start.
    /// </summary>
    protected void LoadTimeAttackLeaderboard(CarSO car) {
		Msg.Trigger("msg.on_loading_detail", "Downloading closest leaderboard score");

		Debug.LogWarning("Setting can launch to false");
		canLaunchRace = false;

		if (GameRuntime.GetBool(Const.IS_DAILY_RACE)) {
			if (SteamLeaderboards.ParseDailyLeaderboardName(GameRuntime.GetString(Const.CURRENT_LEADERBOARD_NAME), out
				var day)) {
				SteamLeaderboards.LoadDailyLeaderboardEntries(day, true, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser,
					entries => {
						LoadDailyGhostDataAroundPlayer(entries, day);
					}, -5, 1);
				return;
			}
		} else {
			SteamLeaderboards.LoadTrackLeaderboardEntries(Track.Data, car, true, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser,
				entries => {
					LoadGhostDataAroundPlayer(entries, car);
				}, -5, 1);
		}
	}

	/// <summary>
	/// First pass accepts only entries that have a replay. If nothing usable is chosen, it requests
	/// the global board and lets LoadGhostDataWithoutRetry decide, with fallback on. If the first
	/// pass found the player, the exact-position flag is still set during that retry, so the retry
	/// skips the self search and picks a middle entry.
	/// </summary>
	protected void LoadDailyGhostDataAroundPlayer(List<LeaderboardEntry_t> entries, string day) {
		GameRuntime.SetParam(Const.SHOW_PLAYER_POS_ARROW, false);
		if (!LoadGhostDataInternal(entries, false)) {
			Debug.LogFormat("Will try to download global scores to find a ghost, local scores failed.");
			SteamLeaderboards.LoadDailyLeaderboardEntries(day, true,
				ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, LoadGhostDataWithoutRetry, 0,
				20);
		} else {
			GameRuntime.SetParam(Const.IS_EXACT_PLAYER_POSITION_FOUND, false);
		}
	}

	/// <summary>
	/// Same two-pass flow as the daily version, but it uses the track and car leaderboard, and the
	/// global retry asks for a smaller range.
	/// </summary>
	protected void LoadGhostDataAroundPlayer(List<LeaderboardEntry_t> entries, CarSO car) {
		GameRuntime.SetParam(Const.SHOW_PLAYER_POS_ARROW, false);
		if (!LoadGhostDataInternal(entries, false)) {
			Debug.LogFormat("Will try to download global scores to find a ghost, local scores failed.");
			SteamLeaderboards.LoadTrackLeaderboardEntries(Track.Data, car, true,
				ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, LoadGhostDataWithoutRetry, 0,
				5);
		} else {
			GameRuntime.SetParam(Const.IS_EXACT_PLAYER_POSITION_FOUND, false);
		}
	}

	/// <summary>
	/// Last attempt, with fallback on. When it returns true, the download callback re-enables
	/// launch; otherwise launch is re-enabled here so the race does not wait for the timeout.
	/// </summary>
	protected void LoadGhostDataWithoutRetry(List<LeaderboardEntry_t> entries) {
		if (!LoadGhostDataInternal(entries, true)) {
			Debug.LogWarning("Setting can launch to true in load gost without retry");
			canLaunchRace = true;
		}
	}

	/// <summary>
	/// A forced entry stored in GameRuntime wins over everything. Otherwise only entries with a
	/// replay handle are kept, or all entries if fallback is on and none has one. With no player
	/// position it picks the middle entry: with 5 entries, index 2. With position 0 or 1 it keeps
	/// the first entry. With position 7 it looks for global rank 6, keeps the last match, and uses
	/// the last entry if none matches. An empty list gives a default entry, whose rank below 1 the
	/// caller treats as none.
	/// </summary>
	LeaderboardEntry_t ChooseLeadeboardEntry(List<LeaderboardEntry_t> entries, int myPosition, bool fallbackIfReplayNotFound) {
		if (GameRuntime.HasObject(Const.OVERRIDE_EXACT_LEADERBOARD_ENTRY)) {
			var chosenEntry = GameRuntime.GetObject<LeaderboardEntry_t>(Const.OVERRIDE_EXACT_LEADERBOARD_ENTRY);
			Debug.LogWarningFormat("Forcing chosen entry: {0}", chosenEntry.m_nGlobalRank);
			return chosenEntry;
		}

		var allEntries = entries;
		entries = entries.Where(e => e.m_hUGC != UGCHandle_t.Invalid).ToList();
		if ((entries.Count() == 0) & fallbackIfReplayNotFound) {
			// There's no ghost, but fallback is on, so we use all entries anyway
			entries = allEntries;
		}

		if (entries.Count == 0) {
			// Player is alone on leaderboard, bail out
			return default(LeaderboardEntry_t);
		}

		var bestEntry = entries.First();
		if (myPosition < 0) {
			// Game couldn't find player position but asked for global scores, pick a score from the middle
			bestEntry = entries[(entries.Count / 2)];
		} else if (myPosition > 1) {
			// We have the position and want to be better than that player, so search for entries with
			// the previous position
			var found = false;
			for (int i = 0; i < entries.Count; i++) {
				if (entries[i].m_nGlobalRank == myPosition - 1) {
					bestEntry = entries[i];
					found = true;
				}
			}
			// Couldn't find, so the player is probably in the top one and we just take the last entry
			if (!found) {
				bestEntry = entries.Last();
			}
		}

		return bestEntry;
	}

	/// <summary>
	/// Returns true only when the chosen entry has a replay and its download has started. The
	/// stored entry and the top score message are set before the replay check, so they are also set
	/// for an entry with no ghost.
	/// </summary>
	protected bool LoadGhostDataInternal(List<LeaderboardEntry_t> entries, bool fallbackIfReplayNotFound) {
		// Discover ourselves amongst the leaderboard entries
		int myPosition = -1;
		// The player's own entry is looked up only once; after that the flag skips the search and
		// myPosition stays -1.
		if (!GameRuntime.GetBool(Const.IS_EXACT_PLAYER_POSITION_FOUND)) {
			var mySteamId = SteamUser.GetSteamID();
			var me = entries.Where(e => e.m_steamIDUser == mySteamId);
			if (me.Count() > 0) {
				var myEntry = me.First();
				GameRuntime.SetParam(Const.IS_EXACT_PLAYER_POSITION_FOUND, true);
				GameRuntime.SetObject(Const.CPU_VS_PLAYER_GHOST_ENTRY, myEntry);
				Debug.LogFormat("Found current player leaderboard entry: {0}", myEntry.m_nScore);
				myPosition = myEntry.m_nGlobalRank;
			}
		}

		LeaderboardEntry_t bestEntry = ChooseLeadeboardEntry(entries, myPosition, fallbackIfReplayNotFound);
		// Player alone in leaderboard
		if (bestEntry.m_nGlobalRank < 1) {
			return false;
		}
		GameRuntime.SetObject(Const.LEADERBOARD_ENTRY, bestEntry);
		Msg.Trigger("msg.on_track_leaderboard_top_score", SteamFriends.GetFriendPersonaName(bestEntry.m_steamIDUser), bestEntry.m_nScore);

		if (bestEntry.m_hUGC == UGCHandle_t.Invalid) {
			Debug.LogFormat("Leaderboard entry doesn't have a ghost: {0}", bestEntry.m_nScore);
			return false;
		}

		Msg.Trigger("msg.on_loading_detail", "Downloading Ghost Car data");
		// The callback sets canLaunchRace back to true whether or not the download failed.
		SteamStorage.DownloadFileHandle(bestEntry.m_hUGC, (ghostBytes, isFailure) => {
			if (!isFailure) {
				GhostData ghostData = null;
				try {
					// The data is first treated as zipped JSON; if unzipping or parsing throws,
					// the same bytes are read as plain UTF-8 JSON.
					ghostData = JsonUtility.FromJson<GhostData>(MiscUtils.Unzip(ghostBytes));
				} catch (Exception e) {
					Debug.LogWarningFormat("Failed unzipping ghost replay that has bytes: {0}. Will try it as plain string: {1}", ghostBytes.Length, e.Message);
					ghostData = JsonUtility.FromJson<GhostData>(Encoding.UTF8.GetString(ghostBytes));
				}
				// Brings back ghostdata after we discovered our own position
				GameRuntime.SetObject(Const.LEADERBOARD_GHOST_DATA, ghostData);

				Msg.Trigger("msg.on_leader_ghost_set");
			} else {
				Debug.LogFormat("Failed downloading ghost data");
			}

			Debug.LogWarning("Setting can launch to true");
			canLaunchRace = true;
		});

		return true;
	}

	/// <summary>
	/// Battle spawn points must be generated before any car is instantiated, because InstantiateCar
	/// dequeues them. Rewired players beyond the human count are marked as not playing. Each racer
	/// that is not dead then becomes either a pedestrian or a car with locked controls, and only
	/// the cars go to AfterCarsLoaded.
	/// </summary>
	void PrepareRacers()
	{
		HasHumanPedestrian = false;
        if (isCarBattle) {
            PrepareCarBattlePositions();
        }
		var racers = Racers;
		var humanCount = HumanCount;
		// Player slots 0 to humanCount-1 play. With HumanCount 2, players 0 and 1 play and all
		// others are switched off.
		for (var i = 0; i < ReInput.players.playerCount; i++) {
			ReInput.players.GetPlayer(i).isPlaying = i < humanCount;
		}
		Msg.Trigger("msg.on_input_activate_cat", "Race");
		Msg.Trigger("msg.on_input_deactivate_cat", "Editor");
		Msg.Trigger("msg.on_input_deactivate_cat", "Menu");
		RaceCameras.Initialize(humanCount, racers);

		GameRuntime.SetParam(Const.NUM_TRACK_RACERS, racers.Count());
		GameRuntime.SetParam(Const.NUM_TRACK_HUMANS, HumanCount);

		var currentCars = new List<Car>();
		// We will load the humans and the players in reverse, so AI can see the players before building the collisions mesh
		IEnumerable<Racer> racersLoadOrder = racers;
		// The code reverses the load order only when the track path is not closed.
		if (!Track.Current.Data.Path.IsClosed) {
			// But only do it for lap tracks
			racersLoadOrder = Racers.Reverse();
		}
		// The parameter is set to false here, and loadPedestrians takes whatever value SetParam
		// returns.
		var loadPedestrians = GameRuntime.SetParam(Const.LOAD_CURRENT_RACER_AS_PEDESTRIAN, false);
		foreach (var racer in racersLoadOrder) {
			if (racer.IsDead) {
				continue;
			}

			if (racer.IsHuman && loadPedestrians) {
				// Can't load them as peds right away since it will mess with the index algorithm, so we just mark them for
				// the next race
				racer.IsPedestrianForNextRace = true;
			}

			var campaignNoCar = GameRuntime.GetBool(Const.IS_CAMPAIGN_RACE) && racer.CurrentCar == null;
			var noQuickRaceCar = !GameRuntime.GetBool(Const.IS_CAMPAIGN_RACE) && QuickRace.Current != null && racer.QuickRaceCar?.Car == null;
			// Random races always get cars. In other modes a racer becomes a pedestrian if flagged
			// from the previous race, or if it has no car for the current campaign or quick race.
			if (!GameRuntime.GetBool(Const.IS_RANDOM_RACE) && (racer.IsPedestrianForNextRace || campaignNoCar || noQuickRaceCar)) {
				// Racer is a human AND wants to start as a pedestrian, so he would be foolish if he takes that chance away now!
				LoadPedestrian(racer);
				racer.IsPedestrianForNextRace = false; // Then reset it, so it do not turn into a pedestrian on consecutive races
			} else {
				var car = LoadRacer(racer, CarFor(racer));
				// The countdown's UnlockControls later sends the unlock message.
				car.CarPhysics.ControlsLocked = true;
				currentCars.Add(car);
			}
		}

		AfterCarsLoaded(currentCars);
	}

	/// <summary>
	/// Subclass hook; the list holds only spawned cars, in load order.
	/// </summary>
	protected virtual void AfterCarsLoaded(List<Car> cars) {
	}

	/// <summary>Starts the race</summary>
	public void LaunchRace()
	{
		Debug.LogWarningFormat("Launching race: {0} ({1})", RaceType, this.GetType().ToString());
		alreadyLaunched = true;
		HittableObjectCounts.Clear();

		// The stage is prepared before the path is sampled, and the samples must exist before
		// PrepareRacers positions cars.
		PrepareStage();
		// On lap tracks, paths will be created from the back of the start
		allTrackPoints = PathCreator.path.CalculateEvenlySpacedPoints(3, 1);
		PrepareRacers();
		PostProcessStage();
		StartCoroutine(DoLaunchRace());
	}

	/// <summary>
	/// The timeout drops by 0.1 each frame, so the wait lasts at most 100 frames, not a fixed
	/// number of seconds. The single-frame yields space out the loading messages and the countdown
	/// start.
	/// </summary>
	IEnumerator DoLaunchRace()
	{
		GameRuntime.SetParam(Const.NUM_PEDESTRIANS, 0);
		var timeout = 10f;
		while (!canLaunchRace && timeout > 0) {
			timeout -= 0.1f;
			yield return null;
		}
		var time = Time.realtimeSinceStartup;
		Debug.LogWarning("Starting countdown before");
		if (RaceMode.IsBattle) {
			Msg.Trigger("msg.on_loading_detail", "Launching Car Battle");
		} else {
			Msg.Trigger("msg.on_loading_detail", "Launching Race");
		}
		yield return null;
		StartCountdown();
		yield return null;
		Msg.Trigger("msg.on_loading_detail", "In race!");
		yield return null;
		// This way we wait for the timerState to be set as Starting and the RaceTimer to set things like
		// the time scale, so the log has correct timeScale
		var totalTime = Time.realtimeSinceStartup - time;
		Debug.LogWarningFormat("Starting countdown after: {0:0.00}s", totalTime);
		LogAnalyticsEvent("Race Start", 0);
    }

	/// <summary>
	/// The race type is chosen in the same priority as HumanCount, except that here random is
	/// checked after custom. Any exception is logged and swallowed so that analytics cannot break
	/// the race flow. If the track data is null, only a warning is logged.
	/// </summary>
	public static void LogAnalyticsEvent(string ev, int pos) {
		try {
			string raceType;
			float difficulty;
			string raceMode = ConfigurationState.RaceModeType.ToString();
			// Uses the car of player 1 if there is one, and "No Car" otherwise.
			var player = SelteNia.Car.PlayerCars.FirstOrDefault(r => r.PlayerNumber == 1);

			if (GameRuntime.GetBool(Const.IS_CAMPAIGN_RACE)) {
				raceType = "campaign";
				difficulty = Campaign.Current.Difficulty;
			} else if (QuickRace.Current != null) {
				raceType = "custom";
				difficulty = QuickRace.Current.Difficulty;
			} else if (GameRuntime.GetBool(Const.IS_RANDOM_RACE)) {
				raceType = "random";
				difficulty = ConfigurationState.Difficulty;
			} else {
				raceType = "undefined";
				difficulty = ConfigurationState.Difficulty;
			}

			var track = Track.Current.Data;

			var car = "No Car";
			if (player != null) {
				car = player.CarSO.Model;
			}

			if (track == null) {
				Debug.LogWarningFormat("Cannot log race analytics event {0}, Track is null", ev);
				return;
			}

			var logDict = new Dictionary<string, object>() {
				{ "difficulty", difficulty },
				{ "race_type", raceType },
				{ "race_mode", raceMode },
				{ "track", track.Title },
				{ "track_ws_id", track.WorkshopId},
				{ "num_racers", GameRuntime.GetInt(Const.NUM_TRACK_RACERS) },
				{ "car", car },
				{ "num_players", HumanCount },
				{ "num_laps", GameRuntime.GetInt(Const.NUM_TRACK_LAPS) },
				{ "leveltime_seconds", Time.timeSinceLevelLoad },
				{ "pos", pos }
			};
			MiscUtils.LogAnalyticsEvent(ev, logDict);
		} catch (Exception e) {
			Debug.LogErrorFormat("Exception while logging base race analytics event: {0}", e.Message);
			Debug.LogError(e);
		}
	}

	/// <summary>
	/// Each zone gets a randomly chosen weapon prefab from GameResources.
	/// </summary>
	CarBattleWeaponZone CreateBattleWeaponZone() {
		var zone = Instantiate(GameResources.Instance.CarBattleWeaponZonePrefab);
		zone.SetWeapon(GameResources.Instance.RandomBattleWeaponPrefab);
		return zone;
	}
	/// <summary>
	/// In a car battle, 10 zones are placed on shuffled Poisson samples spaced 40 apart in a 300
	/// square. The samples are shifted by -150 so they fall within 150 units of the track bounds
	/// center, and samples touching Objects or Forest within radius 5 are skipped. An eleventh zone
	/// goes at the center with no overlap check. On an open, non-battle track the lap count is
	/// forced to 1.
	/// </summary>
	void PostProcessStage() {
        if (isCarBattle) {
            var trackCenter = (Vector2)RoadCreator.TrackBounds.center;
            var points = PoissonDiscSampling.GeneratePoints(40f, new Vector2(300, 300)).OrderBy(i => UnityEngine.Random.value);
            var offset = new Vector2(-150, -150);
            var layerMask = LayerMask.GetMask("Objects", "Forest");
            var en = new Queue<Vector2>(points);
            for (var i = 0; i < 10; i++) {
                var zone = CreateBattleWeaponZone();
                var point = trackCenter + en.Dequeue() + offset;
                while (Physics.CheckSphere(point, 5.0f, layerMask, QueryTriggerInteraction.Ignore)) {
                    point = trackCenter + en.Dequeue() + offset;
                }
                zone.transform.position = point;
            }
            var mainZone = CreateBattleWeaponZone();
            mainZone.transform.position = trackCenter;
        } else if (!Track.Data.Path.IsClosed) {
			GameRuntime.SetParam(Const.NUM_TRACK_LAPS, 1);
		}
	}

	/// <summary>
	/// Locks controls, enlarges the HUD for split screen, fades the loading screen and zooms the
	/// cameras in from a 50 by 50 box around the start place. Tutorials are shown only if they are
	/// unseen: per mode when players exist, otherwise the pedestrian tutorial. A 3 second countdown
	/// then calls UnlockControls.
	/// </summary>
	void StartCountdown()
	{
		Msg.Trigger("msg.on_lock_controls");
		var playerCount = RaceCameras.Instance.NumPlayers;
		if (playerCount > 1) {
			Msg.Trigger("msg.on_canvas_rescale", 1.5f);
		}
		LoadingScreen.Instance.FadeOut();
		var startPos = RoadCreator.StartPlace.transform.position;
		var startBounds = new Bounds(startPos, new Vector3(50, 50, 1));
		RaceCameras.ZoomInFrom(startBounds, Racers);

		Msg.Trigger("msg.on_play_mode", true);
		Msg.Trigger("msg.on_race_start");
		if (GameRuntime.GetBool(Const.PARAM_SKIP_DRIVERS, false)) {
			// Skipping drivers runs the simulation at 100 times speed.
			Time.timeScale = 100;
		}
		if (playerCount > 0) {
			if (RaceMode.IsRace) {
				if (!Progression.IsTutorialSeen(TutorialItemId.RACE_MODE_RACE)) {
					StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.RACE_MODE_RACE, 5f));
				}
				if (!Progression.IsTutorialSeen(TutorialItemId.BASIC_DRIVING_CONTROLS)) {
					StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.BASIC_DRIVING_CONTROLS));
				}
			} else if (RaceMode.IsTimeAttack) {
				if (!Progression.IsTutorialSeen(TutorialItemId.RACE_MODE_TIME_ATTACK)) {
					StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.RACE_MODE_TIME_ATTACK));
				}
			} else if (RaceMode.IsBattle) {
				if (!Progression.IsTutorialSeen(TutorialItemId.RACE_MODE_BATTLE)) {
					StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.RACE_MODE_BATTLE));
				}
			}
			if (!Progression.IsTutorialSeen(TutorialItemId.CAMERA_CONTROLS)) {
				StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CAMERA_CONTROLS, 30f, false));
			}
		} else {
			if (!Progression.IsTutorialSeen(TutorialItemId.PEDESTRIAN_CONTROLS)) {
				StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.PEDESTRIAN_CONTROLS));
			}
		}
		RaceCountdownTimer.Instance.StartCountdown(3, UnlockControls);
	}

	/// <summary> Instantiates the car but doesn't initialize it </summary>
	protected Car InstantiateCar(OwnedCar oCar)
	{
		if (oCar == null) {
			Debug.LogError("Trying to instantiate owned car which is null!", gameObject);
		}
		var template = GameResources.Instance.CarTemplatePrefab;
		var spawnCarSO = oCar.Car;

		// Spawn Car!
		var spawnedCar = Object.Instantiate(template);
		spawnedCar.CarSO = spawnCarSO;
		spawnedCar.transform.SetParent(transform);

		// Placement is very different for time attack or normal races
		Vector2 carStart;
		var anotherPoint = Vector2.zero;
        if (isCarBattle) {
            if (carSpawnPoints.Count > 0) {
                carStart = carSpawnPoints.Dequeue();
            } else {
                Debug.LogWarning("Car spawn point queue is null! Choosing random point for car");
                carStart = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(20, 150);
            }
            GameResources.Instance.RandomFirearmInstance.PickUp(spawnedCar);
        } else {
            var offsets = NextCarOffset();
            carStart = offsets[0];
            anotherPoint = offsets[1];
        }
		spawnedCar.MoveTo(carStart, Quaternion.FromToRotation(Vector3.up, anotherPoint - carStart));
		return spawnedCar;
	}

	/// <summary>
	/// Human pedestrians set the static flag, unlock the achievement, take over that player's
	/// camera and get delayed control tips.
	/// </summary>
	protected void LoadPedestrian(Racer racer) {
		if (racer.IsHuman) {
			HasHumanPedestrian = true;
		}

		racer.IsPedestrian = true;
		var pedestrian = InstantiatePedestrian(racer);
		pedestrian.Initialize();
        if (racer.IsHuman) {
			SteamStats.UnlockAchievement("ACH_PEDESTRIAN");
            RaceCameras.SetPlayer(pedestrian);
			StartCoroutine(NotifyPedestrianControls(pedestrian.gameObject));
        }
	}

	/// <summary>
	/// Waits until track generation finishes, then 15 seconds of scaled time. The fast forward tip
	/// is shown only while the time scale still matches the configured one, so it is not shown
	/// while time is already sped up.
	/// </summary>
	IEnumerator NotifyPedestrianControls(GameObject ped) {
		while (GenerateTrack.IsGeneratingOrLoading) {
			yield return null;
		}
		yield return new WaitForSeconds(15f);
		if (Mathf.Approximately(Time.timeScale, ConfigurationState.TimeScale)) {
			Msg.Trigger("msg.on_slow_hud_message", ped, TextUtils.FillInActionButtons("TIP: Hold {Action.FastForward} to fast forward time"));
		}
		yield return new WaitForSeconds(5f);
		Msg.Trigger("msg.on_slow_hud_message", ped, TextUtils.FillInActionButtons("TIP: Press {Action.Take Photo} to take a photo"));
	}

	/// <summary>
	/// Battle and race modes use different AI components, and in both the skill comes from the
	/// racer's AiSkill and AiSkillRange.
	/// </summary>
	void AddCarAI(Car car, float skill) {
        if (isCarBattle) {
            car.CarIntelligence = car.gameObject.AddComponent<CarIntelligenceBattle>();
        } else {
            car.CarIntelligence = car.gameObject.AddComponent<CarIntelligenceRaceIdiot>();
        }
		car.CarIntelligence.SetSkill(car.Racer.AiSkill, car.Racer.AiSkillRange);
	}

	/// <summary>
	/// Instantiates a car and a driver, optionally gives them initial position and rotation
	/// </summary>
	protected Car LoadRacer(Racer racer, OwnedCar currentCar)
	{
		racer.IsPedestrian = false;
		// Spawn Car!
		var spawnedCar = InstantiateCar(currentCar);
		if (QuickRace.Current != null && RaceMode.IsTimeAttack) {
			spawnedCar.ApplyTuning(CarTuning.TimeTrial);
		}
		spawnedCar.Racer = racer;
		if (racer.IsHuman) {
			spawnedCar.PlayerNumber = racer.PlayerNumber;
			if (GameRuntime.GetBool(Const.PARAM_SKIP_DRIVERS) || ConfigurationState.DemoMode == 1) {
				if (GameRuntime.GetBool(Const.IS_CAMPAIGN_RACE)) {
					racer.AiSkill = Campaign.Current.Difficulty;
				} else {
					racer.AiSkill = ConfigurationState.Difficulty;
				}
				AddCarAI(spawnedCar, 1f);
			}
			spawnedCar.Initialize();
			RaceCameras.SetPlayer(spawnedCar);
		} else {
			AddCarAI(spawnedCar, racer.AiSkill);
			spawnedCar.Initialize();
			// for AI cars, add the optional component for screen effect
			spawnedCar.gameObject.AddComponent<Driftometer>().Target = spawnedCar;
		}

		return spawnedCar;
	}

	/// <summary>
	/// Spawns at a random roadside point with a whole-degree rotation from 0 to 359. AI pedestrians
	/// are moved to a random crowd circle when one is available.
	/// </summary>
	protected Pedestrian InstantiatePedestrian(Racer racer) {
		var spawnedPedestrian = Object.Instantiate(
			GameResources.Instance.PedestrianTemplatePrefab,
			Track.Data.Path.RandomRoadsidePoint,
			Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360))
		);
		spawnedPedestrian.Racer = racer;
		spawnedPedestrian.transform.SetParent(transform);
		spawnedPedestrian.name = "Pedestrian_" + racer.Name;
		if (!racer.IsHuman && CrowdCircle.Available.Count > 0) {
			var loc = CrowdCircle.RandomCircle;
			spawnedPedestrian.transform.position = loc.transform.position;
			spawnedPedestrian.Location = loc;
		}
		return spawnedPedestrian;
	}

	/// <summary>
	/// Returns a car position and a point it should face. Each call steps the index by 3, and the
	/// position uses half the index, so cars advance about 1.5 track points apart and alternate
	/// sides by parity. Example on a closed track with 100 points, not in time attack: index 4 is
	/// even, so side -0.2; with RoadWidth 8 that becomes -0.4. The car sits at point 97 facing
	/// point 98, near the end of the loop. The side shift is the unnormalized perpendicular of the
	/// segment, so it grows with point spacing.
	/// </summary>
	protected Vector2[] NextCarOffset()
	{
		var carLastPos = new Vector2[2];

		currentCarIndex += 3 /*racersPerWidthPiece*/;
		// On long closed time attack tracks, 30 is added to the index once, which moves the single
		// car further back from the start.
		if (!indexShifted && RaceMode.IsTimeAttack && PathCreator.path.IsClosed && currentCarIndex + allTrackPoints.Length > 35) {
			indexShifted = true;
			currentCarIndex += 30;
		}
		currentCarIndex %= allTrackPoints.Length;
		// Never choose the start point, always add at least 1
		if (currentCarIndex == 0) {
			currentCarIndex = 1;
		}
		// Foreach side of the road
		float sideOffset = currentCarIndex % 2 == 0 ? -0.2f : 0.2f;

		sideOffset *= Mathf.Max(1, RoadCreator.RoadWidth / 4f);
		if (PathCreator.path.IsClosed) {
			var lastIndex = allTrackPoints.Length - 1;
			var baseIndexA = currentCarIndex / 2;
			var baseIndexB = (currentCarIndex - 2) / 2;
			carLastPos[0] = allTrackPoints[lastIndex - baseIndexA];
			carLastPos[1] = allTrackPoints[lastIndex - baseIndexB];
			var offset = Vector2.Perpendicular(carLastPos[0] - carLastPos[1]) * sideOffset;
			carLastPos[0] += offset;
			carLastPos[1] += offset;
		} else {
			var baseIndex = currentCarIndex / 2;
			carLastPos[0] = allTrackPoints[baseIndex];
			carLastPos[1] = allTrackPoints[baseIndex + 1];
			var perpendicular = Vector2.Perpendicular(carLastPos[0] - carLastPos[1]);

			var offset = perpendicular * sideOffset;
			carLastPos[0] += offset;
			carLastPos[1] += offset;
			RoadCreator.RepositionStartPlace(allTrackPoints[baseIndex+1], allTrackPoints[baseIndex+2]);
		}

		return carLastPos;
	}

	protected void AddTrackObject(string objectType, Vector2 position, Quaternion rotation, bool countHittable = false) {
		var obj = ObjectsEditor.AddInLocation(objectType, position, rotation);
		if (countHittable) {
			IncrementHittableObjectCount(obj);
		}
	}

	/// <summary>
	/// Counts per ObjectType; objects without a HittableObject are ignored. LaunchRace clears these
	/// counts.
	/// </summary>
	public static void IncrementHittableObjectCount(GameObject obj) {
		var hittable = obj.GetComponent<HittableObject>();
		if (hittable != null) {
			if (HittableObjectCounts.ContainsKey(hittable.ObjectType)) {
				HittableObjectCounts[hittable.ObjectType]++;
			} else {
				HittableObjectCounts.Add(hittable.ObjectType, 1);
			}
		}
	}
	/// <summary>
	/// Loads the track decorative items (trees, chackpoints and so on) and collides hittable items
	/// Hittable objects or trees that can fall will generate dust but will not be counted for additional
	/// points
	/// </summary>
	protected void LoadTrackObjects(bool countHittable = false)
	{
		if (ObjectsEditor == null || Track == null || Track.Data == null) {
			Debug.LogErrorFormat("Cannot load track objects! ObjectsEditor: {0}, Track Obj: {1}, TD {2}, Track: {3}",
				ObjectsEditor, Track, Track?.Data, Track?.Data?.Title);
			return;
		}
		ObjectsEditor.Clear();
		var track = Track.Data;
		for (var i = 0; i < track.ObjectTypes.Count; i++) {
			// Skip invalid items
			if (string.IsNullOrEmpty(track.ObjectTypes[i])) {
				Debug.LogWarning("Trying to load unknown item!"); // Happens on old saves
				continue;
			}
			try {
				AddTrackObject(track.ObjectTypes[i], track.ObjectPositions[i], Quaternion.Euler(track.ObjectRotations[i]), countHittable);
			} catch (Exception e) {
				Debug.LogErrorFormat("Could not add track object at {0}: {1}", track.Title, e.Message);
				Debug.LogException(e);
			}
		}
		RoadCreator.RoadWidth = Track.Data.RoadWidth;
	}

	/// <summary>
	/// Runs when the countdown ends; the weapons tutorial appears only in race mode with weapons on
	/// and if it has not been seen.
	/// </summary>
	void UnlockControls()
	{
		Msg.Trigger("msg.on_unlock_controls");
		if (RaceMode.IsRace && GameRuntime.GetBool(Const.RACE_WITH_WEAPONS) && !Progression.IsTutorialSeen(TutorialItemId.RACE_WITH_WEAPONS)) {
			StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.RACE_WITH_WEAPONS, 3f));
		}
	}

	/// <summary>
	/// Clears the static pedestrian flag and stops this component's coroutines, including a pending
	/// launch and any tutorials or tips.
	/// </summary>
	protected void OnDisable() {
		HasHumanPedestrian = false;
		StopAllCoroutines();
		CancelInvoke();
	}
}
