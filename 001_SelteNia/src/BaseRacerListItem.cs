/*
 * One row of a racer list. Load fills position, name, kills, points and avatar from a racer,
 * colours the row, and wires the button so a click sets Racer.Selected and opens "Show Racer
 * Menu". Subclasses add their own columns through LoadStats, which Load calls after the shared
 * fields.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class BaseRacerListItem : MonoBehaviour, ILoadableRacerListItem {
    public Sprite BGPlayerOdd;
    public Sprite BGPlayerEven;
    public Sprite BGOdd;
    public Sprite BGEven;
    public GameObject DeadOverlay;
    public Image Background;
    public Button ItemButton;
    public TMP_Text Pos;
    public TMP_Text Name;
    public TMP_Text Kills;
    public TMP_Text Points;
    public Image AvatarImage;
    protected Racer racer;

    /// <summary>
    /// Scale is reset to one after reparenting because SetParent keeps the world scale by default.
    /// </summary>
    public void SetParent(Transform t) {
        transform.SetParent(t);
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// seq is zero-based and shown as seq+1. Even seq uses the Even sprite, and human racers use
    /// the player sprite pair, so rows alternate within each pair.
    /// </summary>
    public void Load(Racer r, int seq, bool showTotalPoints) {
        Pos.SetText((seq + 1).ToString());
        name = "RacerListItem_" + r.Name;
        racer = r;
        DeadOverlay.SetActive(r.IsDead);
        AvatarImage.sprite = CachedResources.LoadAvatar(r.Avatar, true);
        Name.SetText(r.Name);
        Kills.SetText(racer.Kills.ToString());
        if (showTotalPoints)
            Points.SetText(racer.PointsTotal.ToString());
        else
            Points.SetText(racer.PointsCurrent.ToString());
        LoadStats();
        ItemButton.onClick.AddListener(ShowRacer);
        if (r.IsHuman) {
            if (seq % 2 == 0)
                Background.sprite = BGPlayerEven;
            else
                Background.sprite = BGPlayerOdd;
        } else {
            if (seq % 2 == 0)
                Background.sprite = BGEven;
            else
                Background.sprite = BGOdd;
        }
    }

    void ShowRacer() {
        Racer.Selected = racer;
        Msg.Trigger("msg.on_switch_menu", "Show Racer Menu");
    }

    protected abstract void LoadStats();
}
