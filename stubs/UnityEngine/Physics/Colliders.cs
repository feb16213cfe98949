// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider and CapsuleCollider (the Unity engine is not available
// here): they keep their shape, and their bounds follow the transform; the physics queries read the bounds. Nothing collides.
namespace UnityEngine
{
    public class Collider : Component
    {
        Bounds shape;
        int shapeAt = -1;

        public Collider() { Physics.Changed(this); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // As in Unity, empty while the collider is disabled or its object inactive. Worked out again once the shape or a
        // transform above it has changed.
        public Bounds bounds
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return default;
                return Shape;
            }
        }
        // The bounds as they stand, enabled or not.
        internal Bounds Shape
        {
            get
            {
                if (shapeAt < 0 || transform.ChangedAfter(shapeAt)) (shape, shapeAt) = (WorldShape(), Transform.changes);
                return shape;
            }
        }
        internal virtual Bounds WorldShape() => new Bounds(transform.position, Vector3.zero);
        internal void Reshaped()
        {
            shapeAt = -1;
            Physics.Changed(this);
        }

        internal override Object CloneShallow()
        {
            var copy = (Collider)base.CloneShallow();
            copy.Reshaped();
            return copy;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 centerValue, sizeValue = Vector3.one;
        public Vector3 center { get => centerValue; set { centerValue = value; Reshaped(); } }
        public Vector3 size { get => sizeValue; set { sizeValue = value; Reshaped(); } }
        internal override Bounds WorldShape() => WorldBounds.Of(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        Vector3 centerValue;
        float radiusValue = 0.5f;
        public Vector3 center { get => centerValue; set { centerValue = value; Reshaped(); } }
        public float radius { get => radiusValue; set { radiusValue = value; Reshaped(); } }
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
        Vector3 centerValue;
        float radiusValue = 0.5f, heightValue = 2f;
        public Vector3 center { get => centerValue; set { centerValue = value; Reshaped(); } }
        public float radius { get => radiusValue; set { radiusValue = value; Reshaped(); } }
        public float height { get => heightValue; set { heightValue = value; Reshaped(); } }
        internal override Bounds WorldShape() => WorldBounds.Of(transform, center, new Vector3(2f * radius, Mathf.Max(height, 2f * radius), 2f * radius));
    }
}
