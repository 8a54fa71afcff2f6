using Microsoft.Xna.Framework;
using System;

namespace VallaDor.Math
{
    /// <summary>
    /// Only static members and a nested struct; no instance state.
    /// </summary>
    public class CollisionUtils
    {
        /// <summary>
        /// Index stays null in a default instance until Init runs. A struct copy shares the same
        /// array, so writes through one copy show in the other.
        /// </summary>
        public struct IntrConfiguration
        {
            public enum EVertexProjectionMap
            {
                m2,
                m11,
                m3,
                m21,
                m12,
                m111,
                m44,
                m2_2,
                m1_1
            }

            public enum EContactSide
            {
                Left,
                Right,
                None
            }

            public EVertexProjectionMap Map;

            public int[] Index;

            public float Min;

            public float Max;

            /// <summary>
            /// Allocates eight slots; calling it again drops the old array and any indices in it.
            /// </summary>
            public void Init()
            {
                Index = new int[8];
            }
        }

        /// <summary>
        /// Cylinder axis runs from sa to sa + offset with radius r. On the side path, distance is
        /// frac - r, zero or negative. On the axis path it is the positive gap from the axis point
        /// to the sphere center. Normal points away from the sphere center.
        /// </summary>
        public static bool CylinderSphereIntersection(Vector3 sa, Vector3 offset, float r, BoundingSphere sphere, out Vector3 point, out Vector3 normal, out float distance)
        {
            distance = 0f;
            point = Vector3.Zero;
            normal = Vector3.Zero;
            float frac = 0f;
            Vector3 sb = sa + offset;
            Vector3 c = Vector3.Zero;
            // c is the axis point nearest the sphere center; frac is reused below for the ray hit.
            RayUtils.ClosestPtPointSegment(sphere.Center, sa, sb, out frac, out c);
            // The sum-of-radii test rejects early without a square root. Passing it does not yet
            // mean contact; the tests below decide.
            if ((c - sphere.Center).LengthSquared() < (sphere.Radius + r) * (sphere.Radius + r))
            {
                Vector3 vector = sphere.Center - c;
                // Y is dropped so the contact direction lies in the XZ plane.
                vector.Y = 0f;
                // Sphere center straight above or below c leaves no horizontal direction, so
                // contact is reported only when c itself lies inside the sphere.
                if (vector.LengthSquared() == 0f)
                {
                    if ((c - sphere.Center).LengthSquared() <= sphere.Radius * sphere.Radius)
                    {
                        point = c;
                        distance = (float)System.Math.Sqrt((double)(c - sphere.Center).LengthSquared());
                        normal = point - sphere.Center;
                        normal.Normalize();
                        return true;
                    }
                }
                else
                {
                    vector.Normalize();
                    // Unit-length ray from the axis toward the sphere, so frac is read as a
                    // distance along it.
                    Ray ray = new Ray(c, vector);
                    Vector3 vector2 = Vector3.Zero;
                    // The sphere's near surface must lie within r of the axis. Example: r = 1 and
                    // frac = 0.75 give distance -0.25.
                    if (RayUtils.IntersectRaySphere(ray, sphere, out frac, out vector2) && frac <= r)
                    {
                        point = vector2;
                        distance = frac - r;
                        normal = point - sphere.Center;
                        normal.Normalize();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Both cylinders are treated as upright: sa is the base, only offset.Y is used as height,
        /// and sideways overlap is measured in XZ. On a hit, distance is zero or negative and
        /// normal pushes cylinder 1 away from cylinder 2.
        /// </summary>
        public static bool CylinderCylinderIntersection(Vector3 sa1, Vector3 offset1, float r1, Vector3 sa2, Vector3 offset2, float r2, out Vector3 point, out Vector3 normal, out float distance)
        {
            distance = 0f;
            point = Vector3.Zero;
            normal = Vector3.Zero;
            // The Y spans must overlap; this reads offset.Y as a non-negative height.
            if (sa1.Y > (sa2 + offset2).Y || (sa1 + offset1).Y < sa2.Y)
            {
                return false;
            }
            Vector3 vector = sa2 - sa1;
            vector.Y = 0f;
            // Touching, with the gap exactly r1 + r2, counts as a hit with distance 0.
            if (vector.LengthSquared() <= (r1 + r2) * (r1 + r2))
            {
                distance = vector.Length();
                if (distance > 0f)
                {
                    normal = -vector;
                    normal.Normalize();
                }
                else
                {
                    // Coincident axes give no sideways direction, so a fixed +Z normal is used.
                    normal = -Vector3.Forward;
                }
                // distance is now the sideways gap minus the radii, zero or negative.
                distance -= r1 + r2;
                // Resolve vertically when the vertical overlap is smaller than the sideways
                // penetration. Example: bases at Y 3 and 0 with offset2.Y 3.5 give overlap 0.5;
                // with sideways penetration 1 the normal becomes Up and distance -0.5.
                if (sa1.Y >= sa2.Y)
                {
                    // Overlap of cylinder 1's base with cylinder 2's top.
                    float num = offset2.Y - (sa1.Y - sa2.Y);
                    if (num < -distance)
                    {
                        normal = Vector3.Up;
                        distance = -num;
                        point = sa1;
                        return true;
                    }
                }
                else
                {
                    // Cylinder 1 starts lower, so this is the overlap of its top with cylinder 2's
                    // base.
                    float num2 = offset1.Y - (sa2.Y - sa1.Y);
                    if (num2 < -distance)
                    {
                        normal = -Vector3.Up;
                        distance = -num2;
                        // Raises sa1 by offset1.Y - num2, which equals sa2.Y - sa1.Y, so the point
                        // sits at cylinder 2's base height.
                        point = sa1 + Vector3.Up * (offset1.Y - num2);
                        return true;
                    }
                }
                // Side contact lies on cylinder 1's wall facing cylinder 2. It is at cylinder 1's
                // base height when that base lies within cylinder 2's span, else at its top.
                if (sa1.Y >= sa2.Y && sa1.Y <= sa2.Y + offset2.Y)
                {
                    point = sa1 - normal * r1;
                }
                else
                {
                    point = sa1 + offset1 - normal * r1;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Squared distance between two segments, each given as a center, a direction and a
        /// half-length extent. time0 and time1 are signed offsets from the centers, within
        /// [-extent, extent]. The 1 - d² determinant assumes unit directions. Example: centers
        /// (0,0,0) and (0,1,0), directions X and Z, extents 1 give result 1 with both times 0.
        /// </summary>
        public static float SegmentSegmentSqDistance(Vector3 s0, Vector3 direction0, float extent0, Vector3 s1, Vector3 direction1, float extent1, out float time0, out float time1)
        {
            Vector3 value = s0 - s1;
            float num = -Vector3.Dot(direction0, direction1);
            float num2 = Vector3.Dot(value, direction0);
            float num3 = -Vector3.Dot(value, direction1);
            float num4 = value.LengthSquared();
            // Determinant of the 2x2 system; near zero means the segments are close to parallel.
            float num5 = System.Math.Abs(1f - num * num);
            float num6 = 0f;
            float num7 = 0f;
            float num8 = 0f;
            float num9 = 0f;
            float num10 = 0f;
            // Below 1e-4 the lines count as parallel, and the final branch picks one closest pair.
            if (num5 >= 1E-04f)
            {
                num6 = num * num3 - num2;
                num7 = num * num2 - num3;
                // Unnormalized parameters are compared against extent * det, so the division
                // happens only in the interior case.
                float num11 = extent0 * num5;
                float num12 = extent1 * num5;
                // Each nested branch is one region of the parameter square. A parameter outside
                // its range is clamped to its end, the other is minimized for that end and clamped
                // in turn, and num8 is the quadratic evaluated there.
                if (num6 >= -num11)
                {
                    if (num6 <= num11)
                    {
                        if (num7 >= -num12)
                        {
                            if (num7 <= num12)
                            {
                                // Both parameters are inside, so the unclamped minimum is the
                                // answer.
                                float num13 = 1f / num5;
                                num6 *= num13;
                                num7 *= num13;
                                num8 = num6 * (num6 + num * num7 + 2f * num2) + num7 * (num * num6 + num7 + 2f * num3) + num4;
                            }
                            else
                            {
                                num7 = extent1;
                                num9 = -(num * num7 + num2);
                                if (num9 < -extent0)
                                {
                                    num6 = -extent0;
                                    num8 = num6 * (num6 - 2f * num9) + num7 * (num7 + 2f * num3) + num4;
                                }
                                else if (num9 <= extent0)
                                {
                                    num6 = num9;
                                    num8 = -num6 * num6 + num7 * (num7 + 2f * num3) + num4;
                                }
                                else
                                {
                                    num6 = extent0;
                                    num8 = num6 * (num6 - 2f * num9) + num7 * (num7 + 2f * num3) + num4;
                                }
                            }
                        }
                        else
                        {
                            num7 = -extent1;
                            num9 = -(num * num7 + num2);
                            if (num9 < -extent0)
                            {
                                num6 = -extent0;
                                num8 = num6 * (num6 - 2f * num9) + num7 * (num7 + 2f * num3) + num4;
                            }
                            else if (num9 <= extent0)
                            {
                                num6 = num9;
                                num8 = -num6 * num6 + num7 * (num7 + 2f * num3) + num4;
                            }
                            else
                            {
                                num6 = extent0;
                                num8 = num6 * (num6 - 2f * num9) + num7 * (num7 + 2f * num3) + num4;
                            }
                        }
                    }
                    else if (num7 >= -num12)
                    {
                        if (num7 <= num12)
                        {
                            num6 = extent0;
                            num10 = -(num * num6 + num3);
                            if (num10 < -extent1)
                            {
                                num7 = -extent1;
                                num8 = num7 * (num7 - 2f * num10) + num6 * (num6 + 2f * num2) + num4;
                            }
                            else if (num10 <= extent1)
                            {
                                num7 = num10;
                                num8 = -num7 * num7 + num6 * (num6 + 2f * num2) + num4;
                            }
                            else
                            {
                                num7 = extent1;
                                num8 = num7 * (num7 - 2f * num10) + num6 * (num6 + 2f * num2) + num4;
                            }
                        }
                        else
                        {
                            num7 = extent1;
                            num9 = -(num * num7 + num2);
                            if (num9 < -extent0)
                            {
                                num6 = -extent0;
                                num8 = num6 * (num6 - 2f * num9) + num7 * (num7 + 2f * num3) + num4;
                            }
                            else if (num9 <= extent0)
                            {
                                num6 = num9;
                                num8 = -num6 * num6 + num7 * (num7 + 2f * num3) + num4;
                            }
                            else
                            {
                                num6 = extent0;
                                num10 = -(num * num6 + num3);
                                if (num10 < -extent1)
                                {
                                    num7 = -extent1;
                                    num8 = num7 * (num7 - 2f * num10) + num6 * (num6 + 2f * num2) + num4;
                                }
                                else if (num10 <= extent1)
                                {
                                    num7 = num10;
                                    num8 = -num7 * num7 + num6 * (num6 + 2f * num2) + num4;
                                }
                                else
                                {
                                    num7 = extent1;
                                    num8 = num7 * (num7 - 2f * num10) + num6 * (num6 + 2f * num2) + num4;
                                }
                            }
                        }
                    }
                    else
                    {
                        num7 = -extent1;
                        num9 = -(num * num7 + num2);
                        if (num9 < -extent0)
                        {
                            num6 = -extent0;
                            num8 = num6 * (num6 - 2f * num9) + num7 * (num7 + 2f * num3) + num4;
                        }
                        else if (num9 <= extent0)
                        {
                            num6 = num9;
                            num8 = -num6 * num6 + num7 * (num7 + 2f * num3) + num4;
                        }
                        else
                        {
                            num6 = extent0;
                            num10 = -(num * num6 + num3);
                            if (num10 > extent1)
                            {
                                num7 = extent1;
                                num8 = num7 * (num7 - 2f * num10) + num6 * (num6 + 2f * num2) + num4;
                            }
                            else if (num10 >= -extent1)
                            {
                                num7 = num10;
                                num8 = -num7 * num7 + num6 * (num6 + 2f * num2) + num4;
                            }
                            else
                            {
                                num7 = -extent1;
                                num8 = num7 * (num7 - 2f * num10) + num6 * (num6 + 2f * num2) + num4;
                            }
                        }
                    }
                }
                else if (num7 >= -num12)
                {
                    if (num7 <= num12)
                    {
                        num6 = -extent0;
                        num10 = -(num * num6 + num3);
                        if (num10 < -extent1)
                        {
                            num7 = -extent1;
                            num8 = num7 * (num7 - 2f * num10) + num6 * (num6 + 2f * num2) + num4;
                        }
                        else if (num10 <= extent1)
                        {
                            num7 = num10;
                            num8 = -num7 * num7 + num6 * (num6 + 2f * num2) + num4;
                        }
                        else
                        {
                            num7 = extent1;
                            num8 = num7 * (num7 - 2f * num10) + num6 * (num6 + 2f * num2) + num4;
                        }
                    }
                    else
                    {
                        num7 = extent1;
                        num9 = -(num * num7 + num2);
                        if (num9 > extent0)
                        {
                            num6 = extent0;
                            num8 = num6 * (num6 - 2f * num9) + num7 * (num7 + 2f * num3) + num4;
                        }
                        else if (num9 >= -extent0)
                        {
                            num6 = num9;
                            num8 = -num6 * num6 + num7 * (num7 + 2f * num3) + num4;
                        }
                        else
                        {
                            num6 = -extent0;
                            num10 = -(num * num6 + num3);
                            if (num10 < -extent1)
                            {
                                num7 = -extent1;
                                num8 = num7 * (num7 - 2f * num10) + num6 * (num6 + 2f * num2) + num4;
                            }
                            else if (num10 <= extent1)
                            {
                                num7 = num10;
                                num8 = -num7 * num7 + num6 * (num6 + 2f * num2) + num4;
                            }
                            else
                            {
                                num7 = extent1;
                                num8 = num7 * (num7 - 2f * num10) + num6 * (num6 + 2f * num2) + num4;
                            }
                        }
                    }
                }
                else
                {
                    num7 = -extent1;
                    num9 = -(num * num7 + num2);
                    if (num9 > extent0)
                    {
                        num6 = extent0;
                        num8 = num6 * (num6 - 2f * num9) + num7 * (num7 + 2f * num3) + num4;
                    }
                    else if (num9 >= -extent0)
                    {
                        num6 = num9;
                        num8 = -num6 * num6 + num7 * (num7 + 2f * num3) + num4;
                    }
                    else
                    {
                        num6 = -extent0;
                        num10 = -(num * num6 + num3);
                        if (num10 < -extent1)
                        {
                            num7 = -extent1;
                            num8 = num7 * (num7 - 2f * num10) + num6 * (num6 + 2f * num2) + num4;
                        }
                        else if (num10 <= extent1)
                        {
                            num7 = num10;
                            num8 = -num7 * num7 + num6 * (num6 + 2f * num2) + num4;
                        }
                        else
                        {
                            num7 = extent1;
                            num8 = num7 * (num7 - 2f * num10) + num6 * (num6 + 2f * num2) + num4;
                        }
                    }
                }
            }
            else
            {
                // The sign records whether the directions agree or oppose. Clamping num17 to the
                // combined extent keeps time0 = num17 * extent0 / num14 and time1 within their
                // segments.
                float num14 = extent0 + extent1;
                float num15 = (num > 0f) ? -1f : 1f;
                float num16 = 0.5f * (num2 - num15 * num3);
                float num17 = -num16;
                if (num17 < -num14)
                {
                    num17 = -num14;
                }
                else if (num17 > num14)
                {
                    num17 = num14;
                }
                num7 = -num15 * num17 * extent1 / num14;
                num6 = num17 + num15 * num7;
                num8 = num17 * (num17 + 2f * num16) + num4;
            }
            time0 = num6;
            time1 = num7;
            // Rounding can leave the quadratic slightly below zero; Abs keeps the result
            // non-negative.
            return System.Math.Abs(num8);
        }

        /// <summary>
        /// Moving sphere against a box, via a ray against the box grown by the radius. The grown
        /// box has square edges and corners, so this can report hits near them that the sphere
        /// would pass. IntersectBetweenMovingSphereAABB refines those cases.
        /// </summary>
        public static bool TestIntersectBetweenMovingSphereAABB(BoundingSphere s, Vector3 d, BoundingBox b)
        {
            BoundingBox a = b;
            a.Min.X = a.Min.X - s.Radius;
            a.Min.Y = a.Min.Y - s.Radius;
            a.Min.Z = a.Min.Z - s.Radius;
            a.Max.X = a.Max.X + s.Radius;
            a.Max.Y = a.Max.Y + s.Radius;
            a.Max.Z = a.Max.Z + s.Radius;
            float num = 1f;
            Vector3 vector = d;
            float num2 = vector.Length();
            d.Normalize();
            Vector3 value = Vector3.Zero;
            Ray ray = new Ray(s.Center, vector);
            // Only hits with t at most 1, within this move, count.
            return VallaDor.Math.AABBUtils.IntersectRayAABB(ray, num2, a, out num, out value) && num <= 1f;
        }

        /// <summary>
        /// Same sweep as TestIntersectBetweenMovingSphereAABB, then rounded edges and corners are
        /// checked as capsules. n is the unit direction from the start center to the grown-box hit
        /// point.
        /// </summary>
        public static bool IntersectBetweenMovingSphereAABB(BoundingSphere s, Vector3 d, BoundingBox b, out float t, out Vector3 n)
        {
            t = 1f;
            n = Vector3.Zero;
            BoundingBox aabb = b;
            aabb.Min.X = aabb.Min.X - s.Radius;
            aabb.Min.Y = aabb.Min.Y - s.Radius;
            aabb.Min.Z = aabb.Min.Z - s.Radius;
            aabb.Max.X = aabb.Max.X + s.Radius;
            aabb.Max.Y = aabb.Max.Y + s.Radius;
            aabb.Max.Z = aabb.Max.Z + s.Radius;
            Vector3 vector = d;
            float num = vector.Length();
            d.Normalize();
            Vector3 vector2 = Vector3.Zero;
            Ray ray = new Ray(s.Center, vector);
            if (!VallaDor.Math.AABBUtils.IntersectRayAABB(ray, num, aabb, out t, out vector2) || t > 1f)
            {
                return false;
            }
            n = vector2 - s.Center;
            n.Normalize();
            // Bit masks of the sides of the original box the hit point lies beyond, with X = 1, Y
            // = 2, Z = 4. num2 is for below Min, num3 for above Max.
            int num2 = 0;
            int num3 = 0;
            if (vector2.X < b.Min.X)
            {
                num2 |= 1;
            }
            if (vector2.X > b.Max.X)
            {
                num3 |= 1;
            }
            if (vector2.Y < b.Min.Y)
            {
                num2 |= 2;
            }
            if (vector2.Y > b.Max.Y)
            {
                num3 |= 2;
            }
            if (vector2.Z < b.Min.Z)
            {
                num2 |= 4;
            }
            if (vector2.Z > b.Max.Z)
            {
                num3 |= 4;
            }
            // A point cannot be both below Min and above Max on one axis, so the masks share no
            // bits and the sum equals their union.
            int num4 = num2 + num3;
            Vector3 center = s.Center;
            Vector3 sb = center + vector;
            // Beyond the box on all three axes is the corner region. The sphere must meet one of
            // the three edges from that corner, each a capsule of radius s.Radius, and the
            // earliest time wins. Corner indices use the same bits, with a set bit picking the Max
            // side.
            if (num4 == 7)
            {
                // float.MaxValue marks no capsule hit. Each call overwrites t, so the minimum is
                // kept here.
                float num5 = float.MaxValue;
                if (CollisionUtils.IntersectionSegmentCapsule(center, sb, VallaDor.Math.AABBUtils.Corner(b, num3 ^ 0), VallaDor.Math.AABBUtils.Corner(b, num3 ^ 1), s.Radius, out t))
                {
                    num5 = MathHelper.Min(t, num5);
                }
                if (CollisionUtils.IntersectionSegmentCapsule(center, sb, VallaDor.Math.AABBUtils.Corner(b, num3 ^ 0), VallaDor.Math.AABBUtils.Corner(b, num3 ^ 2), s.Radius, out t))
                {
                    num5 = MathHelper.Min(t, num5);
                }
                if (CollisionUtils.IntersectionSegmentCapsule(center, sb, VallaDor.Math.AABBUtils.Corner(b, num3 ^ 0), VallaDor.Math.AABBUtils.Corner(b, num3 ^ 4), s.Radius, out t))
                {
                    num5 = MathHelper.Min(t, num5);
                }
                if (num5 == 3.40282347E+38f)
                {
                    return false;
                }
                t = num5 / num;
                return true;
            }
            // Zero or one bit set is the face region, where the grown box is exact and the ray
            // result stands.
            if ((num4 & num4 - 1) == 0)
            {
                return true;
            }
            // Two bits set is the edge region; the edge joins the corners that agree on both
            // flagged axes. Example: num2 = 1 and num3 = 2 give corners 6 and 2, the edge along Z
            // at Min X and Max Y.
            bool flag = CollisionUtils.IntersectionSegmentCapsule(center, sb, VallaDor.Math.AABBUtils.Corner(b, num2 ^ 7), VallaDor.Math.AABBUtils.Corner(b, num3 ^ 0), s.Radius, out t);
            t /= num;
            return flag;
        }

        /// <summary>
        /// Line origin + t * rkDir against the capsule from capsuleA to capsuleB with radius
        /// capsuleR. Returns the hit count, 0 to 2, in t1 and t2, and the two-hit paths leave t1
        /// &lt;= t2. rkDir must be unit length, and capsuleA and capsuleB must differ, since the
        /// axis is divided by its length.
        /// </summary>
        public static int FindLineCapsuleIntersection(Vector3 rkOrigin, Vector3 rkDir, Vector3 capsuleA, Vector3 capsuleB, float capsuleR, out float t1, out float t2)
        {
            t1 = 0f;
            t2 = 0f;
            Vector3 vector = capsuleB - capsuleA;
            float num = vector.Length();
            vector /= num;
            Vector3 u = vector;
            Vector3 v = vector;
            Vector3 w = vector;
            // The coordinates below treat u, v, w as an orthonormal frame with w along the axis;
            // GenerateComplementBasis fills u and v.
            Utils.GenerateComplementBasis(ref u, ref v, w);
            float num2 = capsuleR * capsuleR;
            Vector3 value = rkOrigin - (capsuleA + capsuleB) * 0.5f;
            num *= 0.5f;
            // Line origin in that frame, measured from the axis midpoint.
            Vector3 vector2 = new Vector3(Vector3.Dot(u, value), Vector3.Dot(v, value), Vector3.Dot(w, value));
            float num3 = Vector3.Dot(w, rkDir);
            int result;
            // The line runs along the axis. It hits only if its distance from the axis is within
            // the radius, and then it enters and leaves through the caps.
            if (System.Math.Abs(num3) >= 0.9999f)
            {
                float num4 = num2 - vector2.X * vector2.X - vector2.Y * vector2.Y;
                if (num4 < 0f)
                {
                    result = 0;
                }
                else
                {
                    float num5 = (float)System.Math.Sqrt((double)num4) + num;
                    if (num3 > 0f)
                    {
                        t1 = -vector2.Z - num5;
                        t2 = -vector2.Z + num5;
                    }
                    else
                    {
                        t1 = vector2.Z - num5;
                        t2 = vector2.Z + num5;
                    }
                    result = 2;
                }
            }
            else
            {
                Vector3 vector3 = new Vector3(Vector3.Dot(u, rkDir), Vector3.Dot(v, rkDir), num3);
                // Infinite-wall quadratic from x² + y² = R²: num8 t² + 2 num7 t + num6 = 0.
                float num6 = vector2.X * vector2.X + vector2.Y * vector2.Y - num2;
                float num7 = vector2.X * vector3.X + vector2.Y * vector3.Y;
                float num8 = vector3.X * vector3.X + vector3.Y * vector3.Y;
                float num9 = num7 * num7 - num6 * num8;
                // The line misses the infinite cylinder, so it misses the capsule too.
                if (num9 < 0f)
                {
                    result = 0;
                }
                else
                {
                    float num10 = 0f;
                    float num11 = 0f;
                    float num12 = 0f;
                    float num13 = 0f;
                    int num14 = 0;
                    // Above 1e-4 the line crosses the wall twice. Each root counts only where |z|
                    // stays within num.
                    if (num9 > 0.0001f)
                    {
                        num10 = (float)System.Math.Sqrt((double)num9);
                        num11 = 1f / num8;
                        num12 = (-num7 - num10) * num11;
                        num13 = vector2.Z + num12 * vector3.Z;
                        if (System.Math.Abs(num13) <= num)
                        {
                            t1 = num12;
                            num14++;
                        }
                        num12 = (-num7 + num10) * num11;
                        num13 = vector2.Z + num12 * vector3.Z;
                        if (System.Math.Abs(num13) <= num)
                        {
                            if (num14 == 0)
                            {
                                t1 = num12;
                            }
                            else
                            {
                                t2 = num12;
                            }
                            num14++;
                        }
                        // Both wall hits are valid and the caps cannot add more, so return early.
                        if (num14 == 2)
                        {
                            result = 2;
                            return result;
                        }
                    }
                    else
                    {
                        // Tangent to the wall gives a double root, reported as a single hit.
                        num12 = -num7 / num8;
                        num13 = vector2.Z + num12 * vector3.Z;
                        if (System.Math.Abs(num13) <= num)
                        {
                            t1 = num12;
                            result = 1;
                            return result;
                        }
                    }
                    // Shift to the cap sphere centered at z = -num. rkDir is unit, so the leading
                    // coefficient is 1.
                    float num15 = vector2.Z + num;
                    num7 += num15 * vector3.Z;
                    num6 += num15 * num15;
                    num9 = num7 * num7 - num6;
                    if (num9 > 0.0001f)
                    {
                        num10 = (float)System.Math.Sqrt((double)num9);
                        num12 = -num7 - num10;
                        num13 = vector2.Z + num12 * vector3.Z;
                        // Only the outer half of that cap sphere, z <= -num, belongs to the
                        // capsule.
                        if (num13 <= -num)
                        {
                            if (num14 == 0)
                            {
                                t1 = num12;
                            }
                            else
                            {
                                t2 = num12;
                            }
                            num14++;
                            if (num14 == 2)
                            {
                                if (t1 > t2)
                                {
                                    float num16 = t1;
                                    t1 = t2;
                                    t2 = num16;
                                }
                                result = 2;
                                return result;
                            }
                        }
                        num12 = -num7 + num10;
                        num13 = vector2.Z + num12 * vector3.Z;
                        if (num13 <= -num)
                        {
                            if (num14 == 0)
                            {
                                t1 = num12;
                            }
                            else
                            {
                                t2 = num12;
                            }
                            num14++;
                            if (num14 == 2)
                            {
                                if (t1 > t2)
                                {
                                    float num17 = t1;
                                    t1 = t2;
                                    t2 = num17;
                                }
                                result = 2;
                                return result;
                            }
                        }
                    }
                    else if (System.Math.Abs(num9) <= 0.0001f)
                    {
                        num12 = -num7;
                        num13 = vector2.Z + num12 * vector3.Z;
                        if (num13 <= -num)
                        {
                            if (num14 == 0)
                            {
                                t1 = num12;
                            }
                            else
                            {
                                t2 = num12;
                            }
                            num14++;
                            if (num14 == 2)
                            {
                                if (t1 > t2)
                                {
                                    float num18 = t1;
                                    t1 = t2;
                                    t2 = num18;
                                }
                                result = 2;
                                return result;
                            }
                        }
                    }
                    // Shift to the cap sphere at z = +num, since (z + num)² - 4 num z = (z -
                    // num)².
                    num7 -= 2f * num * vector3.Z;
                    num6 -= 4f * num * vector2.Z;
                    num9 = num7 * num7 - num6;
                    if (num9 > 0.0001f)
                    {
                        num10 = (float)System.Math.Sqrt((double)num9);
                        num12 = -num7 - num10;
                        num13 = vector2.Z + num12 * vector3.Z;
                        // Only the outer half, z >= num, counts.
                        if (num13 >= num)
                        {
                            if (num14 == 0)
                            {
                                t1 = num12;
                            }
                            else
                            {
                                t2 = num12;
                            }
                            num14++;
                            if (num14 == 2)
                            {
                                if (t1 > t2)
                                {
                                    float num19 = t1;
                                    t1 = t2;
                                    t2 = num19;
                                }
                                result = 2;
                                return result;
                            }
                        }
                        num12 = -num7 + num10;
                        num13 = vector2.Z + num12 * vector3.Z;
                        if (num13 >= num)
                        {
                            if (num14 == 0)
                            {
                                t1 = num12;
                            }
                            else
                            {
                                t2 = num12;
                            }
                            num14++;
                            if (num14 == 2)
                            {
                                if (t1 > t2)
                                {
                                    float num20 = t1;
                                    t1 = t2;
                                    t2 = num20;
                                }
                                result = 2;
                                return result;
                            }
                        }
                    }
                    else if (System.Math.Abs(num9) <= 0.0001f)
                    {
                        num12 = -num7;
                        num13 = vector2.Z + num12 * vector3.Z;
                        if (num13 >= num)
                        {
                            if (num14 == 0)
                            {
                                t1 = num12;
                            }
                            else
                            {
                                t2 = num12;
                            }
                            num14++;
                            if (num14 == 2)
                            {
                                if (t1 > t2)
                                {
                                    float num21 = t1;
                                    t1 = t2;
                                    t2 = num21;
                                }
                                result = 2;
                                return result;
                            }
                        }
                    }
                    // Reached only with fewer than two hits.
                    result = num14;
                }
            }
            return result;
        }

        /// <summary>
        /// Segment sa to sb against the capsule. The direction is normalized first, so t is a
        /// distance from sa in [0, |sb - sa|], not a 0 to 1 fraction.
        /// </summary>
        public static bool IntersectionSegmentCapsule(Vector3 sa, Vector3 sb, Vector3 ca, Vector3 cb, float cr, out float t)
        {
            t = 0f;
            Vector3 vector = sb - sa;
            float num = vector.Length();
            vector.Normalize();
            float num2 = 0f;
            float num3 = 0f;
            int num4 = CollisionUtils.FindLineCapsuleIntersection(sa, vector, ca, cb, cr, out num2, out num3);
            if (num4 == 2)
            {
                // t1 is the smaller root, so entry wins. If sa starts inside the capsule, t1 is
                // negative and the exit t2 is used.
                if (num2 >= 0f && num2 <= num)
                {
                    t = num2;
                    return true;
                }
                if (num3 >= 0f && num3 <= num)
                {
                    t = num3;
                    return true;
                }
            }
            else if (num4 == 1 && num2 >= 0f && num2 <= num)
            {
                t = num2;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sphere s0 moving by v0 against s1 moving by v1, solving |d + t v|² = (r0 + r1)² for the
        /// relative motion. t is not capped at 1, so callers with per-step velocities must check
        /// it. Example: centers 10 apart on X, radii 1, v0 zero and v1 = (-8,0,0) give t = (80 -
        /// 16) / 64 = 1.
        /// </summary>
        public static bool TestMovingSphereSphere(BoundingSphere s0, BoundingSphere s1, Vector3 v0, Vector3 v1, out float t)
        {
            t = 1f;
            Vector3 value = s1.Center - s0.Center;
            Vector3 value2 = v1 - v0;
            float num = s1.Radius + s0.Radius;
            float num2 = Vector3.Dot(value, value) - num * num;
            // Already overlapping means contact at t = 0.
            if (num2 < 0f)
            {
                t = 0f;
                return true;
            }
            float num3 = Vector3.Dot(value2, value2);
            // No relative motion and no overlap, so the spheres never touch.
            if (num3 < float.Epsilon)
            {
                return false;
            }
            float num4 = Vector3.Dot(value2, value);
            // Not approaching, so the gap never shrinks for t > 0.
            if (num4 >= 0f)
            {
                return false;
            }
            float num5 = num4 * num4 - num3 * num2;
            if (num5 < 0f)
            {
                return false;
            }
            // The smaller root is the first contact.
            t = (0f - num4 - (float)System.Math.Sqrt((double)num5)) / num3;
            return true;
        }
    }
}
