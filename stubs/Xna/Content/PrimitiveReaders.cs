// Stand-in for XNA Framework 3.1: built-in content readers of primitive types.
using System;

namespace Microsoft.Xna.Framework.Content
{
	internal sealed class Int32Reader : ContentTypeReader<int>
	{
		protected internal override int Read(ContentReader input, int existingInstance)
		{
			return input.ReadInt32();
		}
	}

	internal sealed class SingleReader : ContentTypeReader<float>
	{
		protected internal override float Read(ContentReader input, float existingInstance)
		{
			return input.ReadSingle();
		}
	}

	internal sealed class StringReader : ContentTypeReader<string>
	{
		protected internal override string Read(ContentReader input, string existingInstance)
		{
			return input.ReadString();
		}
	}

	internal sealed class TimeSpanReader : ContentTypeReader<TimeSpan>
	{
		protected internal override TimeSpan Read(ContentReader input, TimeSpan existingInstance)
		{
			return new TimeSpan(input.ReadInt64());
		}
	}
}
