/*
 * Feeds a diffuse-only material into a G-buffer effect. GetParameters looks up seven effect
 * parameters by name and caches them in fields. SetParameters then writes transform, camera and
 * material values into those handles each time a material is bound. Dispose drops the cached
 * handles before the base class cleans up. The handles are used without null checks, so
 * GetParameters must have run before SetParameters. A material that is not a StdDiffuse receives
 * only what the base class sets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
using VallaDor.Materials;

namespace VallaDor.Shaders
{
    /// <summary>
    /// G缓冲漫反射着色器
    /// 渲染几何图形信息（表面法线、光照/地图的RGB颜色值、高光强度和镜面反光强度）到G缓冲
    /// </summary>
    public class RenderGBufferDiffuseShader : Shader
    {
        #region Variable
        protected EffectParameter		m_World;
        protected EffectParameter		m_ViewProj;
        protected EffectParameter		m_ViewDistance;
        protected EffectParameter		m_Perspective;
        protected EffectParameter		m_EmissiveColor;
        protected EffectParameter		m_DiffuseColor;
        protected EffectParameter		m_DiffuseMap;
        #endregion
        #region 方法
        /// <summary>
        /// 发行
        /// </summary>
        public override void Dispose()
        {
            // 清理参数
            m_World = null;
            m_ViewProj = null;
            m_ViewDistance = null;
            m_Perspective = null;
            m_EmissiveColor = null;
            m_DiffuseColor = null;
            m_DiffuseMap = null;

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
            // This effect takes the view-projection matrix separately from World, rather than as
            // one combined matrix.
            m_ViewProj = m_Effect.Parameters["ViewProj"];
            m_ViewDistance = m_Effect.Parameters["ViewDistance"];
            m_Perspective = m_Effect.Parameters["Perspective"];
            m_EmissiveColor = m_Effect.Parameters["EmissiveColor"];
            m_DiffuseColor = m_Effect.Parameters["DiffuseColor"];
            m_DiffuseMap = m_Effect.Parameters["DiffuseMap"];
        }
        /// <summary>
        /// 设置材质参数
        /// </summary>
        public override void SetParameters(BaseMaterial mat, Vector3 highLight)
        {
            base.SetParameters(mat, highLight);
            StdDiffuse mat_d = mat as StdDiffuse;
            if (mat_d != null)
            {
                // 通用参数
                m_World.SetValue(Engine.Instance.WorldMatrix);
                m_ViewProj.SetValue(Engine.Instance.ViewProjectionMatrix);
                // Depth range of the camera: a near plane of 1 and a far plane of 1000 give 999.
                m_ViewDistance.SetValue(Engine.Instance.RenderView.Camera.FarClipPlane - Engine.Instance.RenderView.Camera.NearClipPlane);
                // Sent as a bool, true only for a perspective camera.
                m_Perspective.SetValue(Engine.Instance.RenderView.Camera.Projection == Camera.EProjection.Perspective);

                // The highlight vector is added to the emissive colour, so an object can be
                // brightened without changing its material; emissive (0.1, 0, 0) plus highlight
                // (0.2, 0.2, 0.2) gives (0.3, 0.2, 0.2).
                m_EmissiveColor.SetValue(mat_d.EmissiveColor.ToVector3() + highLight);
                // 漫反射参数
                m_DiffuseColor.SetValue(mat_d.DiffuseColor.ToVector3());
                // With no diffuse map, the resource manager's default diffuse texture is bound
                // instead, so the parameter does not keep the texture of the previously bound
                // material.
                if (mat_d.DiffuseMap != null)
                    m_DiffuseMap.SetValue(mat_d.DiffuseMap.XnaTexture);
                else
                    m_DiffuseMap.SetValue(Engine.Instance.ResourceMgr.DefaultTextureDiffuse.XnaTexture);
            }
        }
        #endregion
    }

}
