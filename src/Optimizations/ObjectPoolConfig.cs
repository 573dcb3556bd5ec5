/*
 * Holds one pool for one prefab: a list of inactive instances, with the minimum in minMaxRange.x
 * and the maximum in minMaxRange.y. Initialize fills the pool to the minimum. Get takes from the
 * front; it creates an instance directly when the pool is empty and schedules a refill through the
 * Batcher when the count drops below the minimum. Put either keeps the object inactive under the
 * ObjectPool container or destroys it through a batched task. Destruction happens when
 * destroyAndCreateNew is set or when the pool is full.
 */
using MyBox;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace SelviNia.Optimizations
{
    [Serializable]
    public class ObjectPoolConfig
    {
        /// <summary>
        /// Display label for the inspector, rebuilt by UpdateValues.
        /// </summary>
        [ReadOnly] public string name = string.Empty;
        public GameObject prefab;
        public Vector2Int minMaxRange = new Vector2Int(1, 10);
        public bool refill = true;
        public bool destroyAndCreateNew = false;
        List<GameObject> pool;
        
        public ObjectPoolConfig()
        {

        }

        public ObjectPoolConfig(GameObject prefab, Vector2Int minMaxRange)
        {
            this.prefab = prefab;
            this.minMaxRange = minMaxRange;
        }

        /// <summary>
        /// Initialize the pool with the minimum amount of instances.
        /// </summary>
        public void Initialize()
        {
            // Capacity is set to the maximum count, and the loop creates only the minimum number
            // of instances.
            pool = new List<GameObject>(minMaxRange.y);
            for (int i = 0; i < minMaxRange.x; i++)
            {
                AddNewInstance();
            }
        }

        /// <summary>
        /// Updates the display name shown in the inspector.
        /// </summary>
        public void UpdateValues()
        {
            if (prefab != null)
            {
                name = prefab.name + "| Min: " + minMaxRange.x + " Max: " + minMaxRange.y;
            }
        }

        /// <summary>
        /// Gets a free instance of the pools prefab.
        /// </summary>
        public GameObject Get()
        {
            if (pool.Count == 0)
            {
                AddNewInstance();
            }

            // Takes from the front, while Put appends to the end, so the instance that has been
            // inactive longest is reused first.
            GameObject instance = pool[0];
            pool.RemoveAt(0);

            // One refill per Get, however large the shortfall. For example, with min 3, taking an
            // instance out of 3 leaves 2, which schedules one new instance.
            if (pool.Count < minMaxRange.x && refill)
            {
                CreateNewInstanceAsBatch();
            }

            instance.SetActive(true);

            return instance;
        }

        /// <summary>
        /// Returns a prefab instance of the pool.
        /// </summary>
        public void Put(GameObject gameObject)
        {
            if (destroyAndCreateNew)
            {
                DestroyInstanceAsBatch(gameObject);
                // In this mode returned instances are never reused. Replacements come only from
                // batched creation.
                if (refill && pool.Count< minMaxRange.x)
                {
                    CreateNewInstanceAsBatch();
                }
                return;
            }

            // For example, with max 10 and 10 instances already inside, the next returned object
            // is destroyed instead of kept.
            if (pool.Count >= minMaxRange.y)
            {
                DestroyInstanceAsBatch(gameObject);
                return;
            }

            pool.Add(gameObject);
            gameObject.transform.parent = ObjectPool.GetContainer();
            gameObject.SetActive(false);
        }

        void AddNewInstance()
        {
            // The maximum is checked when the task actually runs, so a batched creation does
            // nothing if the pool filled up in the meantime.
            if (pool.Count >= minMaxRange.y)
            {
                return;
            }

            pool.Add(GameObject.Instantiate(prefab, ObjectPool.GetContainer()));
            pool[pool.Count-1].SetActive(false);
        }

        void DestroyInstance(GameObject gameObject)
        {
            GameObject.Destroy(gameObject);
        }

        #region Batch
        void CreateNewInstanceAsBatch()
        {
            List<BatchTask> tasks = new List<BatchTask>();
            // The spacer task plus the fixed-update wait of the creation task delay the new
            // instance by two fixed updates.
            tasks.Add(new WaitForFixedUpdateBatchTask());
            tasks.Add(new BatchBasicTask(AddNewInstance, BatchOperation.BatchTaskType.WaitForFixedUpdate));

            Batcher.AddBatchOperation(new BatchOperation(tasks, null, BatchOperation.BatchOperationExecutionType.Coroutine));
        }

        void DestroyInstanceAsBatch(GameObject gameObject)
        {
            // Deactivated and unparented right away, so the object disappears and leaves its
            // hierarchy now, while Destroy waits for the batch.
            gameObject.SetActive(false);
            gameObject.transform.parent = null;

            List<BatchTask> tasks = new List<BatchTask>();
            tasks.Add(new WaitForFixedUpdateBatchTask());
            tasks.Add(new GameObjectBatchTask(DestroyInstance, gameObject, BatchOperation.BatchTaskType.WaitForFixedUpdate));

            Batcher.AddBatchOperation(new BatchOperation(tasks, null, BatchOperation.BatchOperationExecutionType.Coroutine));
        }
        #endregion Batch
    }
}
