// Stand-in for UnityEngine.Resources and the asset types it hands out (the Unity engine is not available here).
// Data comes from the folder Resources/ beside the built assemblies (a copy of 001_SelteNia/Resources): text files as TextAsset,
// JSON of a ScriptableObject's fields as that ScriptableObject. Art and sound are blank placeholders (1x1 texture, silent clip)
// where a file of that name stands; prefabs and scenes are engine data and are not written, so they load as null unless
// the host has given a prefab for that path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (Type t in asm.GetTypes())
                    if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            return null;
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            foreach (string m in new[] { "Awake", "OnEnable" })
                type.GetMethod(m, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(so, null);
            return so;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".md", ".track", ".car" };
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd" };
        static readonly string[] soundExtensions = { ".wav", ".ogg", ".mp3" };

        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
        // An asset outlives scene loads: the prefab's hierarchy is kept.
        internal static void AddPrefab(string path, Object prefab)
        {
            prefabs[path.Replace('\\', '/')] = prefab;
            if (prefab is GameObject go) go.transform.root.gameObject.keptOnLoad = true;
        }
        internal static void ClearPrefabs() => prefabs.Clear();

        static IEnumerable<string> FilesFor(string path)
        {
            string full = Path.Combine(Root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full), stem = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == stem).OrderBy(f => f);
        }

        static Object LoadFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            Object result = null;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && ext == ".json")
            {
                var so = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                result = so;
            }
            else if ((type == typeof(TextAsset) || type == typeof(Object)) && textExtensions.Contains(ext)) result = new TextAsset(File.ReadAllBytes(file));
            else if (imageExtensions.Contains(ext) && (type == typeof(Sprite) || type == typeof(Object)))
                result = Sprite.Create(Texture2D.Placeholder(name), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
            else if (imageExtensions.Contains(ext) && type.IsAssignableFrom(typeof(Texture2D))) result = Texture2D.Placeholder(name);
            else if (soundExtensions.Contains(ext) && (type == typeof(AudioClip) || type == typeof(Object))) result = AudioClip.Create(name, 1, 1, 44100, false);
            if (result != null) result.name = name;
            return result;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path != null && prefabs.TryGetValue(path.Replace('\\', '/'), out Object prefab) && systemTypeInstance.IsInstanceOfType(prefab)) return prefab;
            foreach (string f in FilesFor(path))
            {
                Object o = LoadFile(f, systemTypeInstance);
                if (o != null) return o;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type type)
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f).Select(f => LoadFile(f, type)).Where(o => o != null).ToArray();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { asset = Load(path, type) };
            r.Complete();
            return r;
        }

    }
}
