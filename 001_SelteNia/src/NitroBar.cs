/*
 * Draws a car's nitro level each frame once Initialize has supplied its physics: a value from 0 to
 * 1 sets the fill from 0.18 to 0.9 and turns the arrow from 180° to 0°.
 */
using SelteNia;
using UnityEngine;
using UnityEngine.UI;

public class NitroBar : MonoBehaviour {
    public Image FilledImage;
    public Transform Arrow;

    CarPhysics carPhysics;

    public void Initialize(Car car) {
        carPhysics = car.CarPhysics;
    }

    void Update() {
        if (carPhysics == null) return;

        var v = carPhysics.NitroValue;
        FilledImage.fillAmount = Mathf.Lerp(0.18f, 0.9f, v);
        Arrow.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(180, 0, v));
    }
}
