// Stand-in for UnityEngine.Rigidbody2D (the Unity engine is not available here): the game only places 2D bodies and reads
// their position, so this one keeps its settings and reads its position from the transform; it does not move on its own.
namespace UnityEngine
{
    public sealed class Rigidbody2D : Component
    {
        public bool isKinematic { get; set; }
        public Vector2 centerOfMass { get; set; }
        public Vector2 position => transform.position;
    }
}
