using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-prefab pools of plain game objects (e.g. the M2's ejected shells) that are deactivated and
/// reused instead of destroyed. Its Pool is also the stack pool behind BulletPool.
/// </summary>
public static class SimplePool
{
    static Dictionary<GameObject, GameObjectPool> pools;
    static Dictionary<GameObject, GameObjectPool> members;

    static void Init(GameObject prefab = null, int qty = 128)
    {
        if (pools == null)
        {
            pools = new Dictionary<GameObject, GameObjectPool>();
            members = new Dictionary<GameObject, GameObjectPool>();
        }

        if (prefab != null && pools.ContainsKey(prefab) == false)
            pools[prefab] = new GameObjectPool(prefab, qty);
    }

    /// <summary>
    /// Spawns qty objects and despawns them all, so the pool holds qty ready objects before play.
    /// </summary>
    public static void Preload(GameObject prefab, int qty = 1)
    {
        Init(prefab, qty);
        var cached = new GameObject[qty];
        for (int i = 0; i < qty; i++)
            cached[i] = Spawn(prefab, Vector3.zero, Quaternion.identity);
        for (int i = 0; i < qty; i++)
            Despawn(cached[i]);
    }

    public static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot)
    {
        Init(prefab);
        return pools[prefab].Spawn(pos, rot);
    }

    public static void Despawn(GameObject obj)
    {
        GameObjectPool pool;
        // An object with no pool is destroyed instead.
        if (members == null || !members.TryGetValue(obj, out pool))
        {
            Debug.LogErrorFormat("Object '{0}' wasn't spawned from a pool. Destroying it instead.", obj.name);
            Object.Destroy(obj);
        }
        else
        {
            pool.Despawn(obj);
        }
    }

    /// <summary>
    /// Despawns the object once the delay has passed; the wait runs as a coroutine on
    /// GameResources, so one WaitForSeconds can be shared by every call.
    /// </summary>
    public static void Despawn(GameObject obj, WaitForSeconds delay)
    {
        GameResources.Instance.StartCoroutine(DespawnAfter(obj, delay));
    }

    static IEnumerator DespawnAfter(GameObject obj, WaitForSeconds delay)
    {
        yield return delay;
        // Skipped when the object was destroyed while waiting.
        if (obj != null)
            Despawn(obj);
    }

    /// <summary>
    /// Reuses inactive objects in last-in first-out order and creates a new one, parented under
    /// GameResources, only when the stack is empty.
    /// </summary>
    public class Pool<T> where T : Object
    {
        int nextId = 1;
        Stack<T> inactive;
        T prefab;

        public Pool(T prefab, int initialQty)
        {
            this.prefab = prefab;
            inactive = new Stack<T>(initialQty);
        }

        /// <summary>
        /// Called once for each newly created object, e.g. to tell it its pool.
        /// </summary>
        protected virtual void OnCreated(T obj) { }

        public T Spawn(Vector3 pos, Quaternion rot)
        {
            T obj;
            if (inactive.Count == 0)
            {
                obj = Object.Instantiate<T>(this.prefab, pos, rot, GameResources.Instance.transform);
                // Sequential numbering gives each instance a distinct name, e.g. "Bullet (3)".
                obj.name = string.Format("{0} ({1})", prefab.name, nextId++);
                OnCreated(obj);
            }
            else
            {
                obj = inactive.Pop();
                // An entry destroyed elsewhere compares equal to null; it is dropped and the next
                // one tried.
                if (obj == null)
                {
                    return Spawn(pos, rot);
                }
            }
            var go = GameObjectOf(obj);
            go.transform.position = pos;
            go.transform.rotation = rot;
            go.SetActive(true);
            return obj;
        }

        public void Despawn(T obj)
        {
            GameObjectOf(obj).SetActive(false);
            inactive.Push(obj);
        }

        static GameObject GameObjectOf(T obj) => obj as GameObject ?? (obj as Component).gameObject;
    }

    class GameObjectPool : Pool<GameObject>
    {
        public GameObjectPool(GameObject prefab, int initialQty) : base(prefab, initialQty) { }

        protected override void OnCreated(GameObject obj) => members[obj] = this;
    }
}
