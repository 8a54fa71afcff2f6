// Stand-in for XNA Framework 3.1: AudioEngine (XACT), a plain stand-in for the sound device.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
	/// <summary>
	/// The settings file is not opened (there are no audio files), so any path works, '\' or not.
	/// Categories are made on first use of their name.
	/// </summary>
	public class AudioEngine
	{
		private Dictionary<string, AudioCategory.CategoryData> m_Categories = new Dictionary<string, AudioCategory.CategoryData>();

		public AudioEngine(string settingsFile)
		{
		}

		public AudioCategory GetCategory(string name)
		{
			AudioCategory.CategoryData data;
			if (!m_Categories.TryGetValue(name, out data))
			{
				data = new AudioCategory.CategoryData();
				m_Categories.Add(name, data);
			}
			return new AudioCategory(data);
		}

		/// <summary>
		/// The device's per-frame work; the stand-in has none.
		/// </summary>
		public void Update()
		{
		}
	}
}
