// Stand-in for XNA Framework 3.1: the vertex structures VertexPositionColor and VertexPositionTexture.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// Unlike XNA, this struct has no (position, color) constructor and no SizeInBytes.
	/// </summary>
	[Serializable]
	public struct VertexPositionColor
	{
		public Vector3 Position;
		public Color Color;

		public static readonly VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
		};
	}

	[Serializable]
	public struct VertexPositionTexture
	{
		public Vector3 Position;
		public Vector2 TextureCoordinate;

		public static readonly VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
		};

		public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
		{
			Position = position;
			TextureCoordinate = textureCoordinate;
		}
	}
}
