// Stand-in for XNA Framework 3.1: SignedInGamerCollection.
namespace Microsoft.Xna.Framework.GamerServices
{
	/// <summary>
	/// The signed-in gamers by pad: at start, one local gamer on player One.
	/// </summary>
	public sealed class SignedInGamerCollection
	{
		private SignedInGamer[] m_Gamers = new SignedInGamer[4];

		internal SignedInGamerCollection()
		{
			m_Gamers[(int)PlayerIndex.One] = new SignedInGamer(PlayerIndex.One, SignedInGamer.LocalGamertag);
		}

		/// <summary>
		/// The gamer signed in on that pad, or null.
		/// </summary>
		public SignedInGamer this[PlayerIndex index]
		{
			get { return m_Gamers[(int)index]; }
		}

		internal void Set(PlayerIndex index, SignedInGamer gamer)
		{
			m_Gamers[(int)index] = gamer;
		}
	}
}
