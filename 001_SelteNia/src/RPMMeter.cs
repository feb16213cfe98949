using SelteNia;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Rev counter of the player's car: the gauge fills and the needle swings with the engine's RPM
/// percent.
/// </summary>
public class RPMMeter : MonoBehaviour {
    public Image FilledImage;
    public Transform Arrow;

    public CarPhysics CarPhysics;

    void Update() {
        if (CarPhysics == null) return;

        var v = Mathf.Clamp01(CarPhysics.CurrentRPMPercent);
        FilledImage.fillAmount = v;
        Arrow.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(180, 0, v));
    }
}
