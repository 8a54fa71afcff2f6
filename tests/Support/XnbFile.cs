using System.IO;
using ContentPipeline;
using Microsoft.Xna.Framework;

namespace Tests.Support
{
    /// <summary>
    /// Writes one .xnb file as the stand-in ContentManager reads it, through the content pipeline's
    /// XnbWriter (linked in by Tests.csproj; payload as ContentReader.cs and each reader read it).
    /// The primary asset's reader index is written first; the payload follows through Writer.
    /// </summary>
    sealed class XnbFile
    {
        private readonly XnbWriter m_Xnb = new XnbWriter();
        public readonly BinaryWriter Writer;

        public XnbFile(string primaryReader)
        {
            Writer = m_Xnb.Writer;
            Object(primaryReader);
        }

        /// <summary>
        /// The reader index that ReadObject reads before an object; the reader joins the table on
        /// first use.
        /// </summary>
        public void Object(string readerName)
        {
            m_Xnb.WriteObjectHeader(readerName);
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

        /// <summary>Writes &lt;contentRoot&gt;/&lt;assetName&gt;.xnb.</summary>
        public void Save(string contentRoot, string assetName)
        {
            string path = Path.Combine(contentRoot, assetName + ".xnb");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, m_Xnb.ToArray());
        }
    }
}
