/// Constants in AV.
public enum Const {
	/// <summary>
	/// Values follow declaration order, so inserting or reordering shifts every later value. NONE
	/// is 0, the default of an unset field.
	/// </summary>
	NONE,

	//Rand
	R_CURRENT_RACE_RND_SEED,

	R_MENU_CONTROLS_LOCKED,	//Used for null screen.
	R_CAMPAIGN_RACE,
	R_IS_RACING,
	R_IS_IN_TRACK_EDITOR,
	R_MOUSE_IN_USE,

	R_NEW_CAMPAIGN_TEAMS_SHARE_CASH,			//Campaign defaults.
	R_NEW_CAMPAIGN_INCLUDE_CUSTOM_STUFF,
	R_NEW_CAMPAIGN_INCLUDE_WORKSHOP_STUFF,
	R_NEW_CAMPAIGN_HARDCORE_MODE,
	R_PREV_SCENE_NAME,
	R_NUM_LAPS,
	R_DEBUG_FAST_AI_RACE,
	R_TESTS_RUNNING,
	R_CAMPAIGN_RACE_FINISHED,
	R_CAMPAIGN_GENERATING,
	R_IS_IN_EDITOR,
	R_DEBUG_TRACKS,
	R_DEBUG_FORCE_MISSION,
	R_DEBUG_FORCE_MISSION_TYPE,
	R_DEBUG_FORCE_MISSION_RANDOM,
	R_DEBUG_FORCE_PEDESTRIAN_MODE,
	R_RANDOM_RACE,
	R_NUM_CARS_IN_RACE,
	R_NUM_HUMANS_IN_RACE,
	R_ROAD_GENERATING,
	R_OBJECTS_GENERATING,
	R_TRACK_GENERATING,
	R_RACE_FINISHED_PANEL_VISIBLE,
	R_DEBUG_FORCE_MISSION_OBJ_TYPE,
	R_DEBUG_FORCE_MISSION_OBJ_NEGATIVE,
	R_RACE_WEAPONS,

	R_NEW_CAMPAIGN_ALLOW_MISSIONS,
	R_NEW_CAMPAIGN_ALLOW_WEAPONS,
	R_NEW_CAMPAIGN_ALLOW_BATTLES,

	R_CAMPAIGN_LONG_AUTOTEST,
	R_SHOW_TRACK_LEADERBOARD,
	R_SHOW_TRACK_LEADERBOARD_LAST_SCORE,
	R_LEADER_GHOST_DATA,
	R_LEADER_ENTRY,
	R_PLAYER_HAS_LEADERBOARD_ENTRY,
	R_PLAYER_LEADERBOARD_ENTRY,
	R_PLAYER_LEADERBOARD_ENTRY_FAILED_TO_LOAD,

	R_RANDOM_TIME_ATTACK,
	R_RANDOM_BATTLE,
	R_LEADERBOARD_RACE_RETURN_TO,

	R_DAILY_CHALLENGE_RACE,
	R_SHOW_DAILY_LEADERBOARD,
	R_DAILY_LEADERBOARD,

	R_PHOTO_MODE,
	R_TRACK_LOADING,
	R_NEW_CAMPAIGN_DIFFICULTY,
	R_EDITOR_UNDO_WORKING,
  R_TUTORIALS_SEEN_THIS_RACE,
    R_REPLAY_GHOST_POS,
    R_FORCE_PEDESTRIAN_MODE,
    R_DEMO_RACE_PLAYER_COUNT,
    R_DEMO_RACE_USE_WEAPONS,

	// ---- Names the game's files use for the meanings above. Each alias takes the value of its
	// R_ member, so a value written under one name is read under the others. ----

	// Campaign race in progress (set when a campaign stage is started, cleared by the main menu
	// and before leaderboard races).
	IS_CAMPAIGN_RACE = R_CAMPAIGN_RACE,
	IsCampaignRace = R_CAMPAIGN_RACE,
	IsCampaignMode = R_CAMPAIGN_RACE,
	CampaignMode = R_CAMPAIGN_RACE,
	CareerRace = R_CAMPAIGN_RACE,
	IsCouchRace = R_CAMPAIGN_RACE,
	IS_CAMPAIGN = R_CAMPAIGN_RACE,
	BOOL_CAMPAIGN = R_CAMPAIGN_RACE,
	IsInWorldMap = R_CAMPAIGN_RACE,
	SELECTED_TRACK = R_CAMPAIGN_RACE,
	PARAM_LOAD_NEW_SCENE = R_CAMPAIGN_RACE,
	BETA = R_CAMPAIGN_RACE,
	RaceTrackLeaderboardIsFriends = R_CAMPAIGN_RACE,

