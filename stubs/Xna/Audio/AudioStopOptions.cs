// Stand-in for XNA Framework 3.1: AudioStopOptions.
namespace Microsoft.Xna.Framework.Audio
{
	public enum AudioStopOptions
	{
		AsAuthored,
		Immediate,
	}
}
