/*
 * G-buffer water shader. GetParameters binds the effect parameters by name after the base has
 * bound its own. SetParameters works only for a MaterialWater. It uploads the engine's world and
 * view matrices, the camera's depth span and projection kind, and the material's wave, fresnel,
 * colour, reflection and time values. It also binds the material's normal map or a default one,
 * plus a cube map loaded by asset path on each call. Dispose drops the references.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
using VallaDor.Materials;

namespace VallaDor.Shaders
{
    public class RenderGBufferWaterShader : Shader
    {
        protected EffectParameter m_World;
        protected EffectParameter m_WorldViewProj;
        protected EffectParameter m_WorldView;
        protected EffectParameter m_ViewInverse;
        protected EffectParameter m_ViewDistance;
        protected EffectParameter m_Perspective;
        protected EffectParameter m_Time;
        protected EffectParameter m_BumpHeight;
        protected EffectParameter m_BumpSpeed;
        protected EffectParameter m_TextureScale;
        protected EffectParameter m_FresnelBias;
        protected EffectParameter m_FresnelPower;
        protected EffectParameter m_DeepColor;
        protected EffectParameter m_ShallowColor;
        protected EffectParameter m_ReflectionColor;
        protected EffectParameter m_ReflectionAmount;
        protected EffectParameter m_WaterAmount;
        protected EffectParameter m_NormalMap;
        protected EffectParameter m_EnvMap;

        public override void Dispose()
        {
            m_World = null;
            m_WorldViewProj = null;
            m_WorldView = null;
            m_ViewInverse = null;
            m_ViewDistance = null;
            m_Perspective = null;
            m_Time = null;
            m_BumpHeight = null;
            m_BumpSpeed = null;
            m_TextureScale = null;
            m_NormalMap = null;
            m_EnvMap = null;
            m_FresnelBias = null;
            m_FresnelPower = null;
            m_DeepColor = null;
            m_ShallowColor = null;
            m_ReflectionColor = null;
            m_ReflectionAmount = null;
            m_WaterAmount = null;
            m_EnvMap = null;
            base.Dispose();
        }

        protected override void GetParameters()
        {
            // The base runs first, so its own parameters are bound as well.
            base.GetParameters();
            m_World = m_Effect.Parameters["matWorld"];
            m_WorldViewProj = m_Effect.Parameters["matWorldViewProj"];
            m_WorldView = m_Effect.Parameters["matWorldView"];
            m_ViewInverse = m_Effect.Parameters["matViewI"];

            m_ViewDistance = m_Effect.Parameters["ViewDistance"];
            m_Perspective = m_Effect.Parameters["Perspective"];

            m_BumpHeight = m_Effect.Parameters["fBumpHeight"];
            m_BumpSpeed = m_Effect.Parameters["vBumpSpeed"];
            m_TextureScale = m_Effect.Parameters["vTextureScale"];
            m_NormalMap = m_Effect.Parameters["tNormalMap"];
            m_FresnelBias = m_Effect.Parameters["fFresnelBias"];
            m_FresnelPower = m_Effect.Parameters["fFresnelPower"];
            m_DeepColor = m_Effect.Parameters["vDeepColor"];
            m_ShallowColor = m_Effect.Parameters["vShallowColor"]; 
            m_ReflectionColor = m_Effect.Parameters["vReflectionColor"];
            m_ReflectionAmount = m_Effect.Parameters["fReflectionAmount"];
            m_WaterAmount = m_Effect.Parameters["fWaterAmount"];
            m_Time = m_Effect.Parameters["fTime"];
            m_EnvMap = m_Effect.Parameters["tEnvMap"];
        }

        public override void SetParameters(BaseMaterial mat, Vector3 highLight)
        {
            // Base parameters are set for every material; only a MaterialWater gets the values
            // below.
            base.SetParameters(mat, highLight);
            MaterialWater water = mat as MaterialWater;
            if (water != null)
            {
                m_World.SetValue(Engine.Instance.WorldMatrix);
                m_WorldViewProj.SetValue(Engine.Instance.WorldViewProjectionMatrix);
                // World-view is built here as World times View, so the world transform is applied
                // first under XNA's row-vector convention.
                m_WorldView.SetValue(Engine.Instance.WorldMatrix * Engine.Instance.ViewMatrix);
                m_ViewInverse.SetValue(Engine.Instance.InverseViewMatrix);

                // The depth span is far minus near, computed the same way as in the skinned normal
                // shader.
                m_ViewDistance.SetValue(Engine.Instance.RenderView.Camera.FarClipPlane - Engine.Instance.RenderView.Camera.NearClipPlane);
                m_Perspective.SetValue(Engine.Instance.RenderView.Camera.Projection == Camera.EProjection.Perspective);

                m_Time.SetValue(0.0f);
                m_BumpHeight.SetValue(water.BumpHeight);
                m_BumpSpeed.SetValue(water.BumpSpeed);
                m_TextureScale.SetValue(water.TextureScale);
                m_FresnelBias.SetValue(water.FresnelBias);
                m_FresnelPower.SetValue(water.FresnelPower);
                // The water colours are sent as Vector4, so their alpha reaches the effect as
                // well.
                m_DeepColor.SetValue(water.DeepColor.ToVector4());
                m_ShallowColor.SetValue(water.ShallowColor.ToVector4());
                m_ReflectionColor.SetValue(water.ReflectionColor.ToVector4());
                m_ReflectionAmount.SetValue(water.ReflectionAmount);
                m_WaterAmount.SetValue(water.WaterAmount);
                // The effect's time value ends up as the material's Time.
                m_Time.SetValue(water.Time);
                // Both branches are cast to the base Texture type so the conditional has one type;
                // with no normal map on the material, the default normal texture is used.
                m_NormalMap.SetValue(water.NormalMap != null ? (Microsoft.Xna.Framework.Graphics.Texture)water.NormalMap.XnaTexture : (Microsoft.Xna.Framework.Graphics.Texture)Engine.Instance.ResourceMgr.DefaultTextureNormal.XnaTexture);
                // The cube map is requested through Engine.Instance.LoadAsset each time this runs.
                m_EnvMap.SetValue((TextureCube)Engine.Instance.LoadAsset<TextureCube>("Packages/OldSpice/cubeMap"));
            }
        }
    }
}
