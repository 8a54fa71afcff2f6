using System;
using Microsoft.Xna.Framework;

namespace VallaDor.Math
{
    public class RayUtils
    {
        // Computes the minimum distance between a ray (origin + t * direction) and a line segment v0-v1
        public static float DistanceToSegment(ref Ray ray, Vector3 v0, Vector3 v1)
        {
            Vector3 distVector = Vector3.Zero;
            MinDistanceSegment(ref ray, v0, v1, out distVector);

            return distVector.Length();
        }

        // Computes the distance vector between a ray (origin + t * direction) and a line segment v0-v1
        public static void MinDistanceSegment(ref Ray ray, Vector3 v0, Vector3 v1, out Vector3 minDistVector)
        {
            // The segment is treated as a second ray with a unit direction, so tc is a distance
            // along the segment in world units and can be compared directly with ray2Length.
            Ray ray2 = new Ray(v0, Vector3.Normalize(v1 - v0));
            float ray2Length = (v1 - v0).Length();
            float sc;
            float tc;

            ComputeMinDistRayParams(ref ray, ref ray2, out sc, out tc);
            // The closest point of the infinite lines falls before v0, so the segment's nearest
            // point is clamped to v0.
            if (tc < 0)
            {
                // With sc > 0 the closest point lies ahead of the ray origin, so the ray-to-point
                // distance is used. Otherwise the ray origin itself is nearest.
                if (sc > 0)
                {
                    MinDistanceVector(ref ray, v0, out minDistVector);
                }
                else
                {
                    minDistVector = v0 - ray.Position;
                }
            }
            else if (tc > ray2Length)
            {
                if (sc > 0)
                {
                    MinDistanceVector(ref ray, v1, out minDistVector);
                }
                else
                {
                    minDistVector = v1 - ray.Position;
                }
            }
            else if (sc < 0)
            {
                float segT;
                Vector3 segPoint;
                ClosestPtPointSegment(ray.Position, v0, v1, out segT, out segPoint);
                minDistVector = segPoint - ray.Position;
            }
            else
            {
                // Both closest points lie within range. This is the vector between ray.Position +
                // sc*u and v0 + tc*v.
                minDistVector = (ray.Position - ray2.Position) + sc * ray.Direction - tc * ray2.Direction;
            }
        }

        // Computes the distance vector between a ray (origin + t * direction) and a point
        public static void MinDistanceVector(ref Ray ray, Vector3 point, out Vector3 minDistVector, out Vector3 nearestPoint)
        {
            minDistVector = point - ray.Position; // vector from startPoint to test point

            // t is the projection length along the direction. It equals a distance only when
            // Direction is unit length.
            float t = Vector3.Dot(minDistVector, ray.Direction);

            // A negative t means the point lies behind the origin, so the origin is the nearest
            // point and minDistVector stays point - Position.
            if (t < 0.0f)
            {
                // test point's projection onto the line isn't on the ray
                nearestPoint = ray.Position;
                return;
            }

            nearestPoint = ray.Position + ray.Direction * t;
            minDistVector = point - nearestPoint;
        }

        /// <summary>
        /// Computes the distance vector between a ray (origin + t * direction) and a point
        /// </summary>
        public static void MinDistanceVector(ref Ray ray, Vector3 point, out Vector3 minDistVector)
        {
            Vector3 nearestPoint = Vector3.Zero;
            MinDistanceVector(ref ray, point, out minDistVector, out nearestPoint);
        }

        // Computes the ray parameters (sc, tc) for the pair of closest points
        public static void ComputeMinDistRayParams(ref Ray ray1, ref Ray ray2, out float sc, out float tc)
        {
            Vector3 u = ray1.Direction;
            Vector3 v = ray2.Direction;
            Vector3 w = ray1.Position - ray2.Position;

            float a = Vector3.Dot(u, u);
            float b = Vector3.Dot(u, v);
            float c = Vector3.Dot(v, v);
            float d = Vector3.Dot(u, w);
            float e = Vector3.Dot(v, w);
            // denom = |u|²|v|² - (u·v)² is zero when the directions are parallel, and then the
            // general formulas would divide by zero.
            float denom = a * c - b * b;

            // Parallel case: every sc gives the same distance, so sc is fixed at 0 and ray1's
            // origin is projected onto ray2. b or c is used as the divisor, whichever is larger.
            if (System.Math.Abs(denom) <= 0.00001)
            {
                sc = 0;
                tc = (b > c ? d / b : e / c);
                return;
            }
            else
            {
                // Example: ray1 at (0,2,1) along +X and ray2 at the origin along +Y give a=1, b=0,
                // c=1, d=0, e=2. Then sc=0 and tc=2, the point (0,2,0) on ray2.
                sc = (+b * e - c * d) / denom;
                tc = (+a * e - b * d) / denom;
            }
        }

