// Stand-in for PoolManager (PathologicalGames): named pools that reuse despawned instances of host-registered prefabs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    public class SpawnPoolsDict
    {
        readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

        public SpawnPool this[string key] =>
            pools.TryGetValue(key, out SpawnPool pool) ? pool : throw new KeyNotFoundException("There is no SpawnPool named \"" + key + "\"; the host makes it with PoolManager.Pools.Create");

        // Host side: makes a new empty pool, replacing any old one of that name.
        public SpawnPool Create(string name) => pools[name] = new SpawnPool(name);
    }

    public class SpawnPool
    {
        public readonly string poolName;
        readonly Dictionary<string, Func<GameObject>> factories = new Dictionary<string, Func<GameObject>>();
        readonly Dictionary<string, List<Transform>> despawned = new Dictionary<string, List<Transform>>();
        // Live instance -> its prefab name; compared by reference, since destroyed objects equal null.
        readonly Dictionary<Transform, string> spawned = new Dictionary<Transform, string>(ReferenceEqualityComparer.Instance);

        public SpawnPool(string name) { poolName = name; }

        // Host side: the factory makes a new instance of the prefab.
        public void RegisterPrefab(string name, Func<GameObject> factory)
        {
            factories[name] = factory;
            despawned[name] = new List<Transform>();
        }

        public Transform Spawn(string prefabName, Transform parent)
        {
            if (!factories.TryGetValue(prefabName, out Func<GameObject> factory))
                throw new ArgumentException("SpawnPool \"" + poolName + "\" has no prefab named \"" + prefabName + "\"; the host registers it with RegisterPrefab");

            // Destroyed instances (== null, e.g. after a scene change) are dropped.
            foreach (Transform dead in spawned.Keys.Where(t => t == null).ToList()) spawned.Remove(dead);
            List<Transform> free = despawned[prefabName];
            free.RemoveAll(t => t == null);
            Transform instance;
            if (free.Count > 0)
            {
                instance = free[free.Count - 1];
                free.RemoveAt(free.Count - 1);
            }
            else instance = factory().transform;

            spawned[instance] = prefabName;
            instance.SetParent(parent, false);
            instance.gameObject.SetActive(true);
            return instance;
        }

        public void Despawn(Transform instance)
        {
            if (instance is null || !spawned.Remove(instance, out string prefabName))
            {
                Debug.LogWarning("SpawnPool \"" + poolName + "\": " + (instance == null ? "null" : instance.name) + " was not spawned by this pool");
                return;
            }
            if (instance == null) return;
            // It stays where it is until it is spawned again, so a parent's loop over its children keeps its indices.
            instance.gameObject.SetActive(false);
            despawned[prefabName].Add(instance);
        }

        public bool IsSpawned(Transform instance) => instance != null && spawned.ContainsKey(instance);
    }
}
