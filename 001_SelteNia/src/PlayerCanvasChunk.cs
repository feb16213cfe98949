/*
 * Builds one player's section of the HUD and binds its widgets to either a car or a pedestrian.
 * After SetViewport places the section, a SetPlayer overload wires up the mission tracker,
 * briefing, markers, control hints and meters. InitializeForDeadHuman hides almost everything
 * instead. For cars, Update refreshes the battle frag and damage counts and the weapon bar each
 * frame; for pedestrians it stays idle. Message handlers redraw the health bar, show or hide
 * control hints around pauses and fill in a leaderboard top score.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SelteNia;
using Steamworks;

public class PlayerCanvasChunk : MonoBehaviour {
    public GameObject TopScoreContainer;
    public Image TopScoreHolderAvatar;
    public TMP_Text TopScoreHolderText;
    public TMP_Text TopScoreHolderPosText;
    public TMP_Text TopScoreText;
    public TMP_Text FragsText;
    public TMP_Text DamageText;

    public Driftometer Drifto;
    public Pedometer Pedo;
    public TMP_Text PlayerMarker;
    public Image PlayerColor;
    public Image PedestrianIcon;
    public RectTransform PlayerHealth;
    public RectTransform PlayerDamage;
    public Image PlayerColor2;
    public NitroBar NitroBar;
    public PlayerCarMarker PlayerCarMarker;
    public MissionTracker MissionTracker;
    public HudMessage HudMessage;
    public RedMessage RedMessage;
    public RPMMeter RPMMeter;
    public ControlsContainer ControllsContainerOdd;
    public ControlsContainer ControllsContainerEven;
    public MissionBriefingPanel MissionBriefing;
    public CarWeapon carWeapon;

    CarPhysics carPhysics;
    public CameraFollow Camera;
    Car car;
    int playerNumber;
    float nitroValue;
    GameObject player;
    CarHealth carHealth;
    Pedestrian pedestrian;

    public WeaponBar WeaponBar;
    public TMPro.TMP_Text WeaponText;
    /// <summary>
    /// Cached in Awake; SetViewport and the car marker both use it.
    /// </summary>
    RectTransform rekt;
    /// <summary>
    /// True only after SetPlayer(Car); pedestrian HUDs leave Update idle.
    /// </summary>
    bool hasPhysics;
    bool hasWeapon;
    bool canHaveWeapon;

    void Awake() {
        rekt = GetComponent<RectTransform>();
        // The top score panel stays hidden until a top score message arrives.
        TopScoreContainer.SetActive(false);
    }

    public void SetViewport(Rect viewport) {
        // Viewport values are used as normalized anchors; zeroed offsets and size make the section
        // fill exactly that anchor box.
        rekt.anchorMin = new Vector2(viewport.x, viewport.y);
        rekt.anchorMax = new Vector2(viewport.width, viewport.height);
        rekt.anchoredPosition = Vector2.zero;
        transform.localScale = Vector3.one;
        rekt.sizeDelta = Vector2.zero;
    }

    public void SetPlayer(Pedestrian ped) {
        player = ped.gameObject;
        pedestrian = ped;
        Drifto.gameObject.SetActive(false);
        Pedo.gameObject.SetActive(true);
        HudMessage.Target = ped.gameObject;
        PlayerColor.preserveAspect = true;
        PedestrianIcon.gameObject.SetActive(true);
        Pedo.Target = ped;
        PlayerColor.enabled = false;
        PlayerColor2.gameObject.SetActive(false);
        RPMMeter.gameObject.SetActive(false);
        this.playerNumber = ped.PlayerNumber;
        PlayerMarker.SetText(ped.Racer.Name);
        // The tracker gets no Car or Camera here, so it initializes the mission for the
        // pedestrian.
        MissionTracker.Pedestrian = ped;
        MissionTracker.Racer = ped.Racer;
        this.MissionBriefing.LoadRacer(ped.Racer);
        // The handler ignores the 100 and reads the pedestrian's HealthPercent to draw the bar.
        OnCarHealthChange(player, 100);

        if (!GameRuntime.GetBool(Const.IS_PENANCE)) {
            // Odd player numbers use the odd controls container and even ones use the even
            // container; the unused one is destroyed. Penance mode keeps both containers and loads
            // neither.
            if (playerNumber % 2 != 0) {
                ControllsContainerOdd.Load(ped.Racer, ped.Input.Player);
                ControllsContainerEven.gameObject.SetActive(false);
                Destroy(ControllsContainerEven.gameObject);
            } else {
                ControllsContainerEven.Load(ped.Racer, ped.Input.Player);
                ControllsContainerOdd.gameObject.SetActive(false);
                Destroy(ControllsContainerOdd.gameObject);
            }
        }



        PlayerCarMarker.Text.SetText(ped.Racer.Name);
        PlayerCarMarker.ParentRekt = rekt;
        PlayerCarMarker.SetPedestrian(ped);
        PlayerCarMarker.Show();

        NitroBar.gameObject.SetActive(false);
        WeaponBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides almost every widget for a human player whose character is gone; the racer argument is
    /// not read.
    /// </summary>
    internal void InitializeForDeadHuman(Racer currentHuman) {
        Drifto.gameObject.SetActive(false);
        PlayerHealth.parent.gameObject.SetActive(false);
        Pedo.gameObject.SetActive(false);
        RPMMeter.gameObject.SetActive(false);
        MissionBriefing.gameObject.SetActive(false);
        NitroBar.gameObject.SetActive(false);
        WeaponBar.gameObject.SetActive(false);
        ControllsContainerEven.gameObject.SetActive(false);
        ControllsContainerOdd.gameObject.SetActive(false);
        MissionTracker.gameObject.SetActive(false);
        PlayerCarMarker.gameObject.SetActive(false);
        HudMessage.gameObject.SetActive(false);
        RedMessage.gameObject.SetActive(false);
        PlayerColor.gameObject.SetActive(false);
        PedestrianIcon.gameObject.SetActive(false);
    }

    void Update() {
        if (!hasPhysics) return;
        // Battle counters are rewritten every frame, not only when they change.
        if (RaceMode.IsBattle) {
            FragsText.SetText(car.Frags.ToString());
            DamageText.SetText(car.DamageGiven.ToString());
        }

        // hasWeapon is set together with hasPhysics, in SetPlayer(Car).
        if (!hasWeapon) return;
        if (carWeapon.IsEquipped) {
            IWeapon w = carWeapon.Weapon;

            WeaponBar.gameObject.SetActive(true);
            // The bar fill is the ratio of shots left to the weapon's maximum shots.
            WeaponBar.SetFill(w.ShotsLeft / w.ShotsMax);
            WeaponText.SetText(w.Title);

        } else {
            WeaponBar.gameObject.SetActive(false);
        }
    }

    public void SetRaceMode(RaceMode.RaceModeType type) {
        // Frag and damage counters are shown only in car battle.
        if (type != RaceMode.RaceModeType.CarBattle) {
            FragsText.transform.parent.gameObject.SetActive(false);
            DamageText.transform.parent.gameObject.SetActive(false);
        }
        Drifto.SetRaceMode(type);
    }

    public void SetPlayer(Car car) {
        this.car = car;
        player = car.gameObject;
        carPhysics = car.CarPhysics;
        hasPhysics = true;
        MissionTracker.Car = car;
        MissionTracker.Racer = car.Racer;
        // The tracker needs this camera to scale the spacing between its compasses.
        MissionTracker.Camera = Camera;
        this.MissionBriefing.LoadRacer(car.Racer);

        playerNumber = car.PlayerNumber;
        Pedo.gameObject.SetActive(false);
        Drifto.gameObject.SetActive(true);
        PedestrianIcon.gameObject.SetActive(false);

        PlayerColor.color = car.CarGraphics.ColorA;
        PlayerColor2.color = car.CarGraphics.ColorB;
        NitroBar.Initialize(car);

        carWeapon = car.Weapon;

        hasWeapon = true;

        Drifto.Target = car;
        RedMessage.Car = car;

        HudMessage.Target = player;
        RPMMeter.CarPhysics = car.CarPhysics;
        carHealth = car.CarHealth;

        if (!GameRuntime.GetBool(Const.IS_PENANCE)) {

            if (playerNumber % 2 != 0) {
                ControllsContainerOdd.Load(car.Racer, car.CarInput.Player);
                ControllsContainerEven.gameObject.SetActive(false);
                Destroy(ControllsContainerEven.gameObject);
            } else {
                ControllsContainerEven.Load(car.Racer, car.CarInput.Player);
                ControllsContainerOdd.gameObject.SetActive(false);
                Destroy(ControllsContainerOdd.gameObject);
            }
        }
        // The health bar starts at the car's current health rather than at full.
        OnCarHealthChange(player, Mathf.RoundToInt(car.CarHealth.Health));

        // Only player 0 keeps spatial car audio; every other player's car sounds are made
        // non-spatial.
        if (playerNumber > 0) {
            car.CarSounds.DisableSpatial();
        }

        // A car without a racer is labelled AI and logs a warning. In penance mode the HUD marker
        // shows a fixed name, while the car marker still shows the racer's name.
        if (car.Racer != null) {
            if (GameRuntime.GetBool(Const.IS_PENANCE)) {
                PlayerMarker.SetText("The Twig");
                PlayerCarMarker.Text.SetText(car.Racer.Name);
            } else {
                PlayerMarker.SetText(car.Racer.Name);
                PlayerCarMarker.Text.SetText(car.Racer.Name);
            }
        } else {
            PlayerMarker.SetText("AI");
            PlayerCarMarker.Text.SetText("AI");
            Debug.LogWarning("Car.Racer not set!", car);
        }
        PlayerCarMarker.ParentRekt = rekt;

        PlayerCarMarker.SetCar(car);
        PlayerCarMarker.Show();

        // In modes that disallow nitro, the bar is hidden, though it was already initialized
        // above.
        if (!RaceMode.CanUseNitro)
            NitroBar.gameObject.SetActive(false);
    }

    void OnCarHealthChange(GameObject carGO, int _health) {
        // Health messages arrive for every car, but only this section's player is drawn. The int
        // argument is ignored in favor of the component's percent.
        if (player == null || carGO != player) return;
        float healthPerc = 0;

        // Car health is checked first; with neither component set, the bar shows zero health.
        if (carHealth != null) healthPerc = carHealth.HealthPercent;
        else if (pedestrian != null) healthPerc = pedestrian.HealthPercent;

        // The damage overlay's left edge moves to the health fraction of the bar width: at 75% of
        // a 200-unit bar it starts at 150 and covers the rest.
        PlayerDamage.offsetMin = new Vector2(PlayerHealth.rect.width * healthPerc, 0);
    }
    /// <summary>
    /// Pausing shows the controls container matching the player's parity; unpausing lets it hide
    /// itself if it is not needed.
    /// </summary>
    void OnPause() {
        if (!GameRuntime.GetBool(Const.IS_PENANCE)) {
            if (playerNumber % 2 != 0) {
                ControllsContainerOdd.Show();
            } else {
                ControllsContainerEven.Show();
            }
        }
    }
    void OnUnpause() {
        if (!GameRuntime.GetBool(Const.IS_PENANCE)) {
            if (playerNumber % 2 != 0) {
                ControllsContainerOdd.HideIfUnnecessary();
            } else {
                ControllsContainerEven.HideIfUnnecessary();
            }
        }
    }

    void OnTopScore(string holder, int score) {
        // The rank and Steam user come from the entry GameRuntime stores under TRACK_LEADER_ENTRY,
        // not from the message.
        var entry = GameRuntime.GetObject<LeaderboardEntry_t>(Const.TRACK_LEADER_ENTRY);
        TopScoreContainer.SetActive(true);
        TopScoreHolderText.SetText(holder);
        TopScoreHolderPosText.SetText(entry.m_nGlobalRank.ToString());
        CachedResources.LoadSteamAvatarImage(holder, entry.m_steamIDUser, TopScoreHolderAvatar);

        // The score is divided by 1000 before formatting, so 65432 becomes 65.432.
        TopScoreText.SetText("{0:2}s", score / 1000f);
    }

    void OnEnable() {
        Msg.Subscribe<GameObject, int>("msg.on_car_health_changed", OnCarHealthChange);
        Msg.Subscribe("msg.on_pause", OnPause);
        Msg.Subscribe("msg.on_unpause", OnUnpause);
        Msg.Subscribe<string, int>("msg.on_track_leaderboard_top_score", OnTopScore);
    }

    void OnDisable() {
        Msg.Unsubscribe<GameObject, int>("msg.on_car_health_changed", OnCarHealthChange);
        Msg.Unsubscribe("msg.on_pause", OnPause);
        Msg.Unsubscribe("msg.on_unpause", OnUnpause);
        Msg.Unsubscribe<string, int>("msg.on_track_leaderboard_top_score", OnTopScore);
    }
}
