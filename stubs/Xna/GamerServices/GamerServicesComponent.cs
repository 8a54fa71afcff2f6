// Stand-in for XNA Framework 3.1: GamerServicesComponent (the stand-in services need no pumping).
namespace Microsoft.Xna.Framework.GamerServices
{
	public class GamerServicesComponent : GameComponent
	{
		public GamerServicesComponent(Game game)
			: base(game)
		{
		}
	}
}
