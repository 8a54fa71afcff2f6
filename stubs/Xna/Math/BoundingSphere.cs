// Stand-in for XNA Framework 3.1: BoundingSphere.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct BoundingSphere : IEquatable<BoundingSphere>
	{
		public Vector3 Center;
		public float Radius;

		public BoundingSphere(Vector3 center, float radius)
		{
			Center = center;
			Radius = radius;
		}

		/// <summary>
		/// The smallest sphere that holds both spheres.
		/// </summary>
		public static BoundingSphere CreateMerged(BoundingSphere original, BoundingSphere additional)
		{
			Vector3 diff = additional.Center - original.Center;
			float dist = diff.Length();
			float r1 = original.Radius;
			float r2 = additional.Radius;
			if (r1 + r2 >= dist)
			{
				if (r1 - r2 >= dist)
					return original;
				if (r2 - r1 >= dist)
					return additional;
			}
			Vector3 dir = diff * (1f / dist);
			float lo = Math.Min(-r1, dist - r2);
			float half = (Math.Max(r1, dist + r2) - lo) * 0.5f;
			return new BoundingSphere(original.Center + dir * (half + lo), half);
		}

		public bool Equals(BoundingSphere other)
		{
			return Center == other.Center && Radius == other.Radius;
		}

		public override bool Equals(object obj)
		{
			return obj is BoundingSphere && Equals((BoundingSphere)obj);
		}

		public override int GetHashCode()
		{
			return Center.GetHashCode() + Radius.GetHashCode();
		}

		public override string ToString()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			return string.Format(culture, "{{Center:{0} Radius:{1}}}", Center.ToString(), Radius.ToString(culture));
		}
	}
}