        /// <summary>
        /// Tests the ray against the parallelogram spanned from p0 by p1 - p0 and p2 - p0. Hits
        /// exactly on an edge count as misses because the comparisons are strict.
        /// </summary>
        public static bool IntersectRectangle(ref Ray ray, Vector3 p0, Vector3 p1, Vector3 p2, out Vector3 intersection)
        {
            bool intersect = false;
            intersection = Vector3.Zero;

            Plane plane = new Plane(p0, p1, p2);
            float? distance = 0;

            ray.Intersects(ref plane, out distance);

            // distance stays null when the ray misses the plane or is parallel to it. Only then is
            // intersection left at zero.
            if (distance != null)
            {
                intersection = ray.Position + ray.Direction * (float)distance;

                // vVertexU and vVertexV are respectively the horizontal and vertical distance vector dividers
                Vector3 vVertexU, vVertexV;

                // the intersection starting coordinates
                vVertexU = p1 - p0;
                vVertexV = p2 - p0;

                // this can be computed from the starting point coordinates
                float LengthU = vVertexU.Length();
                float LengthV = vVertexV.Length();

                // simple check to avoid any NaN result or Infinite results when dividing
                if (LengthU > 0.0f && LengthV > 0.0f)
                {
                    vVertexU /= LengthU;
                    vVertexV /= LengthV;

                    // here  we calculate the ray/plane intersection vector
                    Vector3 v3Intersect = intersection - p0;

                    // each component has to be checked for a correct ratio value
                    float VecU = Vector3.Dot(v3Intersect, vVertexU);
                    float VecV = Vector3.Dot(v3Intersect, vVertexV);

                    if ((VecU > 0.0f) && (VecU < LengthU) &&
                        (VecV > 0.0f) && (VecV < LengthV))
                    {
                        intersect = true;
                    }
                }
            }

            return intersect;
        }

        /// <summary>
        /// Returns false when the ray is parallel to the plane or when the hit parameter lies
        /// behind the origin. In both cases intersection remains Vector3.Zero.
        /// </summary>
        public static bool Intersects(ref Ray ray, ref Plane plane, out Vector3 intersection)
        {
            intersection = Vector3.Zero;

            float den = Vector3.Dot(plane.Normal, ray.Direction);
            if (den == 0.0f)
            {
                return false;
            }

            float result = (-plane.D - Vector3.Dot(plane.Normal, ray.Position)) / den;
            if (result < 0.0f)
            {
                return false;
            }

            intersection = ray.Position + ray.Direction * result;
            return true;
        }

        /// <summary>
        /// t is returned normalized to [0, 1] along a→b, and d is the matching point. Before the
        /// clamp tests t holds the unnormalized dot product, which avoids a division in the
        /// endpoint cases.
        /// </summary>
        public static void ClosestPtPointSegment(Vector3 c, Vector3 a, Vector3 b, 
                                         out float t, out Vector3 d)
        {
            Vector3 ab = b - a;
            // Project c onto ab, computing parametrized position d(t) = a + t*(b – a)
            t = Vector3.Dot(c - a, ab);
            // If outside segment, clamp t (and therefore d) to the closest endpoint
            if (t <= 0.0f) { t = 0.0f; d = a; }
            else
            {
                // If outside segment, clamp t (and therefore d) to the closest endpoint
                float denom = Vector3.Dot(ab, ab);
                // Comparing against |ab|² stands in for t >= 1 without dividing first.
                if (t >= denom) { t = 1.0f; d = b; }
                else
                {
                    // Compute projection d(t) = a + t*(b – a)
                    t = t / denom;
                    d = a + t * ab;
                }
            }

        }

        /// <summary>
        /// Returns the squared distance from c to segment ab, so no square root is taken.
        /// </summary>
        public static float  SqDistPointSegment(Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, bc = c - b;
            float e = Vector3.Dot(ac, ab);
            // Handle cases where c projects outside ab
            if (e <= 0.0f) return Vector3.Dot(ac, ac);
            float f = Vector3.Dot(ab, ab);
            if (e >= f) return Vector3.Dot(bc, bc);
            // Handle cases where c projects onto ab
            return Vector3.Dot(ac, ac) - e * e/ f;
        }

