/*
 * Files an entity's live meshes into capacity-limited clusters, keyed by group type and by the
 * material of the entity's first valid mesh. A single scene instance holds the cluster lists.
 * Awake registers it, and OnDestroy clears it only if it is still the current one, so a call made
 * before Awake or after destruction returns null. AddDynamicObject finds or creates a non-full
 * cluster with the same material, adds the meshes without duplicates, then calls Optimize to drop
 * members whose filter or renderer is gone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.Optimizations
{
    /// <summary>
    /// Sorts the meshes of dynamic entities into clusters by group type and material. Sits next
    /// to the ObjectPool; entities register through AddDynamicObject when they start.
    /// </summary>
    public class GameOptimizer : MonoBehaviour
    {
        /// <summary>
        /// Passed to every new MeshCluster. Fullness is checked only when a cluster is picked, and
        /// then all of the entity's meshes are added, so a cluster holding 250 that receives 10
        /// ends at 260.
        /// </summary>
        [SerializeField] private int maxObjectsPerCluster = 256;

        private static GameOptimizer instance;

        /// <summary>
        /// One list per group type. A type gains another cluster for each new material, and another
        /// whenever all clusters of that material are full.
        /// </summary>
        private readonly Dictionary<OptimizationGroupType, List<IOptimizationCluster>> clusters =
            new Dictionary<OptimizationGroupType, List<IOptimizationCluster>>();

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Adds the entity's valid meshes to a cluster of its type with the same material and
        /// returns that cluster; null when no optimizer is loaded or nothing can be combined.
        /// </summary>
        public static IOptimizationCluster AddDynamicObject(BatchEntityHelper batchEntityHelper, OptimizationGroupType optimizationGroupType)
        {
            if (instance == null || batchEntityHelper == null || batchEntityHelper.MeshCombineObjects == null)
            {
                return null;
            }

            // All valid meshes go into one cluster, chosen by the material of the first of them,
            // even if later meshes use other materials.
            List<MeshCombineObject> validObjects = batchEntityHelper.MeshCombineObjects.FindAll(x => x != null && x.IsValid());
            if (validObjects.Count == 0)
            {
                return null;
            }

            Material material = validObjects[0].meshRenderer.sharedMaterial;
            if (!instance.clusters.TryGetValue(optimizationGroupType, out List<IOptimizationCluster> typeClusters))
            {
                typeClusters = new List<IOptimizationCluster>();
                instance.clusters[optimizationGroupType] = typeClusters;
            }

            // Takes the first match in creation order, so older clusters fill up before newer ones
            // get members.
            IOptimizationCluster cluster = typeClusters.Find(x => !x.IsFull && x.HasSameMaterial(material));
            if (cluster == null)
            {
                cluster = new MeshCluster(instance.maxObjectsPerCluster);
                // The name is the group type plus the list index, so the third cluster of a type
                // gets index 2.
                cluster.Initialize(optimizationGroupType + " " + typeClusters.Count, material);
                typeClusters.Add(cluster);
            }
            cluster.AddMeshCombineObjects(validObjects);
            cluster.Optimize();
            return cluster;
        }

        /// <summary>
        /// Keeps the members of one combined mesh. Nothing is drawn here, so combining means
        /// keeping the member list current: destroyed meshes drop out on Optimize.
        /// </summary>
        private class MeshCluster : IOptimizationCluster
        {
            private readonly int capacity;
            private readonly List<MeshCombineObject> objects = new List<MeshCombineObject>();
            private string name;
            private Material sharedMaterial;
            private GroupDisplayState displayState = GroupDisplayState.None;

            public MeshCluster(int capacity)
            {
                this.capacity = capacity;
            }

            public bool IsEmpty => objects.Count == 0;
            /// <summary>
            /// Optimize can bring a full cluster back below capacity, which lets it be chosen
            /// again.
            /// </summary>
            public bool IsFull => objects.Count >= capacity;
            public int Count => objects.Count;
            public int LodCount { get; private set; }

            public void Initialize(string name, Material sharedMaterial, int lodCount = 0)
            {
                this.name = name;
                this.sharedMaterial = sharedMaterial;
                LodCount = lodCount;
            }

            public void AddMeshCombineObjects(List<MeshCombineObject> meshCombineObjects)
            {
                foreach (MeshCombineObject meshCombineObject in meshCombineObjects)
                {
                    // MeshCombineObject does not override Equals, so this skips only the same
                    // instance added twice.
                    if (!objects.Contains(meshCombineObject))
                    {
                        objects.Add(meshCombineObject);
                    }
                }
            }

            public void RemoveMeshCombineObejcts(List<MeshCombineObject> meshCombineObjects)
            {
                // Removes each member that appears in the given list and leaves the rest in order.
                objects.RemoveAll(meshCombineObjects.Contains);
            }

            public bool HasSameMaterial(Material material)
            {
                return sharedMaterial == material;
            }

            public bool HasSameMaterial(int hashCode)
            {
                // Returns false when the cluster has no material, whatever hash code is given.
                return sharedMaterial != null && sharedMaterial.GetHashCode() == hashCode;
            }

            public void Optimize()
            {
                objects.RemoveAll(x => x == null || !x.IsValid());
            }

            public void SetDisplayState(GroupDisplayState displayState)
            {
                this.displayState = displayState;
            }
        }
    }
}
