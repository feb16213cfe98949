/*
 * Keeps one pool of reusable sources for each prefab, keyed by the prefab reference. Spawn creates
 * the pool lazily, then reuses an inactive instance or instantiates a new one. Despawn deactivates
 * an instance and pushes it back onto its own pool's stack. Each instance holds a reference to its
 * pool, so returning it never needs the prefab.
 */
using System.Collections.Generic;
using UnityEngine;

public static class AudioSourcePool
{
    public class Pool
    {
        private Stack<PoolableAudioSource> inactive;

        private PoolableAudioSource prefab;

        private int nextId = 1;

        public Pool(PoolableAudioSource prefab, int initialQty)
        {
            this.prefab = prefab;

            // initialQty only sets the stack's starting capacity; no objects are created here.
            inactive = new Stack<PoolableAudioSource>(initialQty);
        }

        public PoolableAudioSource Spawn(Vector3 pos)
        {
            PoolableAudioSource obj;
            if (inactive.Count == 0)
            {
                obj = UnityEngine.Object.Instantiate<PoolableAudioSource>(prefab, pos, Quaternion.identity, AudioResources.Instance.transform);
                obj.name = string.Format("{0} ({1})", prefab.name, nextId);
                obj.Pool = this;
            }
            else
            {
                obj = inactive.Pop();

                // check if null (thanks unity!)
                if (obj == null)
                {
                    // Destroyed entries are dropped by popping again. This repeats until a live
                    // entry turns up, or the stack empties and a new instance is created.
                    return Spawn(pos);
                }
            }

            obj.transform.position = pos;
            obj.gameObject.SetActive(true);
            return obj;
        }

        public void Despawn(PoolableAudioSource obj)
        {
            obj.gameObject.SetActive(false);
            inactive.Push(obj);
        }
    }

    private static Dictionary<PoolableAudioSource, Pool> pools;

    /// <summary>
    /// With no prefab it only makes sure the dictionary exists. If a pool for the prefab already
    /// exists, it is kept and qty is ignored.
    /// </summary>
    private static void Init(PoolableAudioSource prefab = null, int qty = 128)
    {
        if (pools == null)
        {
            pools = new Dictionary<PoolableAudioSource, Pool>();
        }

        if (prefab != null && !pools.ContainsKey(prefab))
        {
            pools[prefab] = new Pool(prefab, qty);
        }
    }

    public static void Preload(PoolableAudioSource prefab, int qty = 1)
    {
        Init(prefab, qty);

        // All instances are spawned before any is returned, so each spawn creates a new object
        // instead of reusing the one just returned. A qty of 16 leaves 16 inactive sources ready.
        PoolableAudioSource[] obj = new PoolableAudioSource[qty];
        for (int i = 0; i < qty; ++i)
        {
            obj[i] = Spawn(prefab, Vector3.zero);
        }

        for (int i = 0; i < qty; ++i)
        {
            Despawn(obj[i]);
        }
    }

    public static PoolableAudioSource Spawn(PoolableAudioSource prefab, Vector3 pos)
    {
        Init(prefab);

        return pools[prefab].Spawn(pos);
    }

    public static void Despawn(PoolableAudioSource obj)
    {
        // An object not created by a pool has no Pool reference, so it is destroyed instead of
        // kept.
        if (obj.Pool == null)
        {
            Debug.LogErrorFormat("Object '{0}' wasn't spawned from a pool. Destroying it instead.", obj.name);
            UnityEngine.Object.Destroy(obj.gameObject);
        }
        else
        {
            obj.Pool.Despawn(obj);
        }
    }
}
