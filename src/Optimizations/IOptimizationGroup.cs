/*
 * A typed group with an active flag that adds or removes BatchEntityHelper objects, returns the
 * cluster on add, and sets its display state.
 */
namespace SelviNia.Optimizations
{
    public interface IOptimizationGroup
    {
        bool IsActive { get; set; }

        bool IsType(OptimizationGroupType type);
        IOptimizationCluster AddObject(BatchEntityHelper batchEntityHelper);
        void RemoveObject(BatchEntityHelper batchEntityHelper);
        void SetDisplayState(GroupDisplayState displayState);
    }
}
