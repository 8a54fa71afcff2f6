#region Using Directives

using System;
using Microsoft.Xna.Framework;

using VallaDor.Core;

#endregion Using Directives

namespace VallaDor.Math
{
    public class Utils
    {
        /// <summary>
        /// Basic epsilon value.
        /// </summary>
        public const float EPSILON = 0.0001f;

        /// <summary>
        /// Obtain the given coordinate of a vector
        /// </summary>
        /// <param name="v">Vector to obtain coord from</param>
        /// <param name="i">Index of coord</param>
        /// <returns>Specified coordinate from vector</returns>
        public static float GetCoordinate(Vector3 v, int i)
        {
            if (i == 0)
            {
                return v.X;
            }
            else if (i == 1)
            {
                return v.Y;
            }
            else if (i == 2)
            {
                return v.Z;
            }
            else
            {
                // An index outside 0 to 2 logs an error and yields 0 instead of throwing.
                Log.LogError("GetCoordinate - Index out of bounds");
                return 0f;
            }
        }

        /// <summary>
        /// Add a given transformation matrix to a given
        /// set of bounds
        /// </summary>
        /// <param name="bounds">Bounds to transform</param>
        /// <param name="matrix">Transformation matrix to apply</param>
        /// <returns>Resulting bounds</returns>
        public static BoxSphereBounds TransformBounds(BoxSphereBounds bounds, ref Matrix matrix)
        {
            // Transform origin
            bounds.Origin = Vector3.Transform(bounds.Origin, matrix);

            // Transform box information
            // The only way to correctly transform the AABB is to generate a new AABB from the transformed one
            BoundingBox box = new BoundingBox(bounds.Origin - (bounds.BoxExtent * .5f), bounds.Origin + (bounds.BoxExtent * .5f));
            Vector3[] edges = box.GetCorners();
            // All eight corners are transformed in place; a rotation of 45 degrees about an axis
            // grows a unit cube's extent on the other two axes to about 1.414.
            Vector3.Transform(edges, ref matrix, edges);
            
            // Create new box
            box = BoundingBox.CreateFromPoints(edges);

            // Get new extent
            bounds.BoxExtent = box.Max - box.Min;

            return bounds;
        }

        /// <summary>
        ///  Given triangle abc and point p, computes the closest point on abc to p.
        /// </summary>
        /// <param name="p">Point to check</param>
        /// <param name="a">Triangle first vertex</param>
        /// <param name="b">Triangle second vertex</param>
        /// <param name="c">Triangle third vertex</param>
        /// <returns>Closest point</returns>
        public static Vector3 ClosestPtPointTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = Vector3.Subtract(b, a);
            Vector3 ac = Vector3.Subtract(c, a);
            Vector3 ap = Vector3.Subtract(p, a);

            // Check if P in vertex region outside A
            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            // The regions are tested in a fixed order, vertices before edges and the face last, so
            // each later test may assume the earlier ones failed.
            if (d1 <= 0.0f && d2 <= 0.0f)
            {
                return a; // barycentric coordinates (1,0,0)
            }

            // Check if P in vertex region outside B
            Vector3 bp = Vector3.Subtract(p, b);
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0.0f && d4 <= d3)
            {
                return b; // barycentric coordinates (0,1,0)
            }

