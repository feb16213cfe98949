/*
 * Drives the minimap camera, which renders into a texture chosen by the minimap scale and shown in
 * the RawImage of RaceMinimapView. When a track is generated, updated in the editor, or play mode
 * changes, it waits for the road's bounds. It then either follows a lone player's camera or frames
 * the track or battle area and broadcasts the zoom. LateUpdate keeps it on the followed camera
 * each frame.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RaceMinimapCamera : MonoBehaviour {
    private Camera miniCam;

    public RoadCreator road;
    /// <summary>
    /// Holds the last framed orthographic size, rounded, and is shared statically.
    /// </summary>
    public static int Zoom;
    public RenderTexture[] RenderTextures;
    private RawImage MinimapTextureRawImage;

    public Shader MinimapShader;

    private void Awake() {
        miniCam = GetComponent<Camera>();
        MinimapTextureRawImage = FindObjectOfType<RaceMinimapView>().GetComponentInChildren<RawImage>();

        OnMinimapChanged(0);
    }

    private void OnMinimapChanged(int a) {
        var humans = BaseRace.HumanCount;
        var minimapSize = ConfigurationState.MinimapScale;
        // With three humans, the largest scale drops to 2. The scale indexes RenderTextures, which
        // needs an entry for each value used.
        if (humans == 3 && minimapSize == 3) {
            minimapSize = 2;
        }

        miniCam.targetTexture = RenderTextures[minimapSize];
        MinimapTextureRawImage.texture = miniCam.targetTexture;
    }

    private void Start() {
        // Scenes with an index above 200 deactivate the minimap, which also stops OnRaceStart from
        // framing.
        if (GameRuntime.GetInt(Const.CurrentSceneIndex) > 200) {
            gameObject.SetActive(false);
            return;
        }

        miniCam.SetReplacementShader(MinimapShader, null);
        
    }

    private void OnRaceStart() {
        if (gameObject.activeSelf) StartCoroutine(FrameBoundsWhenReady());
    }

    private System.Collections.IEnumerator FrameBoundsWhenReady() {
        yield return null;

        // After one frame, waits up to 10 times 0.1 s, about a second, for nonzero extents, then
        // frames whatever bounds exist.
        var attempts = 10;

        while (road.TrackBounds.extents == Vector3.zero && attempts-- > 0) {
            yield return new WaitForSeconds(.1f);
        }

        if (road.TrackBounds.extents == Vector3.zero) {
            Debug.LogErrorFormat("Track frame bounds are zero!");
        }

        FrameBounds(road.TrackBounds);
    }

    private void OnPlayMode(bool p) {
        OnRaceStart();
    }

    private Camera target;

    private void SetTarget(Camera target) {
        this.target = target;
        // 100 matches the upper clamp in LateUpdate.
        miniCam.orthographicSize = 100;
        Msg.Trigger("msg.on_minimap_zoom", 100);
    }

    private void LateUpdate() {
        // Without a target, or in battle, the camera stays put. With one player outside training
        // or slalom, it only copies that player's camera rotation.
        if (target == null || RaceMode.IsBattle) {
            if (SelteNia.Car.PlayerCars.Count == 1 && !GameRuntime.GetBool(Const.TrainingOrSlalom)) {
                transform.rotation = SelteNia.Car.PlayerCars[0].CarCameraTarget.Camera.Cam.transform.rotation;
            }

            return;
        }

        var pos = target.transform.position;
        transform.position = new Vector3(pos.x, pos.y, -20);
        transform.rotation = target.transform.rotation;
        // Uses five times the followed size, held to 50–100: a size of 8 gives 50 and 15 gives 75.
        miniCam.orthographicSize = Mathf.Clamp(target.orthographicSize * 5f, 50, 100);
    }

    private void FrameBounds(Bounds b) {
        if (!GameRuntime.GetBool(Const.TrainingOrSlalom)) {
            // A lone player outside battle is followed rather than framed, and battle swaps in the
            // arena's bounds.
            if (SelteNia.Car.PlayerCars.Count == 1 && !RaceMode.IsBattle) {
                SetTarget(SelteNia.Car.PlayerCars[0].CarCameraTarget.Camera.Cam);
                return;
            }

            if (RaceMode.IsBattle) {
                b = BattleAreaWall.CurrentBounds;
            }
        }

        miniCam.transform.position = new Vector3(b.center.x, b.center.y, -20);
        // Adds a 10% margin on the larger extent, so extents of 200 by 120 give 220.
        miniCam.orthographicSize = Mathf.Max(b.extents.x, b.extents.y) * 1.1f;
        Zoom = Mathf.RoundToInt(miniCam.orthographicSize);

        if (GameRuntime.GetBool(Const.SlalomMode)) {
            // In slalom the zoom message waits 3 seconds.
            Invoke(nameof(TriggerZoom), 3f);
        } else {
            TriggerZoom();
        }
    }

    private void TriggerZoom() {
        Msg.Trigger("msg.on_minimap_zoom", Zoom);
    }

    private void OnEnable() {
        // Each subscription here is removed in OnDisable.
        Msg.SubscribeBool("msg.on_play_mode", OnPlayMode);
        Msg.Subscribe("msg.on_track_generated", OnRaceStart);
        Msg.Subscribe("msg.on_ed_track_update", OnRaceStart);
        Msg.Subscribe<int>("msg.on_minimap_changed", OnMinimapChanged);
    }

    private void OnDisable() {
        Msg.UnsubscribeBool("msg.on_play_mode", OnPlayMode);
        Msg.Unsubscribe("msg.on_track_generated", OnRaceStart);
        Msg.Unsubscribe("msg.on_ed_track_update", OnRaceStart);
        Msg.Unsubscribe<int>("msg.on_minimap_changed", OnMinimapChanged);
    }
}
