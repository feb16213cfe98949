using UnityEngine;

/// <summary>
/// One of the road pieces that RoadCreator lays along the path every half road width, linked to
/// its neighbours (a ring on a closed track); the AI walks the pieces through Next.
/// </summary>
public class TrackColliderPiece : MonoBehaviour
{
    public TrackColliderPiece Previous;
    public TrackColliderPiece Next;
    public float DistanceToNext;

    /// <summary>
    /// Kept apart from the transform, so that a piece made with new (no GameObject) still answers.
    /// </summary>
    public Vector2 Position { get; private set; }
    public Quaternion Rotation { get; private set; } = Quaternion.identity;

    public void Initialize(int index)
    {
        name = "TrackColliderPiece_" + index;
    }

    /// <summary>
    /// Stands on point facing next (up along the road, as the cars).
    /// </summary>
    public void RepositionAt(Vector2 point, Vector2 next)
    {
        Position = point;
        Rotation = Quaternion.FromToRotation(Vector3.up, next - point);
        transform.position = point;
        transform.rotation = Rotation;
    }

    /// <summary>
    /// The collider spans the road across and reaches the next piece along.
    /// </summary>
    public void Resize(float roadWidth)
    {
        var box = GetComponent<BoxCollider>();
        if (box != null) box.size = new Vector3(roadWidth, DistanceToNext, box.size.z);
    }
}
