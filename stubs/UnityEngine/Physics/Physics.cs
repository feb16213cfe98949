// Stand-in for UnityEngine's Physics queries, RaycastHit and QueryTriggerInteraction (the Unity engine is not available
// here): the overlap, check and ray queries answer from the world bounds of the enabled colliders on active objects
// whose layer is in the mask (a trigger only when the query collides with triggers; UseGlobal does, as Unity's default
// setting). A ray does not hit a collider that it starts inside, as in Unity. There is no collision response and no
// contact: the host delivers contacts (Host.Collide, Host.Trigger). IgnoreCollision has no effect; the bounds always
// follow the transforms, so syncing has nothing to do. autoSyncTransforms keeps what is set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, float distance, Vector3 normal)
        {
            this.collider = collider;
            this.distance = distance;
            this.normal = normal;
        }

        public Collider collider { get; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public float distance { get; }
        public Vector3 normal { get; }
    }

    public static class Physics
    {
        const int AllLayers = ~0;

        public static bool autoSyncTransforms { get; set; } = true;

        public static void SyncTransforms() { }
        public static void IgnoreCollision(Collider collider1, Collider collider2) { }
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore) { }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = Hits(ray, maxDistance, layerMask, queryTriggerInteraction).FirstOrDefault();
            return hitInfo.collider != null;
        }
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Fill(Hits(ray, maxDistance, layerMask, queryTriggerInteraction), results);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Sphere(position, radius, layerMask, queryTriggerInteraction).Any();
        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Sphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results) =>
            OverlapSphereNonAlloc(position, radius, results, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Fill(Sphere(position, radius, layerMask, queryTriggerInteraction), results);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents, Quaternion.identity);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            Vector3[] own = { orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward };
            Vector3 reach = Abs(own[0]) * halfExtents.x + Abs(own[1]) * halfExtents.y + Abs(own[2]) * halfExtents.z;
            return Colliders(new Bounds(center, reach * 2f), AllLayers, QueryTriggerInteraction.UseGlobal, b => BoxTouches(b, center, halfExtents, own)).ToArray();
        }
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask)
        {
            var area = new Bounds(point0, Vector3.zero);
            area.Encapsulate(point1);
            area.Expand(2f * radius);
            return Fill(Colliders(area, layerMask, QueryTriggerInteraction.UseGlobal, b => SegmentSqrDistance(b, point0, point1) <= radius * radius), results);
        }

        static IEnumerable<Collider> Sphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction triggers) =>
            Colliders(new Bounds(position, Vector3.one * (2f * radius)), layerMask, triggers, b => SqrDistance(b, position) <= radius * radius);

        // The colliders filed near the area (see the index below) that touch it and that the query takes.
        static IEnumerable<Collider> Colliders(Bounds area, int layerMask, QueryTriggerInteraction triggers, Func<Bounds, bool> touches)
        {
            Refresh();
            foreach ((Collider c, Bounds b) in Filed(area))
            {
                if (touches(b) && c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && triggers == QueryTriggerInteraction.Ignore) && c.gameObject.activeInHierarchy)
                    yield return c;
            }
        }

        // The index: each collider's bounds are filed under the cells of the plane (x, y) that they cover (those that cover
        // very many in a list of their own), and filed again (or taken out) once the collider is made, reshaped or destroyed
        // or a transform above it has changed.
        const float CellSize = 8f;
        const int MaxCells = 256;
        static readonly Dictionary<(int, int), Dictionary<Collider, (Bounds b, int x0, int y0)>> cells = new Dictionary<(int, int), Dictionary<Collider, (Bounds, int, int)>>();
        static readonly Dictionary<Collider, Bounds> large = new Dictionary<Collider, Bounds>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<Collider, (int x0, int y0, int x1, int y1)?> filed = new Dictionary<Collider, (int, int, int, int)?>(ReferenceEqualityComparer.Instance);
        static readonly HashSet<Collider> stale = new HashSet<Collider>(ReferenceEqualityComparer.Instance);

        static Physics()
        {
            Transform.changed = new HashSet<Transform>(ReferenceEqualityComparer.Instance);
            Engine.resetHooks.Add(() => { cells.Clear(); large.Clear(); filed.Clear(); stale.Clear(); Transform.changed.Clear(); });
        }

        internal static void Changed(Collider c) => stale.Add(c);

        static (int x0, int y0, int x1, int y1)? CellsOf(Bounds b)
        {
            float x0 = MathF.Floor(b.min.x / CellSize), y0 = MathF.Floor(b.min.y / CellSize), x1 = MathF.Floor(b.max.x / CellSize), y1 = MathF.Floor(b.max.y / CellSize);
            if (!((x1 - x0 + 1f) * (y1 - y0 + 1f) <= MaxCells)) return null;
            return ((int)x0, (int)y0, (int)x1, (int)y1);
        }

        static void File(Collider c)
        {
            if (filed.Remove(c, out var old))
            {
                if (old is var (x0, y0, x1, y1))
                {
                    for (int x = x0; x <= x1; x++)
                        for (int y = y0; y <= y1; y++) cells[(x, y)].Remove(c);
                }
                else large.Remove(c);
            }
            if (c.destroyed) return;
            Bounds b = c.Shape;
            var r = CellsOf(b);
            filed[c] = r;
            if (r is var (rx0, ry0, rx1, ry1))
            {
                for (int x = rx0; x <= rx1; x++)
                    for (int y = ry0; y <= ry1; y++)
                    {
                        if (!cells.TryGetValue((x, y), out var cell)) cells[(x, y)] = cell = new Dictionary<Collider, (Bounds, int, int)>(ReferenceEqualityComparer.Instance);
                        cell[c] = (b, rx0, ry0);
                    }
            }
            else large[c] = b;
        }

        static void Refresh()
        {
            foreach (Transform t in Transform.changed) if (!t.destroyed) Moved(t);
            Transform.changed.Clear();
            foreach (Collider c in stale) File(c);
            stale.Clear();
        }

        // The colliders on the transform's object and below it.
        static void Moved(Transform t)
        {
            foreach (Component c in t.gameObject.components) if (c is Collider collider) stale.Add(collider);
            foreach (Transform child in t.children) Moved(child);
        }

        // What is filed near the area, each collider once (in the first of its cells that the area covers).
        static IEnumerable<(Collider, Bounds)> Filed(Bounds area)
        {
            foreach (var e in large) yield return (e.Key, e.Value);
            if (!(CellsOf(area) is var (x0, y0, x1, y1)))
            {
                foreach (var cell in cells)
                    foreach (var e in cell.Value)
                        if (e.Value.x0 == cell.Key.Item1 && e.Value.y0 == cell.Key.Item2) yield return (e.Key, e.Value.b);
                yield break;
            }
            for (int x = x0; x <= x1; x++)
                for (int y = y0; y <= y1; y++)
                    if (cells.TryGetValue((x, y), out var cell))
                        foreach (var e in cell)
                            if (Math.Max(e.Value.x0, x0) == x && Math.Max(e.Value.y0, y0) == y) yield return (e.Key, e.Value.b);
        }

        static Vector3 Abs(Vector3 v) => new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));

        static int Fill<T>(IEnumerable<T> found, T[] results)
        {
            int n = 0;
            foreach (T item in found)
            {
                if (n == results.Length) break;
                results[n++] = item;
            }
            return n;
        }

        static float[] Axes(Vector3 v) => new[] { v.x, v.y, v.z };

        static float SqrDistance(Bounds b, Vector3 p)
        {
            Vector3 lo = b.min, hi = b.max;
            var closest = new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
            return (p - closest).sqrMagnitude;
        }

        // The nearest point of the segment: the distance along it is convex, so a ternary search finds its least.
        static float SegmentSqrDistance(Bounds b, Vector3 p0, Vector3 p1)
        {
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (SqrDistance(b, Vector3.Lerp(p0, p1, m1)) < SqrDistance(b, Vector3.Lerp(p0, p1, m2))) hi = m2;
                else lo = m1;
            }
            return SqrDistance(b, Vector3.Lerp(p0, p1, lo));
        }

        // A turned box against the bounds: separated along one of the world's axes or the box's own (exact for boxes turned
        // about one world axis, as in the game's plane).
        static bool BoxTouches(Bounds b, Vector3 center, Vector3 half, Vector3[] own)
        {
            Vector3 d = b.center - center, e = b.extents;
            foreach (Vector3 n in new[] { Vector3.right, Vector3.up, Vector3.forward }.Concat(own))
            {
                float reach = Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z
                    + half.x * Mathf.Abs(Vector3.Dot(own[0], n)) + half.y * Mathf.Abs(Vector3.Dot(own[1], n)) + half.z * Mathf.Abs(Vector3.Dot(own[2], n));
                if (Mathf.Abs(Vector3.Dot(d, n)) > reach) return false;
            }
            return true;
        }

        // Every collider that the ray enters within maxDistance, nearest first, with the face it enters through.
        static IEnumerable<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var area = new Bounds(ray.origin, Vector3.zero);
            area.Encapsulate(ray.origin + ray.direction * maxDistance);
            return Colliders(area, layerMask, triggers, b => Enters(b, ray, maxDistance, out _, out _)).Select(c =>
            {
                Enters(c.Shape, ray, maxDistance, out float distance, out Vector3 normal);
                return new RaycastHit(c, distance, normal);
            }).OrderBy(h => h.distance);
        }

        static bool Enters(Bounds b, Ray ray, float maxDistance, out float enter, out Vector3 normal)
        {
            float[] o = Axes(ray.origin), d = Axes(ray.direction), lo = Axes(b.min), hi = Axes(b.max);
            float exit = float.PositiveInfinity;
            int face = -1;
            enter = float.NegativeInfinity;
            for (int i = 0; i < 3 && enter <= exit; i++)
            {
                if (d[i] == 0f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) exit = float.NegativeInfinity;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (Mathf.Min(t1, t2) > enter) (enter, face) = (Mathf.Min(t1, t2), i);
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            normal = new Vector3(face == 0 ? -Mathf.Sign(d[0]) : 0f, face == 1 ? -Mathf.Sign(d[1]) : 0f, face == 2 ? -Mathf.Sign(d[2]) : 0f);
            return face >= 0 && enter >= 0f && enter <= exit && enter <= maxDistance;
        }
    }
}
