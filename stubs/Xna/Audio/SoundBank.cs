// Stand-in for XNA Framework 3.1: SoundBank (XACT). The file is not opened: any cue name plays.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
	public class SoundBank
	{
		/// <summary>
		/// Test-only: the names of the cues started so far, in order (by Cue.Play and PlayCue).
		/// </summary>
		public static readonly List<string> PlayedCues = new List<string>();

		public SoundBank(AudioEngine audioEngine, string filename)
		{
		}

		/// <summary>
		/// A new cue, ready to play.
		/// </summary>
		public Cue GetCue(string name)
		{
			return new Cue(name);
		}

		/// <summary>
		/// Plays a cue that nobody stops.
		/// </summary>
		public void PlayCue(string name)
		{
			new Cue(name).Play();
		}
	}
}
