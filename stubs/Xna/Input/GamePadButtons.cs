// Stand-in for XNA Framework 3.1: GamePadButtons.
namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// The pad's buttons that are down.
	/// </summary>
	public struct GamePadButtons
	{
		internal Buttons m_Buttons;

		public GamePadButtons(Buttons buttons)
		{
			m_Buttons = buttons;
		}

		public ButtonState Start
		{
			get { return (m_Buttons & Buttons.Start) != 0 ? ButtonState.Pressed : ButtonState.Released; }
		}
	}
}
