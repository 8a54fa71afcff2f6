// Stand-in for XNA Framework 3.1: RenderTarget2D.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// A render target of a size and format. Nothing is drawn into it; GetTexture gives its one
	/// texture, of the same size and format.
	/// </summary>
	public class RenderTarget2D : GraphicsResource
	{
		private int m_Width;
		private int m_Height;
		private Texture2D m_Texture;

		public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
		{
			m_Width = width;
			m_Height = height;
			m_Texture = new Texture2D(graphicsDevice, width, height, numberLevels, TextureUsage.None, format);
		}

		public int Width { get { return m_Width; } }
		public int Height { get { return m_Height; } }

		public Texture2D GetTexture()
		{
			return m_Texture;
		}
	}
}
