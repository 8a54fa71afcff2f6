// Stand-in for XNA Framework 3.1: ContentTypeReader and ContentTypeReader<T>.
using System;

namespace Microsoft.Xna.Framework.Content
{
	/// <summary>
	/// Reads one type of object from a content file. Readers are named in the file's type-reader
	/// table and created through their parameterless constructor, once per loaded file.
	/// </summary>
	public abstract class ContentTypeReader
	{
		private Type m_TargetType;

		protected ContentTypeReader(Type targetType)
		{
			m_TargetType = targetType;
		}

		/// <summary>
		/// The type of the objects that this reader builds.
		/// </summary>
		public Type TargetType { get { return m_TargetType; } }

		protected internal abstract object Read(ContentReader input, object existingInstance);
	}

	public abstract class ContentTypeReader<T> : ContentTypeReader
	{
		protected ContentTypeReader()
			: base(typeof(T))
		{
		}

		protected internal override object Read(ContentReader input, object existingInstance)
		{
			T existing = existingInstance == null ? default(T) : (T)existingInstance;
			return Read(input, existing);
		}

		protected internal abstract T Read(ContentReader input, T existingInstance);
	}
}
