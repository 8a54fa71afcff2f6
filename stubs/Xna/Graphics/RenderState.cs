// Stand-in for XNA Framework 3.1: RenderState.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// The device's render states. They hold what is set (XNA's defaults at first); nothing is drawn.
	/// </summary>
	public class RenderState
	{
		/// <summary>
		/// Only these nine states exist here, with XNA's default values. XNA's RenderState has many
		/// more, such as AlphaTestEnable, StencilEnable and FillMode.
		/// </summary>
		private bool m_bAlphaBlendEnable = false;
		private BlendFunction m_AlphaBlendOperation = BlendFunction.Add;
		private CullMode m_CullMode = CullMode.CullCounterClockwiseFace;
		private float m_DepthBias = 0f;
		private bool m_bDepthBufferEnable = true;
		private CompareFunction m_DepthBufferFunction = CompareFunction.LessEqual;
		private Blend m_DestinationBlend = Blend.Zero;
		private Blend m_SourceBlend = Blend.One;
		private bool m_bSeparateAlphaBlendEnabled = false;

		internal RenderState()
		{
		}

		public bool AlphaBlendEnable { get { return m_bAlphaBlendEnable; } set { m_bAlphaBlendEnable = value; } }
		public BlendFunction AlphaBlendOperation { get { return m_AlphaBlendOperation; } set { m_AlphaBlendOperation = value; } }
		public CullMode CullMode { get { return m_CullMode; } set { m_CullMode = value; } }
		public float DepthBias { get { return m_DepthBias; } set { m_DepthBias = value; } }
		public bool DepthBufferEnable { get { return m_bDepthBufferEnable; } set { m_bDepthBufferEnable = value; } }
		public CompareFunction DepthBufferFunction { get { return m_DepthBufferFunction; } set { m_DepthBufferFunction = value; } }
		public Blend DestinationBlend { get { return m_DestinationBlend; } set { m_DestinationBlend = value; } }
		public Blend SourceBlend { get { return m_SourceBlend; } set { m_SourceBlend = value; } }
		public bool SeparateAlphaBlendEnabled { get { return m_bSeparateAlphaBlendEnabled; } set { m_bSeparateAlphaBlendEnabled = value; } }
	}
}
