// Stand-in for XNA Framework 3.1: WaveBank (XACT). The file is not opened: there are no audio files.
namespace Microsoft.Xna.Framework.Audio
{
	public class WaveBank
	{
		public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
		{
		}
	}
}
