// Stand-in for XNA Framework 3.1: GamerPresence.
namespace Microsoft.Xna.Framework.GamerServices
{
	/// <summary>
	/// What a signed-in gamer is shown to be doing.
	/// </summary>
	public sealed class GamerPresence
	{
		private GamerPresenceMode m_PresenceMode = GamerPresenceMode.None;
		private int m_PresenceValue = 0;

		internal GamerPresence()
		{
		}

		public GamerPresenceMode PresenceMode
		{
			get { return m_PresenceMode; }
			set { m_PresenceMode = value; }
		}

		public int PresenceValue
		{
			get { return m_PresenceValue; }
			set { m_PresenceValue = value; }
		}
	}
}
