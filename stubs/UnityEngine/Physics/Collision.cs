// Stand-in for UnityEngine's Collision and ContactPoint (the Unity engine is not available here): nothing collides, so the
// engine makes none; the types are there for the game's collision handlers.
namespace UnityEngine
{
    public struct ContactPoint
    {
        internal ContactPoint(Vector3 point) { this.point = point; }

        public Vector3 point { get; }
    }

    public class Collision
    {
        readonly ContactPoint[] contacts = new ContactPoint[0];

        public Collision() { }

        // What the host hands to a collision handler when it delivers a contact (Host.Collide), touching at one point.
        internal Collision(Collider collider, Vector3 relativeVelocity, Vector3 contactPoint)
        {
            contacts = new[] { new ContactPoint(contactPoint) };
            this.collider = collider;
            rigidbody = collider != null ? collider.attachedRigidbody : null;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider collider { get; }
        public Rigidbody rigidbody { get; }
        public Vector3 relativeVelocity { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;

        public ContactPoint GetContact(int index) => contacts[index];
    }
}
