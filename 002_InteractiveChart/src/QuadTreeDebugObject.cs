/*
 * Lets a scene object be stored in a QuadTree, keyed by its world x and y.
 */
using UnityEngine;


public class QuadTreeDebugObject : MonoBehaviour, IQuadable {
    public Vector2 GetPosition() {
        return transform.position;
    }
}
