// Stand-in for XNA Framework 3.1: GamePadState.
// The Buttons property hides the Buttons enum inside this struct, hence the alias.
using ButtonFlags = Microsoft.Xna.Framework.Input.Buttons;

namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// One pad's state. IsButtonDown also answers for the D-pad, and for the triggers and stick
	/// directions as buttons (pushed past a threshold), as XNA does.
	/// </summary>
	public struct GamePadState
	{
		/// <summary>
		/// How far a trigger must be pulled to count as a button (XInput's 30 of 255).
		/// </summary>
		private const float TriggerThreshold = 30f / 255f;
		/// <summary>
		/// How far a stick must be pushed to count as a direction button.
		/// </summary>
		private const float ThumbStickThreshold = 0.5f;

		private GamePadThumbSticks m_ThumbSticks;
		private GamePadButtons m_Buttons;
		private ButtonFlags m_PressedButtons;

		public GamePadState(GamePadThumbSticks thumbSticks, GamePadTriggers triggers, GamePadButtons buttons, GamePadDPad dPad)
		{
			m_ThumbSticks = thumbSticks;
			m_Buttons = buttons;

			// D-pad directions may come either way: as the D-pad or as Buttons flags.
			ButtonFlags pressed = buttons.m_Buttons;
			if (dPad.Up == ButtonState.Pressed) pressed |= ButtonFlags.DPadUp;
			if (dPad.Down == ButtonState.Pressed) pressed |= ButtonFlags.DPadDown;
			if (dPad.Left == ButtonState.Pressed) pressed |= ButtonFlags.DPadLeft;
			if (dPad.Right == ButtonState.Pressed) pressed |= ButtonFlags.DPadRight;

			if (triggers.Left > TriggerThreshold) pressed |= ButtonFlags.LeftTrigger;
			if (triggers.Right > TriggerThreshold) pressed |= ButtonFlags.RightTrigger;
			if (thumbSticks.Left.X < -ThumbStickThreshold) pressed |= ButtonFlags.LeftThumbstickLeft;
			if (thumbSticks.Left.X > ThumbStickThreshold) pressed |= ButtonFlags.LeftThumbstickRight;
			if (thumbSticks.Left.Y > ThumbStickThreshold) pressed |= ButtonFlags.LeftThumbstickUp;
			if (thumbSticks.Left.Y < -ThumbStickThreshold) pressed |= ButtonFlags.LeftThumbstickDown;
			if (thumbSticks.Right.X < -ThumbStickThreshold) pressed |= ButtonFlags.RightThumbstickLeft;
			if (thumbSticks.Right.X > ThumbStickThreshold) pressed |= ButtonFlags.RightThumbstickRight;
			if (thumbSticks.Right.Y > ThumbStickThreshold) pressed |= ButtonFlags.RightThumbstickUp;
			if (thumbSticks.Right.Y < -ThumbStickThreshold) pressed |= ButtonFlags.RightThumbstickDown;
			m_PressedButtons = pressed;
		}

		public GamePadThumbSticks ThumbSticks { get { return m_ThumbSticks; } }
		public GamePadButtons Buttons { get { return m_Buttons; } }

		/// <summary>
		/// True when every button named in the flags is down.
		/// </summary>
		public bool IsButtonDown(Buttons button)
		{
			return (m_PressedButtons & button) == button;
		}
	}
}
