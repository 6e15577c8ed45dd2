// Stand-in for PoolManager (PathologicalGames): a SpawnPool registers under its object's name,
// spawns instances of a prefab with Object.Instantiate and reuses the ones despawned (deactivated
// and put back under the pool). No inspector lists the pool's prefabs here, so a prefab named in
// prefabs[name] is loaded from Resources at "Prefab/Fx/<name>".
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly Dictionary<string, SpawnPool> Pools = new Dictionary<string, SpawnPool>();
    }

    public class SpawnPool : MonoBehaviour
    {
        public readonly PrefabsDict prefabs = new PrefabsDict();
        readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();
        readonly HashSet<Transform> spawned = new HashSet<Transform>();

        public Transform group { get { return transform; } }

        void Awake() { PoolManager.Pools[gameObject.name] = this; }

        void OnDestroy() { PoolManager.Pools.Remove(gameObject.name); }

        public Transform Spawn(string prefabName, Transform parent) { return Spawn(prefabs[prefabName], parent); }

        public Transform Spawn(Transform prefab, Transform parent)
        {
            Transform inst = null;
            foreach (var pair in prefabOf)
            {
                if (pair.Value == prefab && pair.Key != null && !spawned.Contains(pair.Key)) { inst = pair.Key; break; }
            }
            if (inst == null)
            {
                inst = Instantiate(prefab.gameObject).transform;
                prefabOf[inst] = prefab;
            }
            inst.SetParent(parent);
            inst.gameObject.SetActive(true);
            spawned.Add(inst);
            return inst;
        }

        public bool IsSpawned(Transform instance) { return spawned.Contains(instance); }

        public void Despawn(Transform instance) { Despawn(instance, group); }

        public void Despawn(Transform instance, Transform parent)
        {
            spawned.Remove(instance);
            instance.gameObject.SetActive(false);
            instance.SetParent(parent);
        }
    }

    public class PrefabsDict
    {
        public Transform this[string prefabName]
        {
            get { return Resources.Load<GameObject>("Prefab/Fx/" + prefabName).transform; }
        }
    }
}
