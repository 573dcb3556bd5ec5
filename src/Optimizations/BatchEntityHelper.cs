/*
 * Registers a placed object's mesh-combine entries with the game optimizer under an optimization
 * group. When isDynamic is set (it is read-only in the inspector and true by default), Start adds
 * this object to the optimizer and keeps the cluster it returns. OnDestroy then asks that cluster
 * to run its optimization again. Cell lookups go through the assigned Placeable.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Map;
using UnityEngine;
using MyBox;

namespace SelviNia.Optimizations
{
    public class BatchEntityHelper : MonoBehaviour
    {
        [SerializeField] protected OptimizationGroupType optimizationGroupType;
        [SerializeField] private Placeable placeable;

        [SerializeField, ReadOnly]
        private bool isDynamic = true;

        [SerializeField] protected List<MeshCombineObject> meshCombineObjects = new List<MeshCombineObject>();
        public List<MeshCombineObject> MeshCombineObjects
        {
            get { return meshCombineObjects; }
            set { meshCombineObjects = value; }
        }

        public HexCell HexCell
        {
            get
            {
                // Returns null when no Placeable is assigned.
                if (placeable != null)
                {
                    return placeable.hexCell;
                }
                return null;
            }
        }
        public Placeable Placeable
        {
            get
            {
                return placeable;
            }

            set
            {
                placeable = value;
            }
        }

        /// <summary>
        /// Other code sets these biome values; this class only stores them.
        /// </summary>
        public HexCellBiome CellBiome { get; set; }
        public HexCellBiome NeighborBiome { get; set; }

        private IOptimizationCluster cluster;

        protected virtual void Start()
        {
            if (isDynamic)
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            cluster = GameOptimizer.AddDynamicObject(this, optimizationGroupType);
        }

        protected virtual void OnDestroy()
        {
            if (isDynamic)
            {
                // The cluster is null if Start never registered this object, and the
                // null-conditional skips the call in that case.
                cluster?.Optimize();
            }
        }

        public bool IsType(OptimizationGroupType optimizationGroupType)
        {
            if (this.optimizationGroupType == optimizationGroupType)
            {
                return true;
            }

            return false;
        }

        public bool HasValidObjects()
        {
            // An empty list counts as valid. The loop returns false as soon as any entry fails its
            // own IsValid check.
            for (int i = 0; i < meshCombineObjects.Count; i++)
            {
                if (!meshCombineObjects[i].IsValid())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
