using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.Optimizations
{
    /// <summary>
    /// Runs queued batch operations one after another, each spreading its tasks over frames. The
    /// operations' coroutines run on this object.
    /// </summary>
    public class Batcher : MonoBehaviour
    {
        private static Batcher instance;

        /// <summary>
        /// The scene's batcher, or a persistent one made on first use.
        /// </summary>
        public static Batcher Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<Batcher>();
                    if (instance == null)
                    {
                        GameObject batcherObject = new GameObject(nameof(Batcher));
                        DontDestroyOnLoad(batcherObject);
                        instance = batcherObject.AddComponent<Batcher>();
                    }
                }
                return instance;
            }
        }

        private readonly Queue<BatchOperation> queue = new Queue<BatchOperation>();
        private BatchOperation current;

        /// <summary>
        /// True while an operation runs or waits in the queue.
        /// </summary>
        public bool IsRunning => (current != null && !current.IsDone) || queue.Count > 0;

        /// <summary>
        /// Queues the operation; it starts once every operation added before it is done.
        /// </summary>
        public static void AddBatchOperation(BatchOperation batchOperation)
        {
            if (batchOperation == null)
            {
                return;
            }
            Batcher batcher = Instance;
            batcher.queue.Enqueue(batchOperation);
            batcher.StartNext();
        }

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(this);
                return;
            }
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        private void Update()
        {
            StartNext();
        }

        private void StartNext()
        {
            // An operation that finishes at once (no tasks, or only immediate ones) lets the next
            // one start in the same call.
            while ((current == null || current.IsDone) && queue.Count > 0)
            {
                current = queue.Dequeue();
                if (!current.Started)
                {
                    current.Start();
                }
            }
        }
    }
}
