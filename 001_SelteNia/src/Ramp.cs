/*
 * Launches initialized cars that enter on the Car layer, adding an upward impulse along the ramp's
 * up axis. The impulse is fixed in time attack and random otherwise. The car then jumps above 40
 * km/h or falls off below that, and player cars also trigger the ramps tutorial.
 */
using SelteNia;
using UnityEngine;

public class Ramp : MonoBehaviour, ITrackObject {
    int carLayer;
    public bool GivesBoost;
    void Start() {
        carLayer = LayerMask.NameToLayer("Car");
    }

    public void SetPendingAddition(bool pending) {
        var cols = GetComponentsInChildren<BoxCollider>();
        foreach (BoxCollider col in cols) {
            col.enabled = !pending;
        }
    }

    public float GetRadius() {
        return 2f;
    }

    void OnDrawGizmos() {
        // Draws the first BoxCollider's bounds; doubling the extents gives the full size.
        Bounds b = GetComponent<BoxCollider>().bounds;
        Gizmos.DrawWireCube(b.center, b.extents * 2);
    }

    void OnTriggerEnter(Collider other) {
        if (other.gameObject.layer == carLayer) {
            Car car = other.gameObject.GetComponent<Car>();
            if (!car.Initialized) {
                return;
            }
            if (car.IsPlayer) {
                StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.RAMPS, 5f, true));
            }
            if (GivesBoost)
            {
                // Boost ramps push with 150, or 150–300 outside time attack; plain ramps use 50,
                // or 50–100.
                float jumpNormal = 150f;
                if (!RaceMode.IsTimeAttack)
                {
                    jumpNormal = Random.Range(150f, 300f);
                }
                other.attachedRigidbody.AddForce(transform.up * jumpNormal, ForceMode.Impulse);
            }
            else
            {
                float jumpNormal = 50f;
                if (!RaceMode.IsTimeAttack)
                {
                    jumpNormal = Random.Range(50f, 100f);
                }
                other.attachedRigidbody.AddForce(transform.up * jumpNormal, ForceMode.Impulse);
            }


            if (car.CarPhysics.SpeedKMH > 40) {
                car.Jump();
            }
            else {
                car.FallOff();
            }
        }
    }
}
