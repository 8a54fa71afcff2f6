// Stand-in for XNA Framework 3.1: Cue (XACT). Starting and stopping print one line each on standard
// output, which is how a person hears the game here.
using System;

namespace Microsoft.Xna.Framework.Audio
{
	/// <summary>
	/// A cue plays from Play until Stop: the stand-in has no sound data, so it never ends by itself.
	/// </summary>
	public class Cue
	{
		private string m_Name;
		private bool m_bPlaying = false;
		private bool m_bStopped = false;

		internal Cue(string name)
		{
			m_Name = name;
		}

		public string Name { get { return m_Name; } }

		public bool IsStopped { get { return m_bStopped; } }

		public void Play()
		{
			if (m_bPlaying || m_bStopped)
				return;
			m_bPlaying = true;
			SoundBank.PlayedCues.Add(m_Name);
			Console.WriteLine("[audio] play " + m_Name);
		}

		public void Stop(AudioStopOptions options)
		{
			if (m_bStopped)
				return;
			if (m_bPlaying)
				Console.WriteLine("[audio] stop " + m_Name);
			m_bPlaying = false;
			m_bStopped = true;
		}

		/// <summary>
		/// Places the sound; the stand-in does not mix, so there is nothing to compute.
		/// </summary>
		public void Apply3D(AudioListener listener, AudioEmitter emitter)
		{
		}
	}
}
