/*
 * Binds per-material values for a shader that renders normal-mapped materials into a G-buffer.
 * GetParameters looks up the effect parameters by name and caches them, so it must run before
 * SetParameters. SetParameters then fills them from a StdNormal material, from the engine's
 * current matrices and from the render view's camera.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Materials;

namespace VallaDor.Shaders
{
    public class RenderGBufferNormalShader : Shader
    {
        protected EffectParameter m_World;
        protected EffectParameter m_WorldViewProj;
        protected EffectParameter m_ViewDistance;
        protected EffectParameter m_Perspective;
        protected EffectParameter m_EmissiveColor;
        protected EffectParameter m_DiffuseColor;
        protected EffectParameter m_SpecularIntensity;
        protected EffectParameter m_SpecularPower;
        protected EffectParameter m_DiffuseMap;
        protected EffectParameter m_NormalMap;

        /// <summary>
        /// Only the cached parameter references are cleared here; releasing the effect is left to
        /// the base class.
        /// </summary>
        public override void Dispose()
        {
            m_World = null;
            m_WorldViewProj = null;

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

        /// <summary>
        /// The names must match the parameter names in the effect, because each handle is fetched
        /// by string.
        /// </summary>
        protected override void GetParameters()
        {
            base.GetParameters();

            m_World = m_Effect.Parameters["World"];
            m_WorldViewProj = m_Effect.Parameters["WorldViewProj"];

            m_ViewDistance = m_Effect.Parameters["ViewDistance"];
            m_Perspective = m_Effect.Parameters["Perspective"];

            m_EmissiveColor = m_Effect.Parameters["EmissiveColor"];
            m_DiffuseColor = m_Effect.Parameters["DiffuseColor"];
            m_SpecularIntensity = m_Effect.Parameters["SpecularIntensity"];
            m_SpecularPower = m_Effect.Parameters["SpecularPower"];
            m_DiffuseMap = m_Effect.Parameters["DiffuseMap"];
            m_NormalMap = m_Effect.Parameters["NormalMap"];
        }

        /// <summary>
        /// The engine's World and WorldViewProjection matrices are read at call time, so they must
        /// already hold the object's values. Any material that is not a StdNormal receives only the
        /// base class's settings.
        /// </summary>
        public override void SetParameters(BaseMaterial mat, Vector3 highLight)
        {
            base.SetParameters(mat, highLight);

            StdNormal stdMat = mat as StdNormal;

            if (stdMat != null)
            {
                m_World.SetValue(Engine.Instance.WorldMatrix);
                m_WorldViewProj.SetValue(Engine.Instance.WorldViewProjectionMatrix);

                // The depth range is far minus near; for example, near 1 and far 1001 give 1000.
                m_ViewDistance.SetValue(Engine.Instance.RenderView.Camera.FarClipPlane - Engine.Instance.RenderView.Camera.NearClipPlane);
                // Passes true only when the camera uses a perspective projection.
                m_Perspective.SetValue(Engine.Instance.RenderView.Camera.Projection == Core.Camera.EProjection.Perspective);

                // The highlight is added to the emissive color per channel. For example, emissive
                // (0.1,0,0) plus highlight (0.5,0.5,0) gives (0.6,0.5,0).
                m_EmissiveColor.SetValue(stdMat.EmissiveColor.ToVector3() + highLight);
                m_DiffuseColor.SetValue(stdMat.DiffuseColor.ToVector3());

                m_SpecularIntensity.SetValue(stdMat.SpecularIntensity);
                m_SpecularPower.SetValue(stdMat.SpecularPower);

                // A missing map is replaced with the resource manager's default texture, so the
                // sampler never keeps the previous material's texture, since effect parameters
                // hold their last value.
                if (stdMat.DiffuseMap != null)
                {
                    m_DiffuseMap.SetValue(stdMat.DiffuseMap.XnaTexture);
                }
                else
                {
                    m_DiffuseMap.SetValue(Engine.Instance.ResourceMgr.DefaultTextureDiffuse.XnaTexture);
                }

                if (stdMat.NormalMap != null)
                {
                    m_NormalMap.SetValue(stdMat.NormalMap.XnaTexture);
                }
                else
                {
                    m_NormalMap.SetValue(Engine.Instance.ResourceMgr.DefaultTextureNormal.XnaTexture);
                }
            }
        }
    }
}
