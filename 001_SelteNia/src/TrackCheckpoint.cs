/*
 * Trigger checkpoints along the track: each reports car entries to Checkpoints by its Number,
 * while static members share Points, Count and the last disabled number across all instances. The
 * distance helpers sum straight hops between consecutive points, wrapping past the last one. The
 * overlap and intersection checks turn off colliders that sit too close together.
 */
using UnityEngine;
using SelteNia;

public class TrackCheckpoint : MonoBehaviour
{
    public static int Count;
    /// <summary>
    /// Shared by every checkpoint; DisableIfPossible updates it so unforced disables skip
    /// consecutive numbers.
    /// </summary>
    public static int LastDisabledNumber = 0;
    public static float DistanceBetweenPoints;
    public static TrackCheckpoint[] Points;

    float radius;
    public CapsuleCollider Col;
    public int Number;
    Vector2 position;

    /// <summary>
    /// Return the distance between the given points' indexes. If one of the numbers is -1, return 0 and does not complain. Only if 
    /// one of the points do not exist, it logs an error.
    /// </summary>
    public static float DistanceBetweenDirect(int point1, int point2) {
        if (point1 == point2 || point1 == -1 || point2 == -1) {
            return 0;
        }

        var len = Points.Length;
        if (len <= point1 || len <= point2) {
            Debug.LogErrorFormat("Trying to get distance between direct points for out of bound point: Len: {0}, p1 {1} p2 {2}", len, point1, point2);
            return 0;
        }

        var p1 = Points[point1];
        var p2 = Points[point2];
        return Vector2.Distance(p1.gameObject.transform.position, p2.gameObject.transform.position);
    }

    public static float DistanceBetweenOnTrack(int point1, int point2) {
        // A -1 index is treated as checkpoint 0.
        if (point1 == -1) point1 = 0;
        if (point2 == -1) point2 = 0;

        if (point1 == point2) {
            return 0;
        }

        var dist = 0f;
        int i, end;

        if (point1 < point2) {
            for (i = point1, end = point2; i < end; i++) { //p1 is next to p2
                dist += DistanceBetweenDirect(i, i + 1);
            }
        } else {
            // Going backwards wraps around: with Count 5, going from 3 to 1 sums the hops 3→4, 4→0
            // and 0→1.
            for (i = point1, end = Count - 1; i < end; i++) {
                dist += DistanceBetweenDirect(i, i + 1);
            }
            dist += DistanceBetweenDirect(Count - 1, 0);

            for (i = 0, end = point2; i < end; i++) {
                dist += DistanceBetweenDirect(i, i + 1);
            }
        }

        return dist;
    }

    private void OnTriggerEnter(Collider other) {
        // Only colliders that carry a Checkpoints component are reported, with this checkpoint's
        // Number.
        if (other.TryGetComponent(out Checkpoints checkpoint)) {
            checkpoint.OnEnterCheckpoint(Number);
        }
    }

    public void DestroyDelayed() {
        Destroy(gameObject);
    }

    public void Initialize(int num) {
        Number = num;
        name = "TrackCheckpoint_" + num;
        // The check reads transform.position, so the position at call time decides whether the
        // checkpoint is disabled.
        DisableIfTooCloseToIntersection();
    }

    void DisableIfTooCloseToIntersection() {
        var points = Track.Current.pc.path.GetIntersectionPoints;
        if (points.Count == 0) {
            return;
        }


        for (int i = 0; i < points.Count; i++) {
            var p = points[i];
            // Within 1.2 track widths of any intersection the disable is forced; with
            // ExpectedWidth 10 that is 12 units. Checkpoint 0 is still kept by DisableIfPossible.
            if (Vector2.Distance(transform.position, p) < Track.Current.pc.path.ExpectedWidth * 1.2f) {
                DisableIfPossible(true);
            }
        }
    }

    public void Resize(float width) {
        Col.height  = width * 0.95f;
        Col.radius  = 0.5f; //I can't understand why but every change of this radius seems to be DOUBLE what it's intended to be
        // This value is twice the width and serves only as HasOverlapWith's distance cutoff; it is
        // not the collider radius.
        radius      = width * 2f;
    }

