/*
 * Zoomable card for one race track, showing its title, image and a corner badge for workshop or
 * custom tracks. Load records the name and the custom and workshop flags. LoadGenerated reads a
 * custom track file first and hides the card if that fails. In editor mode a click exposes the
 * card through the static Selected while its messages fire. Otherwise the click stores the track
 * in QuickRace.Current and goes back a menu. ZoomableCard's selection callbacks show or hide the
 * race button.
 */
using System;
using System.Linq;
using TMPro;
using Rewired;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Rand = UnityEngine.Random;

public class RaceTrackCard : ZoomableCard
{
    /// <summary>
    /// Holds a card only between triggering the editor-mode messages and being reset to null.
    /// </summary>
    public static RaceTrackCard Selected;

    public TMP_Text TrackNameText;
    public TMP_Text DebugText;

    public Image TrackImage;

    public Image RaceButtonBG;
    public Image TrackCornerIcon;
    public Image LeaderboardIcon;
    public GameObject TrackCornerIconBG;
    public Sprite SteamIcon;
    public Sprite CustomTrackIcon;

    public Sprite ActiveButtonBG;

    private string trackName;
    public string TrackName
    {
        get
        {
            return trackName;
        }
    }
    private bool isCustom;
    public bool IsCustom
    {
        get
        {
            return isCustom;
        }
    }
    private bool isWorkshop;
    public bool IsWorkshop
    {
        get
        {
            return isWorkshop;
        }
    }

    private bool isRandom;

    public bool IsForTrackEditor;

    private void Start()
    {
        InitZoomableCard();

        AddOnClickListener(OnClick);
    }

    private void OnClick()
    {
        if (IsForTrackEditor)
        {
            Selected = this;
            Msg.Trigger("msg.on_menu_back");
            Msg.Trigger("msg.on_selected_track");
            Selected = null;
            return;
        }

        // In race mode the choice is written straight into the current quick race.
        QuickRace.Current.Track = trackName;
        QuickRace.Current.IsTrackCustom = isCustom;

        RaceButtonBG.gameObject.SetActive(false);
        Msg.Trigger("msg.on_menu_back");
    }

    /// <summary>
    /// Case and spaces are ignored: query "Big Loop" matches "The bigloop". A blank query matches
    /// any track that passes the custom filter.
    /// </summary>
    public bool TrackNameMatches(string query, bool onlyCustom)
    {
        if (onlyCustom)
        {
            if (!isCustom)
                return false;
        }

        if (string.IsNullOrWhiteSpace(query))
            return true;
        return trackName.ToLower().Replace(" ", "").Contains(query.ToLower().Replace(" ", ""));
    }

    public void LoadGenerated(string trackFile)
    {
        RaceButtonBG.gameObject.SetActive(false);

        var originalData = new TrackData();
        // If the track data fails to load, the card is deactivated and left otherwise untouched.
        if (!CachedResources.LoadTrackDataUncached(trackFile, true, originalData)) { gameObject.SetActive(false); return; } else gameObject.SetActive(true);
        this.trackName = trackFile;
        // Load sets the name and flags; the file's title and custom image then replace the text
        // and image Load set.
        Load(this.trackName, true, false);
        TrackNameText.SetText(originalData.Title);
        CachedResources.LoadCustomTrackImageUncached(this.trackName, TrackImage);
    }

    public void Load(string trackName, bool isCustom, bool isWorkshop)
    {
        RaceButtonBG.gameObject.SetActive(false);
        if (IsForTrackEditor)
            RaceButtonBG.GetComponentInChildren<TMP_Text>(true).SetText("SELECT");

        // Only non-custom tracks show the leaderboard icon.
        LeaderboardIcon.gameObject.SetActive(!isCustom);

        this.trackName = trackName;
        this.isCustom = isCustom;
        this.isWorkshop = isWorkshop;

        gameObject.name = "RaceTrackCard_" + trackName;
        TrackNameText.SetText(trackName);

        // The workshop badge wins over the custom one; tracks with neither flag hide the badge
        // background.
        if (isWorkshop)
            TrackCornerIcon.sprite = SteamIcon;
        else if (isCustom)
            TrackCornerIcon.sprite = CustomTrackIcon;
        else
            TrackCornerIconBG.SetActive(false);

        TrackImage.sprite = CachedResources.LoadTrackImage(trackName, isCustom);

        DebugText.gameObject.SetActive(false);
    }

    protected override void OnCardSelected()
    {
        RaceButtonBG.gameObject.SetActive(true);
        RaceButtonBG.sprite = ActiveButtonBG;
    }

    protected override void OnCardDeselected()
    {
        RaceButtonBG.gameObject.SetActive(false);
    }
}
