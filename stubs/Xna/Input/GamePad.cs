// Stand-in for XNA Framework 3.1: GamePad (a stand-in device: player One's pad is connected, fed by
// standard input in a run and set directly by tests; the other pads are not connected).
namespace Microsoft.Xna.Framework.Input
{
	public static class GamePad
	{
		private static readonly object m_Lock = new object();
		private static GamePadState[] m_States = new GamePadState[]
		{
			new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad()),
			new GamePadState(),
			new GamePadState(),
			new GamePadState(),
		};

		public static GamePadState GetState(PlayerIndex playerIndex)
		{
			lock (m_Lock)
			{
				return m_States[(int)playerIndex];
			}
		}

		/// <summary>
		/// Test-only: sets the state that GetState reports for this pad from now on.
		/// </summary>
		public static void SetState(PlayerIndex playerIndex, GamePadState state)
		{
			lock (m_Lock)
			{
				m_States[(int)playerIndex] = state;
			}
		}
	}
}
