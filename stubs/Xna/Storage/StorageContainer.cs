// Stand-in for XNA Framework 3.1: StorageContainer, a real folder.
using System;

namespace Microsoft.Xna.Framework.Storage
{
	/// <summary>
	/// A title's save folder on a StorageDevice: StorageRoot/titleName.
	/// </summary>
	public sealed class StorageContainer : IDisposable
	{
		private static string m_StorageRoot = System.IO.Path.Combine(TitleLocation, "Storage");

		private string m_Path;

		internal StorageContainer(string path)
		{
			m_Path = path;
		}

		/// <summary>
		/// The program's folder.
		/// </summary>
		public static string TitleLocation
		{
			get { return AppContext.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar); }
		}

		/// <summary>
		/// The folder that holds the containers: a setting, by default the Storage folder beside the
		/// program. Tests point it elsewhere.
		/// </summary>
		public static string StorageRoot
		{
			get { return m_StorageRoot; }
			set { m_StorageRoot = value; }
		}

		public string Path { get { return m_Path; } }

		public void Dispose()
		{
		}
	}
}
