// Stand-in for XNA Framework 3.1: ContentReader (reads the container and payload of an .xnb file).
//
// The container is described in ContentManager.cs. Inside the payload:
//   ReadObject<T>()   = 7-bit int typeReaderIndex (1-based into the file's reader table, 0 = null;
//                       written even for value types), then that reader's payload. The object built
//                       may be of any type assignable to T (a List<X> for an IList<X>).
//   ReadRawObject<T>() = the payload of the reader for T alone, with no index before it. The reader
//                       is the one in the file's table whose target type is T, or else a built-in.
//   ReadString        = BinaryWriter.Write(string): 7-bit byte length, then UTF-8 bytes.
//
// Built-in readers (namespace Microsoft.Xna.Framework.Content, assembly Microsoft.Xna.Framework) and
// their payloads (no index before the payload; floats are Single, little-endian):
//   Int32Reader       Int32
//   SingleReader      Single
//   StringReader      string as above
//   TimeSpanReader    Int64 ticks (100 ns)
//   MatrixReader      M11 M12 M13 M14 M21 ... M44 (16 floats, row by row)
//   RectangleReader   Int32 X, Y, Width, Height
//   ListReader`1[[T]]     Int32 count, then count elements: a value-type T is read raw (its reader's
//                         payload, that reader being in the table unless built-in); a reference-type
//                         T is read as ReadObject<T> (index + payload). Builds a List<T>.
// The readers of primitive and math types above are found by target type even when the table does
// not list them; a reader must be listed whenever an index refers to it.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Content
{
	public sealed class ContentReader : BinaryReader
	{
		private ContentManager m_ContentManager;
		private string m_AssetName;
		private Action<IDisposable> m_RecordDisposableObject;
		private ContentTypeReader[] m_TypeReaders;
		private Dictionary<Type, ContentTypeReader> m_ReadersByTarget = new Dictionary<Type, ContentTypeReader>();

		internal ContentReader(ContentManager contentManager, Stream input, string assetName, Action<IDisposable> recordDisposableObject)
			: base(input)
		{
			m_ContentManager = contentManager;
			m_AssetName = assetName;
			m_RecordDisposableObject = recordDisposableObject;
		}

		public ContentManager ContentManager { get { return m_ContentManager; } }

		/// <summary>
		/// Reads the whole file: header, reader table, the primary asset and the shared resources.
		/// </summary>
		internal T ReadAsset<T>()
		{
			ReadHeader();
			ReadTypeReaders();

			int sharedResourceCount = Read7BitEncodedInt();

			object asset = ReadObject<object>();

			// Nothing in the content refers to shared resources: they are read and left.
			for (int i = 0; i < sharedResourceCount; i++)
			{
				ReadObject<object>();
			}

			if (asset != null && !(asset is T))
			{
				throw new ContentLoadException("Error loading \"" + m_AssetName + "\". File contains " + asset.GetType() + " but trying to load as " + typeof(T) + ".");
			}
			return asset == null ? default(T) : (T)asset;
		}

		private void ReadHeader()
		{
			long fileLength = BaseStream.Length;
			if (fileLength < 10 || ReadByte() != 'X' || ReadByte() != 'N' || ReadByte() != 'B')
			{
				throw new ContentLoadException("Error loading \"" + m_AssetName + "\". Bad XNB file magic.");
			}
			ReadByte();	// target platform
			byte version = ReadByte();
			if (version != 4)
			{
				throw new ContentLoadException("Error loading \"" + m_AssetName + "\". Bad XNB version " + version + " (XNA 3.1 writes 4).");
			}
			byte flags = ReadByte();
			if ((flags & 0x80) != 0)
			{
				throw new ContentLoadException("Error loading \"" + m_AssetName + "\". Compressed XNB files are not supported.");
			}
			uint fileSize = ReadUInt32();
			if (fileSize != fileLength)
			{
				throw new ContentLoadException("Error loading \"" + m_AssetName + "\". XNB file size " + fileSize + " does not match the file length " + fileLength + ".");
			}
		}

		private void ReadTypeReaders()
		{
			int readerCount = Read7BitEncodedInt();
			m_TypeReaders = new ContentTypeReader[readerCount];
			for (int i = 0; i < readerCount; i++)
			{
				string readerName = ReadString();
				ReadInt32();	// reader version

				ContentTypeReader reader = ContentTypeResolver.CreateReader(readerName);
				if (reader == null)
				{
					throw new ContentLoadException("Error loading \"" + m_AssetName + "\". Cannot find ContentTypeReader " + readerName + ".");
				}
				m_TypeReaders[i] = reader;
				if (reader.TargetType != null && !m_ReadersByTarget.ContainsKey(reader.TargetType))
				{
					m_ReadersByTarget[reader.TargetType] = reader;
				}
			}
		}

		/// <summary>
		/// The reader for objects of exactly this type: the file's own, or else a built-in one.
		/// </summary>
		internal ContentTypeReader GetTypeReader(Type targetType)
		{
			ContentTypeReader reader;
			if (!m_ReadersByTarget.TryGetValue(targetType, out reader))
			{
				reader = ContentTypeResolver.CreateBuiltInReader(targetType);
				if (reader == null)
				{
					throw new ContentLoadException("Error loading \"" + m_AssetName + "\". No ContentTypeReader for type " + targetType + ".");
				}
				m_ReadersByTarget[targetType] = reader;
			}
			return reader;
		}

		public T ReadObject<T>()
		{
			return ReadObject<T>(default(T));
		}

		public T ReadObject<T>(T existingInstance)
		{
			int index = Read7BitEncodedInt();
			if (index == 0)
			{
				return default(T);
			}
			if (index > m_TypeReaders.Length)
			{
				throw new ContentLoadException("Error loading \"" + m_AssetName + "\". Bad type reader index " + index + ".");
			}
			return InvokeReader<T>(m_TypeReaders[index - 1], existingInstance);
		}

		public T ReadRawObject<T>()
		{
			return InvokeReader<T>(GetTypeReader(typeof(T)), default(T));
		}

		private T InvokeReader<T>(ContentTypeReader reader, T existingInstance)
		{
			object result = reader.Read(this, existingInstance);
			if (result != null && !(result is T))
			{
				throw new ContentLoadException("Error loading \"" + m_AssetName + "\". Reader " + reader.GetType() + " built " + result.GetType() + ", expected " + typeof(T) + ".");
			}

			IDisposable disposable = result as IDisposable;
			if (disposable != null && m_RecordDisposableObject != null && !ReferenceEquals(result, existingInstance))
			{
				m_RecordDisposableObject(disposable);
			}
			return result == null ? default(T) : (T)result;
		}

		public Vector3 ReadVector3()
		{
			float x = ReadSingle();
			float y = ReadSingle();
			float z = ReadSingle();
			return new Vector3(x, y, z);
		}

		public Matrix ReadMatrix()
		{
			Matrix m = new Matrix();
			m.M11 = ReadSingle(); m.M12 = ReadSingle(); m.M13 = ReadSingle(); m.M14 = ReadSingle();
			m.M21 = ReadSingle(); m.M22 = ReadSingle(); m.M23 = ReadSingle(); m.M24 = ReadSingle();
			m.M31 = ReadSingle(); m.M32 = ReadSingle(); m.M33 = ReadSingle(); m.M34 = ReadSingle();
			m.M41 = ReadSingle(); m.M42 = ReadSingle(); m.M43 = ReadSingle(); m.M44 = ReadSingle();
			return m;
		}
	}
}
