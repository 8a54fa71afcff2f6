// Stand-in for XNA Framework 3.1: SignedOutEventArgs.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
	public class SignedOutEventArgs : EventArgs
	{
		private SignedInGamer m_Gamer;

		public SignedOutEventArgs(SignedInGamer gamer)
		{
			m_Gamer = gamer;
		}

		public SignedInGamer Gamer { get { return m_Gamer; } }
	}
}
