using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class BattleAreaWall : MonoBehaviour
{
    private static BattleAreaWall instance;

    public BattleWall WallPrefab;
    public Transform Container;
    public float AngleFactor = 20f;

    public const int MinWallRadius = 250;
    private float sqrWallDistanceToCenter;
    private Vector2 center;
    private bool doShrink;

    /// <summary>
    /// These static accessors assume an enabled instance; after OnDisable, instance is null and the
    /// read throws.
    /// </summary>
    public static float SqrDistance => instance.sqrWallDistanceToCenter;
    public static Bounds CurrentBounds;

    /// <summary>
    /// Only spawns beyond 90% of the current wall distance are pulled toward the centre, scaled by
    /// time left. Example: with half the time left, the point lands at 45% of the way from centre
    /// to spawn.
    /// </summary>
    public static Vector2 AdjustSpawnPoint(Vector2 spawnPoint) {
        //It should look like a spiral shrinking inwards, to do that just need to get the point between the center of the Battle area and the spawn
        //point and multiply it with the time left to the point of battle ends
        if (Vectors.QuickSqrMagnitude(spawnPoint, instance.center) > instance.sqrWallDistanceToCenter * 0.9f) {
            return Vector2.Lerp(instance.center, spawnPoint, BattleTracker.TimeLeftPercent * 0.9f);
        }

        return spawnPoint;
    }

    public static bool IsOutside(Vector2 position) {
        // Nobody counts as outside for the first 10 s after level load, while the wall is still
        // being built.
        if (Time.timeSinceLevelLoad < 10f) {
            return false;
        }

        return Vectors.QuickSqrMagnitude(position, instance.center) > instance.sqrWallDistanceToCenter;
    }

    private void OnPlayMode(bool isPlayMode) {
        if (!RaceMode.IsBattle) {
            return;
        }
        //They can exceed 250 units here (or maybe we do not need to make them 250 anymore, but the battle wall may not spawn too far away from center)
        var battleBounds = Track.Current.pc.path.TrackBounds;
        center = battleBounds.center;
        // Shrinking runs only while play mode is on; leaving play mode stops it and removes the
        // walls.
        doShrink = isPlayMode;
        if (isPlayMode) {
            BuildTheWall(battleBounds);
        } else {
            DestroyTheWall();
        }
    }

    private void Update() {
        if (!RaceMode.IsBattle || !doShrink) {
            return;
        }
        //Every frame the children we built on OnPlayMode are moved between the center and their initial position by the time left
        for (var i = 0; i < Container.childCount; i++) {
            var child = Container.GetChild(i);
            // The first child sets the wall distance for the whole ring, measured before this
            // frame's move, so it lags one frame.
            if (i == 0) {
                //But we change the wallDistanceToCenter only for the first child, otherwise it will just lerp outside the circle.
                var localPosition = child.localPosition;
                sqrWallDistanceToCenter = Vectors.QuickSqrMagnitude((Vector2)localPosition, center);
                // Shrinking stops below a squared distance of 2500, a 50-unit radius, and leaves
                // the walls where they are.
                if (sqrWallDistanceToCenter < 2500f) {
                    doShrink = false;
                    return;
                }
            }

            var wall = child.GetComponent<BattleWall>();
            child.localPosition = Vector2.Lerp(center, wall.InitialPosition, BattleTracker.TimeLeftPercent);
        }
    }

    private void BuildTheWall(Bounds bounds) {
        //So, from my first experiments, the 'Battle Area' is NEVER a circle, it's not even close symmetric (and not just in the demo, this happens on normal races converted to a Battle Wall).
        //Becomes a bad experience trying to make it so.

        //So what we can do instead is to build our walls first from the very edge of the 'Battle Area' AABB Bounds, and then lower its distance from center
        //until we get the right size the wall needs to be. 

        //reduce its size by a quarter every iteration
        const float MaxDesiredRadius = 90000f;
        // This compares the squared diagonal of the full size. Each pass scales the extents by
        // 0.75 until the diagonal is at most 300.
        while (bounds.size.sqrMagnitude > MaxDesiredRadius) {
            bounds = new Bounds(bounds.center, bounds.extents * 0.75f);
        }

        //Since right now we are just creating a wall that is always larger than the 'Battle Area' bounds, we just need to use the Angle between one of the points of the
        //AABB (to given the correct rotation) and our number of walls to build an immutable wall;

        Vectors.SignedAnglesBetween(Vector3.zero, bounds.center + bounds.extents, bounds.center);

        //This is scaling our distance to wall from center, to something larger than anticipated.
        var direction = bounds.extents.normalized * Mathf.Max(MinWallRadius, bounds.extents.magnitude * 1.2f);
        CurrentBounds = new Bounds(bounds.center, direction * 2);
        
        //So we need to calculate how to rotate our new direction vector.
        var stepAngle = AngleFactor / direction.magnitude;

        //Create all the walls
        for(float ang = 0; ang < 360; ang += stepAngle) {
            var pos = bounds.center + (Quaternion.Euler(0, 0, ang) * direction);
            var localRotation = Quaternion.LookRotation(bounds.center - pos, Vector3.back);
            var wall = Instantiate(WallPrefab, pos, localRotation) as Component;
            //wall must be inside parent for moving animation
            wall.transform.SetParent(Container);
            wall.transform.Rotate(Vector3.right, 90, Space.Self);
        }

    }

    private void DestroyTheWall() {
        foreach (var wall in Container.GetComponentsInChildren<Wall>()) {
            Destroy(wall.gameObject);
        }
    }

    void OnEnable() {
        instance = this;
        Msg.SubscribeBool("msg.on_play_mode", OnPlayMode);
    }

    void OnDisable() {
        instance = null;
        Msg.UnsubscribeBool("msg.on_play_mode", OnPlayMode);
    }
}
