// Stand-in for XNA Framework 3.1: the content readers of graphics types (textures, effects, fonts,
// models, vertex and index buffers, vertex declarations).
//
// Payload layouts, as the readers read them (little-endian, as BinaryWriter writes them; "object X"
// is ReadObject<X>: a 7-bit reader index into the file's table, then that reader's payload, so the
// table must list that reader). Reader names are "Microsoft.Xna.Framework.Content.<ReaderName>".
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
	internal static class GraphicsReaderHelper
	{
		public static GraphicsDevice GetDevice(ContentReader input)
		{
			IGraphicsDeviceService service = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
			return service == null ? null : service.GraphicsDevice;
		}

		/// <summary>
		/// UInt32 byteCount, then byteCount bytes.
		/// </summary>
		public static byte[] ReadBlock(ContentReader input)
		{
			int byteCount = (int)input.ReadUInt32();
			return input.ReadBytes(byteCount);
		}
	}

	// Texture2DReader:
	//   Int32 surfaceFormat   (SurfaceFormat: Color = 1, Single = 22, Dxt3 = 30, Dxt5 = 32)
	//   UInt32 width
	//   UInt32 height
	//   UInt32 mipCount
	//   mipCount x { UInt32 byteCount; byteCount bytes }   (level 0 first)
	internal sealed class Texture2DReader : ContentTypeReader<Texture2D>
	{
		protected internal override Texture2D Read(ContentReader input, Texture2D existingInstance)
		{
			SurfaceFormat format = (SurfaceFormat)input.ReadInt32();
			int width = (int)input.ReadUInt32();
			int height = (int)input.ReadUInt32();
			int mipCount = (int)input.ReadUInt32();
			Texture2D texture = new Texture2D(GraphicsReaderHelper.GetDevice(input), width, height, mipCount, TextureUsage.None, format);
			for (int level = 0; level < mipCount; level++)
			{
				texture.SetLevelData(level, GraphicsReaderHelper.ReadBlock(input));
			}
			return texture;
		}
	}

	// TextureCubeReader:
	//   Int32 surfaceFormat   (as Texture2DReader)
	//   UInt32 size           (width and height of each face)
	//   UInt32 mipCount
	//   6 x { mipCount x { UInt32 byteCount; byteCount bytes } }   (faces +X, -X, +Y, -Y, +Z, -Z)
	internal sealed class TextureCubeReader : ContentTypeReader<TextureCube>
	{
		protected internal override TextureCube Read(ContentReader input, TextureCube existingInstance)
		{
			input.ReadInt32();	// surface format
			input.ReadUInt32();	// size
			int mipCount = (int)input.ReadUInt32();
			TextureCube texture = new TextureCube(mipCount);
			for (int face = 0; face < 6; face++)
			{
				for (int level = 0; level < mipCount; level++)
				{
					texture.SetFaceData(face, level, GraphicsReaderHelper.ReadBlock(input));
				}
			}
			return texture;
		}
	}

	// EffectReader:
	//   UInt32 byteCount; byteCount bytes of effect code
	// The code may be empty. When it is UTF-8 source text, each array declaration in it
	// ("<type> <name>[<count>]", e.g. "float SampleWeights[15];") gives that parameter its element
	// count; every other parameter and every technique exists on first use.
	internal sealed class EffectReader : ContentTypeReader<Effect>
	{
		protected internal override Effect Read(ContentReader input, Effect existingInstance)
		{
			return new Effect(GraphicsReaderHelper.GetDevice(input), GraphicsReaderHelper.ReadBlock(input));
		}
	}

	// VertexBufferReader:
	//   UInt32 byteCount; byteCount bytes of vertex data
	internal sealed class VertexBufferReader : ContentTypeReader<VertexBuffer>
	{
		protected internal override VertexBuffer Read(ContentReader input, VertexBuffer existingInstance)
		{
			byte[] data = GraphicsReaderHelper.ReadBlock(input);
			VertexBuffer buffer = new VertexBuffer(GraphicsReaderHelper.GetDevice(input), data.Length, BufferUsage.None);
			buffer.SetData<byte>(0, data, 0, data.Length, 1);
			return buffer;
		}
	}

	// IndexBufferReader:
	//   Boolean sixteenBits   (byte 1: Int16 indices, 0: Int32 indices)
	//   UInt32 byteCount; byteCount bytes of index data
	internal sealed class IndexBufferReader : ContentTypeReader<IndexBuffer>
	{
		protected internal override IndexBuffer Read(ContentReader input, IndexBuffer existingInstance)
		{
			bool bSixteenBits = input.ReadBoolean();
			byte[] data = GraphicsReaderHelper.ReadBlock(input);
			IndexBuffer buffer = new IndexBuffer(GraphicsReaderHelper.GetDevice(input), data.Length, BufferUsage.None,
				bSixteenBits ? IndexElementSize.SixteenBits : IndexElementSize.ThirtyTwoBits);
			buffer.SetData<byte>(data);
			return buffer;
		}
	}

	// VertexDeclarationReader:
	//   UInt32 elementCount
	//   elementCount x {
	//     UInt16 stream; UInt16 offset;
	//     byte format   (VertexElementFormat: Vector2 = 1, Vector3 = 2, Color = 4; other D3D values kept)
	//     byte method   (VertexElementMethod: Default = 0)
	//     byte usage    (VertexElementUsage: Position = 0, BlendWeight = 1, BlendIndices = 2,
	//                    Normal = 3, TextureCoordinate = 5, Tangent = 6, Color = 10; other D3D
	//                    values kept)
	//     byte usageIndex
	//   }
	internal sealed class VertexDeclarationReader : ContentTypeReader<VertexDeclaration>
	{
		protected internal override VertexDeclaration Read(ContentReader input, VertexDeclaration existingInstance)
		{
			int elementCount = (int)input.ReadUInt32();
			VertexElement[] elements = new VertexElement[elementCount];
			for (int i = 0; i < elementCount; i++)
			{
				short stream = (short)input.ReadUInt16();
				short offset = (short)input.ReadUInt16();
				VertexElementFormat format = (VertexElementFormat)input.ReadByte();
				VertexElementMethod method = (VertexElementMethod)input.ReadByte();
				VertexElementUsage usage = (VertexElementUsage)input.ReadByte();
				byte usageIndex = input.ReadByte();
				elements[i] = new VertexElement(stream, offset, format, method, usage, usageIndex);
			}
			return new VertexDeclaration(GraphicsReaderHelper.GetDevice(input), elements);
		}
	}

	// SpriteFontReader:
	//   object Texture2D texture   (Texture2DReader listed in the table)
	//   Int32 glyphCount
	//   glyphCount x {
	//     char character       (BinaryWriter.Write(char): UTF-8)
	//     Int32 x, y, width, height            glyph rectangle in the texture
	//     Int32 x, y, width, height            cropping (where the glyph sits in its cell)
	//     Single before, width, after          kerning: space before, glyph width, space after
	//   }
	//   Int32 lineSpacing
	//   Single spacing              (added between characters)
	//   Boolean hasDefaultCharacter
	//   char defaultCharacter       (only when hasDefaultCharacter)
	internal sealed class SpriteFontReader : ContentTypeReader<SpriteFont>
	{
		protected internal override SpriteFont Read(ContentReader input, SpriteFont existingInstance)
		{
			Texture2D texture = input.ReadObject<Texture2D>();
			int glyphCount = input.ReadInt32();
			List<char> characters = new List<char>(glyphCount);
			List<Rectangle> glyphs = new List<Rectangle>(glyphCount);
			List<Rectangle> cropping = new List<Rectangle>(glyphCount);
			List<Vector3> kerning = new List<Vector3>(glyphCount);
			for (int i = 0; i < glyphCount; i++)
			{
				characters.Add(input.ReadChar());
				glyphs.Add(input.ReadRawObject<Rectangle>());
				cropping.Add(input.ReadRawObject<Rectangle>());
				kerning.Add(input.ReadVector3());
			}
			int lineSpacing = input.ReadInt32();
			float spacing = input.ReadSingle();
			char? defaultCharacter = null;
			if (input.ReadBoolean())
			{
				defaultCharacter = input.ReadChar();
			}
			return new SpriteFont(texture, glyphs, cropping, characters, lineSpacing, spacing, kerning, defaultCharacter);
		}
	}

	// ModelReader:
	//   Int32 meshCount
	//   meshCount x {
	//     string name
	//     Single centerX, centerY, centerZ, radius     bounding sphere
	//     object VertexBuffer                          (VertexBufferReader listed in the table)
	//     object IndexBuffer                           (IndexBufferReader listed in the table)
	//     Int32 partCount
	//     partCount x {
	//       Int32 streamOffset, vertexStride, baseVertex, numVertices, startIndex, primitiveCount
	//       object VertexDeclaration                   (VertexDeclarationReader listed in the table)
	//     }
	//   }
	internal sealed class ModelReader : ContentTypeReader<Model>
	{
		protected internal override Model Read(ContentReader input, Model existingInstance)
		{
			int meshCount = input.ReadInt32();
			List<ModelMesh> meshes = new List<ModelMesh>(meshCount);
			for (int i = 0; i < meshCount; i++)
			{
				input.ReadString();		// name
				input.ReadVector3();	// bounding sphere centre
				input.ReadSingle();		// bounding sphere radius
				VertexBuffer vertexBuffer = input.ReadObject<VertexBuffer>();
				IndexBuffer indexBuffer = input.ReadObject<IndexBuffer>();
				int partCount = input.ReadInt32();
				List<ModelMeshPart> parts = new List<ModelMeshPart>(partCount);
				for (int j = 0; j < partCount; j++)
				{
					int streamOffset = input.ReadInt32();
					int vertexStride = input.ReadInt32();
					int baseVertex = input.ReadInt32();
					int numVertices = input.ReadInt32();
					int startIndex = input.ReadInt32();
					int primitiveCount = input.ReadInt32();
					VertexDeclaration vertexDeclaration = input.ReadObject<VertexDeclaration>();
					parts.Add(new ModelMeshPart(streamOffset, vertexStride, baseVertex, numVertices, startIndex, primitiveCount, vertexDeclaration));
				}
				meshes.Add(new ModelMesh(vertexBuffer, indexBuffer, parts));
			}
			return new Model(meshes);
		}
	}
}
