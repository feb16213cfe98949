// Stand-in for UnityEngine's Mesh and MeshFilter (the Unity engine is not available here): a mesh keeps its vertices,
// triangles and uv, and its bounds enclose the vertices; optimising and normals have no effect.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];

        internal Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                var b = new Bounds(vertices[0], Vector3.zero);
                foreach (Vector3 v in vertices) b.Encapsulate(v);
                return b;
            }
        }

        public void RecalculateNormals() { }
        public void Optimize() { }
        public void OptimizeIndexBuffers() { }
        public void OptimizeReorderVertexBuffer() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }
}
