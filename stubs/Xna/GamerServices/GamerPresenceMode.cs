// Stand-in for XNA Framework 3.1: GamerPresenceMode (the members the game sets).
namespace Microsoft.Xna.Framework.GamerServices
{
	public enum GamerPresenceMode
	{
		None,
		AtMenu,
		GameOver,
		Level,
		Paused,
	}
}