	// Race scene running (InRace component enabled).
	InRace = R_IS_RACING,
	Race = R_IS_RACING,
	Editor = R_IS_RACING,
	BATTLE = R_IS_RACING,
	IN_RACE_EDITOR = R_IS_RACING,
	IsDriving = R_IS_RACING,
	OBSERVERS_PAUSABLE = R_IS_RACING,
	GAMESTATE_NEWSTATS = R_IS_RACING,
	WhichCarIsPlayer = R_IS_RACING,
	MISSION_SOUND_ON = R_IS_RACING,

	// Track editor open (TrackEditor enable/disable); its test drive is a one-car, time-attack-like
	// drive with the editor's own HUD.
	IS_IN_TRACK_EDITOR = R_IS_IN_TRACK_EDITOR,
	TrackEditor = R_IS_IN_TRACK_EDITOR,
	TrackEditorMode = R_IS_IN_TRACK_EDITOR,
	IsEditorMode = R_IS_IN_TRACK_EDITOR,
	bEditorMode = R_IS_IN_TRACK_EDITOR,
	GridEditorEnabled = R_IS_IN_TRACK_EDITOR,
	Game = R_IS_IN_TRACK_EDITOR,
	RACING = R_IS_IN_TRACK_EDITOR,
	DontExt = R_IS_IN_TRACK_EDITOR,
	IS_RENDERER = R_IS_IN_TRACK_EDITOR,
	SHOW_WALLS = R_IS_IN_TRACK_EDITOR,
	EXPERIMENTAL = R_IS_IN_TRACK_EDITOR,
	BOOL_EDITING_MODE = R_IS_IN_TRACK_EDITOR,
	BOOL_IN_EDITOR = R_IS_IN_TRACK_EDITOR,
	TrainingOrSlalom = R_IS_IN_TRACK_EDITOR,
	ShowCursorInRace = R_IS_IN_TRACK_EDITOR,
	IsTemporaryDisable = R_IS_IN_TRACK_EDITOR,
	IS_PENANCE = R_IS_IN_TRACK_EDITOR,
	ForceCollectible = R_IS_IN_TRACK_EDITOR,
	DemoPlayer2AndUp = R_IS_IN_TRACK_EDITOR,
	EDITOR_CYCLE_MODE = R_IS_IN_TRACK_EDITOR,
	GAMESTATE_TIME_ATTACK = R_IS_IN_TRACK_EDITOR,
	GAMESTATE_INFINITE_NITROS = R_IS_IN_TRACK_EDITOR,
	DEBUG_OUTPUT_GHOST_TIME = R_IS_IN_TRACK_EDITOR,
	STATE_IN_PLAY_MODE = R_IS_IN_TRACK_EDITOR,

	// In any editor, track or car (set by TrackEditor and CarEditor).
	bSpritesAreFine = R_IS_IN_EDITOR,
	AllowCarEditor = R_IS_IN_EDITOR,
	STATE_BUILD_CAR_SCREEN_VISIBLE = R_IS_IN_EDITOR,
	IsInEditor = R_IS_IN_EDITOR,
	InEditor = R_IS_IN_EDITOR,
	isEditor = R_IS_IN_EDITOR,
	TWO_PLAYERS_IN_GAME = R_IS_IN_EDITOR,
	BOOL_TELEPORT_TRICK = R_IS_IN_EDITOR,

	// Mouse in use (UINavigationCrutch writes it): cursor instead of a selected button.
	UseMouse = R_MOUSE_IN_USE,
	UI_CURSOR = R_MOUSE_IN_USE,
	IsVRMode = R_MOUSE_IN_USE,
	Mobile = R_MOUSE_IN_USE,
	DEMO_MENU = R_MOUSE_IN_USE,

	// Menu controls locked.
	MENU_LOCK_CONTROLS = R_MENU_CONTROLS_LOCKED,

