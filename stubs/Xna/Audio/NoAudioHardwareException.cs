// Stand-in for XNA Framework 3.1: NoAudioHardwareException (the stand-in device never throws it).
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Audio
{
	public sealed class NoAudioHardwareException : ExternalException
	{
	}
}
