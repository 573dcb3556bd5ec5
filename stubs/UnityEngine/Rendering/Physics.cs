// Stand-in for UnityEngine physics: colliders and ray casts, with real ray-triangle tests against MeshCollider meshes. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin
        {
            get { return m_Origin; }
            set { m_Origin = value; }
        }

        public Vector3 direction
        {
            get { return m_Direction; }
            set { m_Direction = value.normalized; }
        }

        public Vector3 GetPoint(float distance)
        {
            return m_Origin + m_Direction * distance;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }

    public class Collider : Component
    {
        // Every collider made (by AddComponent or Instantiate); destroyed ones are dropped as the ray casts meet them.
        internal static readonly List<Collider> s_All = new List<Collider>();

        public Collider()
        {
            s_All.Add(this);
        }

        public bool enabled { get; set; } = true;

        // Nearest hit of the world-space ray within maxDistance, if any.
        internal virtual bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            return false;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        // The ray is taken into the collider's local space (so position, rotation and scale all count), tested against
        // every triangle of the mesh, and the nearest hit is taken back to world space.
        internal override bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Mesh mesh = sharedMesh;
            if (mesh == null || mesh.VertexData.Length == 0)
            {
                return false;
            }
            Transform t = transform;
            Vector3 localOrigin = t.InverseTransformPoint(ray.origin);
            // One world unit along the ray, in local space: the ray parameter then stays the world distance.
            Vector3 localDirection = t.InverseTransformPoint(ray.origin + ray.direction) - localOrigin;
            if (!HitsBounds(mesh.bounds, localOrigin, localDirection, maxDistance))
            {
                return false;
            }

            Vector3[] vertices = mesh.VertexData;
            float best = maxDistance;
            int bestTriangle = -1;
            int triangleBase = 0;
            foreach (int[] triangles in mesh.SubMeshData)
            {
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    Vector3 a = vertices[triangles[i]];
                    Vector3 b = vertices[triangles[i + 1]];
                    Vector3 c = vertices[triangles[i + 2]];
                    if (IntersectTriangle(localOrigin, localDirection, a, b, c, out float distance) && distance <= best)
                    {
                        best = distance;
                        bestTriangle = triangleBase + i / 3;
                    }
                }
                triangleBase += triangles.Length / 3;
            }
            if (bestTriangle < 0)
            {
                return false;
            }
            hit.point = ray.GetPoint(best);
            hit.distance = best;
            hit.collider = this;
            return true;
        }

        // Slab test of the ray against the mesh bounds (local space), so meshes far off the ray are skipped quickly.
        private static bool HitsBounds(Bounds bounds, Vector3 origin, Vector3 direction, float maxDistance)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            float tMin = 0f;
            float tMax = maxDistance;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis];
                float d = direction[axis];
                float lo = min[axis] - 1e-4f;
                float hi = max[axis] + 1e-4f;
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o) / d;
                float t2 = (hi - o) / d;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            return true;
        }

        // Möller–Trumbore; both faces count, as the engine's mesh colliders hit from either side.
        private static bool IntersectTriangle(Vector3 origin, Vector3 direction, Vector3 a, Vector3 b, Vector3 c, out float distance)
        {
            distance = 0f;
            Vector3 edge1 = b - a;
            Vector3 edge2 = c - a;
            Vector3 p = Vector3.Cross(direction, edge2);
            float det = Vector3.Dot(edge1, p);
            if (Math.Abs(det) < 1e-12f)
            {
                return false;
            }
            float inverse = 1f / det;
            Vector3 s = origin - a;
            float u = Vector3.Dot(s, p) * inverse;
            if (u < 0f || u > 1f)
            {
                return false;
            }
            Vector3 q = Vector3.Cross(s, edge1);
            float v = Vector3.Dot(direction, q) * inverse;
            if (v < 0f || u + v > 1f)
            {
                return false;
            }
            distance = Vector3.Dot(edge2, q) * inverse;
            return distance >= 0f;
        }
    }

    public class Rigidbody : Component
    {
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            float best = maxDistance;
            // Enabled colliders of active objects on the layers of the mask; the nearest hit wins.
            Collider.s_All.RemoveAll(c => c == null);
            foreach (Collider collider in Collider.s_All)
            {
                GameObject owner = collider.gameObject;
                if (!collider.enabled || owner == null || !owner.activeInHierarchy || (layerMask & (1 << owner.layer)) == 0)
                {
                    continue;
                }
                if (collider.Raycast(ray, best, out RaycastHit hit))
                {
                    best = hit.distance;
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }
    }
}
