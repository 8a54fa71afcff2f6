/*
 * Unlit material that loads the unlit G-buffer shader and its skinned variant, plus an optional
 * emissive texture. Init fails if either shader cannot be loaded. It then passes the stored
 * EmissiveMapName back through its own setter, so a name assigned earlier gets its texture at that
 * point. Dispose releases the texture before the base material is disposed.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using VallaDor.Core;
using VallaDor.Shaders;

namespace VallaDor.Materials
{
    public class StdUnlit : BaseMaterial
    {
        #region Properties
        public Color EmissiveColor
        {
            get { return m_EmissiveColor; }
            set { m_EmissiveColor = value; }
        }
        /// <summary>
        /// The setter always stores the name, but it loads or releases textures only while IsValid
        /// is true. A new valid name releases the old texture and loads the new one, and the same
        /// full name keeps the loaded texture. An invalid name releases the texture and clears it.
        /// </summary>
        public ResourceName EmissiveMapName
        {
            get { return m_EmissiveMapName; }
            set
            {
                if (IsValid)
                {
                    if (value.IsValid)
                    {
                        if (m_EmissiveMap != null)
                        {
                            if (value.FullName != m_EmissiveMap.ResourceName.FullName)
                            {
                                Engine.Instance.ResourceMgr.ReleaseTexture(m_EmissiveMap);
                                m_EmissiveMap = Engine.Instance.ResourceMgr.LoadTexture(value);
                            }
                        }
                        else
                        {
                            m_EmissiveMap = Engine.Instance.ResourceMgr.LoadTexture(value);
                        }
                    }
                    else
                    {
                        if (m_EmissiveMap != null)
                        {
                            Engine.Instance.ResourceMgr.ReleaseTexture(m_EmissiveMap);
                            m_EmissiveMap = null;
                        }
                    }
                }
                m_EmissiveMapName = value;
            }
        }
        public Core.Texture EmissiveMap
        {
            get { return m_EmissiveMap; }
        }
        #endregion

        #region Members
        /// <summary>
        /// Defaults to a dim grey emission: 0.1 for each color channel, fully opaque.
        /// </summary>
        protected Color m_EmissiveColor = new Color(new Vector4(0.1f, 0.1f, 0.1f, 1));
        protected Core.Texture m_EmissiveMap = null;
        protected ResourceName m_EmissiveMapName = new ResourceName();
        #endregion

        #region Methods
        public override bool Init(Core.ResourceName resname)
        {
            m_bInit = base.Init(resname);
            if (m_bInit)
            {
                m_Shader = (RenderGBufferUnlitShader)Engine.Instance.ResourceMgr.LoadShader(new ResourceName("Engine.Shaders.RenderGBufferUnlit"), typeof(RenderGBufferUnlitShader));
                if (m_Shader == null)
                    m_bInit = false;

                if (m_bInit)
                {
                    // The skinned shader is requested as RenderGBufferUnlitSkinShader and kept
                    // through its ShaderSkin base type.
                    m_SkinShader = (ShaderSkin)Engine.Instance.ResourceMgr.LoadShader(new ResourceName("Engine.Shaders.RenderGBufferUnlitSkin"), typeof(RenderGBufferUnlitSkinShader));
                    if (m_SkinShader == null)
                        m_bInit = false;
                }

                if (m_bInit)
                {
                    EmissiveMapName = m_EmissiveMapName;
                }
            }
            return m_bInit;
        }

        public override void Dispose()
        {
            if (m_EmissiveMap != null)
            {
                Engine.Instance.ResourceMgr.ReleaseTexture(m_EmissiveMap);
                m_EmissiveMap = null;
            }

            base.Dispose();
        }
        #endregion
    }
}
