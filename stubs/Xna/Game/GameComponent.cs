// Stand-in for XNA Framework 3.1: GameComponent.
using System;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// A part of the game that Game initializes once and updates every frame.
	/// </summary>
	public class GameComponent : IDisposable
	{
		private Game m_Game;

		public GameComponent(Game game)
		{
			m_Game = game;
		}

		public virtual void Initialize()
		{
		}

		public virtual void Update(GameTime gameTime)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// As XNA: a disposed component leaves its game.
			if (disposing && m_Game != null)
				m_Game.Components.Remove(this);
		}
	}
}
