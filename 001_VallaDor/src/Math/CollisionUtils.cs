/*
 * Provides static geometric tests for collision: contact between Y-upright cylinders and a sphere
 * or another cylinder, the squared distance between two centered segments, a swept sphere against
 * a box and against a sphere, and a line or segment against a capsule. The swept-sphere-versus-box
 * test grows the box by the radius and casts a ray through it with AABBUtils.IntersectRayAABB. It
 * then classifies that hit against the original box and, near edges and corners, refines it with
 * IntersectionSegmentCapsule, which wraps FindLineCapsuleIntersection. Results come back through
 * out parameters, and no state is kept between calls. IntrConfiguration is a plain data holder
 * whose Index array exists only after Init.
 */
using Microsoft.Xna.Framework;
using System;

namespace VallaDor.Math
{
    public class CollisionUtils
    {
        /// <summary>
        /// A mutable struct, so copies made by assignment share one Index array, because an array
        /// is a reference.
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

            /// <summary>
            /// Null until Init runs, since default struct construction leaves reference fields
            /// null.
            /// </summary>
            public int[] Index;

            public float Min;

            public float Max;

            /// <summary>
            /// Each call replaces Index with a fresh array of eight zeros, dropping any values
            /// written before.
            /// </summary>
            public void Init()
            {
                Index = new int[8];
            }
        }

