/*
 * Holds a check that looks for colliders on the Track layer within MaxDistanceToTrack, triggers
 * included. If none are found, it disables the object's colliders, destroys them one second later
 * and removes its Rigidbody. Start returns early in track editing mode.
 */
using UnityEngine;

public class PhysicsBasedProp : MonoBehaviour {
    public float MaxDistanceToTrack = 7f;

    private readonly string[] raceTrackLayers = new string[] { "Track" };

    private void CheckIfPhysicsAreNeeded() {
        bool hasSomethingToAlignWith = false;
        if (Physics.CheckSphere(transform.position, MaxDistanceToTrack, LayerMask.GetMask(raceTrackLayers), queryTriggerInteraction: QueryTriggerInteraction.Collide)) {
            hasSomethingToAlignWith = true;
        }
        if (!hasSomethingToAlignWith) {
            foreach (var coll in GetComponents<Collider>()) {
                coll.enabled = false;
                Destroy(coll, 1);
            }
            var rigidbody = GetComponent<Rigidbody>();
            if (rigidbody != null) {
                Destroy(rigidbody);
            }
        }
    }



    private void Start() {
        if (TrackEditor.IsEditingMode) {
            return;
        }
    }
}
