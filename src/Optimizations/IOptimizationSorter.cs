/*
 * Decides cluster membership for a mesh and adds a helper to an existing cluster or a new one; the
 * cluster list is passed by ref so it can be replaced.
 */
using System.Collections.Generic;

namespace SelviNia.Optimizations
{
    public interface IOptimizationSorter
    {
        bool IsCluster(IOptimizationCluster cluster, MeshCombineObject meshCombineObject);
        IOptimizationCluster AddOrCreateCluster(ref List<IOptimizationCluster> clusters, BatchEntityHelper batchEntityHelper);
        void RemoveFromCluster(ref List<IOptimizationCluster> clusters, BatchEntityHelper batchEntityHelper);
    }
}
