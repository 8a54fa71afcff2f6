namespace VallaDor.Materials
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using VallaDor.Core;

    using VallaDor.Shaders;

    /// <summary>
    /// Diffuse-only material using the diffuse G-buffer shaders.
    /// </summary>
    public class StdDiffuse : BaseMaterial
    {
        protected Core.Texture m_DiffuseMap;

        /// <summary>
        /// A color that is added to each pixel of a material. This color 
        /// value will be affected by the lighting conditions of the 
        /// environment
        /// </summary>
        protected Color m_EmissiveColor = new Color(new Vector4(0.1f, 0.1f, 0.1f, 1));
        public Color EmissiveColor { get { return m_EmissiveColor; } set { m_EmissiveColor = value; } }

        protected Color m_DiffuseColor = new Color(new Vector4(0.5f, 0.5f, 0.5f, 1));

        /// <summary>
        /// A color used to light the surface. This color value will 
        /// be affected by the lighting conditions of the environment
        /// </summary>
        public Color DiffuseColor { get { return m_DiffuseColor; } set { m_DiffuseColor = value; } }

        protected ResourceName m_DiffuseMapName = new ResourceName();
        /// <summary>
        /// The color map of the surface. This texture will be used to color
        /// each fragment to light the surface
        /// </summary>
        public ResourceName DiffuseMapName
        {
            get { return m_DiffuseMapName; }
            set
            {
                // Before Init only the name is stored; Init later loads the texture.
                if (IsValid)
                {
                    if (value.IsValid)
                    {
                        if (m_DiffuseMap != null)
                        {
                            // Return when trying to load the same texture
                            if (value.FullName != m_DiffuseMap.ResourceName.FullName)
                            {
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
                        Engine.Instance.ResourceMgr.ReleaseTexture(m_DiffuseMap);
                        m_DiffuseMap = null;
                    }
                }

                // The name is stored even when nothing was loaded.
                m_DiffuseMapName = value;
            }
        }

        /// <summary>
        /// Gets the diffuse map used by this material 
        /// </summary>
        public Core.Texture DiffuseMap { get { return m_DiffuseMap; } }

        public StdDiffuse()
        {
            m_Shader = null;
            m_SkinShader = null;
        }
        /// <summary>
        /// Lets engine code supply shaders directly; Init still replaces them with loaded ones.
        /// </summary>
        internal StdDiffuse(Shader shader, ShaderSkin skinShader)
        {
            m_Shader = shader;
            m_SkinShader = skinShader;
        }

        public override bool Init(ResourceName resname)
        {
            // The base must initialise first, because the DiffuseMapName setter loads only when
            // IsValid holds.
            m_bInit = base.Init(resname);
            if (m_bInit)
            {
                m_Shader = (RenderGBufferDiffuseShader)Engine.Instance.ResourceMgr.LoadShader(
                        new ResourceName("Engine.Shaders.RenderGBufferDiffuse"),
                        typeof(RenderGBufferDiffuseShader));
                m_bInit = (m_Shader != null);
                if (m_bInit)
                {
                    m_SkinShader = (ShaderSkin)Engine.Instance.ResourceMgr.LoadShader(
                        new ResourceName("Engine.Shaders.RenderGBufferDiffuseSkin"),
                        typeof(RenderGBufferDiffuseSkinShader));
                    // Init fails unless both the main shader and the skin shader load.
                    m_bInit = (m_SkinShader != null);
                }

                // Load standard textures
                if (m_bInit)
                {
                    // Self-assignment loads a diffuse map whose name was set before Init.
                    DiffuseMapName = m_DiffuseMapName;
                }
            }
            return m_bInit;
        }

        public override void Dispose()
        {
            // The texture is released before base.Dispose releases the shaders.
            if (m_DiffuseMap != null)
            {
                Engine.Instance.ResourceMgr.ReleaseTexture(m_DiffuseMap);
                m_DiffuseMap = null;
            }
            base.Dispose();
        }
    }
}
