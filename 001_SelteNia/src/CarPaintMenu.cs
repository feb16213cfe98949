using SelteNia;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Paints a racer's car: opens the paint job list on the car's first paint layer and puts the
/// chosen pattern on the car, which is the racer's quick race car, an owned car, or the garage
/// card's car before it is bought.
/// </summary>
public class CarPaintMenu : MonoBehaviour
{
    private CarSO car;
    private Racer racer;
    private CampaignCarCard card;
    private bool isForQuickRace;

    public void Load(CarSO car, Racer r)
    {
        card = null;
        isForQuickRace = r.QuickRaceCar != null && r.QuickRaceCar.Id == car.Id;
        // The control that opened the menu gets the focus back when the list closes.
        GameObject sel = GameInput.UINavigationCrutch.CurrentlySelected;
        Open(car, r, sel != null ? sel.GetComponent<Selectable>() : null);
    }

    public void Load(CampaignCarCard card, Racer r)
    {
        this.card = card;
        isForQuickRace = card.IsForQuickRace;
        Open(card.Car, r, card.PaintButton);
    }

    void Open(CarSO so, Racer r, Selectable caller)
    {
        car = so;
        racer = r;
        PaintJobChoiceView.Instance.Show(so.PaintJob?.Texture[0], OnPaintJobChosen, caller);
    }

    /// <summary>
    /// A null pattern clears the layer. A blank paint job becomes a plain white one first, so that
    /// the pattern shows.
    /// </summary>
    void OnPaintJobChosen(string pattern)
    {
        CarPaintJob pj = (car.PaintJob ?? CarPaintJob.Blank).Clone();
        if (pj.IsBlank)
        {
            pj.IsBlank = false;
            pj.MainColor = pj.CarColor;
        }
        pj.Texture[0] = pattern;
        if (pattern != null)
        {
            if (pj.Color[0].a < 0.1f)
                pj.Color[0] = Color.black;
            if (pj.Scale[0] <= 0f)
                pj.Scale[0] = 1f;
            if (pj.Blend[0] <= 0f)
                pj.Blend[0] = 1f;
        }
        else
        {
            pj.Blend[0] = 0f;
        }
        Apply(pj);
    }

    /// <summary>
    /// A garage card's car takes the paint whether or not it is the racer's, so a car picked or
    /// bought after painting keeps it.
    /// </summary>
    void Apply(CarPaintJob pj)
    {
        car.PaintJob = pj;
        if (isForQuickRace)
        {
            if (racer.QuickRaceCar != null && racer.QuickRaceCar.Id == car.Id)
                SetOn(racer.QuickRaceCar, pj);
            // The tagged refresh repaints the racer's row, the untagged one the dashboard, which
            // also saves the session.
            Msg.Trigger(Msgs.ON_QUICK_RACE_UPDATED, "PaintJob");
            Msg.Trigger(Msgs.ON_QUICK_RACE_UPDATED);
        }
        else if (racer != null && racer.Owns(car))
        {
            SetOn(racer.Owned(car), pj);
            Msg.Trigger("msg.on_campaign_updated");
        }
        if (card != null)
            card.Reload(racer);
    }

    /// <summary>
    /// The owned record and the car it has resolved share the paint job, as OwnedCar.Car does.
    /// </summary>
    static void SetOn(OwnedCar owned, CarPaintJob pj)
    {
        owned.PaintJob = pj;
        if (owned.Car != null)
            owned.Car.PaintJob = pj;
    }
}
