/*
 * Track object whose radius comes from a serialized field; pending addition does nothing.
 */
using UnityEngine;

public class CitySquare : EditableObject, ITrackObject
{
    [SerializeField]
    private float radius;

    public float GetRadius() {
        return radius;
    }

    public void SetPendingAddition(bool pending) {
        
    }
}
