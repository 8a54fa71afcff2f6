// Stand-in for XNA Framework 3.1: Plane (Normal . p + D = 0).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Plane : IEquatable<Plane>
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

		public static bool operator ==(Plane a, Plane b)
		{
			return a.Normal == b.Normal && a.D == b.D;
		}

		public static bool operator !=(Plane a, Plane b)
		{
			return !(a == b);
		}

		public bool Equals(Plane other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Plane && this == (Plane)obj;
		}

		public override int GetHashCode()
		{
			return Normal.GetHashCode() + D.GetHashCode();
		}

		public override string ToString()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			return string.Format(culture, "{{Normal:{0} D:{1}}}", Normal.ToString(), D.ToString(culture));
		}
	}
}
