/*
 * Holds one hexagon edge as five points running from corner to corner, and builds new edges by
 * splitting a corner pair or blending two edges. The blends pair each point with the same-numbered
 * point of the other edge, so both edges must run the same way; Reverse flips one when needed.
 */
using SelviNia.Configs;
using UnityEngine;

namespace SelviNia.Map
{

    public struct EdgeVertices
    {
        public Vector3 v1, v2, v3, v4, v5;

        /// <summary>
        /// Any index outside 1 to 5, including 0, falls through to v1 instead of throwing.
        /// </summary>
        public Vector3 Get(int vector)
        {
            switch (vector)
            {
                case 1:
                    return v1;
                case 2:
                    return v2;
                case 3:
                    return v3;
                case 4:
                    return v4;
                case 5:
                    return v5;
            }
            return v1;

        }

        public EdgeVertices (Vector3 corner1, Vector3 corner2)
        {
            v1 = corner1;
            // Corners at x=0 and x=4 give points at 0, 1, 2, 3 and 4.
            v2 = Vector3.Lerp(corner1, corner2, 0.25f);
            v3 = Vector3.Lerp(corner1, corner2, 0.5f);
            v4 = Vector3.Lerp(corner1, corner2, 0.75f);
            v5 = corner2;
        }

        /// <summary>
        /// outerStep places v2 and v4 that far in from each end, and v3 stays at the midpoint:
        /// outerStep 0.1 on corners at x=0 and x=10 gives 0, 1, 5, 9, 10.
        /// </summary>
        public EdgeVertices (Vector3 corner1, Vector3 corner2, float outerStep)
        {
            v1 = corner1;
            v2 = Vector3.Lerp(corner1, corner2, outerStep);
            v3 = Vector3.Lerp(corner1, corner2, 0.5f);
            v4 = Vector3.Lerp(corner1, corner2, 1f - outerStep);
            v5 = corner2;
        }

        public EdgeVertices Reverse()
        {
            // Only the corners are swapped. The inner points are rebuilt at quarter spacing, so an
            // edge built with outerStep loses that spacing when reversed.
            return new EdgeVertices(v5, v1);
        }

        /// <summary>
        /// Runs HexMetrics.TerraceLerp on each of the five point pairs, with the same step for all
        /// of them.
        /// </summary>
        public static EdgeVertices TerraceLerp (EdgeVertices a, EdgeVertices b, int step)
        {
            EdgeVertices result;
            result.v1 = HexMetrics.TerraceLerp(a.v1, b.v1, step);
            result.v2 = HexMetrics.TerraceLerp(a.v2, b.v2, step);
            result.v3 = HexMetrics.TerraceLerp(a.v3, b.v3, step);
            result.v4 = HexMetrics.TerraceLerp(a.v4, b.v4, step);
            result.v5 = HexMetrics.TerraceLerp(a.v5, b.v5, step);
            return result;

        }


        public static EdgeVertices Lerp(EdgeVertices a, EdgeVertices b, float t)
        {
            EdgeVertices result;
            result.v1 = Vector3.Lerp(a.v1, b.v1, t);
            result.v2 = Vector3.Lerp(a.v2, b.v2, t);
            result.v3 = Vector3.Lerp(a.v3, b.v3, t);
            result.v4 = Vector3.Lerp(a.v4, b.v4, t);
            result.v5 = Vector3.Lerp(a.v5, b.v5, t);
            return result;

        }

        /// <summary>
        /// Blends x and z like Lerp but keeps every point at a's height: a.v1 (0,2,0), b.v1 (4,6,0)
        /// and t 0.5 give (2,2,0).
        /// </summary>
        public static EdgeVertices HorizontalLerpA(EdgeVertices a, EdgeVertices b, float t)
        {
            EdgeVertices result = new EdgeVertices();
            result.v1 = Vector3.Lerp(a.v1, b.v1, t);
            result.v1.y = a.v1.y;

            result.v2 = Vector3.Lerp(a.v2, b.v2, t);
            result.v2.y = a.v2.y;

            result.v3 = Vector3.Lerp(a.v3, b.v3, t);
            result.v3.y = a.v3.y;

            result.v4 = Vector3.Lerp(a.v4, b.v4, t);
            result.v4.y = a.v4.y;

            result.v5 = Vector3.Lerp(a.v5, b.v5, t);
            result.v5.y = a.v5.y;

            return result;

        }
        /// <summary>
        /// Same horizontal blend as HorizontalLerpA, but heights come from b, so the example there
        /// gives (2,6,0).
        /// </summary>
        public static EdgeVertices HorizontalLerpB(EdgeVertices a, EdgeVertices b, float t)
        {
            EdgeVertices result = new EdgeVertices();
            result.v1 = Vector3.Lerp(a.v1, b.v1, t);
            result.v1.y = b.v1.y;

            result.v2 = Vector3.Lerp(a.v2, b.v2, t);
            result.v2.y = b.v2.y;

            result.v3 = Vector3.Lerp(a.v3, b.v3, t);
            result.v3.y = b.v3.y;

            result.v4 = Vector3.Lerp(a.v4, b.v4, t);
            result.v4.y = b.v4.y;

            result.v5 = Vector3.Lerp(a.v5, b.v5, t);
            result.v5.y = b.v5.y;

            return result;

        }

    }
}
