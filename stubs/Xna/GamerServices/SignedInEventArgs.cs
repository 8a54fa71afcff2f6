// Stand-in for XNA Framework 3.1: SignedInEventArgs.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
	public class SignedInEventArgs : EventArgs
	{
		private SignedInGamer m_Gamer;

		public SignedInEventArgs(SignedInGamer gamer)
		{
			m_Gamer = gamer;
		}

		public SignedInGamer Gamer { get { return m_Gamer; } }
	}
}
