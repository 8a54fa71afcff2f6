// Stand-in for XNA Framework 3.1: GammaRamp.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// Three 256-entry ramps that map a colour channel's value to the output level.
	/// </summary>
	public class GammaRamp
	{
		private short[] m_Red = new short[256];
		private short[] m_Green = new short[256];
		private short[] m_Blue = new short[256];

		public void SetRed(short[] value)
		{
			SetRamp(m_Red, value);
		}

		public void SetGreen(short[] value)
		{
			SetRamp(m_Green, value);
		}

		public void SetBlue(short[] value)
		{
			SetRamp(m_Blue, value);
		}

		internal GammaRamp Clone()
		{
			GammaRamp ramp = new GammaRamp();
			ramp.SetRed(m_Red);
			ramp.SetGreen(m_Green);
			ramp.SetBlue(m_Blue);
			return ramp;
		}

		private static void SetRamp(short[] ramp, short[] value)
		{
			if (value.Length != ramp.Length)
			{
				throw new ArgumentException("A gamma ramp has 256 entries.");
			}
			Array.Copy(value, ramp, ramp.Length);
		}
	}
}
