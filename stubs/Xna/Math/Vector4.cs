// Stand-in for XNA Framework 3.1: Vector4.
using System;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// Unlike XNA's Vector4, this stub declares no ==, != or Equals, so Equals and GetHashCode fall
	/// back to ValueType's.
	/// </summary>
	[Serializable]
	public struct Vector4
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public Vector4(Vector3 value, float w)
		{
			X = value.X;
			Y = value.Y;
			Z = value.Z;
			W = w;
		}

		public static Vector4 Zero { get { return new Vector4(); } }

		public static Vector4 Lerp(Vector4 value1, Vector4 value2, float amount)
		{
			return new Vector4(value1.X + (value2.X - value1.X) * amount,
				value1.Y + (value2.Y - value1.Y) * amount,
				value1.Z + (value2.Z - value1.Z) * amount,
				value1.W + (value2.W - value1.W) * amount);
		}

		public static Vector4 Transform(Vector4 vector, Matrix matrix)
		{
			return new Vector4(vector.X * matrix.M11 + vector.Y * matrix.M21 + vector.Z * matrix.M31 + vector.W * matrix.M41,
				vector.X * matrix.M12 + vector.Y * matrix.M22 + vector.Z * matrix.M32 + vector.W * matrix.M42,
				vector.X * matrix.M13 + vector.Y * matrix.M23 + vector.Z * matrix.M33 + vector.W * matrix.M43,
				vector.X * matrix.M14 + vector.Y * matrix.M24 + vector.Z * matrix.M34 + vector.W * matrix.M44);
		}
	}
}
