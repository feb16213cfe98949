/*
 * Generic track prop: Awake caches all child colliders, so SetPendingAddition can turn every one
 * off while the prop is pending and back on after. GetRadius reports the inspector-set Radius.
 */
using SelteNia;
using UnityEngine;

public class PropWithRigidbody : MonoBehaviour, ITrackObject {
    Collider[] Cols;
    Rigidbody rb;
    public float Radius = 10;
    bool isPendingAddition;
    void Awake() {
        Cols = GetComponentsInChildren<Collider>();
        rb = GetComponent<Rigidbody>();
    }
    void OnCollisionEnter(Collision other) {
        if (isPendingAddition) {
            return;
        }
        if (other.gameObject == gameObject) {
            return;
        }
    }
    public void SetPendingAddition(bool pending) {
        isPendingAddition = pending;
        foreach (Collider c in Cols) {
            c.enabled = !pending;
        }
    }
    public float GetRadius() {
        return Radius;
    }
}
