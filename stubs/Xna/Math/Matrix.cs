// Stand-in for XNA Framework 3.1: Matrix (row vectors, right-handed); the heavier sums are handed to System.Numerics.Matrix4x4, which shares XNA's conventions.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Matrix : IEquatable<Matrix>
	{
		public float M11;
		public float M12;
		public float M13;
		public float M14;
		public float M21;
		public float M22;
		public float M23;
		public float M24;
		public float M31;
		public float M32;
		public float M33;
		public float M34;
		public float M41;
		public float M42;
		public float M43;
		public float M44;

		public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
			float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
		{
			M11 = m11; M12 = m12; M13 = m13; M14 = m14;
			M21 = m21; M22 = m22; M23 = m23; M24 = m24;
			M31 = m31; M32 = m32; M33 = m33; M34 = m34;
			M41 = m41; M42 = m42; M43 = m43; M44 = m44;
		}

		public static Matrix Identity
		{
			get { return new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f); }
		}

		internal System.Numerics.Matrix4x4 ToNumerics()
		{
			return new System.Numerics.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
		}

		internal static Matrix FromNumerics(System.Numerics.Matrix4x4 m)
		{
			return new Matrix(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
		}

		public Vector3 Up
		{
			get { return new Vector3(M21, M22, M23); }
		}

		public Vector3 Right
		{
			get { return new Vector3(M11, M12, M13); }
		}

		public Vector3 Forward
		{
			get { return new Vector3(-M31, -M32, -M33); }
		}

		public Vector3 Translation
		{
			get { return new Vector3(M41, M42, M43); }
			set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
		}

		public static Matrix CreateTranslation(Vector3 position)
		{
			Matrix m = Identity;
			m.M41 = position.X;
			m.M42 = position.Y;
			m.M43 = position.Z;
			return m;
		}

		public static Matrix CreateScale(float scale)
		{
			Matrix m = Identity;
			m.M11 = scale;
			m.M22 = scale;
			m.M33 = scale;
			return m;
		}

		public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
		{
			return FromNumerics(System.Numerics.Matrix4x4.CreateFromAxisAngle(axis.ToNumerics(), angle));
		}

		public static Matrix CreateFromQuaternion(Quaternion quaternion)
		{
			return FromNumerics(System.Numerics.Matrix4x4.CreateFromQuaternion(quaternion.ToNumerics()));
		}

		public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll)
		{
			return FromNumerics(System.Numerics.Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
		}

		public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
		{
			return FromNumerics(System.Numerics.Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
		}

		public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
		{
			return FromNumerics(System.Numerics.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
		}

		public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
		{
			return FromNumerics(System.Numerics.Matrix4x4.CreateOrthographic(width, height, zNearPlane, zFarPlane));
		}

		public static Matrix Invert(Matrix matrix)
		{
			System.Numerics.Matrix4x4 inv;
			System.Numerics.Matrix4x4.Invert(matrix.ToNumerics(), out inv);
			return FromNumerics(inv);
		}

		public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
		{
			System.Numerics.Vector3 s;
			System.Numerics.Quaternion r;
			System.Numerics.Vector3 t;
			bool ok = System.Numerics.Matrix4x4.Decompose(ToNumerics(), out s, out r, out t);
			scale = Vector3.FromNumerics(s);
			rotation = Quaternion.FromNumerics(r);
			translation = Vector3.FromNumerics(t);
			return ok;
		}

		public static Matrix operator *(Matrix matrix1, Matrix matrix2)
		{
			return FromNumerics(matrix1.ToNumerics() * matrix2.ToNumerics());
		}

		public bool Equals(Matrix other)
		{
			return ToNumerics() == other.ToNumerics();
		}

		public override bool Equals(object obj)
		{
			return obj is Matrix && Equals((Matrix)obj);
		}

		public override int GetHashCode()
		{
			return M11.GetHashCode() + M12.GetHashCode() + M13.GetHashCode() + M14.GetHashCode()
				+ M21.GetHashCode() + M22.GetHashCode() + M23.GetHashCode() + M24.GetHashCode()
				+ M31.GetHashCode() + M32.GetHashCode() + M33.GetHashCode() + M34.GetHashCode()
				+ M41.GetHashCode() + M42.GetHashCode() + M43.GetHashCode() + M44.GetHashCode();
		}

		public override string ToString()
		{
			CultureInfo c = CultureInfo.CurrentCulture;
			return "{ " + string.Format(c, "{{M11:{0} M12:{1} M13:{2} M14:{3}}} ", M11.ToString(c), M12.ToString(c), M13.ToString(c), M14.ToString(c))
				+ string.Format(c, "{{M21:{0} M22:{1} M23:{2} M24:{3}}} ", M21.ToString(c), M22.ToString(c), M23.ToString(c), M24.ToString(c))
				+ string.Format(c, "{{M31:{0} M32:{1} M33:{2} M34:{3}}} ", M31.ToString(c), M32.ToString(c), M33.ToString(c), M34.ToString(c))
				+ string.Format(c, "{{M41:{0} M42:{1} M43:{2} M44:{3}}} ", M41.ToString(c), M42.ToString(c), M43.ToString(c), M44.ToString(c)) + "}";
		}
	}
}
