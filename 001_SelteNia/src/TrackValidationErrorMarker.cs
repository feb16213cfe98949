/*
 * Empty component that TrackValidator spawns as markers and later finds in order to destroy them.
 */
using UnityEngine;

public class TrackValidationErrorMarker : MonoBehaviour
{
    
}
