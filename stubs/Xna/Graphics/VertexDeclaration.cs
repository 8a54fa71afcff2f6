// Stand-in for XNA Framework 3.1: VertexDeclaration and VertexElement.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public class VertexDeclaration : GraphicsResource
	{
		private VertexElement[] m_Elements;

		/// <summary>
		/// graphicsDevice is ignored, so null is accepted here, whereas XNA throws
		/// ArgumentNullException.
		/// </summary>
		public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
		{
			m_Elements = (VertexElement[])elements.Clone();
		}

		public VertexElement[] GetVertexElements()
		{
			return (VertexElement[])m_Elements.Clone();
		}
	}

	[Serializable]
	public struct VertexElement
	{
		private short m_Stream;
		private short m_Offset;
		private VertexElementFormat m_Format;
		private VertexElementMethod m_Method;
		private VertexElementUsage m_Usage;
		private byte m_UsageIndex;

		public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
		{
			m_Stream = stream;
			m_Offset = offset;
			m_Format = elementFormat;
			m_Method = elementMethod;
			m_Usage = elementUsage;
			m_UsageIndex = usageIndex;
		}

		public short Stream { get { return m_Stream; } set { m_Stream = value; } }
		public short Offset { get { return m_Offset; } set { m_Offset = value; } }
		public VertexElementFormat VertexElementFormat { get { return m_Format; } set { m_Format = value; } }
		public VertexElementMethod VertexElementMethod { get { return m_Method; } set { m_Method = value; } }
		public VertexElementUsage VertexElementUsage { get { return m_Usage; } set { m_Usage = value; } }
		public byte UsageIndex { get { return m_UsageIndex; } set { m_UsageIndex = value; } }
	}
}
