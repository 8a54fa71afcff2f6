// Stand-in for XNA Framework 3.1: built-in content readers of math types.
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
	internal sealed class Vector2Reader : ContentTypeReader<Vector2>
	{
		protected internal override Vector2 Read(ContentReader input, Vector2 existingInstance)
		{
			return input.ReadVector2();
		}
	}

	internal sealed class Vector3Reader : ContentTypeReader<Vector3>
	{
		protected internal override Vector3 Read(ContentReader input, Vector3 existingInstance)
		{
			return input.ReadVector3();
		}
	}

	internal sealed class Vector4Reader : ContentTypeReader<Vector4>
	{
		protected internal override Vector4 Read(ContentReader input, Vector4 existingInstance)
		{
			return input.ReadVector4();
		}
	}

	internal sealed class QuaternionReader : ContentTypeReader<Quaternion>
	{
		protected internal override Quaternion Read(ContentReader input, Quaternion existingInstance)
		{
			return input.ReadQuaternion();
		}
	}

	internal sealed class MatrixReader : ContentTypeReader<Matrix>
	{
		protected internal override Matrix Read(ContentReader input, Matrix existingInstance)
		{
			return input.ReadMatrix();
		}
	}

	/// <summary>
	/// Four bytes: R, G, B, A.
	/// </summary>
	internal sealed class ColorReader : ContentTypeReader<Color>
	{
		protected internal override Color Read(ContentReader input, Color existingInstance)
		{
			return input.ReadColor();
		}
	}

	internal sealed class RectangleReader : ContentTypeReader<Rectangle>
	{
		protected internal override Rectangle Read(ContentReader input, Rectangle existingInstance)
		{
			int x = input.ReadInt32();
			int y = input.ReadInt32();
			int width = input.ReadInt32();
			int height = input.ReadInt32();
			return new Rectangle(x, y, width, height);
		}
	}
}
