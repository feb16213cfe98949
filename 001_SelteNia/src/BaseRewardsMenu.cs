/*
 * Base for reward screens that keep one StageRewardItem row per racer in stageRewardItems, which
 * subclasses must create before ApplyRewards. ApplyRewards adds each reward to its racer's row and
 * recurses into the sub-rewards it returns. Toggle hides AI rows unless all racers are shown, and
 * SortEntries orders rows by Position.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class BaseRewardsMenu : BaseMenu {
    public StageRewardItem RewardPrefab;
    public Transform Container;
    public TMP_Text ToggleButtonText;
    public Button ToggleButton;
    public Button CloseButton;

    protected bool showAll;
    protected Dictionary<Racer, StageRewardItem> stageRewardItems;

    protected void Clean() {
        foreach (StageRewardItem i in Container.GetComponentsInChildren<StageRewardItem>())
            Object.Destroy(i.gameObject);
    }

    protected void OnToggle() {
        showAll = !showAll;
        Toggle(showAll);
    }

    /// <summary>
    /// Human rows always show; AI rows show only when all is true. The label names the other mode,
    /// and the return value counts the visible rows.
    /// </summary>
    protected int Toggle(bool all = false) {
        if (all) {
            ToggleButtonText.SetText("PLAYERS");
        }
        else {
            ToggleButtonText.SetText("ALL RACERS");
        }
        int cnt = 0;
        foreach (KeyValuePair<Racer, StageRewardItem> p in stageRewardItems) {
            bool show = p.Key.IsHuman || all;
            p.Value.gameObject.SetActive(show);
            if (show)
                cnt++;
        }

        return cnt;
    }

    /// <summary>
    /// Rows go in descending Position, each to index Position-1: positions 3, 2, 1 end at indices
    /// 2, 1, 0. Rows with Position 0 come last in the pass and go to the end.
    /// </summary>
    protected void SortEntries() {
        IEnumerable<StageRewardItem> items =
            from i in stageRewardItems.Values
            orderby i.Position descending
            select i;
        foreach (StageRewardItem i in items) {
            if (i.Position == 0)
                i.transform.SetAsLastSibling();
            else
                i.transform.SetSiblingIndex(i.Position - 1);
            i.Animate();
        }
    }

    /// <summary>
    /// A racer's row is created at its first reward, so only that reward's flag sets the row's
    /// point display. Sub-rewards always pass false.
    /// </summary>
    protected void ApplyRewards(List<StageReward> rewards, Racer racer, bool showRacerTotalPoints = false) {
        foreach (StageReward reward in rewards) {
            AddRewardItem(reward, racer, showRacerTotalPoints);
            List<StageReward> subRewards = reward.ApplyFor(racer);
            ApplyRewards(subRewards, racer, false);
        }
    }

    private void AddRewardItem(StageReward reward, Racer racer, bool showRacerTotalPoints) {
        StageRewardItem item = null;
        if (!stageRewardItems.TryGetValue(racer, out item)) {
            item = Instantiate(RewardPrefab, Container);
            item.transform.localScale = Vector3.one;
            item.SetRacer(racer, showRacerTotalPoints);
            stageRewardItems.Add(racer, item);
        }

        item.AddReward(reward);
    }

    void OnEnable() {
        SubscribeMenuEvents();
    }

    void OnDisable() {
        StopAllCoroutines();
        CancelInvoke();
        UnsubscribeMenuEvents();
    }
}
