// Stand-in for XNA Framework 3.1: GameTime.
using System;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// One frame's timing: game time (what Update should advance by) and real time (the wall clock).
	/// </summary>
	public class GameTime
	{
		private TimeSpan m_TotalRealTime;
		private TimeSpan m_ElapsedRealTime;
		private TimeSpan m_TotalGameTime;
		private TimeSpan m_ElapsedGameTime;
		private bool m_bIsRunningSlowly;

		public GameTime()
		{
		}

		public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime, bool isRunningSlowly)
		{
			m_TotalRealTime = totalRealTime;
			m_ElapsedRealTime = elapsedRealTime;
			m_TotalGameTime = totalGameTime;
			m_ElapsedGameTime = elapsedGameTime;
			m_bIsRunningSlowly = isRunningSlowly;
		}

		public TimeSpan ElapsedGameTime { get { return m_ElapsedGameTime; } }
		public TimeSpan TotalGameTime { get { return m_TotalGameTime; } }
		public TimeSpan ElapsedRealTime { get { return m_ElapsedRealTime; } }
		public TimeSpan TotalRealTime { get { return m_TotalRealTime; } }
		public bool IsRunningSlowly { get { return m_bIsRunningSlowly; } }
	}
}
