/*
 * Each frame cancels the parent's local z rotation by applying its negative.
 */
using UnityEngine;


public class RotationCompensator : MonoBehaviour {
    private Transform par;

    void Start() {
        par = this.transform.parent;
    }

    public void Update() {
        this.transform.localRotation = Quaternion.Euler(0, 0, -par.localEulerAngles.z);
    }
}
