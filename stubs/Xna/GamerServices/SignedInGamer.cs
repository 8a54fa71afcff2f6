// Stand-in for XNA Framework 3.1: SignedInGamer. The sign-in service is a plain stand-in: one local
// gamer is signed in on player One, and sign-in/sign-out happen only when a test asks.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
	public sealed class SignedInGamer : Gamer
	{
		internal const string LocalGamertag = "Player";

		public static event EventHandler<SignedInEventArgs> SignedIn;
		public static event EventHandler<SignedOutEventArgs> SignedOut;

		private PlayerIndex m_PlayerIndex;
		private GamerPresence m_Presence = new GamerPresence();
		private GamerPrivileges m_Privileges = new GamerPrivileges();

		internal SignedInGamer(PlayerIndex playerIndex, string gamertag)
			: base(gamertag)
		{
			m_PlayerIndex = playerIndex;
		}

		public PlayerIndex PlayerIndex { get { return m_PlayerIndex; } }

		public GamerPresence Presence { get { return m_Presence; } }

		public GamerPrivileges Privileges { get { return m_Privileges; } }

		/// <summary>
		/// Test-only: signs a gamer in on that pad (in place of anyone there) and raises SignedIn.
		/// </summary>
		public static void SignInForTest(PlayerIndex playerIndex, string gamertag)
		{
			SignedInGamer gamer = new SignedInGamer(playerIndex, gamertag);
			SignedInGamers.Set(playerIndex, gamer);
			if (SignedIn != null)
				SignedIn(null, new SignedInEventArgs(gamer));
		}

		/// <summary>
		/// Test-only: signs out the gamer on that pad, if any, and raises SignedOut.
		/// </summary>
		public static void SignOutForTest(PlayerIndex playerIndex)
		{
			SignedInGamer gamer = SignedInGamers[playerIndex];
			if (gamer != null)
			{
				SignedInGamers.Set(playerIndex, null);
				if (SignedOut != null)
					SignedOut(null, new SignedOutEventArgs(gamer));
			}
		}

		/// <summary>
		/// Test-only: raises SignedIn for the gamer on that pad (one made for the call if the pad has
		/// none), without changing who is signed in.
		/// </summary>
		public static void RaiseSignedInForTest(PlayerIndex playerIndex)
		{
			SignedInGamer gamer = SignedInGamers[playerIndex] ?? new SignedInGamer(playerIndex, LocalGamertag);
			if (SignedIn != null)
				SignedIn(null, new SignedInEventArgs(gamer));
		}
	}
}
