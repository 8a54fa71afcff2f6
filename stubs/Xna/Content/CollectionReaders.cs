// Stand-in for XNA Framework 3.1: the built-in content reader of lists.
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
}
