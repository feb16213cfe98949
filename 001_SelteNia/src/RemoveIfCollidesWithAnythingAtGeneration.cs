/*
 * Removes objects that overlap each other at generation time, using a sphere query with
 * VerifyingCollider's radius. Outside the track editor, Start begins a coroutine that waits for
 * RoadCreator to report updated collider pieces, then checks each overlap. An overlapping
 * EditableObject is removed; any other overlap makes this object remove itself.
 * CheckCollisionsAndRemove is a synchronous variant for a given ObjectsEditor that only removes
 * this object. isDisabled is cleared in OnEnable and set on disable or destroy, and it stops
 * further checks.
 */
using System.Collections;
using UnityEngine;

public class RemoveIfCollidesWithAnythingAtGeneration : MonoBehaviour {

    private bool isDisabled = false;
    public SphereCollider VerifyingCollider;

    private void Start() {
        if (!GameRuntime.GetBool(Const.TrackEditor))
            StartCoroutine(CheckAndRemoveAsync());
    }

    IEnumerator CheckAndRemoveAsync() {
        while (isDisabled)
            yield break;
        // Polls every 0.1 seconds of real time, so waiting continues even when Time.timeScale is
        // 0.
        while (!RoadCreator.ColliderPiecesUpdated)
            yield return new WaitForSecondsRealtime(0.1f);
       
        var colliders = Physics.OverlapSphere(transform.position,  VerifyingCollider.radius);

        foreach (var coll in colliders) {
            CheckCollision(coll);

            if (FrameTimer.HasToYield()) {
                yield return null;
            }
        }
    }

    void CheckCollision(Collider collider) {
        if (isDisabled)
            return;
        if (!collider)
            return;
        if (collider.CompareTag("Ground"))
            return;
        if (collider.gameObject == this.gameObject)
            return;
        // Skips the parent object when it carries an ObjectGroupTemplate.
        if (collider.transform == transform.parent && collider.GetComponent<ObjectGroupTemplate>() != null)
            return;
        if (collider.TryGetComponent<EditableObject>(out var otherEditableObject)) {
            ObjectsEditor.Instance.Remove(collider.gameObject, false);
        }
        else {            
            // After this object removes itself, isDisabled makes the rest of the overlap loop
            // return at once.
            isDisabled = true;
            enabled = false;
            ObjectsEditor.Instance.Remove(this.gameObject, false);
        }
        VerifyingCollider.enabled = false;
    }

    public void CheckCollisionsAndRemove(ObjectsEditor obEd) {
        if (isDisabled)
            return;
        try {
            var colliders = Physics.OverlapSphere(transform.position, VerifyingCollider.radius);

            foreach (var collider in colliders) {
                if (collider == null)
                    continue;
                if (collider.CompareTag("Ground"))
                    continue;
                if (collider.gameObject == this.gameObject)
                    continue;
                // Unlike CheckCollision, this skips siblings that carry an ObjectGroupTemplate,
                // not the parent itself.
                if (collider.transform.parent == transform.parent && collider.GetComponent<ObjectGroupTemplate>() != null)
                    continue;
                obEd.Remove(this.gameObject, false);
            }
        }
        catch ( System.Exception e ) {
            Debug.LogErrorFormat("Failure to remove if collides: {0}: {1}", name, e.Message);
            Debug.LogException(e);
        }
    }

    private void OnDestroy() {
        isDisabled = true;
    }

    private void OnEnable() {
        isDisabled = false;
    }

    private void OnDisable() {
        isDisabled = true;
        CancelInvoke();
        StopAllCoroutines();
    }
}
