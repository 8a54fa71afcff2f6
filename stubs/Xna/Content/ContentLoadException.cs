// Stand-in for XNA Framework 3.1: ContentLoadException.
using System;

namespace Microsoft.Xna.Framework.Content
{
	/// <summary>
	/// Thrown when an asset cannot be found or its content file cannot be read.
	/// </summary>
	[Serializable]
	public class ContentLoadException : Exception
	{
		public ContentLoadException(string message)
			: base(message)
		{
		}

		public ContentLoadException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
