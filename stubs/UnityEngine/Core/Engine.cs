// Stand-in for the Unity engine's player loop (the engine is not available here): object registry,
// Awake/OnEnable/Start/FixedUpdate/Update/LateUpdate/OnPostRender/OnDisable/OnDestroy by reflection, coroutines, Invoke, deferred Destroy, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly List<Action> frameStartHooks = new List<Action>();
        internal static readonly List<Action> fixedStepHooks = new List<Action>();
        internal static readonly List<Action> frameEndHooks = new List<Action>();
        internal static readonly List<Action> resetHooks = new List<Action>();
        static float fixedAccumulator;

        class InvokeEntry { public MonoBehaviour target; public string method; public float time; public float repeat; }

        internal static void Register(GameObject go) => objects.Add(go);
        internal static IEnumerable<GameObject> Live() => objects.Where(g => !g.destroyed).ToArray();

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject g in Live())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (type == typeof(GameObject)) { yield return g; continue; }
                foreach (Component c in g.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (methodCache.TryGetValue((type, name, args), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethod);
                if (m != null) break;
            }
            methodCache[(type, name, args)] = m;
            return m;
        }

        internal static void Call(Component c, string name)
        {
            if (!(c is MonoBehaviour mb)) return;
            MethodInfo m = FindMethod(c.GetType(), name, 0);
            if (m == null) return;
            try
            {
                object r = m.Invoke(c, null);
                if (r is IEnumerator e && !c.destroyed && c.gameObject.activeInHierarchy) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }

        internal static void CallMessage(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 1) ?? FindMethod(mb.GetType(), name, 0);
            if (m == null) return;
            try { m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { value } : null); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour) || c.destroyed) { c.awoken = true; return; }
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            if (!c.destroyed && c is Behaviour b && b.enabled && !c.enableCalled && c.gameObject.activeInHierarchy)
            {
                c.enableCalled = true;
                Call(c, "OnEnable");
            }
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            var all = new List<Component>();
            Collect(go, all);
            foreach (Component c in all)
            {
                if (c.destroyed || c.gameObject.activeInHierarchy != active) continue;
                if (active) Awaken(c);
                else if (c.enableCalled)
                {
                    c.enableCalled = false;
                    Call(c, "OnDisable");
                }
            }
            if (!active) foreach (Coroutine co in coroutines.ToArray()) if (co.owner != null && !co.owner.gameObject.activeInHierarchy) co.Stop();
        }

        static void Collect(GameObject go, List<Component> list)
        {
            list.AddRange(go.components.ToArray());
            foreach (Transform child in go.transform.children.ToArray()) Collect(child.gameObject, list);
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (enabled && !b.enableCalled) { b.enableCalled = true; Call(b, "OnEnable"); }
            else if (!enabled && b.enableCalled) { b.enableCalled = false; Call(b, "OnDisable"); }
        }

        internal static void QueueDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

        static bool DestroyDue(Component c) => destroyQueue.Any(d => d.time <= Time.time
            && (d.obj == c || d.obj is GameObject g && c.transform.IsChildOf(g.transform)));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Transform tr) DestroyNow(tr.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c.enableCalled) { c.enableCalled = false; Call(c, "OnDisable"); }
            if (c.awoken && c is MonoBehaviour) Call(c, "OnDestroy");
            c.destroyed = true;
            if (c is Collider collider) Physics.Changed(collider);
            foreach (Coroutine co in coroutines.ToArray()) if (co.owner == c) co.Stop();
            invokes.RemoveAll(i => i.target == c);
        }

        // Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        internal static void StopCoroutine(Coroutine co) => co?.Stop();
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.ToArray()) if (co.owner == owner && co.Root == routine) co.Stop();
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.ToArray()) if (co.owner == owner) co.Stop();
        }
        internal static void Finished(Coroutine co) => coroutines.Remove(co);

        // Invoke
        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat) =>
            invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour target, string method) =>
            invokes.RemoveAll(i => i.target == target && (method == null || i.method == method));

        // One frame of the player loop.
        internal static void Frame(float dt)
        {
            Time.BeginFrame(dt);
            foreach (Action a in frameStartHooks.ToArray()) a();
            // A behaviour destroyed before its first frame (in its Awake, say) never starts, so it never updates either.
            foreach (Component c in ActiveBehaviours()) if (!c.started && !DestroyDue(c)) { c.started = true; Call(c, "Start"); }
            fixedAccumulator += Time.deltaTime;
            int steps = 0;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0 && steps < 10)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                steps++;
                Time.inFixedStep = true;
                Time.fixedTime += Time.fixedDeltaTime;
                foreach (Component c in ActiveBehaviours()) if (c.started) Call(c, "FixedUpdate");
                foreach (Action a in fixedStepHooks.ToArray()) a();
                Time.inFixedStep = false;
            }
            foreach (Component c in ActiveBehaviours()) if (c.started) Call(c, "Update");
            foreach (InvokeEntry i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || Time.time < i.time) continue;
                if (i.target == null) { invokes.Remove(i); continue; }
                if (i.repeat >= 0) i.time += Math.Max(i.repeat, 0.0001f); else invokes.Remove(i);
                MethodInfo m = FindMethod(i.target.GetType(), i.method, 0);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.method + " couldn't be called."); continue; }
                try { m.Invoke(i.target, null); } catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            }
            foreach (Coroutine co in coroutines.ToArray()) if (coroutines.Contains(co)) co.Tick();
            foreach (Component c in ActiveBehaviours()) if (c.started) Call(c, "LateUpdate");
            // Each enabled camera renders (nothing is drawn); the behaviours on its object then get OnPostRender.
            foreach (Component c in ActiveBehaviours()) if (c.started && c.gameObject.GetComponent<Camera>() is Camera cam && cam.enabled) Call(c, "OnPostRender");
            foreach (Action a in frameEndHooks.ToArray()) a();
            foreach (var d in destroyQueue.ToArray())
                if (Time.time >= d.time) { destroyQueue.Remove(d); if (!d.obj.destroyed) DestroyNow(d.obj); }
            Input.EndFrame();
        }

        static List<Component> ActiveBehaviours()
        {
            var list = new List<Component>();
            foreach (GameObject g in objects.ToArray())
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                foreach (Component c in g.components)
                    if (c is MonoBehaviour mb && !mb.destroyed && mb.enabled && mb.awoken) list.Add(c);
            }
            return list;
        }

        internal static void DestroyScene(string keepName)
        {
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.transform.parent == null && !g.keptOnLoad) DestroyNow(g);
        }

        internal static void Reset()
        {
            foreach (GameObject g in objects.ToArray()) if (!g.destroyed && g.transform.parent == null) DestroyNow(g);
            objects.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
            frameStartHooks.Clear(); fixedStepHooks.Clear(); frameEndHooks.Clear();
            fixedAccumulator = 0;
            foreach (Action a in resetHooks.ToArray()) a();
            Time.Reset();
        }

        // Instantiate: a copy of the object and its components' fields, references inside the copied hierarchy pointing at the copies.
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = original.CloneShallow();
                copy.ResetIdentity(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(srcGo, map);
            clone.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToArray()) if (pair.Value is Component c && !(c is Transform)) RemapFields(c, map);
            if (parent != null) clone.transform.SetParent(parent, worldSpace);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            if (clone.activeInHierarchy) ActivationChanged(clone, true);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, false);
            go.layer = src.layer; go.tag = src.tag;
            map[src] = go;
            Transform st = src.transform, tt = go.transform;
            map[st] = tt;
            tt.localPosition = st.localPosition; tt.localRotation = st.localRotation; tt.localScale = st.localScale;
            if (st is RectTransform sr && tt is RectTransform tr)
            {
                tr.anchorMin = sr.anchorMin; tr.anchorMax = sr.anchorMax; tr.pivot = sr.pivot; tr.sizeDelta = sr.sizeDelta;
            }
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)c.CloneShallow();
                copy.ResetIdentity(c);
                copy.ResetLifecycle();
                copy.Attach(go);
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.children.ToArray())
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.SetParent(tt, false);
            }
            if (src.activeSelf) typeof(GameObject).GetField("activeSelfValue", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(go, true);
            return go;
        }

        static void RemapFields(object target, Dictionary<Object, Object> map)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(target);
                    object nv = CopyValue(v, f.FieldType, map, 0);
                    if (!ReferenceEquals(v, nv) && !f.IsInitOnly) f.SetValue(target, nv);
                }
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || depth > 4) return v;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : v;
            Type t = v.GetType();
            if (t.IsArray && v is Array arr)
            {
                Array copy = (Array)arr.Clone();
                if (arr.Rank == 1)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), t.GetElementType(), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) list.Add(CopyValue(item, t.GetGenericArguments()[0], map, depth + 1));
                return list;
            }
            if (!t.IsValueType && t != typeof(string) && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.Namespace?.StartsWith("System") != true)
            {
                object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsInitOnly) f.SetValue(copy, CopyValue(f.GetValue(copy), f.FieldType, map, depth + 1));
                return copy;
            }
            return v;
        }
    }
}
