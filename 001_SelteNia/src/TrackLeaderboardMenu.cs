/*
 * Shows Steam leaderboard entries for a track and car pair and can start a quick race with that
 * pair. On switch-in it resets race parameters and picks the pair: from a leaderboard name passed
 * through GameRuntime, from the current quick race inside QuickRaceSetup, or from the first
 * dropdown options. Update fills both dropdowns once CachedResources stops loading, then runs the
 * reload coroutine. That coroutine clears both lists, requests the main list (global or friends,
 * per configuration) and the entries around the user, and fills each list when its results arrive.
 * Virtual members let subclasses change the unlock check, staleness and race preparation.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Steamworks;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using SelteNia;
using LeaderboardType = ConfigurationData.Config.LeaderboardType;

public class TrackLeaderboardMenu : BaseMenu
{
    public TMP_Dropdown TracksDropdown;
    public TMP_Dropdown CarsDropdown;
    public Transform ContentMain;
    public Transform ContentPlayer;
    public LeaderboardEntryItem EntryPrefab;
    public GameObject NoScoreView;
    public Image TrackPreviewImage;
    public Image CarPreviewImage;
    public GameObject SteamIcon;
    public TMP_Text TitleText;
    public Button RefreshButton;
    public Button RaceItButton;

    /// <summary>
    /// The pair that drives the title, sprites, leaderboard requests and race; loading does nothing
    /// while either is null.
    /// </summary>
    protected TrackData currentTrack;
    protected CarSO currentCar;

    /// <summary>
    /// Set just before switching to the race scene and cleared again in Start.
    /// </summary>
    public static TrackData LastSelectedTrack;
    public static CarSO LastSelectedCar;

    private string currentLeaderboard;
    /// <summary>
    /// Consumed by Update, so several requests in one frame cause a single reload.
    /// </summary>
    protected bool loadDataNextFrame;

    /// <summary>
    /// Dropdown options are filled only once, on the first Update after resources finish loading.
    /// </summary>
    protected bool optionsLoaded = false;

    protected virtual bool IsCurrentCarUnlocked
    {
        get
        {
            return currentCar.IsCarUnlockedOutsideCampaign(Progression.State.MaxRacerLevel);
        }
    }

    protected virtual bool IsDailyStale
    {
        get
        {
            return false;
        }
    }

    protected void Start()
    {
        LastSelectedCar = null;
        LastSelectedTrack = null;
        GameRuntime.SetParam(Const.TrackLeaderboardRacedFromScene, null);

        TracksDropdown.onValueChanged.AddListener(OnTrackChanged);
        CarsDropdown.onValueChanged.AddListener(OnCarChanged);

        BindRefreshAndRaceit();
    }

    protected void BindRefreshAndRaceit()
    {
        RefreshButton.onClick.AddListener(OnRefresh);
        RaceItButton.onClick.AddListener(OnRaceIt);
    }

    private void OnRefresh()
    {
        loadDataNextFrame = true;
    }

    private void OnRaceIt()
    {
        // Unlocking is judged against the highest racer level from progression.
        if (!IsCurrentCarUnlocked)
        {
            DialogInput.Instance.ShowInformationDialog("The selected car is locked, please unlock it by leveling up your racer in Campaign first!");
            DialogInput.Instance.Shake();
            return;
        }

        LastSelectedCar = currentCar;
        LastSelectedTrack = currentTrack;

        PrepareForRace();

        GameRuntime.SetParam(Const.RaceTrackLeaderboardDoRaceNow, true);
        GameRuntime.SetParam(Const.RaceTrackLeaderboardIsFriends, false);
        GameRuntime.SetParam(Const.TrackLeaderboardIsInternalRace, true);
        GameRuntime.SetParam(Const.TrackLeaderboardIsCustomCarRace, false);
        GameRuntime.SetParam(Const.TrackLeaderboardRacedFromScene, SceneSwitch.CurrentScene);

        Msg.Trigger("msg.on_switch_scene", "QuickRace");
    }

    protected virtual void PrepareForRace()
    {
        GameRuntime.SetParam(Const.TrackLeaderboardIsRacingLoot, false);
    }

    protected override void OnSwitchedIn()
    {
        // Switching in clears the flags OnRaceIt sets, so they don't linger into later races.
        GameRuntime.SetParam(Const.RaceTrackLeaderboardDoRaceNow, false);
        GameRuntime.SetParam(Const.TrackLeaderboardIsInternalRace, false);
        GameRuntime.SetParam(Const.TrackLeaderboardIsCustomCarRace, false);

        SetParams();

        LoadData();
    }

    protected virtual void SetParams()
    {
        // The requested leaderboard name is cleared right after reading, so it applies to one
        // switch-in only.
        var track = GameRuntime.GetString(Const.RaceTrackSelected);
        bool resetTrack = !string.IsNullOrWhiteSpace(track);
        GameRuntime.SetParam(Const.RaceTrackSelected, null);
        if (resetTrack)
        {
            TrackData t;
            CarSO c;
            // Setting dropdown.value fires onValueChanged when the index changes, which reloads
            // the pair from the option text.
            if (SteamLeaderboards.ParseTrackLeaderboardName(track, out t, out c))
            {
                currentTrack = t;
                currentCar = c;
                SetDropdownValue(TracksDropdown, t.Title);
                SetDropdownValue(CarsDropdown, c.Model);
                return;
            }
            else if (QuickRace.Current == null)
            {
                MenuSwitch.SwitchToMenu = null;
                SwitchToMenu("Quick Race Dashboard Menu");
            }
        }
        else
        {
            // Opened from quick-race setup, the menu shows player 1's car on the race's track.
            if (SceneSwitch.CurrentScene == "QuickRaceSetup" && QuickRace.Current != null)
            {
                currentTrack = QuickRace.Current.TrackData;
                currentCar = QuickRace.Current.Player1.QuickRaceCar.Car;
                SetDropdownValue(TracksDropdown, currentTrack?.Title);
                SetDropdownValue(CarsDropdown, currentCar?.Model);
                return;
            }
            OnTrackChanged(0);
            OnCarChanged(0);

            SetDropdownValue(TracksDropdown, currentTrack.Title);
            SetDropdownValue(CarsDropdown, currentCar.Model);
        }
    }

    /// <summary>
    /// The first option whose text equals text exactly is chosen. If none matches, null included,
    /// index 0 is chosen and onValueChanged is invoked explicitly, since assigning an unchanged
    /// index fires no event.
    /// </summary>
    protected void SetDropdownValue(TMP_Dropdown dropdown, string text)
    {
        bool found = false;
        for (int i = 0; i < dropdown.options.Count; i++)
        {
            if (dropdown.options[i].text == text)
            {
                dropdown.value = i;
                found = true;
                break;
            }
        }

        if (!found)
        {
            dropdown.value = 0;
            dropdown.onValueChanged.Invoke(0);
        }
    }

    protected void SetTitle()
    {
        if (currentCar == null || currentTrack == null)
            return;

        TitleText.SetText($"{currentTrack.Title} / {currentCar.Model}");
    }

    /// <summary>
    /// Sprites update at once; entries wait for Update, so several changes in a frame cause one
    /// request.
    /// </summary>
    protected void LoadData()
    {
        if (currentCar == null || currentTrack == null)
            return;

        LoadSprites();
        loadDataNextFrame = true;
    }

    protected void Update()
    {
        // Nothing reloads and the dropdowns stay unfilled while CachedResources is loading.
        if (CachedResources.IsLoading)
            return;

        if (loadDataNextFrame)
        {
            // Earlier load and entry-filling coroutines are stopped before a new load begins.
            StopAllCoroutines();
            StartCoroutine(LoadDataAsync());
            loadDataNextFrame = false;
        }

        if (!optionsLoaded)
        {
            optionsLoaded = true;

            TracksDropdown.ClearOptions();
            TracksDropdown.AddOptions(CachedResources.AllFactoryAndWorkshopTrackNames);

            CarsDropdown.ClearOptions();
            CarsDropdown.AddOptions(CachedResources.AllFactoryAndWorkshopCarNames);
        }
    }

    protected virtual IEnumerator LoadDataAsync()
    {
        // Cleanup destroys one entry per frame, so clearing long lists spans several frames.
        yield return Cleanup(ContentPlayer);
        yield return Cleanup(ContentMain);

        if (currentTrack == null || currentCar == null)
            yield break;

        // The main list uses ReqType. The callback does nothing once the menu's object is
        // destroyed, since coroutines can't start on it.
        SteamLeaderboards.LoadTrackLeaderboardEntries(currentTrack, currentCar, true, ReqType, entries =>
        {
            if (!MiscUtils.IsDestroyed(gameObject))
                StartCoroutine(LoadEntries(entries, ContentMain));
        });

        yield return null;

        // The player panel always asks for global entries around the user, whatever ReqType is.
        SteamLeaderboards.LoadTrackLeaderboardEntries(currentTrack, currentCar, false, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, entries =>
        {
            if (!MiscUtils.IsDestroyed(gameObject))
                StartCoroutine(LoadEntries(entries, ContentPlayer));
        });

        string details = $"{currentTrack.Title} / {currentCar.Model}";
        Msg.Trigger("msg.on_discord_activity", "Viewing a Leaderboard", details);
    }

    protected ELeaderboardDataRequest ReqType
    {
        get
        {
            if (ConfigurationState.LeaderboardType == LeaderboardType.Global)
                return ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal;
            else
                return ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends;
        }
    }

    /// <summary>
    /// The score is divided by 1000 and shown as seconds with invariant culture: 83456 becomes
    /// "83.46s".
    /// </summary>
    protected IEnumerator LoadEntries(List<LeaderboardEntry_t> entries, Transform container)
    {
        var ourName = SteamFriends.GetPersonaName();

        for (int i = 0; i < entries.Count; i++)
        {
            var entry = entries[i];
            var item = Instantiate(EntryPrefab, container);
            item.IsRaceable = true;
            item.IsDailyStale = IsDailyStale;
            item.LoadRaceButton = RaceItButton;
            item.transform.localScale = Vector3.one;
            var name = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);

            item.Load(string.Format(CultureInfo.InvariantCulture, "{0:0.00}s", entry.m_nScore / 1000f), name, ourName, entry);
        }
        // The no-score view appears only when the player panel receives no entries.
        if (container == ContentPlayer)
            NoScoreView.SetActive(entries.Count < 1);

        yield return null;
    }

    protected IEnumerator Cleanup(Transform container)
    {
        // The no-score view is hidden while the player panel clears, so it can't show beside old
        // entries.
        if (container == ContentPlayer)
            NoScoreView.SetActive(false);

        foreach (var obj in container.GetComponentsInChildren<LeaderboardEntryItem>())
        {
            Destroy(obj.gameObject);
            yield return null;
        }
    }

    private void LoadSprites()
    {
        if (currentTrack != null)
        {
            // The image key is the selected dropdown text, not currentTrack's own data.
            var key = TracksDropdown.options[TracksDropdown.value].text;
            TrackPreviewImage.sprite = CachedResources.LoadTrackImage(key);
        }

        if (currentCar != null)
            CarPreviewImage.sprite = CachedResources.GetCarPartSprite(currentCar.GraphicsType, "Preview");
    }

    protected void OnTrackChanged(int option)
    {
        // Both change handlers return while CarsDropdown is inactive in the hierarchy, leaving the
        // pair unchanged.
        if (!CarsDropdown.gameObject.activeInHierarchy)
            return;
        var track = TracksDropdown.options[option].text;
        bool workshop = CachedResources.IsTrackWorkshop(track);
        currentTrack = CachedResources.LoadTrackData(track);
        TrackPreviewImage.sprite = CachedResources.LoadTrackImage(track);
        SteamIcon.SetActive(workshop);

        SetTitle();
        LoadData();
    }

    protected void OnCarChanged(int option)
    {
        if (!CarsDropdown.gameObject.activeInHierarchy)
            return;
        var car = CarsDropdown.options[option].text;
        currentCar = CachedResources.GetFactoryOrWorkshopCarByModel(car);
        CarPreviewImage.sprite = CachedResources.GetCarPartSprite(currentCar.GraphicsType, "Preview");

        SetTitle();
        LoadData();
    }

    /// <summary>
    /// The argument is ignored; a leaderboard type change reloads so ReqType is read again.
    /// </summary>
    protected virtual void Reload(int a)
    {
        LoadData();
    }

    protected void OnEnable()
    {
        SubscribeMenuEvents();

        Msg.Subscribe("msg.on_leaderboard_type_change", Reload);
    }

    protected void OnDisable()
    {
        // Stopping coroutines keeps hidden lists from filling; callbacks from requests already
        // sent still check whether the object is destroyed.
        StopAllCoroutines();
        CancelInvoke();
        UnsubscribeMenuEvents();

        Msg.Unsubscribe("msg.on_leaderboard_type_change", Reload);
    }
}
