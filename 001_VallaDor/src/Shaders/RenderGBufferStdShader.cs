/*
 * Binds a full standard material to a G-buffer effect: emissive, bloom, diffuse, normal and
 * specular terms plus a UV offset. GetParameters fetches fourteen named effect parameters and
 * caches their handles. SetParameters writes transforms, camera values and material values into
 * those handles whenever a StdMaterial is bound. Dispose clears the handles before the base
 * cleanup runs. Each of the four texture slots falls back to a default texture from the resource
 * manager when the material has none. Any other material type receives only what the base class
 * sets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
using VallaDor.Materials;

namespace VallaDor.Shaders
{
    /// <summary>
    /// G缓冲标准着色器
    /// 渲染几何图形信息（表面法线、光照/地图的RGB颜色值、高光强度和镜面反光强度）到G缓冲
    /// </summary>
    public class RenderGBufferStdShader : Shader
    {
        #region Variable
        protected EffectParameter		m_World;
        /// <summary>
        /// Combined world-view-projection matrix, sent alongside the separate World matrix.
        /// </summary>
        protected EffectParameter		m_WorldViewProj;
        protected EffectParameter		m_ViewDistance;
        protected EffectParameter       m_Perspective;
        // 通用参数
        protected EffectParameter		m_UVOffset;
        // 自发光参数
        protected EffectParameter		m_EmissiveColor;
        protected EffectParameter		m_EmissiveMap;
        // 泛光参数
        protected EffectParameter		m_BloomModifier;
        // 漫反射参数
        protected EffectParameter		m_DiffuseColor;
        protected EffectParameter		m_DiffuseMap;
        // 法线参数
        protected EffectParameter		m_NormalMap;
        // 镜面反光参数
        protected EffectParameter		m_SpecularMultiplier;
        protected EffectParameter		m_SpecularPower;
        protected EffectParameter		m_SpecularMap;
        #endregion
        #region 方法
        /// <summary>
        /// 发行
        /// </summary>
        public override void Dispose()
        {
            // 清理参数
            m_World = null;
            m_WorldViewProj = null;
            m_ViewDistance = null;
            m_Perspective = null;
            m_UVOffset = null;
            m_EmissiveColor = null;
            m_EmissiveMap = null;
            m_BloomModifier = null;
            m_DiffuseColor = null;
            m_DiffuseMap = null;
            m_NormalMap = null;
            m_SpecularMultiplier = null;
            m_SpecularPower = null;
            m_SpecularMap = null;

            // 清理着色器成员
            base.Dispose();
        }
        /// <summary>
        ///  获取着色器参数
        /// </summary>
        protected override void GetParameters()
        {
            base.GetParameters();
            // 获取参数
            m_World = m_Effect.Parameters["World"];
            m_WorldViewProj = m_Effect.Parameters["WorldViewProj"];
            m_ViewDistance = m_Effect.Parameters["ViewDistance"];
            m_Perspective = m_Effect.Parameters["Perspective"];

            m_UVOffset = m_Effect.Parameters["UVOffset"];

            m_EmissiveColor = m_Effect.Parameters["EmissiveColor"];
            m_EmissiveMap = m_Effect.Parameters["EmissiveMap"];

            m_BloomModifier = m_Effect.Parameters["BloomModifier"];

            m_DiffuseColor = m_Effect.Parameters["DiffuseColor"];
            m_DiffuseMap = m_Effect.Parameters["DiffuseMap"];

            m_NormalMap = m_Effect.Parameters["NormalMap"];

            m_SpecularMultiplier = m_Effect.Parameters["SpecularMultiplier"];
            m_SpecularPower = m_Effect.Parameters["SpecularPower"];
            m_SpecularMap = m_Effect.Parameters["SpecularMap"];
        }
        /// <summary>
        /// 设置材质参数
        /// </summary>
        public override void SetParameters(BaseMaterial mat, Vector3 highLight)
        {
            base.SetParameters(mat, highLight);
            StdMaterial mat_std = mat as StdMaterial;
            if (mat_std != null)
            {
                // 通用参数
                m_World.SetValue(Engine.Instance.WorldMatrix);
                m_WorldViewProj.SetValue(Engine.Instance.WorldViewProjectionMatrix);
                // Far minus near clip distance; with planes at 0.5 and 500 this gives 499.5.
                m_ViewDistance.SetValue(Engine.Instance.RenderView.Camera.FarClipPlane - Engine.Instance.RenderView.Camera.NearClipPlane);
                // True for a perspective camera, false for any other projection mode.
                m_Perspective.SetValue(Engine.Instance.RenderView.Camera.Projection == Camera.EProjection.Perspective);

                // The offset is read from the material at each bind, so a change on the material
                // takes effect the next time it is bound.
                m_UVOffset.SetValue(mat_std.UVOffset);
                // 自发光参数
                m_BloomModifier.SetValue(mat_std.BloomModifier);
                // The highlight is added to the emissive colour; an emissive of (0, 0.5, 0) with a
                // highlight of (0.25, 0.25, 0.25) gives (0.25, 0.75, 0.25).
                m_EmissiveColor.SetValue(mat_std.EmissiveColor.ToVector3() + highLight);
                // A missing emissive map falls back to the default white texture, as the specular
                // map does below.
                m_EmissiveMap.SetValue(mat_std.EmissiveMap != null ? mat_std.EmissiveMap.XnaTexture : Engine.Instance.ResourceMgr.DefaultTextureWhite.XnaTexture);
                // 漫反射参数
                m_DiffuseColor.SetValue(mat_std.DiffuseColor.ToVector3());
                // A missing diffuse map uses the dedicated default diffuse texture rather than
                // white.
                m_DiffuseMap.SetValue(mat_std.DiffuseMap != null ? mat_std.DiffuseMap.XnaTexture : Engine.Instance.ResourceMgr.DefaultTextureDiffuse.XnaTexture);
                // 法线参数
                m_NormalMap.SetValue(mat_std.NormalMap != null ? mat_std.NormalMap.XnaTexture : Engine.Instance.ResourceMgr.DefaultTextureNormal.XnaTexture);
                // 镜面反光参数
                m_SpecularMultiplier.SetValue(mat_std.SpecularMultiplier);
                m_SpecularPower.SetValue(mat_std.SpecularPower);
                m_SpecularMap.SetValue(mat_std.SpecularMap != null ? mat_std.SpecularMap.XnaTexture : Engine.Instance.ResourceMgr.DefaultTextureWhite.XnaTexture);
            }
        }
        #endregion
    }
}
