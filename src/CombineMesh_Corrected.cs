using UnityEngine;

/// <summary>
/// Requires a MeshCollider because the combined mesh is assigned to a collider at the end; without
/// one the lookup there returns null.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshCollider))]

public class CombineMesh_Corrected : MonoBehaviour
{
    private void Start()
    {
        CombineMeshes();
    }

    /// <summary>
    /// Merges every child mesh into a single mesh on this object, so they draw as one and collide
    /// as one.
    /// </summary>
    private void CombineMeshes()
    {
        //get world position
        var worldPos = transform.position;
        // GetComponentsInChildren also returns this object's own MeshFilter, so the parent's
        // current mesh is merged in as well.
        var meshFilters = GetComponentsInChildren<MeshFilter>();
        // One CombineInstance per filter; CombineMeshes is called without a submesh flag, so
        // everything lands in one submesh.
        var combine = new CombineInstance[meshFilters.Length];

        //for each mesh do this
        for (var i = 0; i < meshFilters.Length; i++)
        {
            //get the world rotation of the parent
            var rotationOfParent = transform.rotation;

            //subtract house's position from mesh filter and express it in the parent's orientation
            meshFilters[i].transform.position = Quaternion.Inverse(rotationOfParent) * (meshFilters[i].transform.position - worldPos);

            //remove parent's rotation from mesh rotation
            meshFilters[i].transform.rotation = Quaternion.Inverse(rotationOfParent) *
                                               meshFilters[i].transform.rotation;

            //set mesh
            combine[i].mesh = meshFilters[i].sharedMesh;
            //set the transform to the local transform of the mesh
            combine[i].transform = meshFilters[i].transform.localToWorldMatrix;
            //deactivate mesh
            meshFilters[i].gameObject.SetActive(false);

            //set position back
            meshFilters[i].transform.position = rotationOfParent * meshFilters[i].transform.position + worldPos;
            //set rotation back
            meshFilters[i].transform.rotation = rotationOfParent * meshFilters[i].transform.rotation;
        }

        //find parent mesh filter component
        var parentMeshFilter = transform.GetComponent<MeshFilter>();
        //set parents mesh filter to a new mesh
        parentMeshFilter.mesh = new Mesh();
        //combine all meshes
        parentMeshFilter.mesh.CombineMeshes(combine);
        // The collider shares the merged mesh, so collision follows the same geometry that is
        // drawn.
        GetComponentInChildren<MeshCollider>(true).sharedMesh = parentMeshFilter.mesh;
        //set house gameobject active
        transform.gameObject.SetActive(true);
    }
}
