using UnityEngine;

/// <summary>
/// The menu that lists the achievements: one AchievementView per achievement that SteamStats knows,
/// rebuilt each time the menu is switched in.
/// </summary>
public class AchievementsMenu : BaseMenu
{
    public AchievementView ItemPrefab;
    public Transform Container;

    protected override void OnSwitchedIn()
    {
        foreach (var view in Container.GetComponentsInChildren<AchievementView>())
        {
            Destroy(view.gameObject);
        }

        if (SteamStats.Instance == null)
            return;

        foreach (var achievement in SteamStats.Instance.Achievements)
        {
            var view = Instantiate(ItemPrefab, Container);
            view.transform.localScale = Vector3.one;
            view.Initialize(achievement);
        }
    }

    void OnEnable()
    {
        SubscribeMenuEvents();
    }

    void OnDisable()
    {
        UnsubscribeMenuEvents();
    }
}
