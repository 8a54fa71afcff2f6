// Stand-in for XNA Framework 3.1: Color (four bytes packed as 0xAARRGGBB, as in XNA 3.1).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework.Graphics
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		private uint m_PackedValue;

		public Color(byte r, byte g, byte b, byte a)
		{
			m_PackedValue = Pack(r, g, b, a);
		}

		public Color(int r, int g, int b)
		{
			m_PackedValue = Pack(ClampByte(r), ClampByte(g), ClampByte(b), 255);
		}

		public Color(int r, int g, int b, int a)
		{
			m_PackedValue = Pack(ClampByte(r), ClampByte(g), ClampByte(b), ClampByte(a));
		}

		public Color(float r, float g, float b)
		{
			m_PackedValue = Pack(UnitToByte(r), UnitToByte(g), UnitToByte(b), 255);
		}

		public Color(float r, float g, float b, float a)
		{
			m_PackedValue = Pack(UnitToByte(r), UnitToByte(g), UnitToByte(b), UnitToByte(a));
		}

		public Color(Vector3 vector)
		{
			m_PackedValue = Pack(UnitToByte(vector.X), UnitToByte(vector.Y), UnitToByte(vector.Z), 255);
		}

		public Color(Vector4 vector)
		{
			m_PackedValue = Pack(UnitToByte(vector.X), UnitToByte(vector.Y), UnitToByte(vector.Z), UnitToByte(vector.W));
		}

		/// <summary>
		/// The color rgb with its alpha replaced.
		/// </summary>
		public Color(Color rgb, byte a)
		{
			m_PackedValue = Pack(rgb.R, rgb.G, rgb.B, a);
		}

		public Color(Color rgb, float a)
		{
			m_PackedValue = Pack(rgb.R, rgb.G, rgb.B, UnitToByte(a));
		}

		private static uint Pack(byte r, byte g, byte b, byte a)
		{
			return ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b;
		}

		private static byte ClampByte(int value)
		{
			return (byte)((value < 0) ? 0 : ((value > 255) ? 255 : value));
		}

		private static byte UnitToByte(float value)
		{
			return (byte)Math.Round(MathHelper.Clamp(value, 0f, 1f) * 255f);
		}

		public byte R
		{
			get { return (byte)(m_PackedValue >> 16); }
			set { m_PackedValue = (m_PackedValue & ~(0xFFu << 16)) | ((uint)value << 16); }
		}

		public byte G
		{
			get { return (byte)(m_PackedValue >> 8); }
			set { m_PackedValue = (m_PackedValue & ~(0xFFu << 8)) | ((uint)value << 8); }
		}

		public byte B
		{
			get { return (byte)m_PackedValue; }
			set { m_PackedValue = (m_PackedValue & ~0xFFu) | value; }
		}

		public byte A
		{
			get { return (byte)(m_PackedValue >> 24); }
			set { m_PackedValue = (m_PackedValue & ~(0xFFu << 24)) | ((uint)value << 24); }
		}

		public uint PackedValue
		{
			get { return m_PackedValue; }
		}

		public Vector3 ToVector3()
		{
			return new Vector3(R / 255f, G / 255f, B / 255f);
		}

		public Vector4 ToVector4()
		{
			return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);
		}

		public static Color Lerp(Color value1, Color value2, float amount)
		{
			return new Color(Vector4.Lerp(value1.ToVector4(), value2.ToVector4(), MathHelper.Clamp(amount, 0f, 1f)));
		}

		public static Color TransparentBlack { get { return new Color(0, 0, 0, 0); } }
		public static Color Black { get { return new Color(0, 0, 0, 255); } }
		public static Color Blue { get { return new Color(0, 0, 255, 255); } }
		public static Color Cyan { get { return new Color(0, 255, 255, 255); } }
		public static Color DarkBlue { get { return new Color(0, 0, 139, 255); } }
		public static Color DarkGreen { get { return new Color(0, 100, 0, 255); } }
		public static Color DarkRed { get { return new Color(139, 0, 0, 255); } }
		public static Color Gray { get { return new Color(128, 128, 128, 255); } }
		public static Color Green { get { return new Color(0, 128, 0, 255); } }
		public static Color LimeGreen { get { return new Color(50, 205, 50, 255); } }
		public static Color Maroon { get { return new Color(128, 0, 0, 255); } }
		public static Color Orange { get { return new Color(255, 165, 0, 255); } }
		public static Color OrangeRed { get { return new Color(255, 69, 0, 255); } }
		public static Color Red { get { return new Color(255, 0, 0, 255); } }
		public static Color White { get { return new Color(255, 255, 255, 255); } }
		public static Color WhiteSmoke { get { return new Color(245, 245, 245, 255); } }
		public static Color Yellow { get { return new Color(255, 255, 0, 255); } }

		public bool Equals(Color other)
		{
			return m_PackedValue == other.m_PackedValue;
		}

		public override bool Equals(object obj)
		{
			return obj is Color && Equals((Color)obj);
		}

		public override int GetHashCode()
		{
			return m_PackedValue.GetHashCode();
		}

		public override string ToString()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			return string.Format(culture, "{{R:{0} G:{1} B:{2} A:{3}}}", R.ToString(culture), G.ToString(culture), B.ToString(culture), A.ToString(culture));
		}
	}
}
