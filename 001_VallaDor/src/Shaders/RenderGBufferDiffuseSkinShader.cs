/*
 * Skinned shader for a deferred renderer's geometry pass that fills its effect parameters from a
 * StdDiffuse material. GetParameters caches handles to the named effect parameters after the base
 * shader fetches its own. SetParameters writes camera and material values into those handles for
 * each draw, and Dispose drops them. Materials of any other type get only what the base
 * SetParameters sets.
 */
#region Using Directives

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using VallaDor.Core;

#endregion Using Directives

namespace VallaDor.Shaders
{
    /// <summary>
    /// Diffuse SkinShader used during the geometry pass of a deferred renderer
    /// </summary>
    public class RenderGBufferDiffuseSkinShader : ShaderSkin
    {
        #region Variables

        /// <summary>
        /// These handles are null until GetParameters runs and again after Dispose, so
        /// SetParameters depends on GetParameters having run first.
        /// </summary>
        protected EffectParameter m_ViewProj;
        protected EffectParameter m_ViewDistance;
        protected EffectParameter m_Perspective;
        protected EffectParameter m_EmissiveColor;
        protected EffectParameter m_DiffuseColor;
        protected EffectParameter m_DiffuseMap;

        #endregion Variables

        #region Methods

        /// <summary>
        /// Dispose the shader
        /// </summary>
        public override void Dispose()
        {
            m_ViewProj = null;
            m_ViewDistance = null;
            m_Perspective = null;
            m_EmissiveColor = null;
            m_DiffuseColor = null;
            m_DiffuseMap = null;
            base.Dispose();
        }

        protected override void GetParameters()
        {
            base.GetParameters();
            // The keys must match the parameter names declared in the effect.
            m_ViewProj = m_Effect.Parameters["ViewProj"];
            m_ViewDistance = m_Effect.Parameters["ViewDistance"];
            m_Perspective = m_Effect.Parameters["Perspective"];
            m_EmissiveColor = m_Effect.Parameters["EmissiveColor"];
            m_DiffuseColor = m_Effect.Parameters["DiffuseColor"];
            m_DiffuseMap = m_Effect.Parameters["DiffuseMap"];
        }

        /// <summary>
        /// Set shader parameters from given material instance
        /// </summary>
        /// <param name="mat">Material instance</param>
        public override void SetParameters(Materials.BaseMaterial mat, Vector3 highLight)
        {
            base.SetParameters(mat, highLight);

            // Any material that is not StdDiffuse skips every assignment below.
            Materials.StdDiffuse diffuse = mat as Materials.StdDiffuse;
            if (diffuse != null)
            {
                m_ViewProj.SetValue(Engine.Instance.ViewProjectionMatrix);
                m_ViewDistance.SetValue(Engine.Instance.RenderView.Camera.FarClipPlane - Engine.Instance.RenderView.Camera.NearClipPlane);
                // Perspective is a boolean that tells the effect whether the camera uses a
                // perspective projection.
                m_Perspective.SetValue(Engine.Instance.RenderView.Camera.Projection == Core.Camera.EProjection.Perspective);
                
                // The highlight is added to the material's emissive color. For example, emissive
                // (0.1,0.1,0.1) plus highlight (0.5,0,0) gives (0.6,0.1,0.1). SpriteComponent
                // instead replaces its emissive color with the highlight.
                m_EmissiveColor.SetValue(diffuse.EmissiveColor.ToVector3() + highLight);
                m_DiffuseColor.SetValue(diffuse.DiffuseColor.ToVector3());

                // The map is set on every call, falling back to the engine's default diffuse
                // texture, so a material without a map does not keep the previous draw's texture.
                if (diffuse.DiffuseMap != null)
                {
                    m_DiffuseMap.SetValue((Microsoft.Xna.Framework.Graphics.Texture)(diffuse.DiffuseMap.XnaTexture));
                }
                else
                {
                    m_DiffuseMap.SetValue((Microsoft.Xna.Framework.Graphics.Texture)(Engine.Instance.ResourceMgr.DefaultTextureDiffuse.XnaTexture));
                }
            }
        }

        #endregion Methods
    }
}
