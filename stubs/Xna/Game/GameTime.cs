// Stand-in for XNA Framework 3.1: GameTime.
using System;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// One frame's game time: what Update should advance by, and the total so far.
	/// </summary>
	public class GameTime
	{
		private TimeSpan m_TotalGameTime;
		private TimeSpan m_ElapsedGameTime;

		public GameTime()
		{
		}

		internal GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
		{
			m_TotalGameTime = totalGameTime;
			m_ElapsedGameTime = elapsedGameTime;
		}

		public TimeSpan ElapsedGameTime { get { return m_ElapsedGameTime; } }
		public TimeSpan TotalGameTime { get { return m_TotalGameTime; } }
	}
}
