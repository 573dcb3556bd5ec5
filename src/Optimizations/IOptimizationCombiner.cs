/*
 * Merges a list of MeshCombineObject entries into one combined object, reports the result through
 * a callback, and can show the originals or the combined mesh or revert them. Lists are passed by
 * ref, so an implementation may replace the caller's list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.Optimizations
{
    public interface IOptimizationCombiner
    {
        bool IsBatching { get; set; }
        bool IsOptimized { get; set; }
        bool CombinedCreationState { get; set; }
        MeshCombineObject CombinedObject { get; }

        void BatchOptimize(ref List<MeshCombineObject> combineObjects, System.Action<MeshCombineObject> onComplete);
        void Show(ref List<MeshCombineObject> meshCombineObjects, bool show);
        void ShowOptimized(ref List<MeshCombineObject> meshCombineObjects, bool showOptimized);
        void Revert(ref List<MeshCombineObject> meshCombineObjects);
    }
}
