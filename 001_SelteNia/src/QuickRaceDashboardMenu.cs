/*
 * Shows the selected racer's car on the custom race dashboard and keeps it current through
 * quick-race update messages. A full Refresh falls back to player 1 as the selection, sends a
 * racer without a car to the garage menu, and otherwise loads stats, upgrades, name and preview
 * before saving the session. RefreshPart redraws only for the "RacerSelected" and "CarStat" parts,
 * and a "RaceMode" setting change redraws the stats and the quick-add buttons. On switch-in, a
 * session with no human racers is sent to the add-racer menu; otherwise the session is saved and
 * the dashboard refreshed.
 */
using SelteNia;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuickRaceDashboardMenu : BaseMenu
{
    public CarStatsContainer CarStats;
    public CarUpgradesContainer CarUpgrades;
    public CarPreviewImage CarPreviewImage;
    public GameObject CarViewContainer;
    public GameObject NoCarViewContainer;
    public GameObject NoRacersViewContainer;
    public TMP_Text CarNameText;
    public CarPaintMenu CarPaintMenu;
    public Button AssignCarToAllButton;
    public Button PaintCarButton;

    public QuickRaceSetupTopBar TopBar;
    public GameObject[] QuickAddRacerButtons;

    private void Awake()
    {
        // The session is reloaded from storage only when one is already in memory.
        if (QuickRace.Current != null)
        {
            QuickRace.Load();
        }
    }

    private void Start()
    {
        AssignCarToAllButton.onClick.AddListener(AssignCarToAll);
        PaintCarButton.onClick.AddListener(PaintCar);

        if (QuickRace.Current != null)
        {
            Racer.Selected = QuickRace.Current.Player1;
        }
        // An empty setting name plus a part-less update makes every listener draw once at startup.
        Msg.Trigger(Msgs.ON_SETTING_CHANGED, "");
        Msg.Trigger(Msgs.ON_QUICK_RACE_UPDATED);
    }

    private void AssignCarToAll()
    {
        DialogInput.Instance.ShowConfirmationDialog("Are you sure?", _ =>
        {
            var selectedCar = Racer.Selected.QuickRaceCar.Car;
            foreach (var r in QuickRace.Current.Racers)
            {
                if (r != Racer.Selected)
                {
                    // Car settings come from the selected racer's car, but each racer keeps its
                    // own paint, or gets random paint if it had no car, so the cars match in spec
                    // but not in looks.
                    var paintJob = r.QuickRaceCar != null ? r.QuickRaceCar.PaintJob : CarPaintJob.Random();
                    var settings = selectedCar.Clone();
                    settings.PaintJob = paintJob;
                    r.QuickRaceCar = new OwnedCar(settings);
                }
            }
            // The "RacerList" part redraws the racer list; the plain message that follows triggers
            // full refreshes such as Refresh here.
            Msg.Trigger(Msgs.ON_QUICK_RACE_UPDATED, QuickRaceRacerList.DashPart);
            Msg.Trigger(Msgs.ON_QUICK_RACE_UPDATED);
        });
    }

    private void PaintCar()
    {
        CarPaintMenu.Load(Racer.Selected.QuickRaceCar.Car, Racer.Selected);
    }

    protected override void OnSwitchedIn()
    {
        StartCoroutine(SteamLeaderboards.PrepareLeaderboardNames());
        Msg.Trigger(Msgs.ON_SETTING_CHANGED, "");
        if (QuickRace.Current != null)
        {
            // With no human racers the add-racer menu opens, and the save, update and tutorial
            // steps below are skipped.
            if (QuickRace.Current.HumanRacerCount == 0)
            {
                Debug.LogFormat("Switching to add racer menu");
                MenuSwitch.SwitchToMenu = null;
                SwitchToMenu("Add Racer Menu");
                return;
            }
            else
            {
                Debug.LogFormat("Human racer count {0}", QuickRace.Current.HumanRacerCount);
            }
            QuickRace.Save();
        }
        Msg.Trigger(Msgs.ON_QUICK_RACE_UPDATED);
        TopBar.EnableButtons();
        ToggleQuickAddRacerButtons();

        Msg.Trigger(Msgs.ON_DISCORD_ACTIVITY, "In Custom Race Setup", null);

        // The intro tutorial shows only when the selected racer already has a car and the intro
        // has not been seen.
        if (Racer.Selected?.QuickRaceCar?.Car != null && !Progression.IsTutorialSeen(TutorialItemId.CUSTOM_RACE_DASHBOARD_INTRO))
        {
            StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CUSTOM_RACE_DASHBOARD_INTRO, 1));
        }
    }

    protected override void OnSwitchedOut()
    {
        TopBar.DisableButtons();
    }

    private void RefreshPart(string part)
    {
        var refreshCar = false;
        if (part == "RacerSelected")
        {
            refreshCar = true;
        }
        else if (part == "CarStat")
        {
            refreshCar = true;
        }

        if (refreshCar)
        {
            SetSelectedCar(Racer.Selected.QuickRaceCar, Racer.Selected);
            SetCarParams();
        }
    }

    private void Refresh()
    {
        if (Racer.Selected == null)
        {
            Racer.Selected = QuickRace.Current.Player1;
        }

        if (Racer.Selected == null)
        {
            return;
        }

        // A racer without a car is sent to the garage menu, so the stats below are never loaded
        // for a null car.
        if (Racer.Selected?.QuickRaceCar?.Car == null)
        {
            SwitchToMenu("Campaign Garage Menu");
            return;
        }

        SetSelectedCar(Racer.Selected.QuickRaceCar, Racer.Selected);
        SetCarParams();
        QuickRace.Save();
    }

    /// <summary>
    /// False with fewer than two racers; otherwise true if any racer lacks a car or differs from
    /// the selected car in Id or tuned speed index. Example: two racers on the same car Id with
    /// tuned speed indexes 3 and 4 give true.
    /// </summary>
    private bool CarsAreDifferent
    {
        get
        {
            if (QuickRace.Current.RacerCount < 2)
            {
                return false;
            }

            var car = Racer.Selected.QuickRaceCar?.Car;
            if (car == null)
            {
                return true;
            }

            var speedIndex = car.SpeedIndexTuned;
            foreach (var r in QuickRace.Current.Racers)
            {
                if (r.QuickRaceCar == null)
                {
                    return true;
                }

                var c = r.QuickRaceCar.Car;
                if (c == null)
                {
                    return true;
                }
                if (car.Id != c.Id || speedIndex != c.SpeedIndexTuned)
                {
                    return true;
                }
            }

            return false;
        }
    }

    private void SetSelectedCar(OwnedCar car, Racer r)
    {
        // The three containers are exclusive: no racer shows only the no-racers view, and a racer
        // shows either the car view or the no-car view.
        NoRacersViewContainer.SetActive(r == null);
        if (r == null)
        {
            CarViewContainer.SetActive(false);
            NoCarViewContainer.SetActive(false);
            return;
        }
        var hasCarSettings = car != null && car.Car != null;
        CarViewContainer.SetActive(hasCarSettings);
        NoCarViewContainer.SetActive(!hasCarSettings);
        if (hasCarSettings)
        {
            // This loads the car's own tuning; SetCarParams, called right after in both refresh
            // paths, replaces it with the time-trial tuning in time attack.
            CarStats.Load(car, car.Tuning);
            CarUpgrades.Load(car.Tuning, r);
            CarNameText.SetText(car.Car.Model);
            CarPreviewImage.ExpectedPaintJob = car.PaintJob;
            CarPreviewImage.Load(car, car.PaintJob, gameObject);
        }
    }


    private void OnSceneSwitch(string a)
    {
        // The session is saved on every scene switch request, so dashboard edits survive leaving
        // the scene.
        QuickRace.Save();
    }

    private void OnSettingChange(string setting)
    {
        if (setting == "RaceMode")
        {
            SetCarParams();
            ToggleQuickAddRacerButtons();
            if (RaceMode.IsTimeAttack && !Progression.IsTutorialSeen(TutorialItemId.CUSTOM_RACE_TIME_ATTACK_INTRO))
            {
                StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CUSTOM_RACE_TIME_ATTACK_INTRO, 1));
            }
        }
    }

    private void ToggleQuickAddRacerButtons()
    {
        foreach (var btn in QuickAddRacerButtons)
        {
            // Quick-add racer buttons are hidden in time attack and shown in every other mode.
            btn.SetActive(!RaceMode.IsTimeAttack);
        }
    }

    private void SetCarParams()
    {
        var car = Racer.Selected.QuickRaceCar;
        // In time attack every car shows the fixed TimeTrial tuning instead of the racer's own
        // upgrades.
        var tuning = RaceMode.IsTimeAttack ? CarTuning.TimeTrial : car.Tuning;
        CarStats.Load(car, tuning);
        CarUpgrades.Load(tuning, Racer.Selected);
    }

    private void OnEnable()
    {
        SubscribeMenuEvents();
        // Refresh and RefreshPart listen on the same message id, one for the plain form and one
        // for the string-part form.
        Msg.Subscribe(Msgs.ON_QUICK_RACE_UPDATED, Refresh);
        Msg.Subscribe<string>(Msgs.ON_QUICK_RACE_UPDATED, RefreshPart);
        Msg.Subscribe<string>(Msgs.ON_SWITCH_SCENE, OnSceneSwitch);
        Msg.Subscribe<string>(Msgs.ON_SETTING_CHANGED, OnSettingChange);
    }

    private void OnDisable()
    {
        UnsubscribeMenuEvents();
        Msg.Unsubscribe(Msgs.ON_QUICK_RACE_UPDATED, Refresh);
        Msg.Unsubscribe<string>(Msgs.ON_QUICK_RACE_UPDATED, RefreshPart);
        Msg.Unsubscribe<string>(Msgs.ON_SWITCH_SCENE, OnSceneSwitch);
        Msg.Unsubscribe<string>(Msgs.ON_SETTING_CHANGED, OnSettingChange);
    }
}
