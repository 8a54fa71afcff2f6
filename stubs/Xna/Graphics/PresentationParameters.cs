// Stand-in for XNA Framework 3.1: PresentationParameters.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// The back buffer that the device presents: size, format and refresh rate.
	/// GraphicsDeviceManager fills it from its preferred settings.
	/// </summary>
	public class PresentationParameters
	{
		private int m_BackBufferWidth = 800;
		private int m_BackBufferHeight = 600;
		private SurfaceFormat m_BackBufferFormat = SurfaceFormat.Color;
		private int m_FullScreenRefreshRateInHz = 0;

		public int BackBufferWidth { get { return m_BackBufferWidth; } set { m_BackBufferWidth = value; } }
		public int BackBufferHeight { get { return m_BackBufferHeight; } set { m_BackBufferHeight = value; } }
		public SurfaceFormat BackBufferFormat { get { return m_BackBufferFormat; } set { m_BackBufferFormat = value; } }
		public int FullScreenRefreshRateInHz { get { return m_FullScreenRefreshRateInHz; } set { m_FullScreenRefreshRateInHz = value; } }	}
}
