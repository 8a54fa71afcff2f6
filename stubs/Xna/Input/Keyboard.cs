// Stand-in for XNA Framework 3.1: Keyboard (a stand-in device: fed by standard input in a run, set
// directly by tests).
namespace Microsoft.Xna.Framework.Input
{
	public static class Keyboard
	{
		private static readonly object m_Lock = new object();
		private static KeyboardState m_State = new KeyboardState();

		public static KeyboardState GetState()
		{
			lock (m_Lock)
			{
				return m_State;
			}
		}

		/// <summary>
		/// Test-only: sets the keys that GetState reports from now on.
		/// </summary>
		public static void SetState(KeyboardState state)
		{
			lock (m_Lock)
			{
				m_State = state;
			}
		}
	}
}
