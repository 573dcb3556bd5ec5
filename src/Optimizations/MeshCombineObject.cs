using System;
using UnityEngine;

namespace SelviNia.Optimizations
{
    /// <summary>
    /// One mesh of an entity that can be merged into its cluster's combined mesh.
    /// </summary>
    [Serializable]
    public class MeshCombineObject
    {
        public MeshFilter meshFilter;
        public MeshRenderer meshRenderer;

        /// <summary>
        /// False once the mesh or its renderer is gone (e.g. the object was destroyed).
        /// </summary>
        public bool IsValid()
        {
            return meshFilter != null && meshRenderer != null;
        }
    }
}
