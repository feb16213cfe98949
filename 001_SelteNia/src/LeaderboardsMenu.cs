/*
 * Shows a Steam leaderboard as two lists: the entries around the current user, and a friends or
 * global list chosen by configuration. ActivateSection clears both containers and requests both
 * lists. Each result callback clears its container again and starts a coroutine that adds one row
 * per frame. activeSection remembers the board on screen so a leaderboard type change can reload
 * it; switching out clears it, so type changes while the menu is hidden do nothing.
 */
using Steamworks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using LeaderboardType = ConfigurationData.Config.LeaderboardType;

public class LeaderboardsMenu : BaseMenu
{
    public TMP_Text LeaderboardNameText;

    public LeaderboardEntryItem itemPrefab;

    public Transform LocalContainer;
    public Transform GlobalContainer;

    public GameObject NoScoreView;

    string activeSection;

    protected override void OnSwitchedIn()
    {
        ActivateSection("Max Season");
    }

    protected override void OnSwitchedOut()
    {
        activeSection = null;
    }

    void ReloadIfActive(int value)
    {
        if (activeSection != null)
        {
            ActivateSection(activeSection);
        }
    }

    void ActivateSection(string leaderboardName)
    {
        activeSection = leaderboardName;
        Msg.Trigger("msg.on_discord_activity", "Viewing Leaderboard", leaderboardName);

        // Stops the row-building coroutines of a previous board so their rows don't land in the
        // freshly cleared containers.
        StopAllCoroutines();

        LeaderboardNameText.SetText(leaderboardName);
        NoScoreView.SetActive(false);

        foreach (var item in LocalContainer.GetComponentsInChildren<LeaderboardEntryItem>())
        {
            Destroy(item.gameObject);
        }

        foreach (var item in GlobalContainer.GetComponentsInChildren<LeaderboardEntryItem>())
        {
            Destroy(item.gameObject);
        }

        // The around-user request always fills LocalContainer whatever the configured type; only
        // the second request follows ReqType.
        SteamLeaderboards.LoadNumericLeaderboardEntries(leaderboardName, false, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, OnLeaderboardLoadedLocal, -1, -1);
        SteamLeaderboards.LoadNumericLeaderboardEntries(leaderboardName, true, ReqType, OnLeaderboardLoadedGlobal, -1, -1);
    }

    /// <summary>
    /// Local configuration maps to the friends request, and every other leaderboard type maps to
    /// the full global list.
    /// </summary>
    ELeaderboardDataRequest ReqType => ConfigurationState.LeaderboardType == LeaderboardType.Local ? ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends : ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal;

    void OnLeaderboardLoadedLocal(List<LeaderboardEntry_t> entries)
    {
        OnLeaderboardLoaded(entries, LocalContainer);
    }

    void OnLeaderboardLoadedGlobal(List<LeaderboardEntry_t> entries)
    {
        OnLeaderboardLoaded(entries, GlobalContainer);
    }

    void OnLeaderboardLoaded(List<LeaderboardEntry_t> entries, Transform targetTransform)
    {
        // Clears again when results arrive so only the latest result for this container is shown.
        foreach (var entry in targetTransform.GetComponentsInChildren<LeaderboardEntryItem>())
        {
            Destroy(entry.gameObject);
        }
        StartCoroutine(ProcessEntries(entries, targetTransform));
    }

    System.Collections.IEnumerator ProcessEntries(List<LeaderboardEntry_t> entries, Transform target)
    {
        string myName = SteamFriends.GetPersonaName();
        foreach (var entry in entries)
        {
            var inst = Instantiate(itemPrefab);
            inst.transform.SetParent(target);
            inst.transform.localScale = Vector3.one;

            var name = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);

            var score = entry.m_nScore;
            inst.Load(score.ToString(), name, myName, entry);

            // Yielding after each row spreads instantiation and avatar loading over several frames
            // instead of doing it all in one.
            yield return null;
        }

        // Only the around-user list decides the empty notice, which is shown when that list
        // returned no entries.
        if (target == LocalContainer)
            NoScoreView.SetActive(entries.Count < 1);
            
    }

    void OnEnable()
    {
        SubscribeMenuEvents();
        Msg.Subscribe("msg.on_menu_leaderboard_section", new UnityAction<string>(ActivateSection));
        Msg.Subscribe("msg.on_leaderboard_type_change", new UnityAction<int>(ReloadIfActive));
    }

    void OnDisable()
    {
        CancelInvoke();
        StopAllCoroutines();
        UnsubscribeMenuEvents();
        Msg.Unsubscribe("msg.on_menu_leaderboard_section", new UnityAction<string>(ActivateSection));
        Msg.Unsubscribe("msg.on_leaderboard_type_change", new UnityAction<int>(ReloadIfActive));
    }
}
