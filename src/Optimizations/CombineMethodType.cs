/*
 * Mesh combine methods with fixed values 0-3; the last one is named experimental.
 */
namespace SelviNia.Optimizations
{
    public enum CombineMethodType
    {
        FastSingleMaterial = 0,
        SubMeshCombine = 1,
        TransformCorrectionCombine = 2,
        MultiMaterialPropertyCombineExperimental = 3,
    }
}
