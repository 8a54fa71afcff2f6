/*
 * Feeds an unlit G-buffer effect. GetParameters looks up five effect parameters by name, and
 * SetParameters fills them for StdUnlit materials from the engine's current matrices and from the
 * camera of Engine.Instance.RenderView. It therefore works only while the engine is drawing a
 * view. Dispose drops the cached handles before the base class disposes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VallaDor.Core;
using VallaDor.Materials;

namespace VallaDor.Shaders
{
	public class RenderGBufferUnlitShader : Shader
	{
		#region Fields...

		protected EffectParameter	m_WorldViewProj = null;
		protected EffectParameter	m_ViewDistance = null;
		protected EffectParameter	m_Perspective = null;
		protected EffectParameter	m_EmissiveColor = null;
		protected EffectParameter	m_EmissiveMap = null;
		#endregion

		#region Dispose/Parameters...
		public override void Dispose()
		{
			m_WorldViewProj = null;
			m_ViewDistance = null;
			m_Perspective = null;
			m_EmissiveColor = null;
			m_EmissiveMap = null;

			base.Dispose();
		}

		protected override void GetParameters()
		{
			base.GetParameters();
			
			m_WorldViewProj = m_Effect.Parameters["WorldViewProj"];
			m_ViewDistance = m_Effect.Parameters["ViewDistance"];
			m_Perspective = m_Effect.Parameters["Perspective"];
			m_EmissiveColor = m_Effect.Parameters["EmissiveColor"];
			m_EmissiveMap = m_Effect.Parameters["EmissiveMap"];
		}
		#endregion

		public override void SetParameters(BaseMaterial mat, Vector3 highLight)
		{
			base.SetParameters(mat, highLight);

			// Materials that are not StdUnlit leave these five parameters untouched, so they keep
			// whatever values were last set.
			StdUnlit Mat = mat as StdUnlit;
			if (Mat != null)
			{
				m_WorldViewProj.SetValue(Engine.Instance.WorldViewProjectionMatrix);
				// Sends the depth range, far clip minus near clip: near 1 and far 1001 give 1000.
				m_ViewDistance.SetValue(Engine.Instance.RenderView.Camera.FarClipPlane - Engine.Instance.RenderView.Camera.NearClipPlane);
				m_Perspective.SetValue(Engine.Instance.RenderView.Camera.Projection == Core.Camera.EProjection.Perspective);
				// The highlight is added to the emissive RGB, so a zero highlight leaves the
				// colour unchanged.
				m_EmissiveColor.SetValue(Mat.EmissiveColor.ToVector3() + highLight);

				// Without an emissive map, the white default texture is bound, so the effect
				// always has a texture to sample.
				if (Mat.EmissiveMap != null)
					m_EmissiveMap.SetValue(Mat.EmissiveMap.XnaTexture);
				else
					m_EmissiveMap.SetValue(Engine.Instance.ResourceMgr.DefaultTextureWhite.XnaTexture);
			}
		}
	}
}