        /// <summary>
        /// Treats the cylinder as the segment from sa to sa + offset with radius r, and finds the
        /// point c on that segment nearest the sphere center. When c is at least sphere.Radius + r
        /// from the center, the test stops. Otherwise contact is found only in the XZ plane: a ray
        /// from c toward the center, with Y flattened, must meet the sphere within r of the axis.
        /// On false, all outs stay zero.
        /// </summary>
        public static bool CylinderSphereIntersection(Vector3 sa, Vector3 offset, float r, BoundingSphere sphere, out Vector3 point, out Vector3 normal, out float distance)
        {
            distance = 0f;
            point = Vector3.Zero;
            normal = Vector3.Zero;
            float frac = 0f;
            Vector3 sb = sa + offset;
            Vector3 c = Vector3.Zero;
            RayUtils.ClosestPtPointSegment(sphere.Center, sa, sb, out frac, out c);
            // Comparing squared lengths avoids a square root, and exact equality counts as no
            // contact.
            if ((c - sphere.Center).LengthSquared() < (sphere.Radius + r) * (sphere.Radius + r))
            {
                Vector3 horizontalDir = sphere.Center - c;
                horizontalDir.Y = 0f;
                // The center lies straight above or below c, so there is no horizontal direction
                // to push along. Contact is then reported only if c itself lies inside the sphere.
                if (horizontalDir.LengthSquared() == 0f)
                {
                    if ((c - sphere.Center).LengthSquared() <= sphere.Radius * sphere.Radius)
                    {
                        point = c;
                        // In this branch distance is the positive gap from the sphere center to c,
                        // not a depth below zero as in the other branch.
                        distance = (float)System.Math.Sqrt((c - sphere.Center).LengthSquared());
                        normal = point - sphere.Center;
                        normal.Normalize();
                        return true;
                    }
                }
                else
                {
                    horizontalDir.Normalize();
                    // The ray starts on the axis point c, and frac is then compared against r, so
                    // only hits within the cylinder's radius of the axis are accepted.
                    Ray ray = new Ray(c, horizontalDir);
                    Vector3 hitPoint = Vector3.Zero;
                    if (RayUtils.IntersectRaySphere(ray, sphere, out frac, out hitPoint) && frac <= r)
                    {
                        point = hitPoint;
                        // This is zero or negative: the hit's depth inside the cylinder radius.
                        // Example: frac 0.3 with r 0.5 gives -0.2.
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
        /// Both cylinders are treated as upright. Only the Y of offset1 and offset2 sets their
        /// heights, and only the XZ separation of sa1 and sa2 is measured, so sa1 and sa2 act as
        /// base centers. On contact, distance is a negative penetration and the normal points from
        /// cylinder 2 toward cylinder 1. Whichever of the horizontal and vertical penetrations is
        /// smaller decides the push direction.
        /// </summary>
        public static bool CylinderCylinderIntersection(Vector3 sa1, Vector3 offset1, float r1, Vector3 sa2, Vector3 offset2, float r2, out Vector3 point, out Vector3 normal, out float distance)
        {
            distance = 0f;
            point = Vector3.Zero;
            normal = Vector3.Zero;
            // Rejects on Y extents alone; spans that only touch pass on to the horizontal test.
            if (sa1.Y > (sa2 + offset2).Y || (sa1 + offset1).Y < sa2.Y)
            {
                return false;
            }
            Vector3 horizontalOffset = sa2 - sa1;
            horizontalOffset.Y = 0f;
            // Example: sa1 = (0,0,0), sa2 = (1,0,0) and r1 = r2 = 1 give distance 1 and normal
            // (-1,0,0). Distance then becomes 1 - 2 = -1, a horizontal penetration of 1.
            if (horizontalOffset.LengthSquared() <= (r1 + r2) * (r1 + r2))
            {
                distance = horizontalOffset.Length();
                if (distance > 0f)
                {
                    normal = -horizontalOffset;
                    normal.Normalize();
                }
                else
                {
                    // Coincident axes leave no horizontal direction, so the fixed direction
                    // -Vector3.Forward, which is +Z in XNA, is used.
                    normal = -Vector3.Forward;
                }
                distance -= r1 + r2;
                // Cylinder 1's base is at or above cylinder 2's base, so the vertical overlap is
                // how far that base sits below cylinder 2's top.
                if (sa1.Y >= sa2.Y)
                {
                    float verticalOverlap = offset2.Y - (sa1.Y - sa2.Y);
                    // Vertical resolution wins only when its overlap is smaller than the
                    // horizontal penetration -distance. Example: sa1.Y = 1.8, sa2.Y = 0 and
                    // offset2.Y = 2 give an overlap of 0.2. With a horizontal penetration of 1,
                    // the contact becomes Up with distance -0.2.
                    if (verticalOverlap < -distance)
                    {
                        normal = Vector3.Up;
                        distance = -verticalOverlap;
                        point = sa1;
                        return true;
                    }
                }
                else
                {
                    float verticalOverlap = offset1.Y - (sa2.Y - sa1.Y);
                    if (verticalOverlap < -distance)
                    {
                        normal = -Vector3.Up;
                        distance = -verticalOverlap;
                        // Raises sa1 by offset1.Y - verticalOverlap, which equals sa2.Y - sa1.Y, so
                        // the point sits at cylinder 2's base height.
                        point = sa1 + Vector3.Up * (offset1.Y - verticalOverlap);
                        return true;
                    }
                }
                // Horizontal contact: the point lies on cylinder 1's surface facing cylinder 2. It
                // is at cylinder 1's base height when that base lies within cylinder 2's span,
                // otherwise at its top height.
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
        /// Returns the squared distance between two segments, each given by a center s, a direction
        /// and a half-length extent, so points are s + time * direction with time in [-extent,
        /// extent]. It minimizes Q = t0² + 2 a01 t0 t1 + t1² + 2 b0 t0 + 2 b1 t1 + c, the squared
        /// distance between the two points, and writes the closest times to time0 and time1. Q
        /// takes the squared coefficients as 1, so direction0 and direction1 must be unit length.
        /// </summary>
        public static float SegmentSegmentSqDistance(Vector3 s0, Vector3 direction0, float extent0, Vector3 s1, Vector3 direction1, float extent1, out float time0, out float time1)
        {
            Vector3 diff = s0 - s1;
            float a01 = -Vector3.Dot(direction0, direction1);
            float b0 = Vector3.Dot(diff, direction0);
            float b1 = -Vector3.Dot(diff, direction1);
            float c = diff.LengthSquared();
            // With unit directions, det is 1 - (d0·d1)², the squared sine of the angle between
            // them. Below 1e-4 the directions are treated as parallel, where the unconstrained
            // minimum is not unique.
            float det = System.Math.Abs(1f - a01 * a01);
            float param0 = 0f;
            float param1 = 0f;
            float sqrDist = 0f;
            float tmpParam0 = 0f;
            float tmpParam1 = 0f;
            if (det >= 1E-04f)
            {
                // These are the minimizer of Q scaled by det. Comparing them against extent * det
                // classifies the region without dividing, and the division is done only in the
                // interior case.
                param0 = a01 * b1 - b0;
                param1 = a01 * b0 - b1;
                float extDet0 = extent0 * det;
                float extDet1 = extent1 * det;
                // Each nested branch is one region of the parameter square. A parameter outside
                // its range is clamped to its end, the other is minimized for that end and clamped
                // in turn, and sqrDist is the quadratic evaluated there.
                if (param0 >= -extDet0)
                {
                    if (param0 <= extDet0)
                    {
                        if (param1 >= -extDet1)
                        {
                            if (param1 <= extDet1)
                            {
                                float invDet = 1f / det;
                                param0 *= invDet;
                                param1 *= invDet;
                                // Q evaluated at the interior minimum.
                                sqrDist = param0 * (param0 + a01 * param1 + 2f * b0) + param1 * (a01 * param0 + param1 + 2f * b1) + c;
                            }
                            else
                            {
                                param1 = extent1;
                                // tmpParam0 is the param0 that minimizes Q for the clamped param1.
                                // Q regroups as param0(param0 - 2 tmpParam0) + param1(param1 + 2
                                // b1) + c, which becomes -param0² + param1(param1 + 2 b1) + c when
                                // param0 equals tmpParam0, as in the middle case.
                                tmpParam0 = -(a01 * param1 + b0);
                                if (tmpParam0 < -extent0)
                                {
                                    param0 = -extent0;
                                    sqrDist = param0 * (param0 - 2f * tmpParam0) + param1 * (param1 + 2f * b1) + c;
                                }
                                else if (tmpParam0 <= extent0)
                                {
                                    param0 = tmpParam0;
                                    sqrDist = -param0 * param0 + param1 * (param1 + 2f * b1) + c;
                                }
                                else
                                {
                                    param0 = extent0;
                                    sqrDist = param0 * (param0 - 2f * tmpParam0) + param1 * (param1 + 2f * b1) + c;
                                }
                            }
                        }
                        else
                        {
                            // Here param1 is below its range while param0 is in range, so param1
                            // is clamped to -extent1 and param0 is minimized along that edge.
                            param1 = -extent1;
                            tmpParam0 = -(a01 * param1 + b0);
                            if (tmpParam0 < -extent0)
                            {
                                param0 = -extent0;
                                sqrDist = param0 * (param0 - 2f * tmpParam0) + param1 * (param1 + 2f * b1) + c;
                            }
                            else if (tmpParam0 <= extent0)
                            {
                                param0 = tmpParam0;
                                sqrDist = -param0 * param0 + param1 * (param1 + 2f * b1) + c;
                            }
                            else
                            {
                                param0 = extent0;
                                sqrDist = param0 * (param0 - 2f * tmpParam0) + param1 * (param1 + 2f * b1) + c;
                            }
                        }
                    }
                    else if (param1 >= -extDet1)
                    {
                        if (param1 <= extDet1)
                        {
                            // Example: s0 = (0,0,0) with direction0 = +X and extent0 = 1, and s1 =
                            // (3,1,0) with direction1 = +Z and extent1 = 1, give a01 = 0, b0 = -3,
                            // b1 = 0, c = 10 and det = 1, so param0 = 3 lands here. param0 becomes
                            // 1, tmpParam1 = 0 stays in range, and sqrDist = 1 * (1 - 6) + 10 = 5,
                            // the squared distance from (1,0,0) to (3,1,0).
                            param0 = extent0;
                            tmpParam1 = -(a01 * param0 + b1);
                            if (tmpParam1 < -extent1)
                            {
                                param1 = -extent1;
                                sqrDist = param1 * (param1 - 2f * tmpParam1) + param0 * (param0 + 2f * b0) + c;
                            }
                            else if (tmpParam1 <= extent1)
                            {
                                param1 = tmpParam1;
                                sqrDist = -param1 * param1 + param0 * (param0 + 2f * b0) + c;
                            }
                            else
                            {
                                param1 = extent1;
                                sqrDist = param1 * (param1 - 2f * tmpParam1) + param0 * (param0 + 2f * b0) + c;
                            }
                        }
                        else
                        {
                            // Corner region with both scaled parameters past their upper bounds.
                            // The edge param1 = extent1 is tried first, and only if its best
                            // param0 runs past extent0 does the code move to the edge param0 =
                            // extent0 and re-minimize param1.
                            param1 = extent1;
                            tmpParam0 = -(a01 * param1 + b0);
                            if (tmpParam0 < -extent0)
                            {
                                param0 = -extent0;
                                sqrDist = param0 * (param0 - 2f * tmpParam0) + param1 * (param1 + 2f * b1) + c;
                            }
                            else if (tmpParam0 <= extent0)
                            {
                                param0 = tmpParam0;
                                sqrDist = -param0 * param0 + param1 * (param1 + 2f * b1) + c;
                            }
                            else
                            {
                                param0 = extent0;
                                tmpParam1 = -(a01 * param0 + b1);
                                if (tmpParam1 < -extent1)
                                {
                                    param1 = -extent1;
                                    sqrDist = param1 * (param1 - 2f * tmpParam1) + param0 * (param0 + 2f * b0) + c;
                                }
                                else if (tmpParam1 <= extent1)
                                {
                                    param1 = tmpParam1;
                                    sqrDist = -param1 * param1 + param0 * (param0 + 2f * b0) + c;
                                }
                                else
                                {
                                    param1 = extent1;
                                    sqrDist = param1 * (param1 - 2f * tmpParam1) + param0 * (param0 + 2f * b0) + c;
                                }
                            }
                        }
                    }
                    else
                    {
                        param1 = -extent1;
                        tmpParam0 = -(a01 * param1 + b0);
                        if (tmpParam0 < -extent0)
                        {
                            param0 = -extent0;
                            sqrDist = param0 * (param0 - 2f * tmpParam0) + param1 * (param1 + 2f * b1) + c;
                        }
                        else if (tmpParam0 <= extent0)
                        {
                            param0 = tmpParam0;
                            sqrDist = -param0 * param0 + param1 * (param1 + 2f * b1) + c;
                        }
                        else
                        {
                            param0 = extent0;
                            tmpParam1 = -(a01 * param0 + b1);
                            // Tests the upper bound first, mirroring the other corner branches;
                            // the three cases still clamp tmpParam1 into [-extent1, extent1].
                            if (tmpParam1 > extent1)
                            {
                                param1 = extent1;
                                sqrDist = param1 * (param1 - 2f * tmpParam1) + param0 * (param0 + 2f * b0) + c;
                            }
                            else if (tmpParam1 >= -extent1)
                            {
                                param1 = tmpParam1;
                                sqrDist = -param1 * param1 + param0 * (param0 + 2f * b0) + c;
                            }
                            else
                            {
                                param1 = -extent1;
                                sqrDist = param1 * (param1 - 2f * tmpParam1) + param0 * (param0 + 2f * b0) + c;
                            }
                        }
                    }
                }
                else if (param1 >= -extDet1)
                {
                    if (param1 <= extDet1)
                    {
                        param0 = -extent0;
                        tmpParam1 = -(a01 * param0 + b1);
                        if (tmpParam1 < -extent1)
                        {
                            param1 = -extent1;
                            sqrDist = param1 * (param1 - 2f * tmpParam1) + param0 * (param0 + 2f * b0) + c;
                        }
                        else if (tmpParam1 <= extent1)
                        {
                            param1 = tmpParam1;
                            sqrDist = -param1 * param1 + param0 * (param0 + 2f * b0) + c;
                        }
                        else
                        {
                            param1 = extent1;
                            sqrDist = param1 * (param1 - 2f * tmpParam1) + param0 * (param0 + 2f * b0) + c;
                        }
                    }
                    else
                    {
                        param1 = extent1;
                        tmpParam0 = -(a01 * param1 + b0);
                        if (tmpParam0 > extent0)
                        {
                            param0 = extent0;
                            sqrDist = param0 * (param0 - 2f * tmpParam0) + param1 * (param1 + 2f * b1) + c;
                        }
                        else if (tmpParam0 >= -extent0)
                        {
                            param0 = tmpParam0;
                            sqrDist = -param0 * param0 + param1 * (param1 + 2f * b1) + c;
                        }
                        else
                        {
                            param0 = -extent0;
                            tmpParam1 = -(a01 * param0 + b1);
                            if (tmpParam1 < -extent1)
                            {
                                param1 = -extent1;
                                sqrDist = param1 * (param1 - 2f * tmpParam1) + param0 * (param0 + 2f * b0) + c;
                            }
                            else if (tmpParam1 <= extent1)
                            {
                                param1 = tmpParam1;
                                sqrDist = -param1 * param1 + param0 * (param0 + 2f * b0) + c;
                            }
                            else
                            {
                                param1 = extent1;
                                sqrDist = param1 * (param1 - 2f * tmpParam1) + param0 * (param0 + 2f * b0) + c;
                            }
                        }
                    }
                }
                else
                {
                    param1 = -extent1;
                    tmpParam0 = -(a01 * param1 + b0);
                    if (tmpParam0 > extent0)
                    {
                        param0 = extent0;
                        sqrDist = param0 * (param0 - 2f * tmpParam0) + param1 * (param1 + 2f * b1) + c;
                    }
                    else if (tmpParam0 >= -extent0)
                    {
                        param0 = tmpParam0;
                        sqrDist = -param0 * param0 + param1 * (param1 + 2f * b1) + c;
                    }
                    else
                    {
                        param0 = -extent0;
                        tmpParam1 = -(a01 * param0 + b1);
                        if (tmpParam1 < -extent1)
                        {
                            param1 = -extent1;
                            sqrDist = param1 * (param1 - 2f * tmpParam1) + param0 * (param0 + 2f * b0) + c;
                        }
                        else if (tmpParam1 <= extent1)
                        {
                            param1 = tmpParam1;
                            sqrDist = -param1 * param1 + param0 * (param0 + 2f * b0) + c;
                        }
                        else
                        {
                            param1 = extent1;
                            sqrDist = param1 * (param1 - 2f * tmpParam1) + param0 * (param0 + 2f * b0) + c;
                        }
                    }
                }
            }
            else
            {
                // The sign records whether the directions agree or oppose. Clamping lambda to the
                // combined extent keeps time0 = lambda * extent0 / extentSum and time1 within their
                // segments.
                float extentSum = extent0 + extent1;
                float sign = (a01 > 0f) ? -1f : 1f;
                float b0Avg = 0.5f * (b0 - sign * b1);
                float lambda = -b0Avg;
                if (lambda < -extentSum)
                {
                    lambda = -extentSum;
                }
                else if (lambda > extentSum)
                {
                    lambda = extentSum;
                }
                // Example: extent0 = 1, extent1 = 3, sign = 1 and lambda = 2 give param1 = -1.5
                // and param0 = 0.5.
                param1 = -sign * lambda * extent1 / extentSum;
                param0 = lambda + sign * param1;
                sqrDist = lambda * (lambda + 2f * b0Avg) + c;
            }
            time0 = param0;
            time1 = param1;
            // Abs keeps the result from going below zero when rounding in the expanded quadratic
            // leaves a tiny negative value for segments that nearly touch.
            return System.Math.Abs(sqrDist);
        }

        /// <summary>
        /// Reduces the moving sphere to its center by growing the box by the radius on every side
        /// and casting a ray from s.Center along the move. The grown box also covers space near the
        /// box's edges and corners that the rounded swept shape does not. A true result there is
        /// therefore conservative; IntersectBetweenMovingSphereAABB refines those regions.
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
            float hitT = 1f;
            Vector3 move = d;
            float moveLength = move.Length();
            d.Normalize();
            Vector3 hitPoint = Vector3.Zero;
            Ray ray = new Ray(s.Center, move);
            return VallaDor.Math.AABBUtils.IntersectRayAABB(ray, moveLength, a, out hitT, out hitPoint) && hitT <= 1f;
        }

        /// <summary>
        /// Runs the same grown-box ray test, then counts on how many axes the hit point lies
        /// outside the original box. On zero or one axis the face hit is accepted. On two axes the
        /// sphere is re-tested against that edge as a capsule, and on three against the three edges
        /// meeting at the corner. The capsule branches turn their distances into a fraction of the
        /// move by dividing by moveLength.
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
            Vector3 move = d;
            float moveLength = move.Length();
            d.Normalize();
            Vector3 hitPoint = Vector3.Zero;
            Ray ray = new Ray(s.Center, move);
            if (!VallaDor.Math.AABBUtils.IntersectRayAABB(ray, moveLength, aabb, out t, out hitPoint) || t > 1f)
            {
                return false;
            }
            // n keeps this value in every later branch: it is the direction toward the grown-box
            // hit and is not recomputed for edge or corner contacts.
            n = hitPoint - s.Center;
            n.Normalize();
            // Bit masks of the sides of the original box the hit point lies beyond, with X = 1, Y
            // = 2, Z = 4. belowMin is for below Min, aboveMax for above Max.
            int belowMin = 0;
            int aboveMax = 0;
            if (hitPoint.X < b.Min.X)
            {
                belowMin |= 1;
            }
            if (hitPoint.X > b.Max.X)
            {
                aboveMax |= 1;
            }
            if (hitPoint.Y < b.Min.Y)
            {
                belowMin |= 2;
            }
            if (hitPoint.Y > b.Max.Y)
            {
                aboveMax |= 2;
            }
            if (hitPoint.Z < b.Min.Z)
            {
                belowMin |= 4;
            }
            if (hitPoint.Z > b.Max.Z)
            {
                aboveMax |= 4;
            }
            // Addition acts as OR here. A point cannot lie both below Min and above Max on one
            // axis when Min <= Max, so the two bit sets do not overlap.
            int outsideMask = belowMin + aboveMax;
            Vector3 center = s.Center;
            Vector3 sb = center + move;
            // All three axes are outside, the corner region. The corner indexed by aboveMax has
            // bits set on the axes where the hit is above Max, and flipping one bit at a time
            // gives its three neighbors along the edges that meet there.
            if (outsideMask == 7)
            {
                float earliestT = float.MaxValue;
                if (CollisionUtils.IntersectionSegmentCapsule(center, sb, VallaDor.Math.AABBUtils.Corner(b, aboveMax ^ 0), VallaDor.Math.AABBUtils.Corner(b, aboveMax ^ 1), s.Radius, out t))
                {
                    earliestT = MathHelper.Min(t, earliestT);
                }
                if (CollisionUtils.IntersectionSegmentCapsule(center, sb, VallaDor.Math.AABBUtils.Corner(b, aboveMax ^ 0), VallaDor.Math.AABBUtils.Corner(b, aboveMax ^ 2), s.Radius, out t))
                {
                    earliestT = MathHelper.Min(t, earliestT);
                }
                if (CollisionUtils.IntersectionSegmentCapsule(center, sb, VallaDor.Math.AABBUtils.Corner(b, aboveMax ^ 0), VallaDor.Math.AABBUtils.Corner(b, aboveMax ^ 4), s.Radius, out t))
                {
                    earliestT = MathHelper.Min(t, earliestT);
                }
                // None of the three edge capsules is crossed by the center's path, so the sphere
                // passes the corner without contact.
                if (earliestT == float.MaxValue)
                {
                    return false;
                }
                // Capsule times are distances along the path, and dividing by moveLength rescales
                // them to a fraction. Example: moveLength 4 and an earliest distance of 1 give t =
                // 0.25.
                t = earliestT / moveLength;
                return true;
            }
            // This clears the lowest set bit, so a zero result means at most one axis is outside.
            // That is a face region, where the grown-box hit matches the true swept shape, so t
            // from the ray test stands.
            if ((outsideMask & outsideMask - 1) == 0)
            {
                return true;
            }
            // Two bits set is the edge region; the edge joins the corners that agree on both
            // flagged axes. Example: belowMin = 1 and aboveMax = 2 give corners 6 and 2, the edge
            // along Z at Min X and Max Y.
            bool hit = CollisionUtils.IntersectionSegmentCapsule(center, sb, VallaDor.Math.AABBUtils.Corner(b, belowMin ^ 7), VallaDor.Math.AABBUtils.Corner(b, aboveMax ^ 0), s.Radius, out t);
            // On a miss IntersectionSegmentCapsule leaves t at 0, so t is 0 alongside the false
            // result.
            t /= moveLength;
            return hit;
        }

        /// <summary>
        /// Counts the crossings (0, 1 or 2) of the line rkOrigin + t * rkDir with the surface of
        /// the capsule from capsuleA to capsuleB of radius capsuleR, and writes their parameters to
        /// t1 and t2. The work happens in a frame with w along the axis and its origin at the axis
        /// midpoint: first the side wall, then each hemispherical cap. Whenever 2 is returned, t1
        /// &lt;= t2. The t values are signed, so negative ones lie behind rkOrigin.
        /// </summary>
        public static int FindLineCapsuleIntersection(Vector3 rkOrigin, Vector3 rkDir, Vector3 capsuleA, Vector3 capsuleB, float capsuleR, out float t1, out float t2)
        {
            t1 = 0f;
            t2 = 0f;
            Vector3 axis = capsuleB - capsuleA;
            float extent = axis.Length();
            axis /= extent;
            Vector3 u = axis;
            Vector3 v = axis;
            Vector3 w = axis;
            // u and v are filled by Utils.GenerateComplementBasis around w, and the math below
            // treats u, v and w as a unit, mutually perpendicular frame.
            Utils.GenerateComplementBasis(ref u, ref v, w);
            float radiusSqr = capsuleR * capsuleR;
            Vector3 diff = rkOrigin - (capsuleA + capsuleB) * 0.5f;
            // From here extent is the half-length, so the wall spans z in [-extent, extent].
            extent *= 0.5f;
            // Line origin in that frame, measured from the axis midpoint.
            Vector3 localOrigin = new Vector3(Vector3.Dot(u, diff), Vector3.Dot(v, diff), Vector3.Dot(w, diff));
            float dirDotAxis = Vector3.Dot(w, rkDir);
            int result;
            // The line runs nearly along the axis, so it meets only the two caps, and the hits
            // follow from its radial offset alone.
            if (System.Math.Abs(dirDotAxis) >= 0.9999f)
            {
                float radialSqrDist = radiusSqr - localOrigin.X * localOrigin.X - localOrigin.Y * localOrigin.Y;
                if (radialSqrDist < 0f)
                {
                    result = 0;
                }
                else
                {
                    // A line at radial distance rho hits each cap sqrt(R² - rho²) beyond that
                    // cap's center. Example: R = 1, extent = 2 and a line on the axis from z = -5
                    // going along +w give zOffset = 3, t1 = 2 and t2 = 8, the points at z = -3 and
                    // z = 3.
                    float zOffset = (float)System.Math.Sqrt(radialSqrDist) + extent;
                    if (dirDotAxis > 0f)
                    {
                        t1 = -localOrigin.Z - zOffset;
                        t2 = -localOrigin.Z + zOffset;
                    }
                    else
                    {
                        // Going against the axis, z decreases as t grows, so the signs swap to
                        // keep t1 < t2.
                        t1 = localOrigin.Z - zOffset;
                        t2 = localOrigin.Z + zOffset;
                    }
                    result = 2;
                }
            }
            else
            {
                Vector3 localDir = new Vector3(Vector3.Dot(u, rkDir), Vector3.Dot(v, rkDir), dirDotAxis);
                // Infinite-wall quadratic from x² + y² = R²: a2 t² + 2 a1 t + a0 = 0.
                float a0 = localOrigin.X * localOrigin.X + localOrigin.Y * localOrigin.Y - radiusSqr;
                float a1 = localOrigin.X * localDir.X + localOrigin.Y * localDir.Y;
                float a2 = localDir.X * localDir.X + localDir.Y * localDir.Y;
                float discr = a1 * a1 - a0 * a2;
                // The capsule lies inside the infinite cylinder of the same radius, so missing
                // that cylinder means missing the capsule.
                if (discr < 0f)
                {
                    result = 0;
                }
                else
                {
                    float root = 0f;
                    float invA2 = 0f;
                    float tValue = 0f;
                    float zValue = 0f;
                    int hitCount = 0;
                    // Above 1e-4 the line crosses the wall twice. Each root counts only where |z|
                    // stays within extent.
                    if (discr > 0.0001f)
                    {
                        root = (float)System.Math.Sqrt(discr);
                        // a2 is positive here because the line is not parallel to the axis, so the
                        // first root is the smaller one.
                        invA2 = 1f / a2;
                        tValue = (-a1 - root) * invA2;
                        zValue = localOrigin.Z + tValue * localDir.Z;
                        if (System.Math.Abs(zValue) <= extent)
                        {
                            t1 = tValue;
                            hitCount++;
                        }
                        tValue = (-a1 + root) * invA2;
                        zValue = localOrigin.Z + tValue * localDir.Z;
                        if (System.Math.Abs(zValue) <= extent)
                        {
                            if (hitCount == 0)
                            {
                                t1 = tValue;
                            }
                            else
                            {
                                t2 = tValue;
                            }
                            hitCount++;
                        }
                        // Two wall hits are the entry and exit, already in order, so the caps need
                        // no check.
                        if (hitCount == 2)
                        {
                            result = 2;
                            return result;
                        }
                    }
                    else
                    {
                        // Tangent to the wall: one touching point, returned alone if it lies on
                        // the capsule's straight part.
                        tValue = -a1 / a2;
                        zValue = localOrigin.Z + tValue * localDir.Z;
                        if (System.Math.Abs(zValue) <= extent)
                        {
                            t1 = tValue;
                            result = 1;
                            return result;
                        }
                    }
                    // Shift to the cap sphere centered at z = -extent. rkDir is unit, so the
                    // leading coefficient is 1.
                    float zPlusExtent = localOrigin.Z + extent;
                    // a1 and a0 are changed in place, and the second cap below derives its
                    // coefficients from these values, so these two lines must run first.
                    a1 += zPlusExtent * localDir.Z;
                    a0 += zPlusExtent * zPlusExtent;
                    discr = a1 * a1 - a0;
                    if (discr > 0.0001f)
                    {
                        root = (float)System.Math.Sqrt(discr);
                        tValue = -a1 - root;
                        zValue = localOrigin.Z + tValue * localDir.Z;
                        // Only the outer half of that cap sphere, z <= -extent, belongs to the
                        // capsule.
                        if (zValue <= -extent)
                        {
                            if (hitCount == 0)
                            {
                                t1 = tValue;
                            }
                            else
                            {
                                t2 = tValue;
                            }
                            hitCount++;
                            if (hitCount == 2)
                            {
                                // A cap hit paired with a wall hit, or with the other cap's hit,
                                // can arrive out of order, so the pair is sorted before returning.
                                if (t1 > t2)
                                {
                                    float swap = t1;
                                    t1 = t2;
                                    t2 = swap;
                                }
                                result = 2;
                                return result;
                            }
                        }
                        tValue = -a1 + root;
                        zValue = localOrigin.Z + tValue * localDir.Z;
                        if (zValue <= -extent)
                        {
                            if (hitCount == 0)
                            {
                                t1 = tValue;
                            }
                            else
                            {
                                t2 = tValue;
                            }
                            hitCount++;
                            if (hitCount == 2)
                            {
                                if (t1 > t2)
                                {
                                    float swap = t1;
                                    t1 = t2;
                                    t2 = swap;
                                }
                                result = 2;
                                return result;
                            }
                        }
                    }
                    else if (System.Math.Abs(discr) <= 0.0001f)
                    {
                        // Near-zero discriminant: the line grazes the cap sphere at the single
                        // point t = -a1.
                        tValue = -a1;
                        zValue = localOrigin.Z + tValue * localDir.Z;
                        if (zValue <= -extent)
                        {
                            if (hitCount == 0)
                            {
                                t1 = tValue;
                            }
                            else
                            {
                                t2 = tValue;
                            }
                            hitCount++;
                            if (hitCount == 2)
                            {
                                if (t1 > t2)
                                {
                                    float swap = t1;
                                    t1 = t2;
                                    t2 = swap;
                                }
                                result = 2;
                                return result;
                            }
                        }
                    }
                    // Shift to the cap sphere at z = +extent, since (z + extent)² - 4 extent z =
                    // (z - extent)².
                    a1 -= 2f * extent * localDir.Z;
                    a0 -= 4f * extent * localOrigin.Z;
                    discr = a1 * a1 - a0;
                    if (discr > 0.0001f)
                    {
                        root = (float)System.Math.Sqrt(discr);
                        tValue = -a1 - root;
                        zValue = localOrigin.Z + tValue * localDir.Z;
                        // Only the outer half, z >= extent, counts.
                        if (zValue >= extent)
                        {
                            if (hitCount == 0)
                            {
                                t1 = tValue;
                            }
                            else
                            {
                                t2 = tValue;
                            }
                            hitCount++;
                            if (hitCount == 2)
                            {
                                if (t1 > t2)
                                {
                                    float swap = t1;
                                    t1 = t2;
                                    t2 = swap;
                                }
                                result = 2;
                                return result;
                            }
                        }
                        tValue = -a1 + root;
                        zValue = localOrigin.Z + tValue * localDir.Z;
                        if (zValue >= extent)
                        {
                            if (hitCount == 0)
                            {
                                t1 = tValue;
                            }
                            else
                            {
                                t2 = tValue;
                            }
                            hitCount++;
                            if (hitCount == 2)
                            {
                                if (t1 > t2)
                                {
                                    float swap = t1;
                                    t1 = t2;
                                    t2 = swap;
                                }
                                result = 2;
                                return result;
                            }
                        }
                    }
                    else if (System.Math.Abs(discr) <= 0.0001f)
                    {
                        tValue = -a1;
                        zValue = localOrigin.Z + tValue * localDir.Z;
                        if (zValue >= extent)
                        {
                            if (hitCount == 0)
                            {
                                t1 = tValue;
                            }
                            else
                            {
                                t2 = tValue;
                            }
                            hitCount++;
                            if (hitCount == 2)
                            {
                                if (t1 > t2)
                                {
                                    float swap = t1;
                                    t1 = t2;
                                    t2 = swap;
                                }
                                result = 2;
                                return result;
                            }
                        }
                    }
                    // Fewer than two crossings were found, such as a grazing contact. When the
                    // count is 1, t1 holds that crossing.
                    result = hitCount;
                }
            }
            return result;
        }

        /// <summary>
        /// The direction is normalized, so t1 and t2 are distances from sa and the segment covers
        /// [0, segmentLength]. Because t1 &lt;= t2 whenever two hits come back, the first test
        /// picks the earliest crossing within the segment. If sa is already inside the capsule, t1
        /// is negative and the exit distance t2 is reported. t is a distance, not a fraction of the
        /// segment.
        /// </summary>
        public static bool IntersectionSegmentCapsule(Vector3 sa, Vector3 sb, Vector3 ca, Vector3 cb, float cr, out float t)
        {
            t = 0f;
            Vector3 dir = sb - sa;
            float segmentLength = dir.Length();
            dir.Normalize();
            float t1 = 0f;
            float t2 = 0f;
            int hitCount = CollisionUtils.FindLineCapsuleIntersection(sa, dir, ca, cb, cr, out t1, out t2);
            if (hitCount == 2)
            {
                if (t1 >= 0f && t1 <= segmentLength)
                {
                    t = t1;
                    return true;
                }
                if (t2 >= 0f && t2 <= segmentLength)
                {
                    t = t2;
                    return true;
                }
            }
            else if (hitCount == 1 && t1 >= 0f && t1 <= segmentLength)
            {
                t = t1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works in s0's frame: s1 moves by relMotion = v1 - v0 per unit t, and the spheres touch
        /// where |centerOffset + t relMotion|² = (r0 + r1)², a quadratic with coefficients a, 2b
        /// and c. t is the earlier root and is not capped at 1. Example: s0 at the origin and s1 at
        /// (5,0,0), both of radius 1, with v0 = (2,0,0) and v1 = 0 give c = 21, a = 4, b = -10,
        /// discr = 16 and t = (10 - 4) / 4 = 1.5.
        /// </summary>
        public static bool TestMovingSphereSphere(BoundingSphere s0, BoundingSphere s1, Vector3 v0, Vector3 v1, out float t)
        {
            t = 1f;
            Vector3 centerOffset = s1.Center - s0.Center;
            Vector3 relMotion = v1 - v0;
            float radiusSum = s1.Radius + s0.Radius;
            float c = Vector3.Dot(centerOffset, centerOffset) - radiusSum * radiusSum;
            // Already overlapping, so contact is at t = 0. Exactly touching gives c = 0 and goes
            // on; an approaching pair then yields discr = b² and t = 0 as well.
            if (c < 0f)
            {
                t = 0f;
                return true;
            }
            float a = Vector3.Dot(relMotion, relMotion);
            // No relative motion and no overlap, so the spheres never meet.
            if (a < float.Epsilon)
            {
                return false;
            }
            float b = Vector3.Dot(relMotion, centerOffset);
            // The spheres are not closing: they are moving apart or sliding past sideways.
            if (b >= 0f)
            {
                return false;
            }
            float discr = b * b - a * c;
            if (discr < 0f)
            {
                return false;
            }
            t = (0f - b - (float)System.Math.Sqrt(discr)) / a;
            return true;
        }
    }
}
