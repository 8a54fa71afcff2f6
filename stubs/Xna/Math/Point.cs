// Stand-in for XNA Framework 3.1: Point and Rectangle.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Point
	{
		public int X;
		public int Y;

		public Point(int x, int y)
		{
			X = x;
			Y = y;
		}
	}

	[Serializable]
	public struct Rectangle : IEquatable<Rectangle>
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public Rectangle(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public int Left
		{
			get { return X; }
		}

		public int Top
		{
			get { return Y; }
		}

		public int Bottom
		{
			get { return Y + Height; }
		}

		public bool Equals(Rectangle other)
		{
			return X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
		}

		public override bool Equals(object obj)
		{
			return obj is Rectangle && Equals((Rectangle)obj);
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() + Y.GetHashCode() + Width.GetHashCode() + Height.GetHashCode();
		}

		public override string ToString()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			return string.Format(culture, "{{X:{0} Y:{1} Width:{2} Height:{3}}}", X.ToString(culture), Y.ToString(culture), Width.ToString(culture), Height.ToString(culture));
		}
	}
}
