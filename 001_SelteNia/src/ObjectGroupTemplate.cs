/*
 * Describes a placeable group of track objects: which surfaces it may be placed on, its radius,
 * and how its collider, child track objects and driveable bodies behave while it is waiting to be
 * added.
 */
using UnityEngine;

/// <summary>
/// The high execution order makes this component's Start run after scripts with the default order.
/// </summary>
[DefaultExecutionOrder(1000)]
public class ObjectGroupTemplate : MonoBehaviour, ITrackObject
{
    // Sets whether a surface is compatible only
    // with listed surfaces (exclusive) or if it isnt
    // compatible with the listed surfaces (inclusive).
    public TrackData.Surface[] CompatibleSurfaces;
    public TrackData.Surface[] IncompatibleSurfaces;
    /// <summary>
    /// Returned by GetRadius; serialized with a default of 100.
    /// </summary>
    [SerializeField] private float radius = 100;
    public bool CanSetRandomRotation;
    public int MaxDistanceToTrack = 100;

    public bool IsCompatibleWith(TrackData.Surface surface)
    {
        // A non-empty compatible list acts as a whitelist, and IncompatibleSurfaces is then
        // ignored.
        if (CompatibleSurfaces != null && CompatibleSurfaces.Length > 0)
        {
            for (int i = 0; i < CompatibleSurfaces.Length; i++)
            {
                if (CompatibleSurfaces[i] == surface)
                    return true;
            }
            return false;
        }

        // With no whitelist, every surface is accepted unless it appears in this list; if both
        // lists are null or empty, everything is compatible.
        if (IncompatibleSurfaces != null)
        {
            for (int i = 0; i < IncompatibleSurfaces.Length; i++)
            {
                if (IncompatibleSurfaces[i] == surface)
                    return false;
            }
        }
        return true;
    }

    // Disables this template and its collider unless experimental features are on.
    private void Start()
    {
        if (!GameRuntime.GetBool(Const.EXPERIMENTAL))
        {
            enabled = false;
            GetComponent<Collider>().enabled = false;
        }
    }

    public void SetPendingAddition(bool pending)
    {
        // The group's own collider is off while pending and on again once placed.
        GetComponent<Collider>().enabled = !pending;
        // GetComponentsInChildren includes this object's own components, so the check below skips
        // this template to avoid calling itself.
        ITrackObject[] childObjects = GetComponentsInChildren<ITrackObject>();
        for (int i = 0; i < childObjects.Length; i++)
        {
            if (this != childObjects[i])
                childObjects[i].SetPendingAddition(pending);
        }
        TestDriveable[] drivables = GetComponentsInChildren<TestDriveable>();
        for (int i = 0; i < drivables.Length; i++)
        {
            // Pending driveables get non-kinematic rigidbodies, and placed ones get kinematic
            // rigidbodies.
            drivables[i].Rb.isKinematic = !pending;
        }
    }

    public float GetRadius()
    {
        return radius;
    }
}
