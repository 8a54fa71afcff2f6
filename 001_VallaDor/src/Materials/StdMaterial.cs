namespace VallaDor.Materials
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using VallaDor.Core;
    using VallaDor.Shaders;

    /// <summary>
    /// Standard material with emissive, diffuse, normal and specular maps, each loaded and released
    /// through the resource manager.
    /// </summary>
    public class StdMaterial : BaseMaterial
    {
        protected Core.Texture m_EmissiveMap;
        protected float m_fBloomModifier;
        protected Core.Texture m_DiffuseMap;
        protected Core.Texture m_NormalMap;
        protected Core.Texture m_SpecularMap;
        protected float m_fSinOffset;

        /// <summary>
        /// A color that is added to each pixel of a material. This color 
        /// value will be affected by the lighting conditions of the 
        /// environment
        /// </summary>
        protected Color m_EmissiveColor = new Color(new Vector4(0, 0, 0, 1));
        public Color EmissiveColor { get { return m_EmissiveColor; } set { m_EmissiveColor = value; } }

        protected ResourceName m_EmissiveMapName = new ResourceName();
        public ResourceName EmissiveMapName
        {
            get { return m_EmissiveMapName; }
            set
            {
                // Before Init only the name is stored; Init later reassigns each name to itself so
                // the texture is loaded then.
                if (IsValid)
                {
                    if (value.IsValid)
                    {
                        if (m_EmissiveMap != null)
                        {
                            // Return when trying to load the same texture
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
                    else if (m_EmissiveMap != null)
                    {
                        Engine.Instance.ResourceMgr.ReleaseTexture(m_EmissiveMap);
                        m_EmissiveMap = null;
                    }
                }

                // The name is stored in every case, even when nothing was loaded.
                m_EmissiveMapName = value; 
            }
        }

        public Core.Texture EmissiveMap { get { return m_EmissiveMap; } }

        public float BloomModifier { get { return m_fBloomModifier; } set { m_fBloomModifier = value; } }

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
                // Follows the same load and release rules as EmissiveMapName.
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

                m_DiffuseMapName = value;
            }
        }

        /// <summary>
        /// Gets the diffuse map used by this material 
        /// </summary>
        public Core.Texture DiffuseMap { get { return m_DiffuseMap; } }

        protected ResourceName m_NormalMapName = new ResourceName();

        /// <summary>
        /// An image to augment the normal direction of a fragment, useful for
        /// controlling lighting complexity on a surface
        /// </summary>
        public ResourceName NormalMapName
        {
            get { return m_NormalMapName; }
            set
            {
                // Follows the same load and release rules as EmissiveMapName.
                if (IsValid)
                {
                    if (value.IsValid)
                    {
                        if (m_NormalMap != null)
                        {
                            // Return when trying to load the same texture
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

        /// <summary>
        /// Gets the normal map used by this material 
        /// </summary>
        public Core.Texture NormalMap { get { return m_NormalMap; } }

        protected float m_fSpecularMultiplier = 1.0f;
        protected float m_fSpecularPower = 0.5f;
        protected ResourceName m_SpecularMapName = new ResourceName();

        /// <summary>
        /// An image to control the intensity of a surface's specular highlight
        /// </summary>
        public ResourceName SpecularMapName
        {
            get { return m_SpecularMapName; }
            set
            {
                // Follows the same load and release rules as EmissiveMapName.
                if (IsValid)
                {
                    if (value.IsValid)
                    {
                        if (m_SpecularMap != null)
                        {
                            // Return when trying to load the same texture
                            if (value.FullName != m_SpecularMap.ResourceName.FullName)
                            {
                                Engine.Instance.ResourceMgr.ReleaseTexture(m_SpecularMap);
                                m_SpecularMap = Engine.Instance.ResourceMgr.LoadTexture(value);
                            }
                        }
                        else
                        {
                            m_SpecularMap = Engine.Instance.ResourceMgr.LoadTexture(value);
                        }
                    }
                    else if (m_SpecularMap != null)
                    {
                        Engine.Instance.ResourceMgr.ReleaseTexture(m_SpecularMap);
                        m_SpecularMap = null;
                    }
                }

                m_SpecularMapName = value;
            }
        }

        /// <summary>
        /// Gets the specular map used by this material 
        /// </summary>
        public Core.Texture SpecularMap { get { return m_SpecularMap; } }

        /// <summary>
        /// Multiplier to control the apparent brightness of highlights on the surface
        /// </summary>
        public float SpecularMultiplier { get { return m_fSpecularMultiplier; } set { m_fSpecularMultiplier = value; } }

        /// <summary>
        /// Power to the highlight intensity of the surface, which describes the sharpness of highlights
        /// </summary>
        public float SpecularPower { get { return m_fSpecularPower; } set { m_fSpecularPower = value; } }

        /// <summary>
        /// An offset for changing the UV coordinates of the texture
        /// </summary>
        protected Vector2 m_UVOffset = Vector2.Zero;
        public Vector2 UVOffset { get { return m_UVOffset; } set { m_UVOffset = value; } }

        public override bool Init(ResourceName resname)
        {
            // The resource must initialise first, because the texture setters below load only when
            // IsValid holds.
            m_bInit = base.Init(resname);
            if (m_bInit)
            {
                m_Shader = (RenderGBufferStdShader) Engine.Instance.ResourceMgr.LoadShader(
                        new ResourceName("Engine.Shaders.RenderGBufferStd"),
                        typeof(RenderGBufferStdShader));
                // The skin shader is requested only after the main shader loads; if either fails,
                // Init returns false.
                m_bInit = (m_Shader != null);
                if (m_bInit)
                {
                    m_SkinShader = (ShaderSkin) Engine.Instance.ResourceMgr.LoadShader(
                        new ResourceName("Engine.Shaders.RenderGBufferStdSkin"),
                        typeof(RenderGBufferStdSkinShader));
                    m_bInit = (m_SkinShader != null);
                }

                // Load standard textures
                if (m_bInit)
                {
                    // Self-assignment runs each setter now that the material is valid, so textures
                    // named before Init get loaded.
                    EmissiveMapName = m_EmissiveMapName;
                    DiffuseMapName = m_DiffuseMapName;
                    NormalMapName = m_NormalMapName;
                    SpecularMapName = m_SpecularMapName;
                }
            }
            return m_bInit;
        }

        public override void Dispose()
        {
            // Each texture is released here, and shaders afterwards in base.Dispose.
            if (m_EmissiveMap != null)
            {
                Engine.Instance.ResourceMgr.ReleaseTexture(m_EmissiveMap);
                m_EmissiveMap = null;
            }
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
            if (m_SpecularMap != null)
            {
                Engine.Instance.ResourceMgr.ReleaseTexture(m_SpecularMap);
                m_SpecularMap = null;
            }
            base.Dispose();
        }
    }
}
