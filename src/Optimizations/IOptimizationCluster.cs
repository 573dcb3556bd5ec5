/*
 * A batch of MeshCombineObject entries built around one shared material, with empty, full and
 * count state, an LOD count, an Optimize step and a display state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.Optimizations
{
    public interface IOptimizationCluster
    {
        bool IsEmpty { get; }
        bool IsFull { get; }
        int Count { get; }
        int LodCount { get; }

        void Initialize(string name, Material sharedMaterial, int lodCount = 0);
        void AddMeshCombineObjects(List<MeshCombineObject> meshCombineObjects);
        void RemoveMeshCombineObejcts(List<MeshCombineObject> meshCombineObjects);
        /// <summary>
        /// A material can be matched either by reference or by an integer hash code.
        /// </summary>
        bool HasSameMaterial(Material material);
        bool HasSameMaterial(int hashCode);
        void Optimize();
        void SetDisplayState(GroupDisplayState displayState);
    }
}
