/*
 * Skinned-mesh shader for an unlit G-buffer pass. GetParameters lets the base class fetch its
 * handles first, then caches the extra effect parameters by name. SetParameters fills them per
 * draw from the engine's current camera and from the material. Only StdUnlit materials set these
 * extra values; for any other material, only the base class's parameters are updated. Dispose
 * drops the cached handles before the base class tears down the effect.
 */
using VallaDor;
using VallaDor.Materials;
using VallaDor.Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace VallaDor.Shaders
{
    /// <summary>
    /// GBuffer skinning shader
    /// </summary>
    public class RenderGBufferUnlitSkinShader : ShaderSkin
    {
        #region Parameters
        protected EffectParameter m_ViewProj;
        protected EffectParameter m_ViewDistance;
        protected EffectParameter m_Perspective;

        protected EffectParameter m_EmissiveColor;
        protected EffectParameter m_EmissiveMap;
        #endregion

        #region Public Methods

        /// <summary>
        /// Called when the shader is released
        /// </summary>
        public override void Dispose()
        {
            // Clears the handles before base.Dispose so none refers to a released effect.
            m_ViewProj = null;
            m_ViewDistance = null;
            m_Perspective = null;

            m_EmissiveColor = null;
            m_EmissiveMap = null;

            base.Dispose();
        }

        /// <summary>
        /// Gets the fx parameters
        /// </summary>
        protected override void GetParameters()
        {
            // The base call comes first so m_Effect and the skinning parameters are ready.
            base.GetParameters();
            m_ViewProj = m_Effect.Parameters["ViewProj"];
            m_ViewDistance = m_Effect.Parameters["ViewDistance"];
            m_Perspective = m_Effect.Parameters["Perspective"];

            m_EmissiveColor = m_Effect.Parameters["EmissiveColor"];
            m_EmissiveMap = m_Effect.Parameters["EmissiveMap"];
        }

        /// <summary>
        /// Set the material fx parameters
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="highLight"></param>
        public override void SetParameters(BaseMaterial mat, Vector3 highLight)
        {
            base.SetParameters(mat, highLight);

            StdUnlit unlit = mat as StdUnlit;
            // For other material types, these parameters keep whatever they were last set to.
            if (unlit != null)
            {
                m_ViewProj.SetValue(Engine.Instance.ViewProjectionMatrix);
                // Depth range of the camera, e.g. near 1 and far 1000 give 999.
                m_ViewDistance.SetValue(Engine.Instance.RenderView.Camera.FarClipPlane - Engine.Instance.RenderView.Camera.NearClipPlane);
                // Sent as a boolean: true for a perspective camera, false for any other
                // projection.
                m_Perspective.SetValue(Engine.Instance.RenderView.Camera.Projection == Camera.EProjection.Perspective);

                // The highlight is added to the emissive color, e.g. emissive (0.2, 0.2, 0.2) plus
                // highlight (0.5, 0, 0) gives (0.7, 0.2, 0.2).
                m_EmissiveColor.SetValue(unlit.EmissiveColor.ToVector3() + highLight);
                // Without an emissive map, the engine's default diffuse texture is bound so the
                // sampler always has a texture.
                if (unlit.EmissiveMap != null)
                    m_EmissiveMap.SetValue(unlit.EmissiveMap.XnaTexture);
                else
                    m_EmissiveMap.SetValue(Engine.Instance.ResourceMgr.DefaultTextureDiffuse.XnaTexture);
            }
        }
        #endregion
    }
}