	// Laps of the current race (1..100; open tracks 1; editor test drive 100 or 1).
	NumberOfLaps = R_NUM_LAPS,
	TOTALLAP = R_NUM_LAPS,
	NUM_TRACK_LAPS = R_NUM_LAPS,
	GAMESTATE_LAPS = R_NUM_LAPS,
	RaceLengthInLaps = R_NUM_LAPS,
	DEBUG_MAX_LAP = R_NUM_LAPS,
	Save_Total_Laps = R_NUM_LAPS,
	INP_LAPDELAYED = R_NUM_LAPS,

	// Number of cars in the race (the editor test drive has one).
	NUM_TRACK_RACERS = R_NUM_CARS_IN_RACE,
	TotalCarsInRace = R_NUM_CARS_IN_RACE,
	NumCarsInRace = R_NUM_CARS_IN_RACE,
	cntRacers = R_NUM_CARS_IN_RACE,
	kRealNumCarsInRaceInt = R_NUM_CARS_IN_RACE,
	CAR_COUNT = R_NUM_CARS_IN_RACE,
	INP_LAPS = R_NUM_CARS_IN_RACE,
	OPPONENTS = R_NUM_CARS_IN_RACE,
	FPS = R_NUM_CARS_IN_RACE,
	NUMBER_OF_CURRENT_PLAYERS = R_NUM_CARS_IN_RACE,
	STATE_DETAIL_FACTOR = R_NUM_CARS_IN_RACE,
	RaceMode = R_NUM_CARS_IN_RACE,
	CurrentSceneIndex = R_NUM_CARS_IN_RACE,
	DEFENSE = R_NUM_CARS_IN_RACE,
	DEBUG_PLAYER_DEMO_MODE_THRESHOLD = R_NUM_CARS_IN_RACE,

	// Number of human players in the race.
	NUM_TRACK_HUMANS = R_NUM_HUMANS_IN_RACE,
	INP_PLAYERS = R_NUM_HUMANS_IN_RACE,
	RaceMode_HumanRacerCount = R_NUM_HUMANS_IN_RACE,
	Save_Party_Wins = R_NUM_HUMANS_IN_RACE,
	Episode = R_NUM_HUMANS_IN_RACE,
	CrashCount = R_NUM_HUMANS_IN_RACE,
	VARIETY_IN_MATCH = R_NUM_HUMANS_IN_RACE,

	// Debug: humans driven by the AI, fast (100x), single lap, no cheat detection.
	PARAM_SKIP_DRIVERS = R_DEBUG_FAST_AI_RACE,
	QuickRaceAI = R_DEBUG_FAST_AI_RACE,
	IS_SPRINT = R_DEBUG_FAST_AI_RACE,
	ForceSingleLap = R_DEBUG_FAST_AI_RACE,
	DEBUG_DISABLE_CHEAT_DETECTION = R_DEBUG_FAST_AI_RACE,

	// Automated tests running: no modal dialogs, no error/exception logs, no Steam screenshots or
	// leaderboard flushes.
	NO_CONFIRM_DIALOGS = R_TESTS_RUNNING,
	DisableResurrectionMessage = R_TESTS_RUNNING,
	DebugMode = R_TESTS_RUNNING,
	DEBUG_SKIP_CHEAT_CHECK = R_TESTS_RUNNING,
	HEADLESS_MP = R_TESTS_RUNNING,
	VR_MODE = R_TESTS_RUNNING,

	// Long campaign autotest: human racers buy cars and upgrades by themselves.
	ExperimentalAutoBuy = R_CAMPAIGN_LONG_AUTOTEST,

	// Campaign race finished (results recorded), shown by the campaign menu, then cleared.
	IsCampaignSoftExit = R_CAMPAIGN_RACE_FINISHED,
	RuntimeCampaignRaceFinished = R_CAMPAIGN_RACE_FINISHED,

	// Background generation of campaign stages or quick-race tracks.
	PAUSE = R_CAMPAIGN_GENERATING,
	Paused = R_CAMPAIGN_GENERATING,
	GENERATING_CAMPAIGN = R_CAMPAIGN_GENERATING,
	GEN_TRACK = R_CAMPAIGN_GENERATING,
	RuntimeTrackGenBySeed = R_CAMPAIGN_GENERATING,
	IsGeneratingQuickRace = R_CAMPAIGN_GENERATING,
	IsGeneratingObjectsAndRoad = R_CAMPAIGN_GENERATING,
	BOOL_IS_GENERATING_MINIMAP = R_CAMPAIGN_GENERATING,
	Waypoint = R_CAMPAIGN_GENERATING,