        /// <summary>
        /// The test assumes r.Direction is unit length, because the quadratic's leading coefficient
        /// is taken as 1.
        /// </summary>
        public static bool TestRaySphereIntersection(Ray r, BoundingSphere s)
        {
            Vector3 m = r.Position - s.Center;
            float c = Vector3.Dot(m, m) - s.Radius * s.Radius;

            if (c <= 0.0f)
                return true; // origin of r is inside of the sphere
            float b = Vector3.Dot(m, r.Direction);

            // A positive b means the origin moves away from the centre. Since the origin is
            // already outside (c > 0), no hit is possible.
            if (b > 0.0f)
                return false; // origin outside the sphere and direction points away from it

            float disc = b * b - c;

            if (disc < 0 )
                return false; // the ray misses the sphere

            // The ray intersects the sphere
            return true;

        }

        /// <summary>
        /// On a hit, t is the distance to the first surface point in direction units, or 0 when the
        /// origin is inside. q is the point at t. On a miss both outputs are zero.
        /// </summary>
        public static bool IntersectRaySphere(Ray r, BoundingSphere s, out float t, out Vector3 q)
        {
            Vector3 m = r.Position - s.Center;
            float b = Vector3.Dot(m, r.Direction);
            float c = Vector3.Dot(m, m) - s.Radius * s.Radius;
            // The origin is outside and pointing away, so the ray misses.
            if (c > 0.0f && b > 0.0f)
            {
                t = 0.0f;
                q = Vector3.Zero;
                return false;
            }
            float disc = b * b - c;
            // A negative discriminant corresponds to ray missing sphere 
            if (disc < 0)
            {
                t = 0.0f;
                q = Vector3.Zero; 
                return false;
            }
            // Ray now found to intersect sphere, compute smallest t value of intersection
            t = -b - (float) System.Math.Sqrt(disc); 
            // If t is negative, ray started inside sphere so clamp t to zero 
            if (t < 0.0f) t = 0.0f;
            q = r.Position + t * r.Direction;

            return true;
        }

        /// <summary>
        /// The direction is normalized, so t is first found in world units and then divided by the
        /// segment length, ending as a fraction in [0, 1] of sa→sb.
        /// </summary>
        public static bool IntersectSegmentSphere(Vector3 sa, Vector3 sb, BoundingSphere s, out float t, out Vector3 q)
        {
            Vector3 d = sb - sa;
            d.Normalize();

            Vector3 m = sa - s.Center;
            float b = Vector3.Dot(m, d);
            float c = Vector3.Dot(m, m) - s.Radius * s.Radius;

            if (c > 0.0f && b > 0.0f)
            {
                t = 0.0f;
                q = Vector3.Zero; 
                return false;
            }

            float disc = b * b - c;
            // A negative discriminant corresponds to ray missing sphere 
            if (disc < 0) 
            {
                t = 0.0f;
                q = Vector3.Zero; 
                return false;
            }
            // Ray now found to intersect sphere, compute smallest t value of intersection
            t = -b - (float) System.Math.Sqrt(disc); 
            // If t is negative, ray started inside sphere so clamp t to zero 
            if (t < 0.0f) 
                t = 0.0f;
            else
            {
                // A first hit farther than the segment's length lies beyond sb, so it is rejected.
                float ab = (sb - sa).Length();
                if (t > ab)
                {
                    t = 0.0f;
                    q = Vector3.Zero;
                    return false;
                }
                // Example: a first hit 3 units along a 6-unit segment gives t = 0.5.
                t = t / ab;

            }

            q = sa + (sb - sa) * t;

            return true;
        }



