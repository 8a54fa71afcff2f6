// Stand-in for XNA Framework 3.1: Ray.
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Ray
	{
		public Vector3 Position;
		public Vector3 Direction;

		public Ray(Vector3 position, Vector3 direction)
		{
			Position = position;
			Direction = direction;
		}

		/// <summary>
		/// Distance along the (unit) ray to the sphere (0 when the ray starts inside), or null.
		/// </summary>
		public float? Intersects(BoundingSphere sphere)
		{
			Vector3 diff = sphere.Center - Position;
			float distSq = diff.LengthSquared();
			float radiusSq = sphere.Radius * sphere.Radius;
			if (distSq <= radiusSq)
				return 0f;
			float along = Vector3.Dot(Direction, diff);
			if (along < 0f)
				return null;
			float offSq = distSq - along * along;
			if (offSq > radiusSq)
				return null;
			return along - (float)Math.Sqrt(radiusSq - offSq);
		}

		/// <summary>
		/// Distance along the ray to the plane (0 when the ray starts on it), or null when parallel or behind.
		/// </summary>
		public void Intersects(ref Plane plane, out float? result)
		{
			result = null;
			float den = Vector3.Dot(plane.Normal, Direction);
			if (Math.Abs(den) < 1e-5f)
				return;
			float t = (-plane.D - Vector3.Dot(plane.Normal, Position)) / den;
			if (t < 0f)
			{
				if (t < -1e-5f)
					return;
				t = 0f;
			}
			result = t;
		}
	}
}
