/*
 * A row in the quick-race racer list showing one racer's avatar, name and player icon, plus either
 * a car preview with a strength indicator or a pedestrian icon when the racer has no car. Load
 * fills the row and picks its background from sibling parity, the human flag and the shared
 * Racer.Selected. Selecting or editing the row writes Racer.Selected. Deleting removes the racer
 * from QuickRace.Current and destroys the row. While enabled, the row listens to
 * "msg.on_quick_race_updated" to refresh its strength indicator or paint job.
 */
using Rewired;
using static SelteNia.CarStrengthIndicator;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;

public class QuickRaceRacerListItem : MonoBehaviour
{
    public const string RacerSelected = "RacerSelected";

    public Image Avatar;
    public Image MainBG;
    
    public Sprite SpriteBaseEven;
    public Sprite SpriteBaseOdd;
    public Sprite SpriteSelected;

    public Sprite SpritePlayerEven;
    public Sprite SpritePlayerOdd;

    public TMP_Text RacerName;

    public SelteNia.CarPreviewImage CarPreview;
    public GameObject PedestrianIcon;

    public SelteNia.CarStrengthIndicator StrengthIndicator;

    public PlayerIcon PlayerIcon;

    public Button EditButton;
    public Button DeleteButton;

    public Racer Racer;

    private SelteNia.OwnedCar loadedCar;

    public void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnSelect);
        EditButton.onClick.AddListener(OnEdit);
        DeleteButton.onClick.AddListener(OnDelete);
    }

    private void OnSelect()
    {
        Racer.Selected = Racer;
        Msg.Trigger("msg.on_quick_race_updated", RacerSelected);
    }

    public void Load(Racer r)
    {
        // Sibling index 0 gives even == false and so SpriteBaseEven; index 1 gives true and
        // SpriteBaseOdd.
        bool even = transform.GetSiblingIndex() % 2 == 1;
        Sprite sprite = even ? SpriteBaseOdd : SpriteBaseEven;
        
        if (r.IsHuman)
            sprite = even ? SpritePlayerOdd : SpritePlayerEven;
        // The checks run in order and each overwrites the last, so selection beats the human
        // sprite, which beats the base sprite.
        if (Racer.Selected?.Id == r.Id)
            sprite = SpriteSelected;
        if (r.PlayerNumber == 1)
            DeleteButton.gameObject.SetActive(false);

        MainBG.sprite = sprite;

        Racer = r;

        if (r.QuickRaceCar == null || r.QuickRaceCar.Car == null)
        {
            CarPreview.gameObject.SetActive(false);
            PedestrianIcon.SetActive(true);
            StrengthIndicator.gameObject.SetActive(false);
        }
        else
        {
            PedestrianIcon.SetActive(false);
            CarPreview.gameObject.SetActive(true);
            CarPreview.ExpectedPaintJob = r.QuickRaceCar.PaintJob;
            // The preview reloads only when the car object or its tuning differs from the last
            // load. With no earlier load, loadedCar is null and the first test short-circuits.
            if (loadedCar != r.QuickRaceCar || loadedCar.Tuning != r.QuickRaceCar.Tuning)
            {
                CarPreview.Load(r.QuickRaceCar, r.QuickRaceCar.PaintJob, gameObject);
                loadedCar = r.QuickRaceCar;
            }
            StrengthIndicator.gameObject.SetActive(true);
            // The indicator compares this car against the selected racer's car, or against null
            // when nothing is selected.
            StrengthIndicator.Load(r.QuickRaceCar, Racer.Selected?.QuickRaceCar);
        }

        PlayerIcon.Load(r);

        Avatar.sprite = CachedResources.LoadAvatar(r.Avatar, true);

        RacerName.SetText(r.Name);
    }

    private void OnDelete()
    {
        // Humans get a confirmation dialog that calls OnDoDelete back; AI racers are removed at
        // once.
        if (Racer.IsHuman)
            DialogInput.Instance.ShowConfirmationDialog($"Are you sure you want to remove Player {Racer.PlayerNumber}: {Racer.Name}", OnDoDelete);
        else
            OnDoDelete();
    }

    private void OnEdit()
    {
        Racer.Selected = Racer;
        Msg.Trigger("msg.on_switch_menu", "Add Racer Menu");
    }

    private void OnDoDelete(string a = null)
    {
        // With the cursor hidden, focus moves to the selectable above the delete button before
        // this row is destroyed.
        if (!Cursor.visible)
            GameInput.UINavigationCrutch.SelectObject(DeleteButton.FindSelectableOnUp());

        QuickRace.Current.Racers.Remove(Racer);
        Msg.Trigger("msg.on_quick_race_updated");
        Destroy(gameObject);
    }

    /// <summary>
    /// "CarStat" reloads the indicator when the racer has a car. "PaintJob" repaints the preview
    /// only on the selected racer's row.
    /// </summary>
    void RefreshPart(string type)
    {
        if (type == "CarStat" && Racer.QuickRaceCar != null)
            StrengthIndicator.Load(Racer.QuickRaceCar, Racer.Selected?.QuickRaceCar);
        else if (type == "PaintJob" && Racer.Selected == Racer)
            CarPreview.LoadPaintJob(Racer.QuickRaceCar.PaintJob, true, gameObject);
    }

    void OnEnable()
    {
        // The subscription follows the enabled state, so disabled rows get no updates.
        Msg.Subscribe("msg.on_quick_race_updated", RefreshPart);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_quick_race_updated", RefreshPart);
    }
}
