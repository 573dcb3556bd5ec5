// Stand-in for UnityEngine (rendering): Mesh, CombineInstance, MeshFilter. Meshes keep their data; nothing is drawn. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Color[] m_Colors = new Color[0];
        private Vector2[] m_UV = new Vector2[0];
        private Vector2[] m_UV2 = new Vector2[0];
        private readonly List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        private Bounds m_Bounds;

        public Mesh()
        {
            name = "";
        }

        /// <summary>
        /// Private in this stub, while Unity exposes subMeshCount publicly; the setter always keeps
        /// at least one submesh, so a value of 0 leaves one empty submesh.
        /// </summary>
        private int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                while (m_SubMeshes.Count < value)
                {
                    m_SubMeshes.Add(new int[0]);
                }
                while (m_SubMeshes.Count > Math.Max(value, 1))
                {
                    m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                }
            }
        }

        // Like the engine, the getters hand out copies.
        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set { m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_UV.Clone(); }
            set { m_UV = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])m_UV2.Clone(); }
            set { m_UV2 = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        // All submeshes one after the other; setting it makes one submesh.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] subMesh in m_SubMeshes)
                {
                    all.AddRange(subMesh);
                }
                return all.ToArray();
            }
            // Indices are not checked against the vertex count and bounds are not recalculated
            // here, while Unity recalculates the bounds when triangles are assigned.
            set
            {
                m_SubMeshes.Clear();
                m_SubMeshes.Add(value != null ? (int[])value.Clone() : new int[0]);
            }
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public void Clear(bool keepVertexLayout = true)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Colors = new Color[0];
            m_UV = new Vector2[0];
            m_UV2 = new Vector2[0];
            m_SubMeshes.Clear();
            m_SubMeshes.Add(new int[0]);
            m_Bounds = new Bounds();
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = inVertices.ToArray();
        }

        public void SetColors(List<Color> inColors)
        {
            m_Colors = inColors.ToArray();
        }

        /// <summary>
        /// Only channels 0 and 1 are kept, and any other channel is silently dropped, while Unity
        /// accepts UV channels 0 to 7.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel == 0)
            {
                m_UV = uvs.ToArray();
            }
            else if (channel == 1)
            {
                m_UV2 = uvs.ToArray();
            }
        }

        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            SetTriangles(inTriangles.ToArray(), submesh);
        }

        /// <summary>
        /// A submesh index past the end grows the submesh list in this stub, where Unity reports
        /// the index as out of bounds; bounds are also left as they were, unlike Unity's default
        /// for SetTriangles.
        /// </summary>
        public void SetTriangles(int[] inTriangles, int submesh)
        {
            if (submesh >= m_SubMeshes.Count)
            {
                subMeshCount = submesh + 1;
            }
            m_SubMeshes[submesh] = (int[])inTriangles.Clone();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds();
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Each vertex normal is the normalised sum of the (area-weighted) normals of the triangles that use it.
        public void RecalculateNormals()
        {
            Vector3[] result = new Vector3[m_Vertices.Length];
            foreach (int[] subMesh in m_SubMeshes)
            {
                for (int i = 0; i + 2 < subMesh.Length; i += 3)
                {
                    int a = subMesh[i], b = subMesh[i + 1], c = subMesh[i + 2];
                    Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    result[a] += n;
                    result[b] += n;
                    result[c] += n;
                }
            }
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = result[i].normalized;
            }
            m_Normals = result;
        }

        // Appends the given meshes (their chosen submesh, moved by their matrix) into this one.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            List<Vector3> vertexList = new List<Vector3>();
            List<Vector3> normalList = new List<Vector3>();
            List<Color> colorList = new List<Color>();
            List<Vector2> uvList = new List<Vector2>();
            List<Vector2> uv2List = new List<Vector2>();
            List<int[]> subMeshList = new List<int[]>();
            List<int> merged = new List<int>();
            bool anyNormals = false, anyColors = false, anyUV = false, anyUV2 = false;

            foreach (CombineInstance instance in combine)
            {
                Mesh source = instance.mesh;
                if (source == null)
                {
                    continue;
                }
                int offset = vertexList.Count;
                int count = source.m_Vertices.Length;
                for (int i = 0; i < count; i++)
                {
                    Vector3 v = source.m_Vertices[i];
                    vertexList.Add(useMatrices ? instance.transform.MultiplyPoint3x4(v) : v);
                    Vector3 n = i < source.m_Normals.Length ? source.m_Normals[i] : Vector3.zero;
                    normalList.Add(useMatrices ? instance.transform.MultiplyVector(n).normalized : n);
                    colorList.Add(i < source.m_Colors.Length ? source.m_Colors[i] : Color.white);
                    uvList.Add(i < source.m_UV.Length ? source.m_UV[i] : Vector2.zero);
                    uv2List.Add(i < source.m_UV2.Length ? source.m_UV2[i] : Vector2.zero);
                }
                anyNormals |= source.m_Normals.Length > 0;
                anyColors |= source.m_Colors.Length > 0;
                anyUV |= source.m_UV.Length > 0;
                anyUV2 |= source.m_UV2.Length > 0;

                int subMeshIndex = Mathf.Clamp(instance.subMeshIndex, 0, source.m_SubMeshes.Count - 1);
                int[] sourceTriangles = source.m_SubMeshes[subMeshIndex];
                int[] moved = new int[sourceTriangles.Length];
                for (int i = 0; i < moved.Length; i++)
                {
                    moved[i] = sourceTriangles[i] + offset;
                }
                if (mergeSubMeshes)
                {
                    merged.AddRange(moved);
                }
                else
                {
                    subMeshList.Add(moved);
                }
            }

            Clear();
            m_Vertices = vertexList.ToArray();
            m_Normals = anyNormals ? normalList.ToArray() : new Vector3[0];
            m_Colors = anyColors ? colorList.ToArray() : new Color[0];
            m_UV = anyUV ? uvList.ToArray() : new Vector2[0];
            m_UV2 = anyUV2 ? uv2List.ToArray() : new Vector2[0];
            m_SubMeshes.Clear();
            if (mergeSubMeshes || subMeshList.Count == 0)
            {
                m_SubMeshes.Add(merged.ToArray());
            }
            else
            {
                m_SubMeshes.AddRange(subMeshList);
            }
            RecalculateBounds();
        }

        // Raw data for the ray tests of Physics (no copies).
        internal Vector3[] VertexData
        {
            get { return m_Vertices; }
        }

        internal List<int[]> SubMeshData
        {
            get { return m_SubMeshes; }
        }

        internal Mesh Copy()
        {
            Mesh copy = new Mesh();
            copy.name = name;
            copy.m_Vertices = (Vector3[])m_Vertices.Clone();
            copy.m_Normals = (Vector3[])m_Normals.Clone();
            copy.m_Colors = (Color[])m_Colors.Clone();
            copy.m_UV = (Vector2[])m_UV.Clone();
            copy.m_UV2 = (Vector2[])m_UV2.Clone();
            copy.m_SubMeshes.Clear();
            foreach (int[] subMesh in m_SubMeshes)
            {
                copy.m_SubMeshes.Add((int[])subMesh.Clone());
            }
            copy.m_Bounds = m_Bounds;
            return copy;
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_SharedMesh;
        private bool m_OwnsMesh;

        public Mesh sharedMesh
        {
            get { return m_SharedMesh; }
            set
            {
                m_SharedMesh = value;
                m_OwnsMesh = false;
            }
        }

        // The filter's own mesh: on first use a copy of the shared mesh (or a new empty mesh) that only this filter uses.
        public Mesh mesh
        {
            get
            {
                if (!m_OwnsMesh || m_SharedMesh == null)
                {
                    m_SharedMesh = m_SharedMesh != null ? m_SharedMesh.Copy() : new Mesh();
                    m_OwnsMesh = true;
                }
                return m_SharedMesh;
            }
            set
            {
                m_SharedMesh = value;
                m_OwnsMesh = true;
            }
        }
    }
}
