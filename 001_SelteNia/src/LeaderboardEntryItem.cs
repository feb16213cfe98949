/*
 * Fills one leaderboard row from a Steam entry and, when the row is marked raceable, asks for
 * confirmation before handing that entry to the race loader. Load stores the entry and the
 * holder's name, which the click and confirm handlers read later. The confirmation dialog calls
 * StartRaceAgainstEntry, which stores the entry under a runtime parameter before firing
 * LoadRaceButton, so the parameter is already set when that button's action runs.
 */
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class LeaderboardEntryItem : MonoBehaviour
{
    public Sprite SelfBackground;
    public Image Background, SteamAvatar, HasGhostImage;
    public TMP_Text PositionText, NameText, ValueText;
    LeaderboardEntry_t thisEntry;
    string holderUsername;
    public bool IsRaceable;
    public bool IsDailyStale;
    public Button LoadRaceButton;
    public Button Button;
    public void Load(string value, string username, string myName, LeaderboardEntry_t entry)
    {
        thisEntry = entry;
        holderUsername = username;

        PositionText.SetText(entry.m_nGlobalRank.ToString());
        SteamLeaderboards.AddKnownUser(username, entry.m_steamIDUser);
        NameText.SetText(username);

        ValueText.SetText(value);

        CachedResources.LoadSteamAvatarImage(username, entry.m_steamIDUser, SteamAvatar);

        // Highlighting matches on the persona name, not on the Steam ID.
        if (username == myName)
        {
            Background.sprite = SelfBackground;
        }

        // An entry with no attached UGC file has no ghost to race, so this can only clear
        // IsRaceable and never set it; the ghost icon then follows the result.
        if (entry.m_hUGC == UGCHandle_t.Invalid)
            IsRaceable = false;
        
        HasGhostImage.gameObject.SetActive(IsRaceable);

        Button.onClick.AddListener(ClickEntry);
    }

    void ClickEntry()
    {
        if (IsRaceable == false)
        {

            return;
        }

        string message = "Would you like to race against the ghost of {0}?";
        if (IsDailyStale == true)
        {
            message += " It's not today's entry, so only Daily Challenge Leaderboard will be updated, but Track Leaderboard will.";
            DialogInput.Instance.ShowConfirmationDialog(string.Format(message, holderUsername), StartRaceAgainstEntry, null);
            DialogInput.Instance.Shake();
        }
        else
        {
            DialogInput.Instance.ShowConfirmationDialog(string.Format(message, holderUsername), StartRaceAgainstEntry, null);
        }
    }

    void StartRaceAgainstEntry(string confirmation)
    {
        Debug.LogWarningFormat("Selected replay: {0}", thisEntry.m_nGlobalRank);
        GameRuntime.SetObject(Const.PARAM_RECORD_TO_RACE, thisEntry);
        LoadRaceButton.onClick.Invoke();
    }
}
