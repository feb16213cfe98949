/*
 * Reacts to hits while intact and not pending placement. A hit above TipOverSpeedKMH, or from a
 * ColdWeapon-tagged object, calls SetUpright(false), and if a car did it, a speed-boost message
 * with value 10 goes to that car. Leaving an editor test drive calls SetUpright(true).
 */
using SelteNia;
using UnityEngine;

public class OldHut : MonoBehaviour, ITrackObject {
    public HittableObject Hittable;
    public float TipOverSpeedKMH = 30f;
    public ParticleSystem HitParticleSystem;
    bool isIntact = true;
    public bool IsPendingAddition;
    const string ColdWeaponTag = "ColdWeapon";
    bool isSubscribed;

    void Awake()
    {
        SetUpright(true, 10f);
    }
    void SetUpright(bool upright, float speedKMH = 10f) {
    }

    void Consume() {
        if (!Hittable.IsConsumed) {
            Hittable.Consume(null);
        }
    }

    void OnCollisionEnter(Collision other) {
        if (!isIntact) {
            return;
        }
        if (IsPendingAddition) {
            return;
        }
        if (other.gameObject == gameObject) {
            return;
        }
        float relVel = other.relativeVelocity.magnitude * 10.799999f;
        // Hits from bodies without a rigidbody or with mass under 3 count at a fifth of their
        // speed, so light objects rarely pass the threshold.
        if (!other.rigidbody || other.rigidbody.mass < 3f) {
            relVel *= 0.2f;
        }
        if (relVel > TipOverSpeedKMH || other.gameObject.CompareTag(ColdWeaponTag)) {
            SetUpright(false, relVel);
            if (other.gameObject.CompareTag("Car")) {
                Msg.Trigger("msg.on_car_speed_boost", other.gameObject,10);
            }
        }
    }
    public void SetPendingAddition(bool pending) {
        // Disabling the collider while pending keeps placement from producing hits.
        GetComponent<Collider>().enabled = !pending;
        IsPendingAddition = pending;
    }
    public float GetRadius() {
        return 3f;
    }
    void OnTestDrive(bool isTestDrive, bool isAi) {
        if (!isTestDrive) {
            SetUpright(true, 10f);
        }
    }
    void OnEnable() {
        if (!isSubscribed) {
            isSubscribed = true;
            Msg.SubscribeBool(Msg.ON_ED_TEST_DRIVE, OnTestDrive);
        }
    }
    private void OnDestroy() {
        Msg.UnsubscribeBool(Msg.ON_ED_TEST_DRIVE, OnTestDrive);
    }
}
