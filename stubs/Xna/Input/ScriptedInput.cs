// Stand-in for XNA Framework 3.1: the input devices' feed in a run, read from standard input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// A background reader takes lines from standard input, in order. A line names one or more
	/// Buttons or Keys members (separated by spaces or '+'), which are held down together for a
	/// moment and then released. A bare name is a Buttons member when there is one (A, B, X, Y are
	/// the pad's); "Keys.A" or "Buttons.A" says which. Stick directions (LeftThumbstickLeft...) push
	/// the stick fully and triggers pull fully while held. "hold &lt;seconds&gt; &lt;names&gt;" holds the
	/// named inputs for that long instead. "wait &lt;seconds&gt;" pauses the script.
	/// Everything goes to player One's pad and to the keyboard. The game sees a change from the
	/// start of its next frame, so one frame never sees two states.
	/// </summary>
	internal static class ScriptedInput
	{
		/// <summary>
		/// A press is held, and a release lasts, at least this long and at least two frames, so an
		/// edge-triggered menu sees exactly one press even when frames are slow.
		/// </summary>
		private static readonly TimeSpan HoldTime = TimeSpan.FromSeconds(0.15);
		private const int HoldFrames = 2;

		private static readonly object m_Lock = new object();
		private static Thread m_Reader = null;
		private static long m_iFrame = 0;
		private static bool m_bChanged = false;
		private static GamePadState m_PadState;
		private static KeyboardState m_KeyboardState;

		/// <summary>
		/// Starts the reader (once).
		/// </summary>
		internal static void Start()
		{
			lock (m_Lock)
			{
				if (m_Reader != null)
					return;
				m_Reader = new Thread(ReadScript);
				m_Reader.IsBackground = true;
				m_Reader.Name = "Input script";
				m_Reader.Start();
			}
		}

		/// <summary>
		/// Called by Game at the start of every frame: hands the script's latest state to the
		/// devices. Without a reader (tests) the devices keep what was set on them.
		/// </summary>
		internal static void OnFrame()
		{
			lock (m_Lock)
			{
				if (m_Reader == null)
					return;
				m_iFrame++;
				if (m_bChanged)
				{
					GamePad.SetState(PlayerIndex.One, m_PadState);
					Keyboard.SetState(m_KeyboardState);
					m_bChanged = false;
				}
				Monitor.PulseAll(m_Lock);
			}
		}

		private static void ReadScript()
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				string[] words = line.Split(new char[] { ' ', '\t', '+' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
					continue;

				if (string.Equals(words[0], "wait", StringComparison.OrdinalIgnoreCase))
				{
					double seconds;
					if (words.Length == 2 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds >= 0)
						Thread.Sleep(TimeSpan.FromSeconds(seconds));
					else
						Console.Error.WriteLine("[input] bad wait, expected 'wait <seconds>': " + line.Trim());
					continue;
				}

				// "hold <seconds> <names>": the names that follow are held for that long.
				TimeSpan holdTime = HoldTime;
				int firstName = 0;
				if (string.Equals(words[0], "hold", StringComparison.OrdinalIgnoreCase))
				{
					double seconds;
					if (words.Length >= 3 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds >= 0)
					{
						holdTime = TimeSpan.FromSeconds(seconds);
						firstName = 2;
					}
					else
					{
						Console.Error.WriteLine("[input] bad hold, expected 'hold <seconds> <names>': " + line.Trim());
						continue;
					}
				}

				Buttons buttons = 0;
				List<Keys> keys = new List<Keys>();
				Vector2 leftStick = Vector2.Zero;
				Vector2 rightStick = Vector2.Zero;
				float leftTrigger = 0f;
				float rightTrigger = 0f;
				bool bAny = false;
				for (int i = firstName; i < words.Length; i++)
				{
					string word = words[i];
					Buttons button;
					Keys key;
					if (TryParseName(word, out button, out key) == false)
					{
						Console.Error.WriteLine("[input] unknown input name skipped: " + word);
						continue;
					}
					bAny = true;
					if (key != Keys.None)
						keys.Add(key);
					else if (button == Buttons.LeftThumbstickLeft) leftStick.X = -1f;
					else if (button == Buttons.LeftThumbstickRight) leftStick.X = 1f;
					else if (button == Buttons.LeftThumbstickUp) leftStick.Y = 1f;
					else if (button == Buttons.LeftThumbstickDown) leftStick.Y = -1f;
					else if (button == Buttons.RightThumbstickLeft) rightStick.X = -1f;
					else if (button == Buttons.RightThumbstickRight) rightStick.X = 1f;
					else if (button == Buttons.RightThumbstickUp) rightStick.Y = 1f;
					else if (button == Buttons.RightThumbstickDown) rightStick.Y = -1f;
					else if (button == Buttons.LeftTrigger) leftTrigger = 1f;
					else if (button == Buttons.RightTrigger) rightTrigger = 1f;
					else buttons |= button;
				}
				if (bAny == false)
					continue;

				Apply(new GamePadState(new GamePadThumbSticks(leftStick, rightStick), new GamePadTriggers(leftTrigger, rightTrigger),
					new GamePadButtons(buttons), new GamePadDPad()), new KeyboardState(keys.ToArray()), holdTime);
				Apply(new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad()),
					new KeyboardState(), HoldTime);
			}
			// End of input: the game goes on with everything released.
		}

		/// <summary>
		/// Sets the state for the next frame, then waits until it has lasted holdTime and HoldFrames.
		/// </summary>
		private static void Apply(GamePadState padState, KeyboardState keyboardState, TimeSpan holdTime)
		{
			Stopwatch held = Stopwatch.StartNew();
			lock (m_Lock)
			{
				m_PadState = padState;
				m_KeyboardState = keyboardState;
				m_bChanged = true;
				long untilFrame = m_iFrame + HoldFrames;
				while (m_iFrame < untilFrame || held.Elapsed < holdTime)
					Monitor.Wait(m_Lock, 10);
			}
		}

		/// <summary>
		/// A name of a Buttons or Keys member, case-insensitive; key is None for a button.
		/// </summary>
		private static bool TryParseName(string word, out Buttons button, out Keys key)
		{
			button = 0;
			key = Keys.None;
			bool bButtonsOnly = false;
			bool bKeysOnly = false;
			if (word.StartsWith("Buttons.", StringComparison.OrdinalIgnoreCase))
			{
				word = word.Substring("Buttons.".Length);
				bButtonsOnly = true;
			}
			else if (word.StartsWith("Keys.", StringComparison.OrdinalIgnoreCase))
			{
				word = word.Substring("Keys.".Length);
				bKeysOnly = true;
			}

			if (!bKeysOnly)
			{
				foreach (string name in Enum.GetNames(typeof(Buttons)))
				{
					if (string.Equals(name, word, StringComparison.OrdinalIgnoreCase))
					{
						button = (Buttons)Enum.Parse(typeof(Buttons), name);
						return true;
					}
				}
			}
			if (!bButtonsOnly)
			{
				foreach (string name in Enum.GetNames(typeof(Keys)))
				{
					if (name != "None" && string.Equals(name, word, StringComparison.OrdinalIgnoreCase))
					{
						key = (Keys)Enum.Parse(typeof(Keys), name);
						return true;
					}
				}
			}
			return false;
		}
	}
}
