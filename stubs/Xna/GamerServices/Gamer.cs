// Stand-in for XNA Framework 3.1: Gamer.
namespace Microsoft.Xna.Framework.GamerServices
{
	public abstract class Gamer
	{
		private static SignedInGamerCollection m_SignedInGamers = new SignedInGamerCollection();

		private string m_Gamertag;

		internal Gamer(string gamertag)
		{
			m_Gamertag = gamertag;
		}

		/// <summary>
		/// The gamers signed in on this machine, by pad.
		/// </summary>
		public static SignedInGamerCollection SignedInGamers { get { return m_SignedInGamers; } }

		public string Gamertag { get { return m_Gamertag; } }
	}
}
