/*
 * Drives a leaderboard menu limited to the last seven daily challenges. On switch-in it clears the
 * race-mode flags, fills the day dropdown with formatted dates counting back from today, and
 * selects today. Choosing a day looks up that day's car and track, refreshes the previews and
 * title, and sets loadDataNextFrame so the base class runs LoadDataAsync later. LoadDataAsync
 * empties both entry lists, then sends two daily leaderboard requests: one fills the main list and
 * one, centred on the current user, fills the player list. Only today can be raced; PrepareForRace
 * points the race at that day's leaderboard and records the attempt time.
 */
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DailyChallengeMenu : TrackLeaderboardMenu
{
    private bool isDestroyed = false;

    public TMP_Dropdown DaysDropdown;

    private string Day;
    /// <summary>
    /// Days is rebuilt on every access, so Today is recomputed from the current date on each read,
    /// and index 0 is always offset 0.
    /// </summary>
    private string Today => Days[0];

    protected override bool IsCurrentCarUnlocked => true;
    /// <summary>
    /// Becomes true when the selected Day differs from the current date, for example when a past
    /// day is selected or the menu stays open past midnight.
    /// </summary>
    protected override bool IsDailyStale => Day != Today;

    protected override void PrepareForRace()
    {
        GameRuntime.SetParam(Const.DAILY_CHALLENGE, true);
        GameRuntime.SetParam(Const.LEADERBOARD_REF_OVERRIDE, SteamLeaderboards.DailyLeaderboardName(Day));
        // The attempt is stamped with server time and saved at once, before the race scene starts.
        Progression.State.DailyChallengeLastAttemptedAt = MiscUtils.ServerTime;
        Progression.SaveState();
    }

    protected void Start()
    {
        optionsLoaded = true;
        BindRefreshAndRaceit();
        DaysDropdown.onValueChanged.AddListener(OnDayChange);
    }

    private void OnDayChange(int opt)
    {
        // The option text is the day key itself, so car, track and leaderboard lookups use exactly
        // the string Days formatted.
        Day = DaysDropdown.options[opt].text;
        currentCar = CachedResources.GetDailyChallengeCar(Day);
        currentTrack = CachedResources.GetDailyChallengeTrack(Day);
        TrackPreviewImage.sprite = CachedResources.LoadTrackImage(currentTrack.Title);
        CarPreviewImage.sprite = CachedResources.GetCarPartSprite(currentCar.GraphicsType, "Preview");
        SteamIcon.SetActive(false);
        // Only option 0, today, can be raced; earlier days only show their leaderboards.
        RaceItButton.interactable = opt == 0;
        SetTitle();
        LoadData();
    }

    protected void LoadData()
    {
        loadDataNextFrame = true;
    }

    protected override IEnumerator LoadDataAsync()
    {
        // Both containers are emptied before the null check, so the previous day's rows are gone
        // even when the early exit is taken.
        yield return Cleanup(ContentPlayer);
        yield return Cleanup(ContentMain);

        if(currentTrack is null || currentCar == null)
        {
            yield break;
        }

        SteamLeaderboards.LoadDailyLeaderboardEntries(Day, true, ReqType, entries =>
        {
            // The leaderboard callback can arrive after the menu is torn down, so it starts no
            // coroutine on a destroyed object.
            if (!isDestroyed && !MiscUtils.IsDestroyed(gameObject))
            {
                StartCoroutine(LoadEntries(entries, ContentMain));
            }
        });

        // The second request is sent one frame after the first.
        yield return null;
        
        SteamLeaderboards.LoadDailyLeaderboardEntries(Day, false, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, entries =>
        {
            if (!isDestroyed && !MiscUtils.IsDestroyed(gameObject))
            {
                StartCoroutine(LoadEntries(entries, ContentPlayer));
            }
        });
        
    }

    protected override void SetParams()
    {
        var currentDailyRace = GameRuntime.GetString(Const.OPEN_DAILY_CHALLENGE_REF);
        var empty = string.IsNullOrWhiteSpace(currentDailyRace);

        // The reference is cleared at once, so it is used only once and later calls fall through
        // to a plain reload.
        GameRuntime.SetParam(Const.OPEN_DAILY_CHALLENGE_REF, (string)null);

        if (empty)
        {
            LoadData();
            return;
        }

        if (SteamLeaderboards.ParseDailyLeaderboardName(currentDailyRace, out string day))
        {
            SetDropdownValue(DaysDropdown, day);
        }
        else
        {
            // Known daily race not found, go to main menu
            MenuSwitch.SwitchToMenu = null;
            SwitchToMenu("Main Menu");
        }
    }

    protected override void Reload(int a)
    {
        SetTitle();
        LoadData();
    }

    protected void SetTitle()
    {
        if (currentCar == null || currentTrack is null) return;
        TitleText.SetText($"{Day} / {currentTrack.Title} / {currentCar.Model}");
    }

    protected override void OnSwitchedIn()
    {
        var doChallenge = GameRuntime.GetString(Const.LEADERBOARD_REF_OVERRIDE);
        if (!string.IsNullOrWhiteSpace(doChallenge) &&
            SteamLeaderboards.ParseDailyLeaderboardName(doChallenge, out string day))
        {
            Day = day;
        }
        GameRuntime.SetParam(Const.IS_QUICK_RACE, false);
        GameRuntime.SetParam(Const.BETA, false);
        GameRuntime.SetParam(Const.SCORE_ATTACK_TRACK, false);
        GameRuntime.SetParam(Const.SCORE_ATTACK_TRACK_CW, false);
        GameRuntime.SetParam(Const.DAILY_CHALLENGE, false);
        GameRuntime.SetParam(Const.LEADERBOARD_REF_OVERRIDE, (string)null);
        GameRuntime.SetParam(Const.SCORE_ATTACK_REF, (string)null);
        GameRuntime.SetParam(Const.OPEN_LEADERBOARD_REF, (string)null);
        ConfigurationState.RaceModeType = RaceMode.RaceModeType.Race;
        // Moving the dropdown's parent to sibling index 0 puts the day selector first in its
        // layout.
        DaysDropdown.transform.parent.SetSiblingIndex(0);
        DaysDropdown.ClearOptions();
        var opts = Days;
        DaysDropdown.AddOptions(opts);
        Day = opts[0];
        // The daily challenge fixes car and track per day, so the car and track selectors are
        // hidden.
        CarsDropdown.transform.parent.gameObject.SetActive(false);
        TracksDropdown.transform.parent.gameObject.SetActive(false);
        OnDayChange(0);
        LoadData();
    }

    private List<string> Days
    {
        get
        {
            var result = new List<string>();
            // For i = 0..6 the offsets passed are 0, -1, ... -6, giving seven dates with today
            // first.
            for (var i = 0; i < 7; ++i)
            {
                result.Add(MiscUtils.FormatDate(MiscUtils.Today(-i)));
            }

            return result;
        }
    }

    private void OnDestroy()
    {
        isDestroyed = true;
    }

    protected void OnEnable()
    {
        // The flag is cleared on enable, so callbacks that arrive after the menu is re-enabled may
        // fill the lists again.
        isDestroyed = false;
        base.OnEnable();
    }

    protected void OnDisable()
    {
        StopAllCoroutines();
        CancelInvoke();
        base.OnDisable();
    }
}