        /// <summary>
        /// Only hits where p lies on the side that Cross(b - a, c - a) faces are reported. The
        /// reverse side is rejected by the d &lt;= 0 test. On success u + v + w = 1 and t is in [0,
        /// 1] along p→q.
        /// </summary>
        public static bool IntersectSegmentTriangle(Vector3 p, Vector3 q, Vector3 a, Vector3 b, Vector3 c, 
                                             out float u, out float v, out float w, out float t)
        {
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            // qp runs from q to p, so d is positive exactly when the segment crosses against the
            // normal.
            Vector3 qp = p - q;

            t = 0.0f;
            u = 0.0f;
            v = 0.0f;
            w = 0.0f; 

            // Compute triangle normal. Can be precalculated or cached if
            // intersecting multiple segments against the same triangle
            Vector3 n = Vector3.Cross(ab, ac);

            // Compute denominator d. If d <= 0, segment is parallel to or points
            // away from triangle, so exit early
            float d = Vector3.Dot(qp, n);
            if (d <= 0.0f) return false;


            // Compute intersection t value of pq with plane of triangle. A ray
            // intersects if 0 <= t. Segment intersects if 0 <= t <= 1. Delay
            // dividing by d until intersection has been found to pierce triangle
            Vector3 ap = p - a;
            t = Vector3.Dot(ap, n);
            if (t < 0.0f) return false;
            if (t > d) return false; // For segment; exclude this code line for a ray test

            // Compute barycentric coordinate components and test if within bounds
            Vector3 e = Vector3.Cross(qp, ap);
            v = Vector3.Dot(ac, e);
            if (v < 0.0f || v > d) return false;
            w = -Vector3.Dot(ab, e);
            // v and w are still scaled by d here, so the bounds tests compare against d instead of
            // 1.
            if (w < 0.0f || v + w > d) return false;

            // Segment/ray intersects triangle. Perform delayed division
            float ood = 1.0f / d;
            t *= ood;
            v *= ood;
            w *= ood;
            u = 1.0f - v - w;


            return true;
        }

        // Intersects segment sa-sb with cylinder specified by p, q and radius r
        public static bool IntersectSegmentCylinder(Vector3 sa, Vector3 sb, Vector3 p, Vector3 q, 
                                            float r, out float t)
        {
            Vector3 d = q - p;
            Vector3 m = sa - p;
            Vector3 n = sb - sa;
            float md = Vector3.Dot(m, d);
            float nd = Vector3.Dot(n, d);
            float dd = Vector3.Dot(d, d);
            t = 0.0f;

            // Test if segment fully outside either endcap of cylinder
            if (md < 0.0f && md + nd < 0.0f) return false; // Segment outside ‘p’ side of cylinder
            if (md > dd && md + nd > dd) return false; // Segment outside ‘q’ side of cylinder

            float nn = Vector3.Dot(n, n);
            float mn = Vector3.Dot(m, n);
            float a = dd * nn - nd * nd;
            float kk = Vector3.Dot(m, m) - r * r;
            float c = dd * kk - md * md;
            // When a is near zero the quadratic degenerates, so the parallel case is resolved
            // directly from the endcap positions.
            if (System.Math.Abs(a) < 0.0001f)
            {
        // Segment runs parallel to cylinder axis
                if (c > 0.0f)  // ‘a’ and thus the segment lie outside cylinder
                    return false;
        // Now known that segment intersects cylinder; figure out how it intersects
                if (md < 0.0f) t = -mn / nn; // Intersect segment against ‘p’ endcap
                else if (md > dd) t = (nd - mn) / nn; // Intersect segment against ‘q’ endcap 
                else t = 0.0f; // ‘a’ lies inside cylinder
                return true;
            }

            float b = dd * mn - nd * md;
            float discr = b * b - a * c;
            
            if (discr < 0.0f) 
                return false; // No real roots; no intersection
            
            // The wall root is kept in tt because the endcap branches overwrite t. If the cap
            // point is rejected, the segment misses the cylinder.
            float tt = t = (-b - (float) System.Math.Sqrt(discr)) / a;
            if (md + t * nd < 0.0f)
            {
        // Intersection outside cylinder on ‘p’ side
                if (nd <= 0.0f) return false; // Segment pointing away from endcap
                t = -md / nd;
        // Keep intersection if Dot(S(t) - p, S(t) - p) <= r∧2
                return (t >= 0.0f) && (t <= 1.0f) && (kk + t * (2 * mn + t * nn) <= 0);
            }
            else if (md + t * nd > dd)
            {
        // Intersection outside cylinder on ‘q’ side
                if (nd >= 0.0f) return false; // Segment pointing away from endcap
                t = (dd - md) / nd;
        // Keep intersection if Dot(S(t) - q, S(t) - q) <= r∧2
                return (t >= 0.0f) && (t <= 1.0f) && (kk + dd - 2 * md + t * (2 * (mn - nd) + t * nn) <= 0);
            }
            t = tt;
            return (t >= 0.0f) && (t <= 1.0f); // Segment intersects cylinder between the endcaps; t is correct

        }

