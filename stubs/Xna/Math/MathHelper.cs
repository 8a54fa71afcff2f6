// Stand-in for XNA Framework 3.1: MathHelper.
using System;

namespace Microsoft.Xna.Framework
{
	public static class MathHelper
	{
		public const float Pi = (float)Math.PI;
		public const float TwoPi = (float)(Math.PI * 2.0);
		public const float PiOver2 = (float)(Math.PI / 2.0);

		public static float ToRadians(float degrees)
		{
			return degrees * (Pi / 180f);
		}

		public static float ToDegrees(float radians)
		{
			return radians * (180f / Pi);
		}

		public static float Clamp(float value, float min, float max)
		{
			value = (value > max) ? max : value;
			value = (value < min) ? min : value;
			return value;
		}

		public static float Lerp(float value1, float value2, float amount)
		{
			return value1 + (value2 - value1) * amount;
		}

		public static float Min(float value1, float value2)
		{
			return Math.Min(value1, value2);
		}
	}
}
