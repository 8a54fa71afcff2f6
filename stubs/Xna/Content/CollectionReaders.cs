// Stand-in for XNA Framework 3.1: built-in content readers of lists, arrays and nullable values.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Content
{
	/// <summary>
	/// Int32 count, then the elements: value types raw through their reader, reference types each as
	/// ReadObject (type reader index first).
	/// </summary>
	internal sealed class ListReader<T> : ContentTypeReader<List<T>>
	{
		protected internal override List<T> Read(ContentReader input, List<T> existingInstance)
		{
			int count = input.ReadInt32();
			List<T> list = existingInstance ?? new List<T>(count);
			for (int i = 0; i < count; i++)
			{
				list.Add(typeof(T).IsValueType ? input.ReadRawObject<T>() : input.ReadObject<T>());
			}
			return list;
		}
	}

	/// <summary>
	/// Laid out as ListReader.
	/// </summary>
	internal sealed class ArrayReader<T> : ContentTypeReader<T[]>
	{
		protected internal override T[] Read(ContentReader input, T[] existingInstance)
		{
			int count = input.ReadInt32();
			T[] array = new T[count];
			for (int i = 0; i < count; i++)
			{
				array[i] = typeof(T).IsValueType ? input.ReadRawObject<T>() : input.ReadObject<T>();
			}
			return array;
		}
	}

	/// <summary>
	/// Boolean hasValue, then the raw value when there is one.
	/// </summary>
	internal sealed class NullableReader<T> : ContentTypeReader<T?> where T : struct
	{
		protected internal override T? Read(ContentReader input, T? existingInstance)
		{
			if (!input.ReadBoolean())
			{
				return null;
			}
			return input.ReadRawObject<T>();
		}
	}
}