    public void RepositionAt(Vector2 loc, Vector2 prevPoint, Vector2 nextPoint, int i, int cpLen) {
        transform.position = loc;

        var dir = Vector2.zero;

        var zOffset = 0f;
        if (i == 0) { //first, follow by its next place
            dir = nextPoint - loc;
        } else if (i == cpLen - 1) { //last, follow by next place
            dir = nextPoint - loc;
        } else {
            // Averaging the directions to both neighbours points into a bend, hence the -90
            // offset; on a straight line they cancel to zero and the direction to the previous
            // point is used.
            dir = (nextPoint - loc) + (prevPoint - loc);
            dir /= 2f;

            if (dir != Vector2.zero) {

                zOffset = -90;
            } else {
                dir = prevPoint - loc;
            }
        }

        // Atan2(x, y) measures from +Y toward +X, so dir (1, 0) gives 90 degrees, applied as a
        // rotation around -Z.
        var a = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.AngleAxis(a + zOffset, Vector3.back);

        position = loc;
    }

    public override string ToString() {
        return string.Format("TrackCP: {0} -> {1}, radius: {2}", Number, position, radius);
    }

    public float DistanceTo(TrackCheckpoint other) {
        return Vector2.Distance(position, other.position);
    }

    public bool HasOverlapWith(TrackCheckpoint other, int minNumberDiff) {
        if (other.Number == Number) {
            return false;
        }

        var a = Number;
        var b = Mathf.Abs(other.Number - a);
        // Numbers closer than minNumberDiff, also counted around the wrap, never overlap: with
        // Count 20 and minNumberDiff 3, numbers 1 and 19 differ by 18, but 20 - 18 = 2, so the
        // result is false.
        if ((b < minNumberDiff || Count - b < minNumberDiff)) {
            return false;
        }

        if (Vector2.Distance(other.position, position) > radius) {
            return false;
        }

        if (other.Col.bounds.Intersects(Col.bounds)) {
            // Euler z values lie in 0..360, so 350 and 260 give 90 and are skipped, while 10 and
            // 350 give 340.
            float angle = Mathf.Abs(other.transform.localEulerAngles.z - transform.localEulerAngles.z);

            if (angle > 70f && angle < 110f) return false; // one followed by other, their overlap is intended

            return true;
        } else return false;
    }

    public bool FixOverlapWith(TrackCheckpoint other) {

        if (other.Number == Number) {
            return false;
        }

        if (!Col.enabled || !other.Col.enabled) {
            return false;
        }

        // Squared distance 200 is about 14 units.
        if ((transform.position - other.transform.position).sqrMagnitude > 200) { //~14m
            return false;
        }

        var c1 = Col.bounds;

        // Expand grows the size by 1.1 units, and the box takes only this checkpoint's rotation.
        c1.Expand(1.1f);
        var query = Physics.OverlapBox(c1.center, c1.extents, transform.localRotation);

        bool hasColl = false;
        for (int i = 0; i < query.Length; i++) {
            if (query[i] == other.Col) {
                hasColl = true;
            }
        }

        if (hasColl) {
            // Both are disabled; force applies when either is checkpoint 0, yet checkpoint 0
            // itself always stays enabled.
            bool force = Number == 0 || other.Number == 0; // from 0 to X disable, or from X to 0 disable
            other.DisableIfPossible(force);
            DisableIfPossible(force);
            return true;
        }

        return false;
    }

    void OnDrawGizmos() {
        Gizmos.DrawWireCube(Col.bounds.center, Col.bounds.extents * 2);
    }

    public void DisableIfPossible(bool force) {
        if (Number == 0) { //don't disable first one
            return;
        }

        // An unforced disable skips the number right after the last disabled one: with
        // LastDisabledNumber 4, checkpoint 5 stays enabled, while checkpoint 6 is disabled and
        // sets it to 6.
        if (force || Number > LastDisabledNumber + 1) {
            Col.enabled = false;
            LastDisabledNumber = Number;
        }
    }
}
