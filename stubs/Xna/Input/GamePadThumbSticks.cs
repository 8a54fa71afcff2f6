// Stand-in for XNA Framework 3.1: GamePadThumbSticks.
using System;

namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// Stick positions, each axis in -1..1 (up and right are positive).
	/// </summary>
	public struct GamePadThumbSticks
	{
		private Vector2 m_Left;
		private Vector2 m_Right;

		public GamePadThumbSticks(Vector2 leftThumbstick, Vector2 rightThumbstick)
		{
			m_Left = new Vector2(Math.Clamp(leftThumbstick.X, -1f, 1f), Math.Clamp(leftThumbstick.Y, -1f, 1f));
			m_Right = new Vector2(Math.Clamp(rightThumbstick.X, -1f, 1f), Math.Clamp(rightThumbstick.Y, -1f, 1f));
		}

		public Vector2 Left { get { return m_Left; } }
		public Vector2 Right { get { return m_Right; } }
	}
}
