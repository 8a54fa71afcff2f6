// Stand-in for XNA Framework 3.1: GraphicsResource, the base of textures, buffers and effects.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
	public abstract class GraphicsResource : IDisposable
	{
		public void Dispose()
		{
		}

		/// <summary>
		/// Copies elementCount elements of data, from startIndex on, into the bytes of a resource:
		/// element i goes to offsetInBytes + i * stride (a stride of 0 packs them).
		/// </summary>
		internal static void WriteElements<T>(byte[] bytes, int offsetInBytes, T[] data, int startIndex, int elementCount, int stride) where T : struct
		{
			int size = Unsafe.SizeOf<T>();
			if (stride == 0)
			{
				stride = size;
			}
			ReadOnlySpan<byte> source = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data, startIndex, elementCount));
			for (int i = 0; i < elementCount; i++)
			{
				source.Slice(i * size, size).CopyTo(new Span<byte>(bytes, offsetInBytes + i * stride, size));
			}
		}

		/// <summary>
		/// The reverse of WriteElements: fills data from the bytes of a resource.
		/// </summary>
		internal static void ReadElements<T>(byte[] bytes, int offsetInBytes, T[] data, int startIndex, int elementCount, int stride) where T : struct
		{
			int size = Unsafe.SizeOf<T>();
			if (stride == 0)
			{
				stride = size;
			}
			Span<byte> target = MemoryMarshal.AsBytes(new Span<T>(data, startIndex, elementCount));
			for (int i = 0; i < elementCount; i++)
			{
				new ReadOnlySpan<byte>(bytes, offsetInBytes + i * stride, size).CopyTo(target.Slice(i * size, size));
			}
		}
	}
}
