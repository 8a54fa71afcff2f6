// Stand-in for XNA Framework 3.1: GameComponentCollection.
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// The game's components, in the order they were added (the order Game updates and draws them).
	/// </summary>
	public sealed class GameComponentCollection : Collection<GameComponent>
	{
		private Game m_Game;

		internal GameComponentCollection(Game game)
		{
			m_Game = game;
		}

		protected override void InsertItem(int index, GameComponent item)
		{
			base.InsertItem(index, item);
			m_Game.OnComponentAdded(item);
		}
	}
}
