using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-prefab pools of plain game objects (e.g. the M2's ejected shells) that are deactivated and
/// reused instead of destroyed.
/// </summary>
public static class SimplePool
{
    static Dictionary<GameObject, Pool> pools = new Dictionary<GameObject, Pool>();
    static Dictionary<GameObject, Pool> members = new Dictionary<GameObject, Pool>();

    /// <summary>
    /// Spawns qty objects and despawns them all, so the pool holds qty ready objects before play.
    /// </summary>
    public static void Preload(GameObject prefab, int qty = 1)
    {
        var cached = new GameObject[qty];
        for (int i = 0; i < qty; i++)
            cached[i] = Spawn(prefab, Vector3.zero, Quaternion.identity);
        for (int i = 0; i < qty; i++)
            members[cached[i]].Despawn(cached[i]);
    }

    public static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot)
    {
        if (pools.ContainsKey(prefab) == false)
            pools[prefab] = new Pool(prefab);
        return pools[prefab].Spawn(pos, rot);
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
        members[obj].Despawn(obj);
    }

    /// <summary>
    /// Reuses inactive objects in last-in first-out order and creates a new one, parented under
    /// GameResources, only when the stack is empty.
    /// </summary>
    class Pool
    {
        int nextId = 1;
        Stack<GameObject> inactive = new Stack<GameObject>();
        GameObject prefab;

        public Pool(GameObject prefab)
        {
            this.prefab = prefab;
        }

        public GameObject Spawn(Vector3 pos, Quaternion rot)
        {
            GameObject obj;
            if (inactive.Count == 0)
            {
                obj = Object.Instantiate(prefab, pos, rot, GameResources.Instance.transform);
                // Sequential numbering gives each instance a distinct name, e.g. "Shell (3)".
                obj.name = string.Format("{0} ({1})", prefab.name, nextId++);
                members[obj] = this;
            }
            else
            {
                obj = inactive.Pop();
            }
            obj.transform.position = pos;
            obj.transform.rotation = rot;
            obj.SetActive(true);
            return obj;
        }

        public void Despawn(GameObject obj)
        {
            obj.SetActive(false);
            inactive.Push(obj);
        }
    }
}
