// Stand-in for XNA Framework 3.1: GraphicsDevice, VertexStreamCollection and VertexStream.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// A headless device: it keeps its presentation parameters, viewport, render states, bound
	/// buffers and render targets, and the gamma ramp; clears, draws and presents do nothing.
	/// </summary>
	public class GraphicsDevice : IDisposable
	{
		private PresentationParameters m_PresentationParameters;
		private Viewport m_Viewport;
		private RenderState m_RenderState = new RenderState();
		private VertexStreamCollection m_Vertices = new VertexStreamCollection();
		private IndexBuffer m_Indices;
		private VertexDeclaration m_VertexDeclaration;
		private RenderTarget2D[] m_RenderTargets = new RenderTarget2D[4];
		private GammaRamp m_GammaRamp = new GammaRamp();

		/// <summary>
		/// Made by GraphicsDeviceManager; the viewport covers the whole back buffer.
		/// </summary>
		internal GraphicsDevice(PresentationParameters presentationParameters)
		{
			m_PresentationParameters = presentationParameters;
			ResetViewport(m_PresentationParameters.BackBufferWidth, m_PresentationParameters.BackBufferHeight);

			short[] linear = new short[256];
			for (int i = 0; i < 256; i++)
			{
				linear[i] = (short)(i << 8 | i);
			}
			m_GammaRamp.SetRed(linear);
			m_GammaRamp.SetGreen(linear);
			m_GammaRamp.SetBlue(linear);
		}

		public PresentationParameters PresentationParameters { get { return m_PresentationParameters; } }
		public Viewport Viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public RenderState RenderState { get { return m_RenderState; } }
		public VertexStreamCollection Vertices { get { return m_Vertices; } }
		public IndexBuffer Indices { get { return m_Indices; } set { m_Indices = value; } }
		public VertexDeclaration VertexDeclaration { get { return m_VertexDeclaration; } set { m_VertexDeclaration = value; } }

		public void Clear(Color color)
		{
		}

		public void Clear(ClearOptions options, Color color, float depth, int stencil)
		{
		}

		public void Present()
		{
		}

		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
		{
		}

		public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
		{
		}

		public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, short[] indexData, int indexOffset, int primitiveCount) where T : struct
		{
		}

		/// <summary>
		/// Binds a render target (null: the back buffer) at an index. As in XNA, setting index 0
		/// resets the viewport to the whole of the new target.
		/// </summary>
		public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
		{
			m_RenderTargets[renderTargetIndex] = renderTarget;
			if (renderTargetIndex == 0)
			{
				if (renderTarget != null)
				{
					ResetViewport(renderTarget.Width, renderTarget.Height);
				}
				else
				{
					ResetViewport(m_PresentationParameters.BackBufferWidth, m_PresentationParameters.BackBufferHeight);
				}
			}
		}

		/// <summary>
		/// Copies the back buffer into the texture; nothing is drawn here, so the texture keeps its
		/// data.
		/// </summary>
		public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
		{
		}

		public GammaRamp GetGammaRamp()
		{
			return m_GammaRamp.Clone();
		}

		public void SetGammaRamp(bool calibrate, GammaRamp ramp)
		{
			m_GammaRamp = ramp.Clone();
		}

		public void Dispose()
		{
		}

		private void ResetViewport(int width, int height)
		{
			Viewport viewport = new Viewport();
			viewport.Width = width;
			viewport.Height = height;
			viewport.MinDepth = 0f;
			viewport.MaxDepth = 1f;
			m_Viewport = viewport;
		}
	}

	/// <summary>
	/// The device's vertex streams, by index.
	/// </summary>
	public class VertexStreamCollection
	{
		private VertexStream[] m_Streams = new VertexStream[16];

		internal VertexStreamCollection()
		{
			for (int i = 0; i < m_Streams.Length; i++)
			{
				m_Streams[i] = new VertexStream();
			}
		}

		public VertexStream this[int index] { get { return m_Streams[index]; } }
	}

	public class VertexStream
	{
		internal VertexStream()
		{
		}

		public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
		{
		}
	}
}
