// Stand-in for XNA Framework 3.1: GraphicsDeviceManager (headless: the device has no window).
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// Holds the game's wished-for back buffer and makes the graphics device from it when the game
	/// starts (before Initialize). Registered in Game.Services as the IGraphicsDeviceService.
	/// </summary>
	public class GraphicsDeviceManager : IGraphicsDeviceService, IDisposable
	{
		private Game m_Game;
		private GraphicsDevice m_GraphicsDevice;

		private int m_PreferredBackBufferWidth = 800;
		private int m_PreferredBackBufferHeight = 600;
		private bool m_bIsFullScreen = false;
		private bool m_bSynchronizeWithVerticalRetrace = true;
		private ShaderProfile m_MinimumVertexShaderProfile;
		private ShaderProfile m_MinimumPixelShaderProfile;

		public GraphicsDeviceManager(Game game)
		{
			m_Game = game;
			// Registers only IGraphicsDeviceService, and a null game fails with
			// NullReferenceException; XNA also registers IGraphicsDeviceManager and throws
			// ArgumentNullException.
			m_Game.Services.AddService(typeof(IGraphicsDeviceService), this);
			m_Game.m_GraphicsDeviceManager = this;
		}

		public GraphicsDevice GraphicsDevice { get { return m_GraphicsDevice; } }

		public int PreferredBackBufferWidth
		{
			get { return m_PreferredBackBufferWidth; }
			set { m_PreferredBackBufferWidth = value; }
		}

		public int PreferredBackBufferHeight
		{
			get { return m_PreferredBackBufferHeight; }
			set { m_PreferredBackBufferHeight = value; }
		}

		public bool IsFullScreen
		{
			get { return m_bIsFullScreen; }
			set { m_bIsFullScreen = value; }
		}

		public bool SynchronizeWithVerticalRetrace
		{
			get { return m_bSynchronizeWithVerticalRetrace; }
			set { m_bSynchronizeWithVerticalRetrace = value; }
		}

		public ShaderProfile MinimumVertexShaderProfile
		{
			get { return m_MinimumVertexShaderProfile; }
			set { m_MinimumVertexShaderProfile = value; }
		}

		public ShaderProfile MinimumPixelShaderProfile
		{
			get { return m_MinimumPixelShaderProfile; }
			set { m_MinimumPixelShaderProfile = value; }
		}

		internal void CreateDevice()
		{
			m_GraphicsDevice = new GraphicsDevice(CreatePresentationParameters());
		}

		/// <summary>
		/// Ends a drawn frame: the back buffer is presented.
		/// </summary>
		internal void EndDraw()
		{
			if (m_GraphicsDevice != null)
				m_GraphicsDevice.Present();
		}

		private PresentationParameters CreatePresentationParameters()
		{
			// Only the preferred back buffer size reaches the device; XNA also applies
			// IsFullScreen and SynchronizeWithVerticalRetrace when it makes the device.
			PresentationParameters presentationParameters = new PresentationParameters();
			presentationParameters.BackBufferWidth = m_PreferredBackBufferWidth;
			presentationParameters.BackBufferHeight = m_PreferredBackBufferHeight;
			return presentationParameters;
		}

		public void Dispose()
		{
			if (m_GraphicsDevice != null)
			{
				m_GraphicsDevice.Dispose();
				m_GraphicsDevice = null;
			}
		}
	}
}
