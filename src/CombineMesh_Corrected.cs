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
            //calculate the rotation of the parent by comparing it to the mesh filters rotation
            var rotationOfParent = Quaternion.FromToRotation(transform.eulerAngles, meshFilters[i].transform.eulerAngles);

            //subtract house's position from mesh filter
            meshFilters[i].transform.position -= worldPos;

            //add parent's rotation to mesh rotation
            meshFilters[i].transform.rotation = Quaternion.Euler(meshFilters[i].transform.eulerAngles) *
                                               Quaternion.Inverse(rotationOfParent);

            //set mesh
            combine[i].mesh = meshFilters[i].sharedMesh;
            //set the transform to the local transform of the mesh
            combine[i].transform = meshFilters[i].transform.localToWorldMatrix;
            //deactivate mesh
            meshFilters[i].gameObject.SetActive(false);

            //set position back
            meshFilters[i].transform.position += worldPos;
            //set rotation back
            meshFilters[i].transform.rotation *= rotationOfParent;
        }

        //find parent mesh filter component
        var parentMeshFilter = transform.GetComponent<MeshFilter>();
        //set parents mesh filter to a new mesh
        parentMeshFilter.mesh = new Mesh();
        //combine all meshes
        parentMeshFilter.mesh.CombineMeshes(combine);
        // The collider shares the merged mesh, so collision follows the same geometry that is
        // drawn.
        GetComponentInChildren<MeshCollider>().sharedMesh = parentMeshFilter.mesh;
        //set house gameobject active
        transform.gameObject.SetActive(true);
    }
}
