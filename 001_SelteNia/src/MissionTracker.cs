/*
 * Shows one racer's mission on the HUD: its description, a progress slider and reward and
 * punishment labels, and it hides target compasses that crowd each other. The tracker starts
 * invisible and turns itself off in Start when no racer or mission is set. The race-start message
 * schedules LoadMission, which prepares the mission and fills the UI. After that, stats,
 * completion and failure messages update the display, each filtered by mission id. Update thins
 * out compasses every frame once LoadMission has collected them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using SelteNia;

public class MissionTracker : MonoBehaviour {
    public Racer Racer;
    public Car Car;
    public Pedestrian Pedestrian;

    public TMP_Text DescriptionText;
    public FloatTogglerSlider ProgressSlider;
    public Transform Target;
    public GameObject RewardContainer;
    public GameObject PunishContainer;
    public TMP_Text RewardText;
    public TMP_Text PunishText;
    public CanvasGroup CanvasGroup;
    private List<TargetCompass> targetCompasses;
    public CameraFollow Camera;
    public float MinDistanceBetweenCompasses = 1f;
    /// <summary>
    /// Set only in LoadMission; until then every message handler returns early.
    /// </summary>
    Mission mission;

    void Start() {
        CanvasGroup.alpha = 0;

        if (Racer == null || Racer.Mission == null) {
            gameObject.SetActive(false);
            return;
        }
    }

    void OnUpdateStats(string id) {
        if (mission == null) return;
        if (id != mission.Id) return;

        // Negative missions count down: with a target of 3 and 1 hit, the slider shows 2.
        if (mission.IsNegative) {
            ProgressSlider.SetValue(mission.HitObjectTargetAmount - mission.HitObjectAmount);
        } else {
            ProgressSlider.SetValue(mission.HitObjectAmount);
        }
    }

    void OnCompleted(string id) {
        if (mission == null) return;
        if (id != mission.Id) return;

        DescriptionText.SetText("Mission Complete!");

        // After completion only the reward label stays visible; OnFailed hides the reward label
        // instead.
        PunishContainer.SetActive(false);
    }

    void OnFailed(string id) {
        if (mission == null) return;
        if (id != mission.Id) return;

        DescriptionText.SetText("Mission Failed!");

        RewardContainer.SetActive(false);
    }

    void OnRaceStart() {
        if (Racer?.Mission != null) {
            // LoadMission runs 0.1 s of scaled time later, not inside the start message itself.
            Invoke(nameof(LoadMission), 0.1f);
        }
    }

    void LoadMission() {
        mission = Racer.Mission;
        // Weaponize missions give every car in Car.CarsInGame its own random firearm with
        // unlimited ammo, not just this player's car.
        if (mission.MissionType == Mission.Type.WEAPONIZE) {
            foreach (var car in Car.CarsInGame) {
                var randomGun = GameResources.Instance.RandomFirearmInstance;
                randomGun.InfiniteBullets = true;
                randomGun.PickUp(car);
            }
        }

        if (Car) {
            mission.InitializeFor(Car);
        } else if (Pedestrian) {
            // A pedestrian mission with no hit target has nothing to track, so the tracker
            // switches itself off, which also drops its message subscriptions.
            if (mission.HitObjectTargetAmount == 0) {
                gameObject.SetActive(false);
                return;
            }
            mission.InitializeFor(Pedestrian);
        }

        // Modifier missions return here, so the canvas stays at alpha 0 and no compasses are
        // collected, which leaves Update idle.
        if (mission.IsModifier) return;

        DescriptionText.SetText(mission.Description);
        if (!string.IsNullOrWhiteSpace(mission.ProgressValueFormat)) {
            ProgressSlider.SettingTitle = mission.ProgressTitleText;

            // The count-down range has one step above the target: a target of 3 gives a range of 0
            // to 4, and the slider starts at 3.
            if (mission.IsNegative) {
                ProgressSlider.ValueRange = new Vector2(0, mission.HitObjectTargetAmount + 1);
            } else {
                ProgressSlider.ValueRange = new Vector2(0, mission.HitObjectTargetAmount);
            }
            ProgressSlider.IsPercent = false;
            ProgressSlider.Format = mission.ProgressValueFormat;

            if (mission.IsNegative) {
                ProgressSlider.SetValue(mission.HitObjectTargetAmount);
            } else {
                ProgressSlider.SetValue(mission.HitObjectAmount);
            }

            ProgressSlider.Slider.interactable = false;          
            ProgressSlider.Refresh();
        } else {
            ProgressSlider.gameObject.SetActive(false);
        }

        RewardText.SetText(mission.RewardShortText);
        PunishText.SetText(mission.PunishmentShortText);

        RewardContainer.SetActive(mission.HasReward);
        PunishContainer.SetActive(mission.HasPunishment);

        CanvasGroup.alpha = 1;

        targetCompasses = FindObjectsOfType<TargetCompass>().Where(c => c.Owner == Car).ToList();
    }

    /// <summary>
    /// Reused every frame to avoid allocating; holds positions already claimed by a compass that
    /// stays visible.
    /// </summary>
    List<Vector2> takenCoordinates = new List<Vector2>();
    void Update() {
        DisableOverlappingTargetCompasses();
    }

    void DisableOverlappingTargetCompasses() {
        if (targetCompasses == null || targetCompasses.Count == 0) return;

        var time = Time.unscaledTime;
        takenCoordinates.Clear();
        // Sorting decides which compass wins a crowded spot: compasses earlier in TargetCompass's
        // own ordering claim a position, and later ones nearby are hidden.
        targetCompasses.Sort();

        for (int i = 0; i < targetCompasses.Count; i++) {
            bool makeNewCoordinate = true;
            TargetCompass targetCompass = targetCompasses[i];
            Vector2 coord = targetCompass.transform.position;
            for (int j = 0; j < takenCoordinates.Count; j++) {
                // The minimum gap scales with the camera's orthographic size: with
                // MinDistanceBetweenCompasses 1 and size 10, compasses closer than 10 units
                // collide. Camera must be assigned before compasses are loaded.
                if (Vector2.Distance(takenCoordinates[j], coord) < MinDistanceBetweenCompasses * Camera.Cam.orthographicSize) {
                    // HiddenAt is stamped with unscaled time, so it keeps advancing while the game
                    // is paused. A hidden compass claims no spot, so it cannot hide any others.
                    targetCompass.HiddenAt = time;
                    makeNewCoordinate = false;
                    break;
                }
            }

            if (makeNewCoordinate) {
                takenCoordinates.Add(coord);
            }
        }
    }

    /// <summary>
    /// Handlers exist only while the component is enabled; the SetActive(false) calls in Start and
    /// LoadMission also remove them.
    /// </summary>
    void OnEnable() {
        Msg.Subscribe<string>("msg.on_mission_stats_updated", OnUpdateStats);
        Msg.Subscribe<string>("msg.on_mission_completed", OnCompleted);
        Msg.Subscribe<string>("msg.on_mission_failed", OnFailed);
        Msg.Subscribe("msg.on_race_start", OnRaceStart);
    }

    void OnDisable() {
        Msg.Unsubscribe<string>("msg.on_mission_stats_updated", OnUpdateStats);
        Msg.Unsubscribe<string>("msg.on_mission_completed", OnCompleted);
        Msg.Unsubscribe<string>("msg.on_mission_failed", OnFailed);
        Msg.Unsubscribe("msg.on_race_start", OnRaceStart);
    }

}