	// GenerateTrack: whole track, road only, objects only.
	IsGenerating = R_TRACK_GENERATING,
	GEN_CUSTOM_TRACK = R_TRACK_GENERATING,
	RUNTIME_MENU_GO = R_TRACK_GENERATING,
	FREE_CAM_MODE = R_TRACK_GENERATING,
	IsGeneratingRoadOnly = R_ROAD_GENERATING,
	SELECT_STAGE_MENU_GO = R_ROAD_GENERATING,
	MENU_SCREENSHOT = R_ROAD_GENERATING,
	IsGeneratingObjectsOnly = R_OBJECTS_GENERATING,
	DRIFT_NO_FIRE = R_OBJECTS_GENERATING,

	// A track being loaded (rebuilt from its data).
	IsLoadingTrack = R_TRACK_LOADING,
	IsPreLoadingTrack = R_TRACK_LOADING,
	RuntimeSplitScreen = R_TRACK_LOADING,
	TUTORIAL_SKIP_COLLIDERS = R_TRACK_LOADING,

	// Track editor busy with undo/redo/save state or a path edit.
	TRACK_BUILD_IN_PROGRESS = R_EDITOR_UNDO_WORKING,
	IsPathResizing = R_EDITOR_UNDO_WORKING,

	// Debug mission forcing (campaign).
	NO_MISSION_CUTSCENE = R_DEBUG_FORCE_MISSION,
	CHALLENGE_ACTIVE = R_DEBUG_FORCE_MISSION,
	FORCE_MISSION_TYPE = R_DEBUG_FORCE_MISSION_TYPE,
	FORCE_MISSION = R_DEBUG_FORCE_MISSION_RANDOM,

	// Debug pedestrian mode: a human on foot is not killed when run over.
	HelpWhenCrash = R_DEBUG_FORCE_PEDESTRIAN_MODE,

	// Random race / random time attack / random battle (also the track-leaderboard race).
	IS_QUICK_RACE = R_RANDOM_RACE,
	IS_RANDOM_RACE = R_RANDOM_RACE,
	RandomRace = R_RANDOM_RACE,
	RuntimeQuickRace = R_RANDOM_RACE,
	QuickRaceWasNull = R_RANDOM_RACE,
	RaceTrackLeaderboardDoRaceNow = R_RANDOM_RACE,
	SCORE_ATTACK_TRACK = R_RANDOM_TIME_ATTACK,
	RandomRaceIsTimeAttack = R_RANDOM_TIME_ATTACK,
	TrackLeaderboardIsInternalRace = R_RANDOM_TIME_ATTACK,
	SCORE_ATTACK_TRACK_CW = R_RANDOM_BATTLE,
	RandomRaceUseWeapons = R_RANDOM_BATTLE,
	TrackLeaderboardIsCustomCarRace = R_RANDOM_BATTLE,

	// Results panel visible.
	IsResultsScreenVisible = R_RACE_FINISHED_PANEL_VISIBLE,

	// Weapons in this race.
	UseWeapons = R_RACE_WEAPONS,
	RACE_WITH_WEAPONS = R_RACE_WEAPONS,
	HAS_RACE_WITH_WEAPONS = R_RACE_WEAPONS,
	IS_WEAPONS_ALLOWED = R_RACE_WEAPONS,
	Championship = R_RACE_WEAPONS,
	Traffic = R_RACE_WEAPONS,
	WEAPONS = R_RACE_WEAPONS,

	// Track leaderboard to open (leaderboard name, consumed by the menu) and its last score.
	OPEN_LEADERBOARD_REF = R_SHOW_TRACK_LEADERBOARD,
	RaceTrackSelected = R_SHOW_TRACK_LEADERBOARD,
	LastSelectedTrack = R_SHOW_TRACK_LEADERBOARD,
	SCORE_ATTACK_REF = R_SHOW_TRACK_LEADERBOARD_LAST_SCORE,

	// Leader's ghost and leaderboard entry raced against.
	LEADERBOARD_GHOST_DATA = R_LEADER_GHOST_DATA,
	LeaderboardGhostData = R_LEADER_GHOST_DATA,
	DebugTempGhost = R_LEADER_GHOST_DATA,
	LEADERBOARD_ENTRY = R_LEADER_ENTRY,
	TRACK_LEADER_ENTRY = R_LEADER_ENTRY,
	CurrentLeaderboardEntry = R_LEADER_ENTRY,

