// Stand-in for XNA Framework 3.1: ContentManager (reads compiled .xnb content files).
//
// An asset "<name>" is the file "<RootDirectory>/<name>.xnb"; a rooted asset name is used as it is.
// '/' and '\' in asset names both separate folders. When the exact path does not exist, the file is
// looked up again ignoring case, folder by folder (content was made on a case-insensitive disk).
// Nothing is cached: every load reads the file again and builds new objects. Loads may nest (a
// reader may load other assets while its own file is being read).
//
// The XNB container (XNA 3.1, uncompressed; all numbers little-endian, as BinaryWriter writes them):
//   byte 'X', byte 'N', byte 'B'        magic
//   byte 'w'                            target platform (Windows); any platform byte is accepted
//   byte 4                              format version (XNA 3.1); other versions are refused
//   byte 0                              flags (0x80 = compressed, which is refused)
//   UInt32 fileSize                     size of the whole file in bytes, header included
//   7-bit int readerCount               (BinaryWriter.Write7BitEncodedInt)
//   readerCount x {
//     string readerName                 (BinaryWriter.Write(string): 7-bit byte length + UTF-8)
//     Int32 readerVersion               (ignored, write 0)
//   }
//   7-bit int sharedResourceCount
//   object primaryAsset                 written as ReadObject reads it (see ContentReader.cs)
//   sharedResourceCount x object        each written as ReadObject reads it
//
// Reader names are type names as Type.AssemblyQualifiedName or Type.FullName give them, e.g.
//   "VallaDor.Level.LevelReader, VallaDor"
//   "Microsoft.Xna.Framework.Content.Int32Reader"
//   "Microsoft.Xna.Framework.Content.ListReader`1[[System.String, mscorlib]]"
// Version, Culture and PublicKeyToken parts are ignored; mscorlib and System.Private.CoreLib mean
// the runtime's core library; other types are searched in the named assembly (loaded by its simple
// name when it is not loaded yet), then in every loaded assembly.
// The table must name, besides the reader of the primary asset, every reader that any ReadObject in
// the payload refers to by index, and the reader of every value type that is read raw (list
// elements) unless it is one of the built-in primitive or math readers, which are found by target
// type without being listed (see ContentReader.cs).
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Content
{
	public class ContentManager : IDisposable
	{
		private IServiceProvider m_ServiceProvider;
		private string m_RootDirectory = string.Empty;
		private List<IDisposable> m_DisposableAssets = new List<IDisposable>();

		public ContentManager(IServiceProvider serviceProvider)
		{
			m_ServiceProvider = serviceProvider;
		}

		public IServiceProvider ServiceProvider { get { return m_ServiceProvider; } }

		public string RootDirectory
		{
			get { return m_RootDirectory; }
			set { m_RootDirectory = value; }
		}

		/// <summary>
		/// Reads the asset from its file. Disposable objects that the load creates are disposed by Unload.
		/// </summary>
		public virtual T Load<T>(string assetName)
		{
			return ReadAsset<T>(assetName, RecordDisposableAsset);
		}

		/// <summary>
		/// Reads the asset from its file and hands every disposable object that the load creates to
		/// recordDisposableObject.
		/// </summary>
		protected T ReadAsset<T>(string assetName, Action<IDisposable> recordDisposableObject)
		{
			if (string.IsNullOrEmpty(assetName))
			{
				throw new ArgumentNullException("assetName");
			}

			Stream stream = OpenStream(assetName);
			using (ContentReader reader = new ContentReader(this, stream, assetName, recordDisposableObject))
			{
				return reader.ReadAsset<T>();
			}
		}

		/// <summary>
		/// Disposes the disposable objects recorded by Load.
		/// </summary>
		public virtual void Unload()
		{
			foreach (IDisposable disposable in m_DisposableAssets)
			{
				disposable.Dispose();
			}
			m_DisposableAssets.Clear();
		}

		public void Dispose()
		{
			Unload();
		}

		private void RecordDisposableAsset(IDisposable disposable)
		{
			m_DisposableAssets.Add(disposable);
		}

		private Stream OpenStream(string assetName)
		{
			string name = assetName.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar) + ".xnb";
			string path = Path.IsPathRooted(name) ? name : Path.Combine(m_RootDirectory, name);
			string found = FindFile(path);
			if (found == null)
			{
				throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.",
					new FileNotFoundException("Content file not found.", path));
			}

			try
			{
				return File.OpenRead(found);
			}
			catch (Exception ex)
			{
				throw new ContentLoadException("Error loading \"" + assetName + "\". " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Returns the path itself when the file exists; otherwise matches each part of the path
		/// ignoring case. Null when no file matches.
		/// </summary>
		private static string FindFile(string path)
		{
			if (File.Exists(path))
			{
				return path;
			}

			string full = Path.GetFullPath(path);
			string current = Path.GetPathRoot(full);
			string[] parts = full.Substring(current.Length).Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < parts.Length; i++)
			{
				string next = Path.Combine(current, parts[i]);
				if (!Directory.Exists(next) && !File.Exists(next))
				{
					next = null;
					if (Directory.Exists(current))
					{
						foreach (string entry in Directory.EnumerateFileSystemEntries(current))
						{
							if (string.Equals(Path.GetFileName(entry), parts[i], StringComparison.OrdinalIgnoreCase))
							{
								next = entry;
								break;
							}
						}
					}
					if (next == null)
					{
						return null;
					}
				}
				current = next;
			}

			return File.Exists(current) ? current : null;
		}
	}
}
