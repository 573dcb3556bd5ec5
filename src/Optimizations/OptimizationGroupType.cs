/*
 * Group types with values 0, 1, 3 and 4; BorderCliff and Transitions are pinned.
 */
namespace SelviNia.Optimizations
{
    public enum OptimizationGroupType
    {
        None,
        Props,
        BorderCliff = 3,
        Transitions = 4,
    }
}
