using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;

namespace Tests.Support
{
    /// <summary>
    /// Writes one .xnb file as the stand-in ContentManager reads it (container layout at the top of
    /// stubs/Xna/Content/ContentManager.cs, payload as ContentReader.cs and each reader read it).
    /// The primary asset's reader index is written first; the payload follows through Writer.
    /// </summary>
    sealed class XnbFile
    {
        public const string Int32Reader = "Microsoft.Xna.Framework.Content.Int32Reader";
        public const string SingleReader = "Microsoft.Xna.Framework.Content.SingleReader";
        public const string TimeSpanReader = "Microsoft.Xna.Framework.Content.TimeSpanReader";
        public const string MatrixReader = "Microsoft.Xna.Framework.Content.MatrixReader";

        private readonly List<string> m_Readers = new List<string>();
        private readonly MemoryStream m_Payload = new MemoryStream();
        public readonly BinaryWriter Writer;

        public XnbFile(string primaryReader)
        {
            Writer = new BinaryWriter(m_Payload, new UTF8Encoding(false));
            Object(primaryReader);
        }

        /// <summary>
        /// The reader index that ReadObject reads before an object; the reader joins the table on
        /// first use.
        /// </summary>
        public void Object(string readerName)
        {
            int index = m_Readers.IndexOf(readerName);
            if (index < 0)
            {
                m_Readers.Add(readerName);
                index = m_Readers.Count - 1;
            }
            Writer.Write7BitEncodedInt(index + 1);
        }

        public void Vector3(Vector3 v)
        {
            Writer.Write(v.X);
            Writer.Write(v.Y);
            Writer.Write(v.Z);
        }

        public void Matrix(Matrix m)
        {
            foreach (float f in new float[] { m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44 })
            {
                Writer.Write(f);
            }
        }

        /// <summary>
        /// A property record as the project's writers make it: name, the type's assembly
        /// qualified name, then the value's ToString text.
        /// </summary>
        public void Property(string name, object value)
        {
            Writer.Write(name);
            Writer.Write(value.GetType().AssemblyQualifiedName);
            Writer.Write(value.ToString());
        }

        /// <summary>
        /// Writes &lt;contentRoot&gt;/&lt;assetName&gt;.xnb: header, reader table, no shared
        /// resources, then the payload.
        /// </summary>
        public void Save(string contentRoot, string assetName)
        {
            Writer.Flush();
            MemoryStream file = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(file, new UTF8Encoding(false));
            writer.Write(Encoding.ASCII.GetBytes("XNBw"));
            writer.Write((byte)4);
            writer.Write((byte)0);
            writer.Write(0u);
            writer.Write7BitEncodedInt(m_Readers.Count);
            foreach (string reader in m_Readers)
            {
                writer.Write(reader);
                writer.Write(0);
            }
            writer.Write7BitEncodedInt(0);
            writer.Write(m_Payload.ToArray());
            writer.Seek(6, SeekOrigin.Begin);
            writer.Write((uint)file.Length);
            writer.Flush();

            string path = Path.Combine(contentRoot, assetName + ".xnb");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, file.ToArray());
        }
    }
}
