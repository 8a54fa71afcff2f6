/*
 * Skinned shader for the standard material's G-buffer pass. GetParameters caches effect parameter
 * handles by name after the base class has cached its own. SetParameters then fills them for each
 * material, so GetParameters must have run first. Materials that are not a StdMaterial get only
 * the base parameters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VallaDor.Materials;
using VallaDor.Objects;
using VallaDor.Objects.Components;

namespace VallaDor.Shaders
{
    public class RenderGBufferStdSkinShader : ShaderSkin
    {
        #region Members
        protected EffectParameter m_ViewProj;
        protected EffectParameter m_Perspective;
        protected EffectParameter m_EmissiveColor;
        protected EffectParameter m_EmissiveMap;
        protected EffectParameter m_DiffuseColor;
        protected EffectParameter m_DiffuseMap;
        protected EffectParameter m_NormalMap;
        protected EffectParameter m_SpecularMap;
        protected EffectParameter m_Packed01;
        #endregion

        #region Methods
        public override void Dispose()
        {
            m_ViewProj = null;
            m_Perspective = null;
            m_EmissiveColor = null;
            m_EmissiveMap = null;
            m_DiffuseColor = null;
            m_DiffuseMap = null;
            m_NormalMap = null;
            m_SpecularMap = null;
            m_Packed01 = null;
            base.Dispose();
        }
        #endregion

        #region Internal Methods
        protected override void GetParameters()
        {
            base.GetParameters();

            m_ViewProj = m_Effect.Parameters["ViewProj"];
            m_Perspective = m_Effect.Parameters["Perspective"];
            m_EmissiveColor = m_Effect.Parameters["EmissiveColor"];
            m_EmissiveMap = m_Effect.Parameters["EmissiveMap"];
            m_DiffuseColor = m_Effect.Parameters["DiffuseColor"];
            m_DiffuseMap = m_Effect.Parameters["DiffuseMap"];
            m_NormalMap = m_Effect.Parameters["NormalMap"];
            m_SpecularMap = m_Effect.Parameters["SpecularMap"];
            m_Packed01 = m_Effect.Parameters["Packed01"];
        }

        public override void SetParameters(BaseMaterial mat, Vector3 highLight)
        {
            base.SetParameters(mat, highLight);

            // Other material types fall through with only the base parameters set. The values this
            // class set for the previous material stay in the effect.
            StdMaterial std = mat as StdMaterial;
            if (std != null)
            {
                m_ViewProj.SetValue(Engine.Instance.ViewProjectionMatrix);
                // Sends true only when the current camera uses a perspective projection.
                m_Perspective.SetValue(Engine.Instance.RenderView.Camera.Projection == Core.Camera.EProjection.Perspective ? true : false);
                // highLight is added to the emissive color. For example, an emissive color of
                // (0.1, 0.1, 0.1) with a highLight of (0.5, 0, 0) gives (0.6, 0.1, 0.1).
                m_EmissiveColor.SetValue(std.EmissiveColor.ToVector3() + highLight);
                // Missing maps fall back to engine default textures: white for the emissive and
                // specular maps, and the default diffuse and normal textures for the others.
                m_EmissiveMap.SetValue(std.EmissiveMap != null ? std.EmissiveMap.XnaTexture : Engine.Instance.ResourceMgr.DefaultTextureWhite.XnaTexture);
                m_DiffuseColor.SetValue(std.DiffuseColor.ToVector3());
                m_DiffuseMap.SetValue(std.DiffuseMap != null ? std.DiffuseMap.XnaTexture : Engine.Instance.ResourceMgr.DefaultTextureDiffuse.XnaTexture);
                m_NormalMap.SetValue(std.NormalMap != null ? std.NormalMap.XnaTexture : Engine.Instance.ResourceMgr.DefaultTextureNormal.XnaTexture);
                m_SpecularMap.SetValue(std.SpecularMap != null ? std.SpecularMap.XnaTexture : Engine.Instance.ResourceMgr.DefaultTextureWhite.XnaTexture);
                // Packs four scalars into one vector: x is the depth range, y the bloom modifier,
                // z the specular multiplier and w the specular power. For example, near 1 and far
                // 1001 give x = 1000.
                m_Packed01.SetValue(new Vector4(Engine.Instance.RenderView.Camera.FarClipPlane - Engine.Instance.RenderView.Camera.NearClipPlane,
                                                std.BloomModifier,
                                                std.SpecularMultiplier,
                                                std.SpecularPower));
            }
        }
        #endregion
    }
}
