// Stand-in for XNA Framework 3.1: Quaternion (X, Y, Z, W); the sums are handed to System.Numerics, which shares XNA's conventions.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Quaternion : IEquatable<Quaternion>
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Quaternion(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public static Quaternion Identity
		{
			get { return new Quaternion(0f, 0f, 0f, 1f); }
		}

		internal System.Numerics.Quaternion ToNumerics()
		{
			return new System.Numerics.Quaternion(X, Y, Z, W);
		}

		internal static Quaternion FromNumerics(System.Numerics.Quaternion q)
		{
			return new Quaternion(q.X, q.Y, q.Z, q.W);
		}

		public void Conjugate()
		{
			X = -X;
			Y = -Y;
			Z = -Z;
		}

		public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
		{
			return FromNumerics(System.Numerics.Quaternion.CreateFromAxisAngle(axis.ToNumerics(), angle));
		}

		public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
		{
			return FromNumerics(System.Numerics.Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));
		}

		public static Quaternion CreateFromRotationMatrix(Matrix matrix)
		{
			return FromNumerics(System.Numerics.Quaternion.CreateFromRotationMatrix(matrix.ToNumerics()));
		}

		public static Quaternion Slerp(Quaternion quaternion1, Quaternion quaternion2, float amount)
		{
			return FromNumerics(System.Numerics.Quaternion.Slerp(quaternion1.ToNumerics(), quaternion2.ToNumerics(), amount));
		}

		public static Quaternion Lerp(Quaternion quaternion1, Quaternion quaternion2, float amount)
		{
			return FromNumerics(System.Numerics.Quaternion.Lerp(quaternion1.ToNumerics(), quaternion2.ToNumerics(), amount));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return FromNumerics(a.ToNumerics() * b.ToNumerics());
		}

		public bool Equals(Quaternion other)
		{
			return X == other.X && Y == other.Y && Z == other.Z && W == other.W;
		}

		public override bool Equals(object obj)
		{
			return obj is Quaternion && Equals((Quaternion)obj);
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode() + W.GetHashCode();
		}

		public override string ToString()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			return string.Format(culture, "{{X:{0} Y:{1} Z:{2} W:{3}}}", X.ToString(culture), Y.ToString(culture), Z.ToString(culture), W.ToString(culture));
		}
	}
}