        /// <summary>
        /// Returns the number of intersection parameters along rkOrigin + d*rkDir, which is 0, 1 or
        /// 2. When the count is 2, d1 &lt;= d2. The formulas treat rkDir as unit length, and
        /// negative parameters are kept because this is a line, not a ray.
        /// </summary>
        public static int IntersectLineCylinder(Vector3 rkOrigin, Vector3 rkDir,
                                        Vector3 c1, Vector3 c2, float r, out float d1, out float d2)
            {
                // Constants associated with cylinder segment:
                //
                // (1) Center of the cylinder segment, ppCenter;(2) Direction of the cylinder segment: pkDirection; 
                // (3) Half-height of the cylinder segment: fHeight;(4) Squared radius of cylinder: fRSqr;
                d1 = 0;
                d2 = 0;

                Vector3 U = Vector3.Zero; // Perpendicular vectors to pkDirection
                Vector3 V = Vector3.Zero;
                Vector3 cylinder_direction = c2 - c1;
                float fLength = cylinder_direction.Length();

                cylinder_direction.Normalize();

                // U, V and the cylinder axis form the local frame used below. kP and kD are
                // expressed in that frame, with Z along the axis.
                Utils.GenerateComplementBasis(ref U, ref V, cylinder_direction);
                float fHeight = 0.5f * fLength;
                float fRSqr = r * r;
                
                Vector3 cylinder_center = c1 + cylinder_direction * fHeight;

                // convert incoming line origin to cylinder coordinates
                Vector3 Diff = rkOrigin - cylinder_center;
                Vector3 kP = new Vector3(Vector3.Dot(U, Diff), Vector3.Dot(V, Diff), Vector3.Dot(cylinder_direction, Diff));

                // get the z-value, in cylinder coordinates, of the incoming line’s direction
                float fDz = Vector3.Dot(cylinder_direction, rkDir);

                float a0;
                float fA1, fA2, fDiscr;
                // A near-parallel line can only hit the two caps, and both hit parameters come
                // from the axial offset alone.
                if (System.Math.Abs(fDz) >= 0.9999f)
                {
                    // The line is parallel to the cylinder axis. Determine whether the line lies within the cylinder radius.
                    a0 = fRSqr - kP.X * kP.X - kP.Y * kP.Y;
                    if (a0 < 0)
                    {
                        return 0; // line does not intersect cylinder
                    }

                    // The sign of fDz decides which cap is met first along the line, which keeps
                    // d1 <= d2.
                    if (fDz > 0)
                    {
                        d1 = -kP.Z - fHeight;
                        d2 = -kP.Z + fHeight;
                    }
                    else
                    {
                        d1 = kP.Z - fHeight;
                        d2 = kP.Z + fHeight;
                    }

                    return 2;
                }

                // convert incoming line unit-length direction to cylinder coordinates
                Vector3 kD = new Vector3(Vector3.Dot(U, rkDir), Vector3.Dot(V, rkDir), fDz);

                // A line perpendicular to the axis never reaches the caps, so only the wall
                // quadratic applies, and only if the line lies between the cap planes.
                if (System.Math.Abs(kD.Z) <= 0.0001f)
                {
                // The line is perpendicular to the cylinder axis. Determine whether the line lies between the end disk planes.
                    if (System.Math.Abs(kP.Z) > fHeight)
                    {
                // Line outside the planes containing endpoint disks
                        return 0;
                    }
            
                    a0 = kP.X * kP.X + kP.Y * kP.Y - fRSqr;
                    fA1 = kP.X * kD.X + kP.Y * kD.Y;
                    fA2 = kD.X * kD.X + kD.Y * kD.Y;
                    fDiscr = fA1 * fA1 - fA2 * a0;

                    if (fDiscr < 0 )
                    {
                        return 0; // line does not intersect cylinder
                    }
                    else if (fDiscr > 0.0001f)
                    {
                
                // line intersects cylinder wall in two places
                        float fRoot = (float) System.Math.Sqrt(fDiscr), fInvAdz = 1/fA2;
                        d1 = (-fA1 - fRoot)*fInvAdz;
                        d2 = (-fA1 + fRoot)*fInvAdz;
                        return 2;
                    }
                    else
                    {
                
                // line intersects cylinder wall in one place
                        d1 = -fA1 / fA2;
                        return 1;        
                    }
                }

                int iQuantity = 0;

                // intersect the line with the planes of the end disks
                float fInvDz = 1 / kD.Z;
                float fD0 = (-fHeight - kP.Z) * fInvDz;
                float fD1 = (fHeight - kP.Z) * fInvDz;

                float fAdx = kP.X + fD0 * kD.X;
                float fAdy = kP.Y + fD0 * kD.Y;
                if (fAdx * fAdx + fAdy * fAdy <= fRSqr)
                {
                    iQuantity++;
                    d1 = fD0;
                }

                fAdx = kP.X + fD1 * kD.X;
                fAdy = kP.Y + fD1 * kD.Y;
                if (fAdx * fAdx + fAdy * fAdy <= fRSqr)
                {
                    if (iQuantity == 0)
                    {
                        d1 = fD1;
                    }
                    else
                    {
                        d2 = fD1;
                    }

                    iQuantity++;
                }

                if (iQuantity == 2)
                {
                    // line intersects both top and bottom caps
                    if (d1 > d2)
                    {
                        float fSave = d1;
                        d1 = d2;
                        d2 = fSave;
                    }
                    return 2;
                }

                a0 = kP.X * kP.X + kP.Y * kP.Y - fRSqr;
                fA1 = kP.X * kD.X + kP.Y * kD.Y;
                fA2 = kD.X * kD.X + kD.Y * kD.Y;
                fDiscr = fA1 * fA1 - fA2 * a0;

                if (fDiscr < 0 )
                {
                    return 0; // line does not intersect cylinder wall
                }

                if ( fDiscr > 0.0001f)
                {
                    float fRoot = (float) System.Math.Sqrt(fDiscr);
                    float fInvAdz = 1/fA2;

                    float fTmp = (-fA1 - fRoot)*fInvAdz;

                    // A wall root counts only between the two cap-plane parameters. fD0 and fD1
                    // can come in either order, depending on the sign of kD.Z.
                    if (fD0 <= fD1)
                    {
                        if (fD0 <= fTmp && fTmp <= fD1)
                        {
                            if (iQuantity == 0)
                            {
                                d1 = fTmp;
                            }
                            else
                            {
                                d2 = fTmp;
                            }
                            iQuantity++;
                        }
                    }
                    else if (fD1 <= fTmp && fTmp <= fD0)
                    {
                        if (iQuantity == 0)
                        {
                            d1 = fTmp;
                        }
                        else
                        {
                            d2 = fTmp;
                        }
                        iQuantity++;
                    }

                    // Two hits are already found, so the second wall root is not needed.
                    if (iQuantity == 2)
                    {
                        if (d1 > d2)
                        {
                            float fSave = d1;
                            d1 = d2;
                            d2 = fSave;
                        }
                        return 2;
                    }

                    fTmp = (-fA1 + fRoot)*fInvAdz;

                    if (fD0 <= fD1)
                    {
                        if (fD0 <= fTmp && fTmp <= fD1)
                        {
                            if (iQuantity == 0   )
                            {
                                d1 = fTmp;
                            }
                            else
                            {
                                d2 = fTmp;
                            }
                            iQuantity++;
                        }
                    }
                    else 
                    {
                        if (fD1 <= fTmp && fTmp <= fD0)
                        {
                            if (iQuantity == 0)
                            {
                                d1 = fTmp;
                            }
                            else
                            {
                                d2 = fTmp;
                            }
                            iQuantity++;
                        }
                    }
                }
                else if (fDiscr > -0.0001f)
                {
                    float fTmp = -fA1 / fA2;

                    if (fD0 <= fD1)
                    {
                        if (fD0 <= fTmp && fTmp <= fD1)
                        {
                            if (iQuantity == 0)
                            {
                                d1 = fTmp;
                            }
                            else
                            {
                                d2 = fTmp;
                            }
                            iQuantity++;
                        }
                    }
                    else if (fD1 <= fTmp && fTmp <= fD0)
                    {
                        if (iQuantity == 0)
                        {
                            d1 = fTmp;
                        }
                        else
                        {
                            d2 = fTmp;
                        }
                        iQuantity++;
                    }
                }

                // The cap and wall hits are collected in discovery order, so they are sorted here
                // to return d1 <= d2.
                if (iQuantity == 2 && d1 > d2)
                {
                    float fSave = d1;
                    d1 = d2;
                    d2 = fSave;
                }

                return iQuantity;
            }


    }
}
