// Stand-in for UnityEngine.Camera (the Unity engine is not available here): nothing is drawn; points map between world,
// screen and viewport as an orthographic camera does, from its transform, orthographicSize, rect and Screen.width/height.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                Camera[] all = Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }

        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }
        public float aspect => pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f;

        public void SetReplacementShader(Shader shader, string replacementTag) { }

        // World units per screen pixel: the view is 2 * orthographicSize high.
        float UnitsPerPixel => pixelRect.height > 0f ? 2f * orthographicSize / pixelRect.height : 0f;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect px = pixelRect;
            var local = new Vector3((position.x - px.x - px.width / 2f) * UnitsPerPixel, (position.y - px.y - px.height / 2f) * UnitsPerPixel, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect px = pixelRect;
            return new Vector3(px.x + position.x * px.width, px.y + position.y * px.height, position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = 2f * orthographicSize, w = h * aspect;
            return new Vector3(w > 0f ? local.x / w + 0.5f : 0.5f, h > 0f ? local.y / h + 0.5f : 0.5f, local.z);
        }

        // Whether bounds fall inside the orthographic view (their extents taken as a circle in the view plane).
        internal bool Sees(Bounds b)
        {
            if (!isActiveAndEnabled) return false;
            float halfH = orthographicSize, halfW = orthographicSize * aspect;
            Vector3 c = Quaternion.Inverse(transform.rotation) * (b.center - transform.position);
            Vector3 e = b.extents;
            float r = Mathf.Sqrt(e.x * e.x + e.y * e.y);
            return Mathf.Abs(c.x) <= halfW + r && Mathf.Abs(c.y) <= halfH + r;
        }
    }
}
