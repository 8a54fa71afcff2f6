// Stand-in for XNA Framework 3.1: Texture, Texture2D, ResolveTexture2D and TextureCube.
using System;
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework.Graphics
{
	public abstract class Texture : GraphicsResource
	{
	}

	/// <summary>
	/// A texture that keeps its size, format and the bytes read from content (GetData gives mip
	/// level 0 back).
	/// </summary>
	public class Texture2D : Texture
	{
		private int m_Width;
		private int m_Height;
		private SurfaceFormat m_Format;
		private byte[][] m_Levels;

		public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
		{
			m_Width = width;
			m_Height = height;
			m_Format = format;
			m_Levels = new byte[Math.Max(numberLevels, 1)][];
		}

		public int Width { get { return m_Width; } }
		public int Height { get { return m_Height; } }
		public SurfaceFormat Format { get { return m_Format; } }

		/// <summary>
		/// Fills data from mip level 0; where nothing was stored (a render target's texture), the
		/// data reads as zeros.
		/// </summary>
		public void GetData<T>(T[] data) where T : struct
		{
			Array.Clear(data, 0, data.Length);
			byte[] bytes = m_Levels[0];
			if (bytes != null)
			{
				int count = Math.Min(data.Length, bytes.Length / Unsafe.SizeOf<T>());
				ReadElements(bytes, 0, data, 0, count, 0);
			}
		}

		internal void SetLevelData(int level, byte[] bytes)
		{
			m_Levels[level] = bytes;
		}
	}

	/// <summary>
	/// The target of GraphicsDevice.ResolveBackBuffer. Nothing is drawn here, so its data reads as
	/// zeros.
	/// </summary>
	public class ResolveTexture2D : Texture2D
	{
		public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
			: base(graphicsDevice, width, height, numberLevels, TextureUsage.None, format)
		{
		}
	}

	public class TextureCube : Texture
	{
		private byte[][][] m_Faces;

		internal TextureCube(int numberLevels)
		{
			m_Faces = new byte[6][][];
			for (int face = 0; face < 6; face++)
			{
				m_Faces[face] = new byte[Math.Max(numberLevels, 1)][];
			}
		}

		internal void SetFaceData(int face, int level, byte[] bytes)
		{
			m_Faces[face][level] = bytes;
		}
	}
}
