// Stand-in for XNA Framework 3.1: AudioCategory (XACT).
namespace Microsoft.Xna.Framework.Audio
{
	/// <summary>
	/// A handle on one of the engine's categories (a struct, as in XNA: every copy works on the same
	/// category). A default handle, from no engine, does nothing.
	/// </summary>
	public struct AudioCategory
	{
		internal sealed class CategoryData
		{
			internal float m_fVolume = 1.0f;
		}

		private CategoryData m_Data;

		internal AudioCategory(CategoryData data)
		{
			m_Data = data;
		}

		public void SetVolume(float volume)
		{
			if (m_Data != null)
				m_Data.m_fVolume = volume;
		}
	}
}
