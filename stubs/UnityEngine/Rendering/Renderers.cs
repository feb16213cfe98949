// Stand-in for UnityEngine's Renderer, SpriteRenderer, MeshRenderer, LineRenderer and TrailRenderer (the Unity engine is
// not available here): nothing is drawn; they keep what is set, bounds follow the transform, and isVisible tells whether
// an enabled camera's orthographic view holds the bounds.
using System.Linq;

namespace UnityEngine
{
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum SpriteTileMode { Continuous, Adaptive }
    public enum LineAlignment { View, TransformZ }

    public class Renderer : Component
    {
        Material instance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public Material material
        {
            get
            {
                if (instance == null || instance != sharedMaterial)
                {
                    instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null);
                    sharedMaterial = instance;
                }
                return instance;
            }
            set { instance = value; sharedMaterial = value; }
        }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public bool isVisible => enabled && gameObject.activeInHierarchy && Object.FindObjectsOfType<Camera>().Any(c => c.Sees(bounds));

        // A copy shares the shared material and makes its own instance on first use of material.
        internal override Object CloneShallow()
        {
            var copy = (Renderer)base.CloneShallow();
            copy.instance = null;
            return copy;
        }
    }

    public class SpriteRenderer : Renderer
    {
        Vector2 sizeValue;
        bool sizeSet;

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public SpriteDrawMode drawMode { get; set; }
        public SpriteTileMode tileMode { get; set; }
        public Vector2 size
        {
            get => sizeSet || sprite == null ? sizeValue : (Vector2)sprite.bounds.size;
            set { sizeValue = value; sizeSet = true; }
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 local = drawMode == SpriteDrawMode.Simple ? (sprite != null ? sprite.bounds.size : Vector3.zero) : (Vector3)size;
                return WorldBounds.Of(transform, Vector3.zero, local);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.mesh;
                return mesh != null ? WorldBounds.Of(transform, mesh.bounds.center, mesh.bounds.size) : base.bounds;
            }
        }
    }

    public class LineRenderer : Renderer
    {
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public LineAlignment alignment { get; set; }

        public void SetPosition(int index, Vector3 position) { }
    }

    public class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
        public bool autodestruct { get; set; }
        public float time { get; set; } = 5f;
        public float widthMultiplier { get; set; } = 1f;
        public Gradient colorGradient { get; set; } = new Gradient();

        public void Clear() { }
    }
}
