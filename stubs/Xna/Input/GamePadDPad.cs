// Stand-in for XNA Framework 3.1: GamePadDPad.
namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// Unlike XNA, this struct defines no == or != operators.
	/// </summary>
	public struct GamePadDPad
	{
		private ButtonState m_Up;
		private ButtonState m_Down;
		private ButtonState m_Left;
		private ButtonState m_Right;

		public GamePadDPad(ButtonState upValue, ButtonState downValue, ButtonState leftValue, ButtonState rightValue)
		{
			m_Up = upValue;
			m_Down = downValue;
			m_Left = leftValue;
			m_Right = rightValue;
		}

		public ButtonState Up { get { return m_Up; } }
		public ButtonState Down { get { return m_Down; } }
		public ButtonState Left { get { return m_Left; } }
		public ButtonState Right { get { return m_Right; } }
	}
}