            // Check if P in edge region of AB, if so return projection of P onto AB
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0.0f && d1 >= 0.0f && d3 <= 0.0f)
            {
                // Here d1 is at least 0 and d3 at most 0, with one of them nonzero, so d1 - d3 is
                // positive.
                float v = d1 / (d1 - d3);

                return a + v * ab; // barycentric coordinates (1-v,v,0)
            }

            // Check if P in vertex region outside C
            Vector3 cp = Vector3.Subtract(p, c);
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0.0f && d5 <= d6)
            {
                return c; // barycentric coordinates (0,0,1)
            }

            // Check if P in edge region of AC, if so return projection of P onto AC
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0.0f && d2 >= 0.0f && d6 <= 0.0f)
            {
                float w = d2 / (d2 - d6);

                return a + w * ac; // barycentric coordinates (1-w,0,w)
            }

            // Check if P in edge region of BC, if so return projection of P onto BC
            float va = d3 * d6 - d5 * d4;
            if (va <= 0.0f && (d4 - d3) >= 0.0f && (d5 - d6) >= 0.0f)
            {
                // Both bracketed terms are non-negative and not both zero once the vertex tests
                // above have failed.
                float w = (d4 - d3) / ((d4 - d3) + (d5 - d6));

                // barycentric coordinates (0,1-w,w)
                return b + w * (c - b);
            }

            // P inside face region. Compute Q through its barycentric coordinates (u,v,w)
            float denom = 1.0f / (va + vb + vc);
            float v1 = vb * denom;
            float w1 = vc * denom;

            // u = va * denom = 1.0f - v - w
            return a + ab * v1 + w1 * ac;
        }

        /// <summary>
        ///  Given the rectangle with corner a and adjacent corners b and c, computes the closest point q to point p.
        /// </summary>
        /// <param name="p">Point to check</param>
        /// <param name="a">Rectangle corner</param>
        /// <param name="b">Corner adjacent to a along the first edge</param>
        /// <param name="c">Corner adjacent to a along the second edge</param>
        /// <param name="q">Closest point</param>
        public static void ClosestPtPointRect(Vector3 p, Vector3 a, Vector3 b, Vector3 c, out Vector3 q)
        {
            // The point is clamped along each edge in turn; this equals the nearest point only
            // when ab and ac are perpendicular.
            Vector3 ab = Vector3.Subtract(b, a);
            Vector3 ac = Vector3.Subtract(c, a);
            Vector3 ap = Vector3.Subtract(p, a);

            q = a;

            float t = Vector3.Dot(ap, ab);
            float d = Vector3.Dot(ab, ab);

            // Comparing t with the squared length avoids a division; t at least d clamps to the
            // far edge, and t at most 0 stays at a.
            if (t >= d)
            {
                q = q + ab;
            }
            else if (t > 0f)
            {
                // A degenerate edge gives d of 0, and then t is 0 too, so neither branch divides.
                q = q + (t / d) * ab;
            }

            t = Vector3.Dot(ap, ac);
            d = Vector3.Dot(ac, ac);

            if (t >= d)
            {
                q = q + ac;
                return;
            }
            else if (t > 0f)
            {
                q = q + (t / d) * ac;
            }
        }

        /// <summary>
        /// Check if the given bounding sphere and triangle interects.
        /// </summary>
        /// <param name="s">Bounding sphere</param>
        /// <param name="a">Triangle first vertex</param>
        /// <param name="b">Triangle second vertex</param>
        /// <param name="c">Triangle third vertex</param>
        /// <param name="p">Triangle contact point</param>
        /// <returns>true if interect, false otherwise</returns>
        public static bool TestSphereTriangle(BoundingSphere s, Vector3 a, Vector3 b, Vector3 c, out Vector3 p)
        {
            // Find point p on triangle closest to sphere center
            p = ClosestPtPointTriangle(s.Center, a, b, c);

            // Sphere and triangle intersect if the (squared) distance from sphere
            // center to point p is less than the (squared) sphere radius
            Vector3 v = p - s.Center;
            // Touching counts as intersecting because the comparison is inclusive.
            return  (Vector3.Dot(v, v) <= (s.Radius * s.Radius));
        }

        // Given a unit-length W, generate two unit-length U and V so that
        // {U,V,W} is a right-handed orthonormal set.
        public static void GenerateComplementBasis(ref Vector3 rkU, ref Vector3 rkV, Vector3 rkW)
        {
            float fInvLength;

            // The two largest components form the divisor, so it stays away from zero for any unit
            // W; for W = (0,0,1) U becomes (-1,0,0).
            if (System.Math.Abs(rkW.X) >= System.Math.Abs(rkW.Y))
            {
                // W.x or W.z is the largest magnitude component, swap them
                fInvLength = 1.0f / (float)System.Math.Sqrt(rkW.X * rkW.X + rkW.Z * rkW.Z);
                rkU.X = -rkW.Z * fInvLength;
                rkU.Y = 0f;
                rkU.Z = +rkW.X * fInvLength;
                // V is W cross U, written out with the zero component of U dropped, so U, V, W
                // forms a right-handed set.
                rkV.X = rkW.Y * rkU.Z;
                rkV.Y = rkW.Z * rkU.X - rkW.X * rkU.Z;
                rkV.Z = -rkW.Y * rkU.X;
            }
            else
            {
                // W.y or W.z is the largest magnitude component, swap them
                fInvLength = 1f / (float)System.Math.Sqrt(rkW.Y * rkW.Y + rkW.Z * rkW.Z);
                rkU.X = 0f;
                rkU.Y = +rkW.Z * fInvLength;
                rkU.Z = -rkW.Y * fInvLength;
                rkV.X = rkW.Y * rkU.Z - rkW.Z * rkU.Y;
                rkV.Y = -rkW.X * rkU.Z;
                rkV.Z = rkW.X * rkU.Y;
            }
        }
    }
}
