// Stand-in for XNA Framework 3.1: IndexBuffer.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// An index buffer that keeps the bytes put into it.
	/// </summary>
	public class IndexBuffer : GraphicsResource
	{
		private byte[] m_Data;
		private IndexElementSize m_IndexElementSize;

		public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize)
		{
			m_Data = new byte[sizeInBytes];
			m_IndexElementSize = elementSize;
		}

		/// <summary>
		/// indexType is Int16 or Int32 (or their unsigned kin); elementCount indices of that size.
		/// </summary>
		public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
		{
			int size = IndexSize(indexType);
			m_Data = new byte[elementCount * size];
			m_IndexElementSize = size == 2 ? IndexElementSize.SixteenBits : IndexElementSize.ThirtyTwoBits;
		}

		public IndexElementSize IndexElementSize { get { return m_IndexElementSize; } }

		public void SetData<T>(T[] data) where T : struct
		{
			WriteElements(m_Data, 0, data, 0, data.Length, 0);
		}

		public void GetData<T>(T[] data) where T : struct
		{
			ReadElements(m_Data, 0, data, 0, data.Length, 0);
		}

		private static int IndexSize(Type indexType)
		{
			if (indexType == typeof(short) || indexType == typeof(ushort))
			{
				return 2;
			}
			if (indexType == typeof(int) || indexType == typeof(uint))
			{
				return 4;
			}
			throw new ArgumentException("Index type must be a 16 or 32 bit integer.", "indexType");
		}
	}
}
