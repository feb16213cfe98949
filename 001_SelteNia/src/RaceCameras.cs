/*
 * Builds one camera and one HUD canvas chunk per local human player, each placed in a viewport
 * chosen by player count, and later binds cars or pedestrians to them by 1-based player number.
 * Awake must run before Initialize, since Initialize reads the layout tables Awake assembles and
 * parents canvases under the MainCanvas-tagged object. Cameras and PlayerCanvas share one index
 * order, human racers sorted by PlayerNumber, which ZoomInFrom and SetPlayer rely on.
 */
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;

[DisallowMultipleComponent]
public class RaceCameras : MonoBehaviour {
    /// <summary>
    /// Maps a player index to a viewport slot. The reversed map swaps the first two slots, so with
    /// two players index 0 uses slot 1 and index 1 uses slot 0.
    /// </summary>
    private int[] PlayerMapNormal = new int[] {0, 1, 2, 3};
    private int[] PlayerMapReversed = new int[] {1, 0, 2, 3};

    public int NumPlayers;
    public static RaceCameras Instance;
    public Rect[] CameraRects1;
    public Rect[] CameraRects2;
    public Rect[] CameraRects3;
    public Rect[] CameraRects4;
    public Rect[] CanvasRects1;
    public Rect[] CanvasRects2;
    public Rect[] CanvasRects3;
    public Rect[] CanvasRects4;
    public bool IsSomoneStillThisFrame;
    private Transform PlayerCanvasChunkContainer;
    /// <summary>
    /// Indexed first by player count minus one, then by mapped slot, so each inner array needs at
    /// least as many rects as that count.
    /// </summary>
    private Rect[][] CameraRects;
    private Rect[][] CanvasRects;

    public PlayerCanvasChunk[] PlayerCanvas;
    public CameraFollow PlayerCameraPrefab;

    public PlayerCanvasChunk PlayerCanvasPrefab;

    public CameraFollow[] Cameras;

    private int[] PlayerMap;

    private void Awake() {
        CameraRects = new[] {CameraRects1, CameraRects2, CameraRects3, CameraRects4};
        CanvasRects = new[] {CanvasRects1, CanvasRects2, CanvasRects3, CanvasRects4};

        PlayerCanvasChunkContainer = GameObject.FindGameObjectWithTag("MainCanvas").transform;
    }

    public void Initialize(int playerCount, IEnumerable<Racer> racers) {
        NumPlayers = playerCount;

        // The swap applies only with two or more players and no joysticks connected, so a single
        // player gets slot 0.
        if (NumPlayers > 1 && ReInput.controllers.joystickCount == 0) {
            PlayerMap = PlayerMapReversed;
        } else {
            PlayerMap = PlayerMapNormal;
        }

        Cameras = new CameraFollow[NumPlayers];
        PlayerCanvas = new PlayerCanvasChunk[NumPlayers];

        // Sorting by PlayerNumber makes index i the racer for player i+1. There must be at least
        // playerCount human racers.
        var humanRacers = racers.Where(r => r.IsHuman).OrderBy(r => r.PlayerNumber).ToArray();

        for (var i = 0; i < NumPlayers; i++) {
            var racer = humanRacers[i];
            var playerMapI = PlayerMap[i];

            var carCamera = Instantiate(PlayerCameraPrefab);
            carCamera.name = "PlayerCarCamera_" + i;
            carCamera.transform.SetParent(transform);
            carCamera.transform.position = new Vector3(0, 0, -100);
            Cameras[i] = carCamera;
            // For three players, index 2 uses CameraRects3[2] here and CanvasRects3[2] for its
            // canvas.
            carCamera.InitializeForPlayer(i + 1, CameraRects[NumPlayers - 1][playerMapI]);

            var followCanvasChunk = Instantiate(PlayerCanvasPrefab);

            // The chunk's layer comes from the same player number i+1 that is passed to the
            // camera.
            followCanvasChunk.gameObject.layer = GameResources.GetPlayerCameraLayer(i + 1);

            followCanvasChunk.transform.SetParent(PlayerCanvasChunkContainer);
            // Sibling index 0 makes the chunk the container's first child, so it draws beneath
            // later siblings.
            followCanvasChunk.transform.SetSiblingIndex(0);

            followCanvasChunk.name = "PlayerCanvasChunk_" + i;
            PlayerCanvas[i] = followCanvasChunk;

            followCanvasChunk.SetViewport(CanvasRects[NumPlayers - 1][playerMapI]);
            followCanvasChunk.Camera = Cameras[i];

            // Dead racers get their chunk set up for that state right away; living ones are left
            // for SetPlayer.
            if (racer.IsDead) {
                followCanvasChunk.InitializeForDeadHuman(racer);
            }
        }
    }

    public void ZoomInFrom(Bounds bounds, IEnumerable<Racer> racers) {
        var humanRacers = racers.Where(r => r.IsHuman).OrderBy(r => r.PlayerNumber).ToArray();

        // Relies on the same sort as Initialize so that humanRacers[i] pairs with Cameras[i].
        // Living players zoom in from the bounds, and the others only show them.
        for (var i = 0; i < Cameras.Length; i++) {
            if (humanRacers[i].IsAlive) {
                Cameras[i].ZoomInFrom(bounds);
            } else {
                Cameras[i].ShowBounds(bounds);
            }
        }
    }

    public void SetPlayer(SelteNia.Car car) {
        Debug.LogFormat("Setting race cam for car with PN: {0}", car.PlayerNumber);

        // Player numbers are 1-based. A 0 is rewritten to 1 on the car itself, so it takes the
        // first camera.
        if (car.PlayerNumber == 0) {
            Debug.LogErrorFormat("Car player number is 0! Changing to 1");
            car.PlayerNumber = 1;
        }

        // Player 3 with two cameras is skipped. The camera is assigned before the canvas check, so
        // a shorter canvas array still leaves the camera targeted.
        if (Cameras.Length < car.PlayerNumber) {
            Debug.LogErrorFormat("Cameras length {0} < player number {1}, skipping race cameras", Cameras.Length, car.PlayerNumber);
            return;
        }
        Cameras[car.PlayerNumber - 1].SetTarget(car);

        if (PlayerCanvas.Length < car.PlayerNumber) {
            Debug.LogErrorFormat("Player canvas length {0} < player number {1}, skipping race cameras", PlayerCanvas.Length, car.PlayerNumber);
            return;
        }

        PlayerCanvas[car.PlayerNumber - 1].SetPlayer(car);
        PlayerCanvas[car.PlayerNumber - 1].SetRaceMode(ConfigurationState.RaceModeType);
    }

    public void SetPlayer(SelteNia.Pedestrian ped) {
        Debug.LogFormat("Setting race cam for pedestrian with PN: {0}", ped.PlayerNumber);

        // Uses the same 1-based indexing as the car overload, without its range checks.
        Cameras[ped.PlayerNumber - 1].SetTarget(ped);
        PlayerCanvas[ped.PlayerNumber - 1].SetPlayer(ped);
    }

    private void OnEnable() {
        // Instance refers to this component only while it is enabled.
        Instance = this;
    }

    private void OnDisable() {
        Instance = null;
    }
}
