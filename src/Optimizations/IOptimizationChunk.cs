/*
 * A spatial region that tests whether a position is inside it and adds or removes
 * BatchEntityHelper objects, returning the cluster used on add.
 */
using UnityEngine;

namespace SelviNia.Optimizations
{
    public interface IOptimizationChunk
    {
        bool IsInChunk(Vector3 position);
        IOptimizationCluster Add(BatchEntityHelper entityHelper);
        void Remove(BatchEntityHelper entityHelper);
        void SetDisplayState(GroupDisplayState displayState);
    }
}
