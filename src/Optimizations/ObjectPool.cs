/*
 * Keeps pools of inactive instances, keyed by prefab, so spawned objects are reused instead of
 * newly instantiated. Pools from the serialized configs are created in Awake. When isDynamic is
 * set, Spawn creates a pool on the fly for an unknown prefab. The despawn methods find the pool by
 * prefab, by building or extra-card config, or by prefab name. They return the object to that
 * pool, or destroy it when no pool matches. In the editor, OnValidate refreshes labels, turns the
 * helper list into configs and sorts by name on request. Pooled instances are parented under this
 * object's transform.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.Optimizations
{
    /// <summary>
    /// Pooling is widely adapted to reuse objects, instead of creating new ones.
    /// </summary>
    public class ObjectPool : MonoBehaviour
    {
        [Header("Base Settings")]
        [SerializeField] private bool isDynamic = true;

        [Header("Pool")]
        [SerializeField] private List<ObjectPoolConfig> objectPoolConfigs = new List<ObjectPoolConfig>();

        [Header("Helper")]
        [SerializeField] private List<GameObject> toAddGameObjects = new List<GameObject>();
        [SerializeField] private bool sortByName = false;
        private GameOptimizer gameOptimizer;

        private Dictionary<GameObject, ObjectPoolConfig> pools = new Dictionary<GameObject, ObjectPoolConfig>();

        private static ObjectPool instance;
        public static ObjectPool Instance
        {
            get
            {
                // Falls back to FindObjectOfType when the field is not set yet, for example for
                // calls made before Awake.
                if(instance == null)
                {
                    instance = FindObjectOfType<ObjectPool>();
                }
                return instance;
            }
        }

        void Awake()
        {
            instance = this;
            gameOptimizer = GetComponent<GameOptimizer>();

            Initialize();
        }

        private void OnValidate()
        {
            for (int i = 0; i < objectPoolConfigs.Count; i++)
            {
                objectPoolConfigs[i].UpdateValues();
            }
            // Each helper entry becomes a config with min and max 1. A prefab that already has a
            // config only logs a warning. This also catches a prefab listed twice in the helper
            // list, because the first copy has already been added by then.
            if (toAddGameObjects.Count > 0)
            {
                for (int i = 0; i < toAddGameObjects.Count; i++)
                {
                    bool exists = false;
                    for (int d = 0; d < objectPoolConfigs.Count; d++)
                    {
                        if (objectPoolConfigs[d].prefab == toAddGameObjects[i])
                        {
                            Debug.LogWarning("Pool already exists for this object:" + toAddGameObjects[i].name);
                            exists = true;
                            break;
                        }
                    }

                    if(!exists)
                    {
                        objectPoolConfigs.Add(new ObjectPoolConfig(toAddGameObjects[i], new Vector2Int(1, 1)));
                    }
                }

                // Cleared so each entry is turned into a config only once.
                toAddGameObjects.Clear();
            }

            if (sortByName)
            {
                // Resetting the flag makes it act as a one-time button.
                sortByName = false;
                // Sorts by display name, which starts with the prefab name, so configs end up in
                // prefab-name order.
                objectPoolConfigs.Sort((x, y) => string.Compare(x.name, y.name));
            }
        }

        /// <summary>
        /// Create pools at class initialization.
        /// </summary>
        private void Initialize()
        {
            for (int i = 0; i < objectPoolConfigs.Count; i++)
            {
                objectPoolConfigs[i].Initialize();
                // Dictionary.Add throws if two configs share a prefab. OnValidate's duplicate
                // check only covers entries added through the helper list.
                pools.Add(objectPoolConfigs[i].prefab, objectPoolConfigs[i]);
            }
        }

        public static ObjectPoolConfig GetPool(GameObject prefab)
        {
            // Returns null for an unknown prefab. Unlike Spawn, this never creates a pool.
            if(Instance.pools.TryGetValue(prefab, out ObjectPoolConfig objectPoolConfig))
            {
                return objectPoolConfig;
            }
            return null;
        }

        public static ObjectPoolConfig GetPoolByPrefabName(string name)
        {
            // Linear scan that returns the first pool whose prefab name matches, so prefabs
            // sharing a name resolve to whichever one is found first.
            foreach(var pool in Instance.pools)
            {
                if(pool.Value.prefab.name == name)
                {
                    return pool.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a free object from a pool.
        /// </summary>
        public static GameObject Spawn(GameObject prefab)
        {
            if (Instance.pools.TryGetValue(prefab, out ObjectPoolConfig objectPoolConfig))
            {
                return objectPoolConfig.Get();
            }

            if (instance.isDynamic)
            {
                // A dynamic pool has min and max 1, so it keeps at most one inactive instance.
                // Further returned instances are destroyed by Put.
                ObjectPoolConfig newObjectPoolConfig = new ObjectPoolConfig(prefab, new Vector2Int(1, 1));
                newObjectPoolConfig.Initialize();
                instance.pools.Add(prefab, newObjectPoolConfig);
                return newObjectPoolConfig.Get();
            }

            return null;
        }

        public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject go = Spawn(prefab);
            // Position and rotation are set in world space before reparenting. Assigning
            // transform.parent keeps the world pose.
            go.transform.position = position;
            go.transform.rotation = rotation;
            go.transform.parent = parent;

            return go;
        }

        public static void DespawnBuildingByType(GameObject despawnedBuilding, BuildingType buildingType, int index = 0)
        {
            // The pool is found through the prefab at index in the building's weighted prefab
            // list, so index must match the variant that was spawned. For example, an instance of
            // variant 2 needs index 2; any other value puts it into a different pool or destroys
            // it.
            GameObject prefab = Configurations._configs.buildings.GetBuildingByType(buildingType).GetWeightedPrefabByIndex(index).prefab;
            if (Instance.pools.TryGetValue(prefab, out ObjectPoolConfig objectPoolConfig))
            {
                objectPoolConfig.Put(despawnedBuilding);
            }
            else
            {
                Destroy(despawnedBuilding);
            }
        }

        public static void DespawnExtraCardByType(GameObject despawnedBuilding, ExtraCardType extraCardType, bool isPreview = false)
        {
            ExtraCard extraCard = Configurations._configs.extraCards.GetExtraByType(extraCardType);
            // Preview instances go back to the preview prefab's pool, and placed instances go to
            // the real prefab's pool.
            GameObject prefab = isPreview ? extraCard.PreviewPrefab : extraCard.Prefab;
            if (Instance.pools.TryGetValue(prefab, out ObjectPoolConfig objectPoolConfig))
            {
                objectPoolConfig.Put(despawnedBuilding);
            }
            else
            {
                Destroy(despawnedBuilding);
            }
        }

        /// <summary>
        /// Returns the object to the pool it came from.
        ///Note: Also handles objects from not existing pools.
        /// </summary>
        public static void Despawn(GameObject prefab, GameObject despawnObject)
        {
            // An object whose prefab has no pool is destroyed rather than pooled.
            if (Instance.pools.TryGetValue(prefab, out ObjectPoolConfig objectPoolConfig))
            {
                objectPoolConfig.Put(despawnObject);
            }
            else
            {
                Destroy(despawnObject);
            }
        }

        public static void DespawnByName(string prefabName, GameObject despawnObject)
        {
            foreach (var pool in instance.pools)
            {
                // Matches on prefab name, so it can return an object to a pool without the prefab
                // reference. If no name matches, the object is destroyed.
                if (pool.Value.prefab.name == prefabName)
                {
                    pool.Value.Put(despawnObject);
                    return;
                }
            }

            Destroy(despawnObject);
        }

        public static Transform GetContainer()
        {
            return Instance.transform;
        }
    }
}
