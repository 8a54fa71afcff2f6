// Stand-in for XNA Game Studio 3.1's content pipeline: writes the .xnb container that the stand-in
// ContentManager reads (layout at the top of stubs/Xna/Content/ContentManager.cs).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentPipeline
{
	/// <summary>
	/// Collects the type-reader table and the payload of one .xnb file. Payload data goes through
	/// Writer; WriteObjectHeader writes the reader index that ContentReader.ReadObject reads before
	/// each object, adding the reader to the table on first use.
	/// </summary>
	internal sealed class XnbWriter
	{
		// Reader names of the built-in readers (stubs/Xna/Content).
		public const string Int32Reader = "Microsoft.Xna.Framework.Content.Int32Reader";
		public const string SingleReader = "Microsoft.Xna.Framework.Content.SingleReader";
		public const string StringReader = "Microsoft.Xna.Framework.Content.StringReader";
		public const string TimeSpanReader = "Microsoft.Xna.Framework.Content.TimeSpanReader";
		public const string MatrixReader = "Microsoft.Xna.Framework.Content.MatrixReader";
		public const string Texture2DReader = "Microsoft.Xna.Framework.Content.Texture2DReader";
		public const string TextureCubeReader = "Microsoft.Xna.Framework.Content.TextureCubeReader";
		public const string EffectReader = "Microsoft.Xna.Framework.Content.EffectReader";
		public const string SpriteFontReader = "Microsoft.Xna.Framework.Content.SpriteFontReader";
		public const string ModelReader = "Microsoft.Xna.Framework.Content.ModelReader";
		public const string VertexBufferReader = "Microsoft.Xna.Framework.Content.VertexBufferReader";
		public const string IndexBufferReader = "Microsoft.Xna.Framework.Content.IndexBufferReader";
		public const string VertexDeclarationReader = "Microsoft.Xna.Framework.Content.VertexDeclarationReader";

		private List<string> m_ReaderNames = new List<string>();
		private MemoryStream m_Payload = new MemoryStream();
		private BinaryWriter m_Writer;

		public XnbWriter()
		{
			m_Writer = new BinaryWriter(m_Payload, new UTF8Encoding(false));
		}

		public BinaryWriter Writer { get { return m_Writer; } }

		/// <summary>
		/// Lists a reader in the table (once) and returns its 1-based index.
		/// </summary>
		public int AddReader(string readerName)
		{
			int index = m_ReaderNames.IndexOf(readerName);
			if (index < 0)
			{
				m_ReaderNames.Add(readerName);
				index = m_ReaderNames.Count - 1;
			}
			return index + 1;
		}

		/// <summary>
		/// The reader index before an object's payload (ReadObject).
		/// </summary>
		public void WriteObjectHeader(string readerName)
		{
			m_Writer.Write7BitEncodedInt(AddReader(readerName));
		}

		/// <summary>
		/// The whole file: header, reader table, no shared resources, then the payload.
		/// </summary>
		public byte[] ToArray()
		{
			m_Writer.Flush();
			MemoryStream file = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(file, new UTF8Encoding(false));
			writer.Write((byte)'X');
			writer.Write((byte)'N');
			writer.Write((byte)'B');
			writer.Write((byte)'w');
			writer.Write((byte)4);
			writer.Write((byte)0);
			writer.Write((uint)0);	// file size, filled in below
			writer.Write7BitEncodedInt(m_ReaderNames.Count);
			foreach (string readerName in m_ReaderNames)
			{
				writer.Write(readerName);
				writer.Write(0);
			}
			writer.Write7BitEncodedInt(0);
			writer.Write(m_Payload.GetBuffer(), 0, (int)m_Payload.Length);
			writer.Flush();

			byte[] data = file.ToArray();
			uint size = (uint)data.Length;
			data[6] = (byte)size;
			data[7] = (byte)(size >> 8);
			data[8] = (byte)(size >> 16);
			data[9] = (byte)(size >> 24);
			return data;
		}
	}
}
