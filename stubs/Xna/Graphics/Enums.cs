// Stand-in for XNA Framework 3.1: the graphics enumerations that the game uses.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// Pixel formats. The numbers are the ones written as int32 surfaceFormat in texture payloads.
	/// </summary>
	public enum SurfaceFormat
	{
		Color = 1,
		Single = 22,
		Dxt3 = 30,
		Dxt5 = 32,
	}

	public enum ShaderProfile
	{
		PS_3_0,
		VS_3_0,
	}

	public enum CullMode
	{
		CullClockwiseFace = 2,
		CullCounterClockwiseFace = 3,
	}

	public enum Blend
	{
		Zero = 1,
		One = 2,
		SourceAlpha = 5,
		InverseSourceAlpha = 6,
	}

	public enum BlendFunction
	{
		Add = 1,
	}

	public enum CompareFunction
	{
		Never = 1,
		Less = 2,
		LessEqual = 4,
		Greater = 5,
		Always = 8,
	}

	public enum PrimitiveType
	{
		LineList = 2,
		LineStrip = 3,
		TriangleList = 4,
		TriangleFan = 6,
	}

	[Flags]
	public enum ClearOptions
	{
		DepthBuffer = 2,
	}

	[Flags]
	public enum BufferUsage
	{
		None = 0,
	}

	[Flags]
	public enum TextureUsage
	{
		None = 0,
	}

	public enum IndexElementSize
	{
		SixteenBits = 0,
		ThirtyTwoBits = 1,
	}

	/// <summary>
	/// Vertex element data types. The numbers are the ones written as the format byte in vertex
	/// declaration payloads (any other number is kept as it is).
	/// </summary>
	public enum VertexElementFormat : byte
	{
		Vector2 = 1,
		Vector3 = 2,
		Color = 4,
	}

	/// <summary>
	/// The numbers are the ones written as the method byte in vertex declaration payloads.
	/// </summary>
	public enum VertexElementMethod : byte
	{
		Default = 0,
	}

	/// <summary>
	/// The numbers are the ones written as the usage byte in vertex declaration payloads (any other
	/// number is kept as it is).
	/// </summary>
	public enum VertexElementUsage : byte
	{
		Position = 0,
		BlendWeight = 1,
		BlendIndices = 2,
		Normal = 3,
		TextureCoordinate = 5,
		Tangent = 6,
		Color = 10,
	}

	public enum SpriteBlendMode
	{
		None = 0,
		AlphaBlend = 1,
	}

	public enum SpriteSortMode
	{
		Deferred = 0,
		Immediate = 1,
	}

	public enum SaveStateMode
	{
		None = 0,
		SaveState = 1,
	}

	[Flags]
	public enum SpriteEffects
	{
		None = 0,
	}
}
