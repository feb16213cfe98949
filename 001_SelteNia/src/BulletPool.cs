/*
 * Reuses bullet instances per prefab. Each prefab gets a Pool holding a stack of inactive bullets.
 * Spawn pops one or instantiates a new named bullet under GameResources and tags it with its pool.
 * Despawn deactivates it and pushes it back. Preload spawns and then despawns a batch so that many
 * wait ready.
 */
using System.Collections.Generic;
using UnityEngine;

public static class BulletPool
{
    static Dictionary<WeaponBullet, Pool> pools;
    /// <summary>
    /// The pool map is created on first call. qty only sets the stack's initial capacity and only
    /// matters the first time a prefab is seen.
    /// </summary>
    static void Init(WeaponBullet prefab = null, int qty = 128)
    {
        if (pools == null)
            pools = new Dictionary<WeaponBullet, Pool>();

        if (prefab != null && pools.ContainsKey(prefab) == false)
            pools[prefab] = new Pool(prefab, qty);
    }

    public static void Preload(WeaponBullet prefab, int qty = 1)
    {
        Init(prefab, qty);
        // Spawning all of them before despawning any forces qty distinct instances. Despawning in
        // turn would keep reusing one.
        var cached = new WeaponBullet[qty];
        for (int i = 0; i < qty; i++)
            cached[i] = Spawn(prefab, Vector3.zero, Quaternion.identity);
        for (int i = 0; i < qty; i++)
            Despawn(cached[i]);
    }

    public static WeaponBullet Spawn(WeaponBullet prefab, Vector3 pos, Quaternion rot)
    {
        Init(prefab);
        return pools[prefab].Spawn(pos, rot);
    }

    public static void Despawn(WeaponBullet obj)
    {
        // Only bullets instantiated by Pool.Spawn have Pool set.
        if (obj.Pool == null)
        {
            Debug.LogErrorFormat("Object '{0}' wasn't spawned from a pool. Destroying it instead.", obj.name);
            Object.Destroy(obj);
        }
        else
        {
            obj.Pool.Despawn(obj);
        }
    }

    public class Pool
    {
        int nextId = 1;
        Stack<WeaponBullet> inactive;
        WeaponBullet prefab;

        public Pool(WeaponBullet prefab, int initialQty)
        {
            this.prefab = prefab;
            inactive = new Stack<WeaponBullet>(initialQty);
        }

        public WeaponBullet Spawn(Vector3 pos, Quaternion rot)
        {
            WeaponBullet obj;
            if (inactive.Count == 0)
            {
                // New bullets are parented under GameResources and get an increasing id in their
                // name, e.g. "Bullet (1)", "Bullet (2)".
                obj = GameObject.Instantiate<WeaponBullet>(this.prefab, pos, rot, GameResources.Instance.transform);
                obj.name = string.Format("{0} ({1})", prefab.name, nextId++);
                obj.Pool = this;
            }
            else
            {
                obj = inactive.Pop();
                // A destroyed bullet compares equal to null in Unity; recursion keeps popping
                // until a live one is found or the stack is empty, then a new one is instantiated.
                if (obj == null)
                {
                    return Spawn(pos, rot);
                }
            }
            obj.transform.position = pos;
            obj.transform.rotation = rot;
            obj.gameObject.SetActive(true);
            return obj;
        }

        public void Despawn(WeaponBullet obj)
        {
            // Deactivates the bullet and pushes it back onto the stack for the next Spawn.
            obj.gameObject.SetActive(false);
            inactive.Push(obj);
        }
    }
}
