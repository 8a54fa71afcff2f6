// Stand-in for XNA Framework 3.1: DrawableGameComponent.
namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// A game component that Game also draws every frame, after the game's own Draw code that
	/// calls base.Draw.
	/// </summary>
	public class DrawableGameComponent : GameComponent
	{
		public DrawableGameComponent(Game game)
			: base(game)
		{
		}

		public virtual void Draw(GameTime gameTime)
		{
		}
	}
}
