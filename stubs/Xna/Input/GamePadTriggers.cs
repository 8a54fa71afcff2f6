// Stand-in for XNA Framework 3.1: GamePadTriggers.
using System;

namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// Trigger positions, each in 0..1.
	/// </summary>
	public struct GamePadTriggers
	{
		private float m_Left;
		private float m_Right;

		public GamePadTriggers(float leftTrigger, float rightTrigger)
		{
			m_Left = Math.Clamp(leftTrigger, 0f, 1f);
			m_Right = Math.Clamp(rightTrigger, 0f, 1f);
		}

		public float Left { get { return m_Left; } }
		public float Right { get { return m_Right; } }
	}
}
