// Stand-in for XNA Framework 3.1: Plane (Normal . p + D = 0).
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Plane
	{
		public Vector3 Normal;
		public float D;

		public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
		{
			Normal = Vector3.Normalize(Vector3.Cross(point2 - point1, point3 - point1));
			D = -Vector3.Dot(Normal, point1);
		}

		public float DotNormal(Vector3 value)
		{
			return Vector3.Dot(Normal, value);
		}
	}
}
