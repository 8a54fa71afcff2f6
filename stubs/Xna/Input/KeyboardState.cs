// Stand-in for XNA Framework 3.1: KeyboardState.
namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// Which keys are down: one bit per key value (0..255).
	/// </summary>
	public struct KeyboardState
	{
		private ulong m_Keys0;
		private ulong m_Keys1;
		private ulong m_Keys2;
		private ulong m_Keys3;

		public KeyboardState(params Keys[] keys)
		{
			m_Keys0 = 0;
			m_Keys1 = 0;
			m_Keys2 = 0;
			m_Keys3 = 0;
			if (keys != null)
			{
				foreach (Keys key in keys)
				{
					ulong bit = 1UL << ((int)key & 63);
					switch (((int)key >> 6) & 3)
					{
						case 0: m_Keys0 |= bit; break;
						case 1: m_Keys1 |= bit; break;
						case 2: m_Keys2 |= bit; break;
						default: m_Keys3 |= bit; break;
					}
				}
			}
		}

		public bool IsKeyDown(Keys key)
		{
			ulong word;
			switch (((int)key >> 6) & 3)
			{
				case 0: word = m_Keys0; break;
				case 1: word = m_Keys1; break;
				case 2: word = m_Keys2; break;
				default: word = m_Keys3; break;
			}
			return (word & (1UL << ((int)key & 63))) != 0;
		}
	}
}
