// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider and CapsuleCollider (the Unity engine is not available
// here): they keep their shape, and their bounds follow the transform; nothing collides.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // As in Unity, empty while the collider is disabled or its object inactive.
        public Bounds bounds => enabled && gameObject.activeInHierarchy ? WorldShape() : default;
        internal virtual Bounds WorldShape() => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds WorldShape() => WorldBounds.Of(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds WorldShape()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
        }
    }

    // Upright along the local Y axis, as Unity's default direction.
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override Bounds WorldShape() => WorldBounds.Of(transform, center, new Vector3(2f * radius, Mathf.Max(height, 2f * radius), 2f * radius));
    }
}
