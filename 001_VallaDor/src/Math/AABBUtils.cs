/*
 * Static geometric queries between axis-aligned boxes and points, spheres, planes, triangles, rays
 * and segments, with no shared state. The sphere tests reduce to SqDistPointAABB or
 * ClosestPtPointAABB. The triangle test moves everything so the box centre is the origin and
 * finishes by calling TestPlaneAABB on the triangle's plane. The triangle and segment tests
 * project both shapes onto candidate axes and return false at the first axis where the projections
 * do not overlap, so true means no tested axis separated them.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace VallaDor.Math
{
    public class AABBUtils
    {
        /// <summary>
        /// Clamping each coordinate to the box range gives the nearest box point, and a point
        /// inside comes back unchanged. For example, p = (5, 0, 0) against the box from -1 to 1
        /// gives (1, 0, 0).
        /// </summary>
        public static Vector3 ClosestPtPointAABB(Vector3 p, BoundingBox b)
        {
            Vector3 ptRetVal = Vector3.Zero;

            ptRetVal.X = MathHelper.Clamp( p.X, b.Min.X, b.Max.X );
            ptRetVal.Y = MathHelper.Clamp( p.Y, b.Min.Y, b.Max.Y );
            ptRetVal.Z = MathHelper.Clamp( p.Z, b.Min.Z, b.Max.Z );

            return ptRetVal;
        }

        /// <summary>
        /// Each axis adds the squared excess of p beyond the box on that axis, and inside points
        /// give 0. For example, p = (3, 4, 0) with a box from -1 to 1 gives 2*2 + 3*3 = 13.
        /// </summary>
        public static float SqDistPointAABB(Vector3 p, BoundingBox b)
        {
            float sqDist = 0.0f;
            if( p.X < b.Min.X )
            {
                sqDist += ( b.Min.X - p.X ) * ( b.Min.X - p.X );
            }
            if( p.X > b.Max.X)
            {
                sqDist += ( p.X - b.Max.X ) * ( p.X - b.Max.X );
            }
            if ( p.Y < b.Min.Y )
            {
                sqDist += ( b.Min.Y - p.Y ) * ( b.Min.Y - p.Y );
            }
            if( p.Y > b.Max.Y)
            {
                sqDist += ( p.Y - b.Max.Y ) * ( p.Y - b.Max.Y );
            }
            if ( p.Z < b.Min.Z )
            {
                sqDist += ( b.Min.Z - p.Z ) * ( b.Min.Z - p.Z );
            }
            if ( p.Z > b.Max.Z )
            {
                sqDist += ( p.Z - b.Max.Z ) * ( p.Z - b.Max.Z );
            }

            return sqDist;
        }

        /// <summary>
        /// Comparing squared values avoids a square root, and a sphere that only touches the box
        /// counts as intersecting.
        /// </summary>
        public static bool TestSphereAABB(BoundingSphere s, BoundingBox b)
        {
            float sqDist = SqDistPointAABB( s.Center, b );
            return sqDist <= ( s.Radius * s.Radius );
        }

        // the closest point on the box returned in p
        public static bool TestSphereAABB(BoundingSphere s, BoundingBox b, out Vector3 p)
        {
            // p is filled with the closest point even when the method returns false.
            p = ClosestPtPointAABB( s.Center, b );
            Vector3 v = p - s.Center;

            return Vector3.Dot( v, v ) <= ( s.Radius * s.Radius );
        }

        // detect if aabb intersects the plane p_n * x = p_d
        public static bool TestPlaneAABB(Plane p, BoundingBox b)
        {
            // Despite the names, bbExtents holds the box centre and bbRadii holds its half-sizes.
            Vector3 bbExtents = ( b.Max + b.Min ) * 0.5f;
            Vector3 bbRadii = b.Max - bbExtents;

            // r is the box's half-width projected onto the normal. dist follows the n·x = D
            // convention, as TestTriangleAABB builds its plane. Both scale with the normal's
            // length, so the normal need not be unit. Example: box 0..2, normal (1,0,0), D = 1.5
            // gives r = 1 and dist = -0.5, so the test returns true; with D = 3.5, dist is -2.5
            // and it returns false.
            float r = bbRadii.X * (float)System.Math.Abs( p.Normal.X ) + bbRadii.Y * (float)System.Math.Abs( p.Normal.Y ) + bbRadii.Z * (float)System.Math.Abs( p.Normal.Z );
            float dist = Vector3.Dot( p.Normal, bbExtents ) - p.D;
            return (float)System.Math.Abs( dist ) <= r;
        }

        public static bool TestTriangleAABB( Vector3 v0, Vector3 v1, Vector3 v2, BoundingBox b)
        {
            // transform triangle so box center is at 0,0,0
            Vector3 boxVert = ( b.Min + b.Max ) * 0.5f;
            // r, halfHeight and s are the box half-sizes on X, Y and Z.
            float r = ( b.Max.X - b.Min.X ) * 0.5f;
            float halfHeight = ( b.Max.Y - b.Min.Y ) * 0.5f;
            float s = ( b.Max.Z - b.Min.Z ) * 0.5f;
            v0 -= boxVert;
            v1 -= boxVert;
            v2 -= boxVert;

            Vector3 edge0 = v1 - v0;
            Vector3 edge1 = v2 - v1;
            Vector3 edge2 = v0 - v2;

            float p0, p1, p2;
            float bbVal;

            // 9 tests
            p0 = v0.Z * v1.Y - v0.Y * v1.Z;
            // The first three tests use the X axis crossed with each edge, (0, -e.Z, e.Y). Two
            // vertices of an edge project to the same value on its axis, so p0 and p1 cover all
            // three vertices. bbVal is the box's projected half-width on that axis.
            p1 = v2.Z * ( v1.Y - v0.Y ) - v2.Y * ( v1.Z - v0.Z );
            bbVal = halfHeight * (float)System.Math.Abs( edge0.Z ) + s * (float)System.Math.Abs( edge0.Y );
            // With lo and hi the smaller and larger projections, this is true exactly when lo >
            // bbVal or hi < -bbVal, meaning the triangle lies wholly on one side of the box on
            // this axis.
            if( (float)System.Math.Max( -System.Math.Max( p0, p1 ), System.Math.Min( p0, p1 ) ) > bbVal) // AABB test fails?
            {
                return false;
            }

            p0 = -v0.Y * ( v2.Z - v1.Z ) + v0.Z * ( v2.Y - v1.Y );
            p1 = -v1.Y * v2.Z + v1.Z * v2.Y;
            bbVal = halfHeight * (float)System.Math.Abs( edge1.Z ) + s * (float)System.Math.Abs( edge1.Y );
            if( (float)System.Math.Max( -System.Math.Max( p0, p1 ), System.Math.Min( p0, p1 ) ) > bbVal) // AABB test fails?
            {
                return false;
            }

            p0 = v0.Y * v2.Z - v0.Z * v2.Y;
            p1 = -v1.Y * ( v0.Z - v2.Z ) + v1.Z * ( v0.Y - v2.Y );
            bbVal = halfHeight * (float)System.Math.Abs( edge2.Z ) + s * (float)System.Math.Abs( edge2.Y );
            if( (float)System.Math.Max( -System.Math.Max( p0, p1 ), System.Math.Min( p0, p1 ) ) > bbVal) // AABB test fails?
            {
                return false;
            }

            // The next three tests use the Y axis crossed with each edge, so the half-sizes on X
            // and Z are used.
            p0 = v0.X * v1.Z - v0.Z * v1.X;
            p1 = v2.X * ( v1.Z - v0.Z ) - v2.Z * ( v1.X - v0.X );
            bbVal = r * (float)System.Math.Abs( edge0.Z ) + s * (float)System.Math.Abs( edge0.X );
            if( (float)System.Math.Max( -System.Math.Max( p0, p1 ), System.Math.Min( p0, p1 ) ) > bbVal) // AABB test fails?
            {
                return false;
            }

            p0 = v0.X * ( v2.Z - v1.Z ) - v0.Z * ( v2.X - v1.X );
            p1 = v1.X * v2.Z - v1.Z * v2.X;
            bbVal = r * (float)System.Math.Abs( edge1.Z ) + s * (float)System.Math.Abs( edge1.X );
            if( (float)System.Math.Max( -System.Math.Max( p0, p1 ), System.Math.Min( p0, p1 ) ) > bbVal) // AABB test fails?
            {
                return false;
            }

            p0 = -v0.X * v2.Z + v0.Z * v2.X;
            p1 = v1.X * ( v0.Z - v2.Z ) - v1.Z * ( v0.X - v2.X );
            bbVal = r * (float)System.Math.Abs( edge2.Z ) + s * (float)System.Math.Abs( edge2.X );
            if( (float)System.Math.Max( -System.Math.Max( p0, p1 ), System.Math.Min( p0, p1 ) ) > bbVal) // AABB test fails?
            {
                return false;
            }

            // The last three use the Z axis crossed with each edge, with the half-sizes on X and
            // Y.
            p0 = -v0.X * v1.Y + v0.Y * v1.X;
            p1 = -v2.X * ( v1.Y - v0.Y ) + v2.Y * ( v1.X - v0.X );
            bbVal = r * (float)System.Math.Abs( edge0.Y ) + halfHeight * (float)System.Math.Abs( edge0.X );
            if( (float)System.Math.Max( -System.Math.Max( p0, p1 ), System.Math.Min( p0, p1 ) ) > bbVal) // AABB test fails?
            {
                return false;
            }

            p0 = -v0.X * ( v2.Y - v1.Y ) + v0.Y * ( v2.X - v1.X );
            p1 = -v1.X * v2.Y + v1.Y * v2.X;
            bbVal = r * (float)System.Math.Abs( edge1.Y ) + halfHeight * (float)System.Math.Abs( edge1.X );
            if( (float)System.Math.Max( -System.Math.Max( p0, p1 ), System.Math.Min( p0, p1 ) ) > bbVal) // AABB test fails?
            {
                return false;
            }

            p0 = v0.X * v2.Y - v0.Y * v2.X;
            p1 = -v1.X * ( v0.Y - v2.Y ) + v1.Y * ( v0.X - v2.X );
            bbVal = r * (float)System.Math.Abs( edge2.Y ) + halfHeight * (float)System.Math.Abs( edge2.X );
            if( (float)System.Math.Max( -System.Math.Max( p0, p1 ), System.Math.Min( p0, p1 ) ) > bbVal) // AABB test fails?
            {
                return false;
            }

            // overlap test in x axis
            if ( (float)System.Math.Max( v0.X, (float)System.Math.Max( v1.X, v2.X ) ) < -r ||
                (float)System.Math.Min( v0.X, (float)System.Math.Min( v1.X, v2.X ) ) > r)
            {
                return false;
            }
            // overlap test in y axis
            if ( (float)System.Math.Max( v0.Y, (float)System.Math.Max( v1.Y, v2.Y ) ) < -halfHeight ||
                (float)System.Math.Min( v0.Y, (float)System.Math.Min( v1.Y, v2.Y ) ) > halfHeight)
            {
                return false;
            }
            // overlap test in z axis
            if ( (float)System.Math.Max( v0.Z, (float)System.Math.Max( v1.Z, v2.Z ) ) < -s ||
                (float)System.Math.Min( v0.Z, (float)System.Math.Min( v1.Z, v2.Z ) ) > s)
            {
                return false;
            }

            // The triangle's plane goes through the moved v0. If the vertices are collinear, the
            // cross product is zero, r and dist both come out 0, and this step passes, leaving the
            // decision to the earlier tests.
            Plane p = new Plane();
            p.Normal = Vector3.Cross( edge0, edge1 );
            p.D = Vector3.Dot( p.Normal, v0 );
            // The box is moved by the same amount as the vertices, so both are centred on the
            // origin.
            BoundingBox bb = new BoundingBox( b.Min - boxVert, b.Max - boxVert );
            return TestPlaneAABB( p, bb );
        }


        // finds intersection point of ray r with given lenght
        // with box a, returning true & the point q if found.
        // the distance from r.Position to the point returned is put in tmin
        public static bool IntersectRayAABB(Ray r, float rayLength, BoundingBox a, out float tmin, out Vector3 q)
        {
            // Starting tmin at 0 ignores hits behind r.Position, and tmax caps hits at rayLength.
            // A ray that starts inside the box keeps tmin at 0 and reports its own origin.
            tmin = 0.0f;
            float tmax = rayLength;
            q = Vector3.Zero;

            // A direction component below 0.0001 counts as parallel to this slab, so the ray can
            // only hit if its origin already lies between the two faces.
            if ( System.Math.Abs( r.Direction.X ) < 0.0001f)
            {
                if ( r.Position.X < a.Min.X || r.Position.X > a.Max.X)
                {
                    return false;
                }
            }
            else
            {
                float ood = 1.0f / r.Direction.X;
                float t1 = ( a.Min.X - r.Position.X ) * ood;
                float t2 = ( a.Max.X - r.Position.X ) * ood;
                // For a negative direction the far face is hit first, so the values are swapped to
                // keep t1 as the entry.
                if( t1 > t2 )
                {
                    float temp = t1;
                    t1 = t2;
                    t2 = temp;
                }
                tmin = (float)System.Math.Max( tmin, t1 );
                tmax = (float)System.Math.Min( tmax, t2 );
                // The ray's intervals inside the slabs seen so far no longer overlap, so it
                // misses.
                if( tmin > tmax )
                {
                    return false;
                }
            }
            if ( System.Math.Abs( r.Direction.Y ) < 0.0001f)
            {
                if( r.Position.Y < a.Min.Y || r.Position.Y > a.Max.Y )
                {
                    return false;
                }
            }
            else
            {
                float ood = 1.0f / r.Direction.Y;
                float t1 = ( a.Min.Y - r.Position.Y ) * ood;
                float t2 = ( a.Max.Y - r.Position.Y ) * ood;
                if( t1 > t2)
                {
                    float temp = t1;
                    t1 = t2;
                    t2 = temp;
                }
                tmin = (float)System.Math.Max( tmin, t1 );
                tmax = (float)System.Math.Min( tmax, t2 );
                if( tmin > tmax )
                {
                    return false;
                }
            }

            if ( System.Math.Abs( r.Direction.Z ) < 0.0001f)
            {
                if( r.Position.Z < a.Min.Z || r.Position.Z > a.Max.Z )
                {
                    return false;
                }
            }
            else
            {
                float ood = 1.0f / r.Direction.Z;
                float t1 = ( a.Min.Z - r.Position.Z ) * ood;
                float t2 = ( a.Max.Z - r.Position.Z ) * ood;
                if( t1 > t2)
                {
                    float temp = t1;
                    t1 = t2;
                    t2 = temp;
                }
                tmin = (float)System.Math.Max( tmin, t1 );
                tmax = (float)System.Math.Min( tmax, t2 );
                if( tmin > tmax )
                {
                    return false;
                }
            }

            // Example: the ray from (-5, 0, 0) along (1, 0, 0) with length 10 against the box from
            // -1 to 1 gives t1 = 4 and t2 = 6 on X, and Y and Z pass as parallel. The result is
            // tmin = 4 and q = (-1, 0, 0). tmin is measured in multiples of Direction, so it is a
            // distance only when Direction has unit length.
            q = r.Position + r.Direction * tmin;
            return true;
        }
        
        // test a segment p0-p1 against an AABB
        public static bool TestSegmentAABB(Vector3 p0, Vector3 p1, BoundingBox b)
        {
            // e is the full box size, d the full segment vector, and m twice the offset of the
            // segment midpoint from the box centre. Every quantity is doubled, so the comparisons
            // match the half-size form. Example: box 0..2 and segment (-1,5,1)-(3,5,1) give m.Y =
            // 8 > 2 + 0, so the method returns false.
            Vector3 e = b.Max - b.Min;
            Vector3 d = p1 - p0;
            Vector3 m = p0 + p1 - b.Min - b.Max;

            // The first three checks use the box's own axes.
            float adx = (float)System.Math.Abs(d.X);
            if( (float)System.Math.Abs(m.X) > e.X + adx )
            {
                return false;
            }

            float ady = (float)System.Math.Abs(d.Y);
            if( (float)System.Math.Abs(m.Y) > e.Y + ady )
            {
                return false;
            }

            float adz = (float)System.Math.Abs(d.Z);
            if( System.Math.Abs( m.Z ) > e.Z + adz )
            {
                return false;
            }

            // add in an epsilon term to counteract arithmetic error when segment is parallel to edge
            adx += 0.0001f;
            ady += 0.0001f;
            adz += 0.0001f;

            // These three checks use the segment direction crossed with each coordinate axis. The
            // epsilon added above keeps a segment parallel to a box edge from being rejected by
            // rounding error.
            if( System.Math.Abs( m.Y * d.Z - m.Z * d.Y) > e.Y * adz + e.Z * ady )
            {
                return false;
            }
            if( System.Math.Abs( m.Z * d.X - m.X * d.Z) > e.X * adz + e.Z * adx )
            {
                return false;
            }
            if( System.Math.Abs( m.X * d.Y - m.Y * d.X) > e.X * ady + e.Y * adx )
            {
                return false;
            }

            return true;
        }
        
        // return one of 8 corners of the bb
        public static Vector3 Corner(BoundingBox b, int n)
        {
            Vector3 p = Vector3.Zero;
            // Bits 0, 1 and 2 of n choose Max or Min on X, Y and Z. For example, n = 5 gives
            // (Max.X, Min.Y, Max.Z). Only those three bits are read, so n = 8 gives the same
            // corner as n = 0.
            p.X = ( ( n & 1 ) != 0 ) ? b.Max.X : b.Min.X;
            p.Y = ( ( n & 2 ) != 0 ) ? b.Max.Y : b.Min.Y;
            p.Z = ( ( n & 4 ) != 0 ) ? b.Max.Z : b.Min.Z;

            return p;
            
        }
    }
}
