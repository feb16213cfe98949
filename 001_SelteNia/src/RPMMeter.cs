using SelteNia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Rev counter of the player's car: the gauge fills and the needle swings with the engine's RPM
/// percent, and the gear shows as R, N or its number.
/// </summary>
public class RPMMeter : MonoBehaviour {
    public Image FilledImage;
    public Transform Arrow;
    public TMP_Text GearText;

    public CarPhysics CarPhysics;

    int shownGear = -1;
    bool shownReverse;

    void Update() {
        if (CarPhysics == null) return;

        var v = Mathf.Clamp01(CarPhysics.CurrentRPMPercent);
        if (FilledImage != null) FilledImage.fillAmount = v;
        if (Arrow != null) Arrow.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(180, 0, v));

        if (GearText == null) return;
        // The text is rewritten only when the gear changes.
        if (shownGear == CarPhysics.CurrentGear && shownReverse == CarPhysics.IsReverseGear) return;
        shownGear = CarPhysics.CurrentGear;
        shownReverse = CarPhysics.IsReverseGear;
        GearText.SetText(shownReverse ? "R" : shownGear == 0 ? "N" : shownGear.ToString());
    }
}
