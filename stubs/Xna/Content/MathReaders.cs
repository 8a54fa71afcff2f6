// Stand-in for XNA Framework 3.1: built-in content readers of math types.
namespace Microsoft.Xna.Framework.Content
{
	internal sealed class MatrixReader : ContentTypeReader<Matrix>
	{
		protected internal override Matrix Read(ContentReader input, Matrix existingInstance)
		{
			return input.ReadMatrix();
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
