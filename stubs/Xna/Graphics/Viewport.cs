// Stand-in for XNA Framework 3.1: Viewport.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	[Serializable]
	public struct Viewport
	{
		private int m_X;
		private int m_Y;
		private int m_Width;
		private int m_Height;
		private float m_MinDepth;
		private float m_MaxDepth;

		public int X { get { return m_X; } set { m_X = value; } }
		public int Y { get { return m_Y; } set { m_Y = value; } }
		public int Width { get { return m_Width; } set { m_Width = value; } }
		public int Height { get { return m_Height; } set { m_Height = value; } }
		public float MinDepth { get { return m_MinDepth; } set { m_MinDepth = value; } }
		public float MaxDepth { get { return m_MaxDepth; } set { m_MaxDepth = value; } }

		/// <summary>
		/// The area that a television shows for sure. On this headless stand-in (as on a PC), the
		/// whole viewport.
		/// </summary>
		public Rectangle TitleSafeArea
		{
			get { return new Rectangle(m_X, m_Y, m_Width, m_Height); }
		}

		/// <summary>
		/// Object space to screen space: x and y in pixels from the back buffer's top left, z from
		/// MinDepth (near plane) to MaxDepth (far plane).
		/// </summary>
		public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
		{
			Matrix transform = world * view * projection;
			Vector3 clip = Vector3.Transform(source, transform);
			float w = source.X * transform.M14 + source.Y * transform.M24 + source.Z * transform.M34 + transform.M44;
			clip = clip / w;
			clip.X = (clip.X + 1f) * 0.5f * m_Width + m_X;
			clip.Y = (1f - clip.Y) * 0.5f * m_Height + m_Y;
			clip.Z = clip.Z * (m_MaxDepth - m_MinDepth) + m_MinDepth;
			return clip;
		}

		/// <summary>
		/// The reverse of Project: screen space to object space.
		/// </summary>
		public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
		{
			Matrix transform = Matrix.Invert(world * view * projection);
			source.X = (source.X - m_X) / m_Width * 2f - 1f;
			source.Y = 1f - (source.Y - m_Y) / m_Height * 2f;
			source.Z = (source.Z - m_MinDepth) / (m_MaxDepth - m_MinDepth);
			Vector3 result = Vector3.Transform(source, transform);
			float w = source.X * transform.M14 + source.Y * transform.M24 + source.Z * transform.M34 + transform.M44;
			return result / w;
		}
	}
}
