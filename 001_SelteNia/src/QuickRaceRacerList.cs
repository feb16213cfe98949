/*
 * Keeps the custom race racer list in sync with the session by mapping each Racer to one spawned
 * row. Refresh sorts humans first, then by player number and name, drops AI racers in time attack,
 * shows the full count but keeps at most 30 rows, and EnsureItems matches the row objects to that
 * list, destroying stale rows, spawning new ones and choosing a new selection if the old one has
 * no row. Buttons add one or ten random AI opponents or remove all AI. Update turns the layout
 * group and size fitter on for one frame after rows change, then off again.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class QuickRaceRacerList : MonoBehaviour
{
    /// <summary>
    /// Cap on visible rows; the count text still shows every racer.
    /// </summary>
    private const int Limit = 30;
    public const string DashPart = "RacerList";
    public Dictionary<Racer, QuickRaceRacerListItem> RacerItems = new Dictionary<Racer, QuickRaceRacerListItem>();
    public Transform Container;
    public QuickRaceRacerListItem ItemPrefab;
    public Button AddOpponentButton;
    public Button AddTenOpponentsButton;
    /// <summary>
    /// The last time-attack state, so OnSettingChanged refreshes only when the mode actually flips.
    /// </summary>
    private bool wasTimeAttack;
    public Button ZeroOpponentsButton;

    public TMP_Text RacerCountText;

    VerticalLayoutGroup layoutGroup;
    ContentSizeFitter fitter;

    bool shouldDisableLayoutGroup = false;

    /// <summary>
    /// EnsureItems runs counted in the current frame; Update resets it to zero.
    /// </summary>
    int ensuredItemsThisFrame = 0;

    private void Start()
    {
        layoutGroup = GetComponentInChildren<VerticalLayoutGroup>();
        fitter = GetComponentInChildren<ContentSizeFitter>();

        wasTimeAttack = RaceMode.IsTimeAttack;
        AddOpponentButton.onClick.AddListener(AddOpponent);
        AddTenOpponentsButton.onClick.AddListener(AddTenOpponents);
        ZeroOpponentsButton.onClick.AddListener(ZeroOpponents);
    }

    private void AddRandomRacer()
    {
        if (!QuickRace.Current.CanAddAnotherRacer(true))
        {
            return;
        }

        var rc = Racer.RandomOpponent;
        if (Racer.Selected?.QuickRaceCar?.Car != null)
        {
            // The new opponent gets a copy of the selected racer's car; otherwise it keeps the car
            // Racer.RandomOpponent gave it.
            rc.QuickRaceCar = Racer.Selected.QuickRaceCar.Copy;
        }

        // About half of new opponents take a name from SetRacerName, which is given the names
        // already in use.
        if (Random.value > 0.5f)
        {
            var existingNames = QuickRace.Current.Racers.Select(rc => rc.Name).ToList();
            SteamLeaderboards.SetRacerName(rc, existingNames);
        }

        SetAiSkill(rc);
        QuickRace.Current.AddRacer(rc);
    }

    private void SetAiSkill(Racer r)
    {
        // Skill is difficulty plus up to ±0.15, clamped to [0, 1]: difficulty 0.9 gives 0.75–1.0,
        // difficulty 0.1 gives 0–0.25.
        r.AiSkill = ConfigurationState.Difficulty + Random.Range(-0.15f, 0.15f);
        r.AiSkill = Mathf.Clamp01(r.AiSkill);
    }

    private void AddOpponent()
    {
        AddRandomRacer();
        Msg.Trigger(Msgs.ON_QUICK_RACE_UPDATED, DashPart);
    }

    private void AddTenOpponents()
    {
        for (var i = 0; i < 10; ++i)
        {
            AddRandomRacer();
            // The loop stops early once the session is full; AddRandomRacer also checks before
            // each add.
            if (!QuickRace.Current.CanAddAnotherRacer(false))
            {
                break;
            }
        }

        Msg.Trigger(Msgs.ON_QUICK_RACE_UPDATED, DashPart);
    }

    private void ZeroOpponents()
    {
        // Keeps only human racers, removing every AI opponent.
        QuickRace.Current.Racers = QuickRace.Current.HumanRacers;
        EnsureItems(QuickRace.Current.Racers);
        Racer.Selected = QuickRace.Current.Player1;
        Msg.Trigger(Msgs.ON_QUICK_RACE_UPDATED, DashPart);
        // The second message makes the dashboard redraw the now-selected player 1.
        Msg.Trigger(Msgs.ON_QUICK_RACE_UPDATED, "RacerSelected");
    }

    private void RefreshPart(string part)
    {
        if (part == DashPart || part == "RacerSelected")
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        if (QuickRace.Current == null)
        {
            QuickRace.CreateNew();
        }

        var sortedRacers =
           QuickRace.Current.Racers.OrderByDescending(r => r.IsHuman).ThenBy(r => r.PlayerNumber).ThenBy(r => r.Name).ToList();

        if (RaceMode.IsTimeAttack)
        {
            sortedRacers = sortedRacers.Where(r => r.IsHuman).ToList();
        }

        RacerCountText.SetText(sortedRacers.Count.ToString());
        // The count is set before the cut, so 45 racers show "45" with 30 rows.
        sortedRacers = sortedRacers.Take(Limit).ToList();
        EnsureItems(sortedRacers);

        for (var i = 0; i < sortedRacers.Count; ++i)
        {
            var r = sortedRacers[i];
            var item = RacerItems[r];
            if (r.IsHuman)
            {
                // Only human rows are moved, to indices 0..h-1 where h is the number of humans; AI
                // rows keep their place in the container.
                item.transform.SetSiblingIndex(i);
            }

            item.Load(r);
        }
    }

    

    private void Update()
    {
        // Checked before the enable step, so layout stays on for the whole frame after rows change
        // and is turned off on the next Update.
        if (shouldDisableLayoutGroup)
        {
            this.fitter.enabled = false;
            this.layoutGroup.enabled = false;
            shouldDisableLayoutGroup = false;
        }

        if (ensuredItemsThisFrame > 0)
        {
            ensuredItemsThisFrame = 0;
            shouldDisableLayoutGroup = true;
            this.layoutGroup.enabled = true;
            this.fitter.enabled = true;
        }        
    }
    

    private void OnDiffChanged()
    {
        foreach (var r in QuickRace.Current.Racers)
        {
            // A difficulty change rolls new skill for every AI racer around the new value; human
            // racers are left as they are.
            if (!r.IsHuman)
            {
                SetAiSkill(r);
            }
        }
    }

    private void EnsureItems(List<Racer> curRacers)
    {
        // A second call in the same frame is skipped with a warning, so rows are synced at most
        // once per frame.
        if (ensuredItemsThisFrame > 0)
        {
            Debug.LogWarningFormat("Trying to reload racers {0} times!", ensuredItemsThisFrame);
            return;
        }
        ensuredItemsThisFrame++;

        if (Racer.Selected == null && curRacers.Count > 0){
            Racer.Selected = QuickRace.Current.Player1;
        }

        var loadedRacers = new List<Racer>(RacerItems.Keys);

        var foundSelected = false;

        // Dictionary entries for racers no longer listed are removed first, then any row whose
        // racer is not a remaining key is destroyed.
        foreach (var r in loadedRacers)
        {
            if (!curRacers.Contains(r))
            {
                RacerItems.Remove(r);
            }
        }

        loadedRacers = new List<Racer>(RacerItems.Keys);

        foreach (var item in Container.GetComponentsInChildren<QuickRaceRacerListItem>())
        {
            if (!loadedRacers.Contains(item.Racer))
            {
                Destroy(item.gameObject);
            }
            else if (Racer.Selected.Id == item.Racer.Id)
            {
                foundSelected = true;
            }
        }

        foreach (var r in curRacers)
        {
            if (!loadedRacers.Contains(r))
            {
                var newItem = Instantiate(ItemPrefab, Container);
                // Scale is reset to one after instantiating under the container.
                newItem.transform.localScale = Vector3.one;
                newItem.Load(r);
                if (Racer.Selected.Id == r.Id)
                {
                    foundSelected = true;
                }
                RacerItems.Add(r, newItem);
            }
        }

        // If the selected racer has no row, the first child row becomes the selection and a full
        // update is broadcast.
        if (curRacers.Count > 0 && !foundSelected)
        {
            if (Container.childCount > 0)
            {
                var first = Container.GetChild(0).GetComponent<QuickRaceRacerListItem>();
                if (first != null && first.Racer != null)
                {
                    Racer.Selected = first.Racer;
                    first.Load(Racer.Selected);
                    Msg.Trigger(Msgs.ON_QUICK_RACE_UPDATED);
                }
            }
        }
    }

    private void OnSettingChanged(string s)
    {
        // Only a change between time attack and another mode triggers a refresh; other setting
        // changes are ignored.
        if (wasTimeAttack != RaceMode.IsTimeAttack)
        {
            wasTimeAttack = RaceMode.IsTimeAttack;
            Refresh();
        }
    }

    private void OnEnable()
    {
        Msg.Subscribe(Msgs.ON_QUICK_RACE_UPDATED, Refresh);
        Msg.Subscribe<string>(Msgs.ON_QUICK_RACE_UPDATED, RefreshPart);
        Msg.Subscribe(Msgs.ON_DIFFICULTY_CHANGED, OnDiffChanged);
        Msg.Subscribe<string>(Msgs.ON_SETTING_CHANGED, OnSettingChanged);
    }

    private void OnDisable()
    {
        Msg.Unsubscribe(Msgs.ON_QUICK_RACE_UPDATED, Refresh);
        Msg.Unsubscribe<string>(Msgs.ON_QUICK_RACE_UPDATED, RefreshPart);
        Msg.Unsubscribe(Msgs.ON_DIFFICULTY_CHANGED, OnDiffChanged);
        Msg.Unsubscribe<string>(Msgs.ON_SETTING_CHANGED, OnSettingChanged);
    }
}
