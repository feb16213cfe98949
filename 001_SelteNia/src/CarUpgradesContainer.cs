/*
 * Passes a car tuning to five upgrade buttons in a fixed order: engine, turbo, transmission, aero
 * and grip. It also switches all of them interactable together, so `Buttons` must hold at least
 * five entries.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CarUpgradesContainer : MonoBehaviour 
{
    public CarUpgradeButton[] Buttons;

    public void Interactable(bool yes)
    {
        foreach (CarUpgradeButton b in Buttons)
            b.Interactable(yes);
    }

    public void Load (SelteNia.CarTuning tuning, Racer r)
    {
        Buttons [0].Load (tuning.Engine, r);
        Buttons [1].Load (tuning.Turbo, r);
        Buttons [2].Load (tuning.Transmission, r);
        Buttons [3].Load (tuning.Aero, r);
        Buttons [4].Load (tuning.Grip, r);
    }
}
