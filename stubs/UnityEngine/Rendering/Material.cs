// Stand-in for UnityEngine's Material, Shader and MaterialPropertyBlock (the Unity engine is not available here):
// a material keeps the properties set on it; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties;

        public Material(Shader shader)
        {
            properties = new Dictionary<string, object>();
            name = shader != null ? shader.name : "Default-Material";
        }

        public Material(Material source)
        {
            properties = new Dictionary<string, object>(source.properties);
            name = source.name + " (Instance)";
        }

        public Color color { get => Get("_Color", Color.white); set => properties["_Color"] = value; }
        public Texture mainTexture { get => Get<Texture>("_MainTex", null); set => properties["_MainTex"] = value; }
        public Vector2 mainTextureScale { get => Get("_MainTex_ST", Vector2.one); set => properties["_MainTex_ST"] = value; }

        T Get<T>(string key, T fallback) => properties.TryGetValue(key, out object v) ? (T)v : fallback;

        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetVector(string name, Vector4 value) => properties[name] = value;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public void SetTextureOffset(string name, Vector2 value) => properties[name + "_Offset"] = value;
        public void SetTextureScale(string name, Vector2 value) => properties[name + "_ST"] = value;
    }

    public sealed class MaterialPropertyBlock { }
}
