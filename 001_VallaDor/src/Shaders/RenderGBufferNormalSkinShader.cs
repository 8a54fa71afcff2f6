/*
 * Skinned G-buffer shader for StdNormal materials. GetParameters looks up the effect parameters by
 * name after the base has bound its own. SetParameters fills them from the engine's camera state
 * and the material, and it sets only the base parameters for any other material type. A missing
 * texture is replaced by a default from ResourceMgr. Dispose only drops the parameter references.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
using VallaDor.Materials;

namespace VallaDor.Shaders
{
    public class RenderGBufferNormalSkinShader : ShaderSkin
    {
        protected EffectParameter m_ViewProj;
        protected EffectParameter m_ViewDistance;
        protected EffectParameter m_Perspective;
        protected EffectParameter m_EmissiveColor;
        protected EffectParameter m_DiffuseColor;
        protected EffectParameter m_SpecularIntensity;
        protected EffectParameter m_SpecularPower;
        protected EffectParameter m_DiffuseMap;
        protected EffectParameter m_NormalMap;

        public override void Dispose()
        {
            m_ViewProj = null;
            m_ViewDistance = null;
            m_Perspective = null;
            m_EmissiveColor = null;
            m_DiffuseColor = null;
            m_SpecularIntensity = null;
            m_SpecularPower = null;
            m_DiffuseMap = null;
            m_NormalMap = null;
            base.Dispose();
        }

        protected override void GetParameters()
        {
            // The base runs first, so its parameters are bound alongside the ones below.
            base.GetParameters();
            m_ViewProj = m_Effect.Parameters["ViewProj"];
            m_ViewDistance = m_Effect.Parameters["ViewDistance"];
            m_Perspective = m_Effect.Parameters["Perspective"];
            m_EmissiveColor = m_Effect.Parameters["EmissiveColor"];
            m_DiffuseColor = m_Effect.Parameters["DiffuseColor"];
            m_SpecularIntensity = m_Effect.Parameters["SpecularIntensity"];
            m_SpecularPower = m_Effect.Parameters["SpecularPower"];
            m_DiffuseMap = m_Effect.Parameters["DiffuseMap"];
            m_NormalMap = m_Effect.Parameters["NormalMap"];
        }

        public override void SetParameters(BaseMaterial mat, Vector3 highLight)
        {
            // The base parameters are set for every material, including ones that aren't
            // StdNormal.
            base.SetParameters(mat, highLight);
            StdNormal normalMat = mat as StdNormal;
            if (normalMat != null)
            {
                m_ViewProj.SetValue(Engine.Instance.ViewProjectionMatrix);
                // The depth span is far minus near; for example, near 1 and far 1000 give 999.
                m_ViewDistance.SetValue(Engine.Instance.RenderView.Camera.FarClipPlane - Engine.Instance.RenderView.Camera.NearClipPlane);
                // This is true only for a perspective camera and false for any other projection.
                m_Perspective.SetValue(Engine.Instance.RenderView.Camera.Projection == Camera.EProjection.Perspective);
                // The highlight is added to the emissive colour. For example, (0.1,0.1,0.1) plus
                // (0.5,0,0) gives (0.6,0.1,0.1).
                m_EmissiveColor.SetValue(normalMat.EmissiveColor.ToVector3() + highLight);
                m_DiffuseColor.SetValue(normalMat.DiffuseColor.ToVector3());
                m_SpecularIntensity.SetValue(normalMat.SpecularIntensity);
                m_SpecularPower.SetValue(normalMat.SpecularPower);
                // The fallback means the diffuse sampler always has a texture, even when the
                // material has none.
                if (normalMat.DiffuseMap != null)
                {
                    m_DiffuseMap.SetValue(normalMat.DiffuseMap.XnaTexture);
                }
                else
                {
                    m_DiffuseMap.SetValue(Engine.Instance.ResourceMgr.DefaultTextureDiffuse.XnaTexture);
                }
                if (normalMat.NormalMap != null)
                {
                    m_NormalMap.SetValue(normalMat.NormalMap.XnaTexture);
                }
                else
                {
                    // With no normal map on the material, the default normal texture from
                    // ResourceMgr is used.
                    m_NormalMap.SetValue(Engine.Instance.ResourceMgr.DefaultTextureNormal.XnaTexture);
                }
            }
        }
    }
}
