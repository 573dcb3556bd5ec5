using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.Map
{
    /// <summary>
    /// One mesh layer of a chunk (terrain, rivers, water, shore, estuaries). Triangles and quads
    /// are collected between Clear and Apply; the plain Add methods perturb their vertices, the
    /// Unperturbed ones take them as given. Colours and UVs are added per triangle or quad in the
    /// same order. Apply hands the mesh to the MeshFilter and, where the object has one, to its
    /// MeshCollider (which the raycasts for props and picking hit).
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class HexMesh : MonoBehaviour
    {
        [System.NonSerialized] private Mesh hexMesh;
        [System.NonSerialized] private MeshCollider meshCollider;

        [System.NonSerialized] private List<Vector3> vertices;
        [System.NonSerialized] private List<Color> colors;
        [System.NonSerialized] private List<Vector2> uvs;
        [System.NonSerialized] private List<Vector2> uv2s;
        [System.NonSerialized] private List<int> triangles;

        private void Awake()
        {
            EnsureMesh();
        }

        private void EnsureMesh()
        {
            if (hexMesh != null)
            {
                return;
            }

            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                meshFilter = gameObject.AddComponent<MeshFilter>();
            }
            hexMesh = new Mesh();
            hexMesh.name = "Hex Mesh";
            meshFilter.mesh = hexMesh;
            meshCollider = GetComponent<MeshCollider>();
        }

        public void Clear()
        {
            EnsureMesh();
            hexMesh.Clear();
            vertices = ListPool<Vector3>.Get();
            colors = ListPool<Color>.Get();
            uvs = ListPool<Vector2>.Get();
            uv2s = ListPool<Vector2>.Get();
            triangles = ListPool<int>.Get();
        }

        public void Apply()
        {
            int vertexCount = vertices.Count;
            hexMesh.SetVertices(vertices);
            // Like the engine, attributes whose count does not match the vertices are left out.
            if (colors.Count == vertexCount)
            {
                hexMesh.SetColors(colors);
            }
            if (uvs.Count == vertexCount)
            {
                hexMesh.SetUVs(0, uvs);
            }
            if (uv2s.Count == vertexCount)
            {
                hexMesh.SetUVs(1, uv2s);
            }
            hexMesh.SetTriangles(triangles, 0);
            hexMesh.RecalculateNormals();

            // The mesh keeps copies, so the buffers go back to the pool.
            ListPool<Vector3>.Add(vertices);
            ListPool<Color>.Add(colors);
            ListPool<Vector2>.Add(uvs);
            ListPool<Vector2>.Add(uv2s);
            ListPool<int>.Add(triangles);

            if (meshCollider != null)
            {
                meshCollider.sharedMesh = hexMesh;
            }
        }

        #region Triangles
        public void AddTriangle(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            AddTriangleUnperturbed(HexMetrics.Perturb(v1), HexMetrics.Perturb(v2), HexMetrics.Perturb(v3));
        }

        public void AddTriangleUnperturbed(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            int vertexIndex = vertices.Count;
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);
            triangles.Add(vertexIndex);
            triangles.Add(vertexIndex + 1);
            triangles.Add(vertexIndex + 2);
        }

        public void AddTriangleColor(Color color)
        {
            AddTriangleColor(color, color, color);
        }

        public void AddTriangleColor(Color c1, Color c2, Color c3)
        {
            colors.Add(c1);
            colors.Add(c2);
            colors.Add(c3);
        }

        public void AddTriangleUV(Vector2 uv1, Vector2 uv2, Vector2 uv3)
        {
            uvs.Add(uv1);
            uvs.Add(uv2);
            uvs.Add(uv3);
        }

        public void AddTriangleUV2(Vector2 uv1, Vector2 uv2, Vector2 uv3)
        {
            uv2s.Add(uv1);
            uv2s.Add(uv2);
            uv2s.Add(uv3);
        }
        #endregion

        #region Quads
        /// <summary>
        /// v1, v2 are one side and v3, v4 the opposite side in the same order; the quad is the
        /// triangles (v1, v3, v2) and (v2, v3, v4).
        /// </summary>
        public void AddQuad(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
        {
            AddQuadUnperturbed(HexMetrics.Perturb(v1), HexMetrics.Perturb(v2), HexMetrics.Perturb(v3), HexMetrics.Perturb(v4));
        }

        public void AddQuadUnperturbed(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
        {
            int vertexIndex = vertices.Count;
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);
            vertices.Add(v4);
            triangles.Add(vertexIndex);
            triangles.Add(vertexIndex + 2);
            triangles.Add(vertexIndex + 1);
            triangles.Add(vertexIndex + 1);
            triangles.Add(vertexIndex + 2);
            triangles.Add(vertexIndex + 3);
        }

        public void AddQuadColor(Color color)
        {
            AddQuadColor(color, color, color, color);
        }

        /// <summary>
        /// c1 for the first side (v1, v2), c2 for the opposite side (v3, v4).
        /// </summary>
        public void AddQuadColor(Color c1, Color c2)
        {
            AddQuadColor(c1, c1, c2, c2);
        }

        public void AddQuadColor(Color c1, Color c2, Color c3, Color c4)
        {
            colors.Add(c1);
            colors.Add(c2);
            colors.Add(c3);
            colors.Add(c4);
        }

        public void AddQuadUV(Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4)
        {
            uvs.Add(uv1);
            uvs.Add(uv2);
            uvs.Add(uv3);
            uvs.Add(uv4);
        }

        /// <summary>
        /// u runs across the quad (v1 to v2), v along it (first side to opposite side).
        /// </summary>
        public void AddQuadUV(float uMin, float uMax, float vMin, float vMax)
        {
            AddQuadUV(new Vector2(uMin, vMin), new Vector2(uMax, vMin), new Vector2(uMin, vMax), new Vector2(uMax, vMax));
        }

        public void AddQuadUV2(Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector2 uv4)
        {
            uv2s.Add(uv1);
            uv2s.Add(uv2);
            uv2s.Add(uv3);
            uv2s.Add(uv4);
        }
        #endregion
    }
}
