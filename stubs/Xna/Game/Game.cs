// Stand-in for XNA Framework 3.1: Game, run headless (no window): the frame loop and its start-up.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// Start-up creates the graphics device and calls Initialize (which initializes the components
	/// and calls LoadContent); each frame then calls Update and Draw. Run repeats frames about 60
	/// times a second until Exit; Tick runs one frame (doing the start-up on first use).
	/// </summary>
	public class Game : IDisposable
	{
		private GameServiceContainer m_Services = new GameServiceContainer();
		private GameComponentCollection m_Components;
		private List<GameComponent> m_NotYetInitialized = new List<GameComponent>();
		internal GraphicsDeviceManager m_GraphicsDeviceManager;

		private bool m_bIsFixedTimeStep = true;
		private TimeSpan m_TargetElapsedTime = TimeSpan.FromTicks(166667);

		private bool m_bStarted = false;
		private bool m_bInitialized = false;
		private bool m_bExitRequested = false;
		private bool m_bDisposed = false;

		private Stopwatch m_RealClock = new Stopwatch();
		private TimeSpan m_LastFrameRealTime;
		private TimeSpan m_TotalGameTime;

		public Game()
		{
			m_Components = new GameComponentCollection(this);
		}

		public GameServiceContainer Services { get { return m_Services; } }

		public GameComponentCollection Components { get { return m_Components; } }

		/// <summary>
		/// There is no window to lose the focus: the game is always active.
		/// </summary>
		public bool IsActive { get { return true; } }

		/// <summary>
		/// True: every Update advances game time by the frame period (1/60 s). False: by the real
		/// time since the previous frame.
		/// </summary>
		public bool IsFixedTimeStep
		{
			get { return m_bIsFixedTimeStep; }
			set { m_bIsFixedTimeStep = value; }
		}

		/// <summary>
		/// Raised once, by the first Exit call.
		/// </summary>
		public event EventHandler Exiting;

		/// <summary>
		/// Starts the game and runs frames about 60 times a second until Exit. Standard input feeds
		/// the stand-in gamepad and keyboard while it runs.
		/// </summary>
		public void Run()
		{
			if (!m_bStarted)
				StartUp();
			ScriptedInput.Start();

			TimeSpan nextFrame = m_RealClock.Elapsed;
			while (!m_bExitRequested)
			{
				TimeSpan wait = nextFrame - m_RealClock.Elapsed;
				if (wait > TimeSpan.Zero)
					Thread.Sleep(wait);

				// A late frame does not try to catch up: the next one is due a period after this one.
				nextFrame = m_RealClock.Elapsed + m_TargetElapsedTime;
				Tick();
			}
		}

		/// <summary>
		/// Runs one frame: Update, then Draw. The first call does the start-up first.
		/// </summary>
		public void Tick()
		{
			if (!m_bStarted)
				StartUp();

			ScriptedInput.OnFrame();

			TimeSpan now = m_RealClock.Elapsed;
			TimeSpan elapsedReal = now - m_LastFrameRealTime;
			m_LastFrameRealTime = now;
			TimeSpan elapsedGame = m_bIsFixedTimeStep ? m_TargetElapsedTime : elapsedReal;
			m_TotalGameTime += elapsedGame;
			GameTime gameTime = new GameTime(m_TotalGameTime, elapsedGame);

			Update(gameTime);

			// A frame whose Update asked to exit is not drawn.
			if (!m_bExitRequested)
			{
				Draw(gameTime);
				if (m_GraphicsDeviceManager != null)
					m_GraphicsDeviceManager.EndDraw();
			}
		}

		/// <summary>
		/// Asks the game to stop: Run returns after the current frame.
		/// </summary>
		public void Exit()
		{
			if (!m_bExitRequested)
			{
				m_bExitRequested = true;
				if (Exiting != null)
					Exiting(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The graphics device is created first, sized by the manager's preferred back buffer, so
		/// that Initialize and LoadContent find it.
		/// </summary>
		private void StartUp()
		{
			m_bStarted = true;
			m_RealClock.Start();
			if (m_GraphicsDeviceManager != null)
				m_GraphicsDeviceManager.CreateDevice();

			Initialize();

			m_LastFrameRealTime = m_RealClock.Elapsed;
		}

		/// <summary>
		/// Initializes the components added so far, then loads content once a graphics device is
		/// there. Components added later are initialized as they are added.
		/// </summary>
		protected virtual void Initialize()
		{
			while (m_NotYetInitialized.Count > 0)
			{
				GameComponent component = m_NotYetInitialized[0];
				m_NotYetInitialized.RemoveAt(0);
				component.Initialize();
			}
			m_bInitialized = true;

			IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)m_Services.GetService(typeof(IGraphicsDeviceService));
			if (graphicsService != null && graphicsService.GraphicsDevice != null)
				LoadContent();
		}

		protected virtual void LoadContent()
		{
		}

		protected virtual void UnloadContent()
		{
		}

		/// <summary>
		/// Updates the components, in the order they were added.
		/// </summary>
		protected virtual void Update(GameTime gameTime)
		{
			// A copy, as components may add or remove components while they update.
			GameComponent[] components = new GameComponent[m_Components.Count];
			m_Components.CopyTo(components, 0);
			foreach (GameComponent component in components)
				component.Update(gameTime);
		}

		/// <summary>
		/// Draws the drawable components, in the order they were added.
		/// </summary>
		protected virtual void Draw(GameTime gameTime)
		{
			GameComponent[] components = new GameComponent[m_Components.Count];
			m_Components.CopyTo(components, 0);
			foreach (GameComponent component in components)
			{
				DrawableGameComponent drawable = component as DrawableGameComponent;
				if (drawable != null)
					drawable.Draw(gameTime);
			}
		}

		internal void OnComponentAdded(GameComponent component)
		{
			if (m_bInitialized)
				component.Initialize();
			else
				m_NotYetInitialized.Add(component);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the components, unloads content and releases the graphics device.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !m_bDisposed)
			{
				m_bDisposed = true;

				GameComponent[] components = new GameComponent[m_Components.Count];
				m_Components.CopyTo(components, 0);
				foreach (GameComponent component in components)
					component.Dispose();

				if (m_bInitialized)
					UnloadContent();

				if (m_GraphicsDeviceManager != null)
					m_GraphicsDeviceManager.Dispose();
			}
		}
	}
}