	// The player's own leaderboard entry.
	IS_EXACT_PLAYER_POSITION_FOUND = R_PLAYER_HAS_LEADERBOARD_ENTRY,
	LoadingTrackData = R_PLAYER_HAS_LEADERBOARD_ENTRY,
	CPU_VS_PLAYER_GHOST_ENTRY = R_PLAYER_LEADERBOARD_ENTRY,
	TimeAttackPersonalBestLeaderboardEntry = R_PLAYER_LEADERBOARD_ENTRY,
	SHOW_PLAYER_POS_ARROW = R_PLAYER_LEADERBOARD_ENTRY_FAILED_TO_LOAD,
	LoadingRandomTrackData = R_PLAYER_LEADERBOARD_ENTRY_FAILED_TO_LOAD,

	// Scene to return to after a track-leaderboard race (non-empty: raced from the leaderboard).
	TrackLeaderboardRacedFromScene = R_LEADERBOARD_RACE_RETURN_TO,
	LeaderboardScene = R_LEADERBOARD_RACE_RETURN_TO,
	RandomRaceTrackTitle = R_LEADERBOARD_RACE_RETURN_TO,

	// Daily challenge race, its leaderboard name, and a daily leaderboard to open.
	DAILY_CHALLENGE = R_DAILY_CHALLENGE_RACE,
	DailyChallenge = R_DAILY_CHALLENGE_RACE,
	IS_DAILY_RACE = R_DAILY_CHALLENGE_RACE,
	IsWeeklyChallenge = R_DAILY_CHALLENGE_RACE,
	TrackLeaderboardIsRacingLoot = R_DAILY_CHALLENGE_RACE,
	LEADERBOARD_REF_OVERRIDE = R_DAILY_LEADERBOARD,
	CURRENT_LEADERBOARD_NAME = R_DAILY_LEADERBOARD,
	OPEN_DAILY_CHALLENGE_REF = R_SHOW_DAILY_LEADERBOARD,

	// Photo mode (time stopped, free camera).
	Photo = R_PHOTO_MODE,
	PHOTO_MODE = R_PHOTO_MODE,
	Racing = R_PHOTO_MODE,
	TUTORIAL_ALLOW_PAUSE = R_PHOTO_MODE,
	IS_IN_GARAGE = R_PHOTO_MODE,
	kBeyondRace = R_PHOTO_MODE,

	// Difficulty chosen for a new campaign.
	CampaignDifficulty = R_NEW_CAMPAIGN_DIFFICULTY,

	// Tutorials shown in this race (reset at race launch).
	TutorialsDisplayed = R_TUTORIALS_SEEN_THIS_RACE,
	NUM_PEDESTRIANS = R_TUTORIALS_SEEN_THIS_RACE,

	// Leaderboard entry picked to race against (forces the ghost choice).
	PARAM_RECORD_TO_RACE = R_REPLAY_GHOST_POS,
	OVERRIDE_EXACT_LEADERBOARD_ENTRY = R_REPLAY_GHOST_POS,

	// Humans start the next race on foot.
	LOAD_CURRENT_RACER_AS_PEDESTRIAN = R_FORCE_PEDESTRIAN_MODE,
	SELECTED_TRACK_WALK_ON_FOOT = R_FORCE_PEDESTRIAN_MODE,

	// Demo example race settings.
	Override_PLAYER_COUNT = R_DEMO_RACE_PLAYER_COUNT,
	Override_WEAPONS = R_DEMO_RACE_USE_WEAPONS,
	DemoExampleRaceUseWeapons = R_DEMO_RACE_USE_WEAPONS,

	// ---- Keys with no R_ meaning; explicit values after the last R_ member (58). ----
	GarageUpgradable = 59,				// campaign dashboard: focus the garage button
	ENABLE_TOP_SAWS_EVERYWHERE = 60,	// saw weapon always mounted at the front
	SlalomMode = 61,					// minimap: send the zoom message 3 s late
	TESTBUILD = 62,						// road: skip async checkpoint/collider rebuild
	EDITOR_QUICK_DRAG = 63,				// road: skip collider rebuild while dragging a handle
	EDITOR_SKIP_PLAY_REBUILD = 64		// road: skip the rebuild on play-mode toggle
}
