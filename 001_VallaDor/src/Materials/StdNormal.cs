/*
 * Normal-mapped material with colours, specular values and two texture names whose Texture objects
 * are loaded and released through Engine.Instance.ResourceMgr. The name setters load or release
 * textures only while IsValid is true; otherwise they just store the name. Init loads the static
 * and skinned G-buffer shaders and then assigns each name to itself, so the setters can load the
 * textures named before that point. Dispose releases whatever maps are held before the base
 * dispose runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
using VallaDor.Shaders;
using Texture = VallaDor.Core.Texture;

namespace VallaDor.Materials
{
    public class StdNormal : BaseMaterial
    {
        /// <summary>
        /// Defaults: a dim grey emissive of 0.1 and a mid grey diffuse of 0.5, both fully opaque.
        /// </summary>
        protected Color m_EmissiveColor = new Color(new Vector4(0.1f, 0.1f, 0.1f, 1));
        protected Color m_DiffuseColor = new Color(new Vector4(0.5f, 0.5f, 0.5f, 1));
        protected float m_SpecularIntensity = 0.7f;
        protected float m_SpecularPower = 0.5f;
        protected ResourceName m_DiffuseMapName = new ResourceName();
        protected ResourceName m_NormalMapName = new ResourceName();
        protected Texture m_DiffuseMap;
        protected Texture m_NormalMap;

        public Color EmissiveColor { get { return m_EmissiveColor; } set { m_EmissiveColor = value; } }
        public Color DiffuseColor { get { return m_DiffuseColor; } set { m_DiffuseColor = value; } }
        public float SpecularIntensity { get { return m_SpecularIntensity; } set { m_SpecularIntensity = value; } }
        public float SpecularPower { get { return m_SpecularPower; } set { m_SpecularPower = value; } }
        
        public ResourceName DiffuseMapName
        {
            get { return m_DiffuseMapName; }
            set
            {
                // While the material isn't valid, only the name is stored; Init assigns it again
                // later so the texture can load then.
                if (IsValid)
                {
                    if (value.IsValid)
                    {
                        if (m_DiffuseMap != null)
                        {
                            // A name equal to the one already loaded keeps that texture. Setting
                            // "A" twice loads it once and releases nothing.
                            if (value.FullName != m_DiffuseMap.ResourceName.FullName)
                            {
                                // The old texture is released before its replacement loads, so
                                // every LoadTexture is matched by exactly one ReleaseTexture.
                                Engine.Instance.ResourceMgr.ReleaseTexture(m_DiffuseMap);
                                m_DiffuseMap = Engine.Instance.ResourceMgr.LoadTexture(value);
                            }
                        }
                        else
                        {
                            m_DiffuseMap = Engine.Instance.ResourceMgr.LoadTexture(value);
                        }
                    }
                    else if (m_DiffuseMap != null)
                    {
                        // An invalid name drops the current map; the shaders then bind their
                        // default texture instead.
                        Engine.Instance.ResourceMgr.ReleaseTexture(m_DiffuseMap);
                        m_DiffuseMap = null;
                    }
                }
                // The name is stored even when nothing loads, so assigning it again later can
                // apply it.
                m_DiffuseMapName = value;
            }
        }

        public ResourceName NormalMapName
        {
            get { return m_NormalMapName; }
            set
            {
                // This works like DiffuseMapName, but for the normal map.
                if (IsValid)
                {
                    if (value.IsValid)
                    {
                        if (m_NormalMap != null)
                        {
                            if (value.FullName != m_NormalMap.ResourceName.FullName)
                            {
                                Engine.Instance.ResourceMgr.ReleaseTexture(m_NormalMap);
                                m_NormalMap = Engine.Instance.ResourceMgr.LoadTexture(value);
                            }
                        }
                        else
                        {
                            m_NormalMap = Engine.Instance.ResourceMgr.LoadTexture(value);
                        }
                    }
                    else if (m_NormalMap != null)
                    {
                        Engine.Instance.ResourceMgr.ReleaseTexture(m_NormalMap);
                        m_NormalMap = null;
                    }
                }
                m_NormalMapName = value;
            }
        }

        public Texture DiffuseMap { get { return m_DiffuseMap; } }
        public Texture NormalMap { get { return m_NormalMap; } }

        public override bool Init(ResourceName resname)
        {
            // Each stage runs only if the one before it succeeded, and the result is returned as
            // m_bInit.
            m_bInit = base.Init(resname);
            if (m_bInit)
            {
                m_Shader = (RenderGBufferNormalShader)Engine.Instance.ResourceMgr.LoadShader(new ResourceName("Engine.Shaders.RenderGBufferNormal"), typeof(RenderGBufferNormalShader));
                m_bInit = m_Shader != null;
                if (m_bInit)
                {
                    // The skinned variant is loaded second; if it fails, Init returns false even
                    // though m_Shader is already set.
                    m_SkinShader = (ShaderSkin)Engine.Instance.ResourceMgr.LoadShader(new ResourceName("Engine.Shaders.RenderGBufferNormalSkin"), typeof(RenderGBufferNormalSkinShader));
                    m_bInit = m_SkinShader != null;
                }

                if (m_bInit)
                {
                    // Assigning each name to itself runs its setter, which loads the texture if
                    // the material is now valid.
                    DiffuseMapName = m_DiffuseMapName;
                    NormalMapName = m_NormalMapName;
                }
            }
            return m_bInit;
        }

        public override void Dispose()
        {
            // Each map is released once and then set to null, so a second Dispose releases
            // nothing.
            if (m_DiffuseMap != null)
            {
                Engine.Instance.ResourceMgr.ReleaseTexture(m_DiffuseMap);
                m_DiffuseMap = null;
            }

            if (m_NormalMap != null)
            {
                Engine.Instance.ResourceMgr.ReleaseTexture(m_NormalMap);
                m_NormalMap = null;
            }
            base.Dispose();
        }
    }
}
