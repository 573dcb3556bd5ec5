using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unlike the single-material combiner, this one keeps one submesh per material so that each child
/// keeps its own materials.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]

public class ExampleCombinerImproved : MonoBehaviour
{
    // Start is called at the first frame
    private void Start()
    {
        // The parent's own MeshFilter is in this array too and gets skipped inside the loop.
        var meshFilters = GetComponentsInChildren<MeshFilter>();
        List<CombineInstance> combine = new List<CombineInstance>();
        List<Material> materials = new List<Material>();

        // For each mesh
        for (var index = 0; index < meshFilters.Length; index++)
        {
            // If this mesh is not the same from the parent
            if (meshFilters[index] != GetComponent<MeshFilter>())
            {
                // Every child with a MeshFilter must also have a MeshRenderer, or the materials
                // access throws.
                var meshRenderer = meshFilters[index].GetComponent<MeshRenderer>();

                // Adds one CombineInstance per material slot, so the submesh index lines up with
                // the material index.
                for (var materialIndex = 0; materialIndex < meshRenderer.materials.Length; materialIndex++)
                {
                    // Create an instance with the shared mesh
                    CombineInstance _combine = new CombineInstance();
                    // Reading materials instantiates per-renderer copies; the merged renderer gets
                    // those copies, not the shared assets.
                    _combine.mesh = meshFilters[index].sharedMesh;

                    // When the mesh has a sub mesh
                    _combine.subMeshIndex = materialIndex;

                    // Store its mesh at the local transform
                    _combine.transform = transform.worldToLocalMatrix * meshFilters[index].transform.localToWorldMatrix;

                    // Deactivate the mesh
                    meshFilters[index].gameObject.SetActive(false);

                    // Add instance to the combine instance list
                    combine.Add(_combine);

                    // Add material to material list
                    materials.Add(meshRenderer.materials[materialIndex]);
                }
            }
        }

        // Set a new mesh to the parents mesh
        transform.GetComponent<MeshFilter>().mesh = new Mesh();

        // Combine all meshes
        transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine.ToArray(), false);

        // Enable parent again
        transform.gameObject.SetActive(true);


        // The material order matches the submesh order because both lists are appended in the same
        // loop step.
        gameObject.GetComponent<MeshRenderer>().materials = materials.ToArray();
    }
}
