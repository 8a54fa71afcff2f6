using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VallaDor.Core;

namespace VallaDor.Math
{	
	///<summary>
	///
	/// Helper methods for working with Planes.
	///
	/// Reference
	/// Real-Time Collision Detection, by Christer Ericson
	/// 
	///</summary>
	public class PlaneUtils
	{
		/// <summary>
		/// Given plane p, returns the point on p closest to point q.
		/// </summary>
		public static Vector3 ClosestPtPointPlane( Vector3 q, Plane p )
		{
			// The plane is taken as Dot(n, x) + D = 0 with n unit length, so t is the signed distance
			// and q - t*n lies on the plane.
			float t = Vector3.Dot( p.Normal, q ) + p.D;
			return q - t * p.Normal;
		}		

		/// <summary>
		/// Signed distance, positive on the side the normal points to; only correct for a unit
		/// normal.
		/// </summary>
		public static float DistPointPlane( Vector3 q, Plane p )
		{
			return Vector3.Dot( q, p.Normal ) + p.D;
		}

		public static bool IntersectSegmentPlane( Vector3 a, Vector3 b, Plane p, out float t, out Vector3 q )
		{
			Vector3 Ab = b - a;
			// A segment parallel to the plane divides by zero and gives an infinite or NaN t,
			// which fails the range test.
			t = (-p.D - p.DotNormal(a)) / p.DotNormal(Ab);

			if(t >= 0.0f && t <= 1.0f)
			{
				 // Compute intersection point q.
				q = a + t * Ab;
				return true;
			}

			// No collision, q not calculated.
			q = Vector3.Zero;
			return false;
		}
	}
}
