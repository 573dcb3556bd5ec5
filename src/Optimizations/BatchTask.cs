/*
 * Base type for one batched unit of work and the wait before it.
 */
using UnityEngine;

namespace SelviNia.Optimizations
{
    public abstract class BatchTask
    {
        public abstract void Invoke();
        public abstract BatchOperation.BatchTaskType GetBatchTaskType();
    }
}
