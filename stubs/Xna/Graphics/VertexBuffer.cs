// Stand-in for XNA Framework 3.1: VertexBuffer.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// A vertex buffer that keeps the bytes put into it.
	/// </summary>
	public class VertexBuffer : GraphicsResource
	{
		private byte[] m_Data;

		public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
		{
			m_Data = new byte[sizeInBytes];
		}

		public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
		{
			WriteElements(m_Data, offsetInBytes, data, startIndex, elementCount, vertexStride);
		}

		public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
		{
			ReadElements(m_Data, offsetInBytes, data, startIndex, elementCount, vertexStride);
		}
	}
}
