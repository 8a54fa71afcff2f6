// Stand-in for XNA Framework 3.1: BoundingFrustum (six planes from a view * projection matrix, normals pointing out).
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public class BoundingFrustum
	{
		private Plane[] m_Planes = new Plane[6];

		public BoundingFrustum(Matrix value)
		{
			Matrix m = value;
			// near, far, left, right, top, bottom (clip space 0 <= z <= w, -w <= x, y <= w)
			m_Planes[0] = MakePlane(-m.M13, -m.M23, -m.M33, -m.M43);
			m_Planes[1] = MakePlane(m.M13 - m.M14, m.M23 - m.M24, m.M33 - m.M34, m.M43 - m.M44);
			m_Planes[2] = MakePlane(-m.M14 - m.M11, -m.M24 - m.M21, -m.M34 - m.M31, -m.M44 - m.M41);
			m_Planes[3] = MakePlane(m.M11 - m.M14, m.M21 - m.M24, m.M31 - m.M34, m.M41 - m.M44);
			m_Planes[4] = MakePlane(m.M12 - m.M14, m.M22 - m.M24, m.M32 - m.M34, m.M42 - m.M44);
			m_Planes[5] = MakePlane(-m.M14 - m.M12, -m.M24 - m.M22, -m.M34 - m.M32, -m.M44 - m.M42);
		}

		private static Plane MakePlane(float a, float b, float c, float d)
		{
			Plane plane = new Plane();
			float inv = 1f / (float)Math.Sqrt(a * a + b * b + c * c);
			plane.Normal = new Vector3(a * inv, b * inv, c * inv);
			plane.D = d * inv;
			return plane;
		}

		/// <summary>
		/// False when the sphere lies wholly outside one of the six planes.
		/// </summary>
		public bool Intersects(BoundingSphere sphere)
		{
			for (int i = 0; i < 6; i++)
			{
				if (Vector3.Dot(m_Planes[i].Normal, sphere.Center) + m_Planes[i].D > sphere.Radius)
					return false;
			}
			return true;
		}
	}
}
