// Part of the Unity engine stand-in (the Unity engine is not available here): the world-space box that encloses a local box
// under a transform, as renderers' and colliders' bounds are.
namespace UnityEngine
{
    internal static class WorldBounds
    {
        internal static Bounds Of(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 e = size * 0.5f;
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
    }
}
