/*
 * Holds the tunable parameters of a water surface material and manages the normal-map texture it
 * depends on. Init runs the base initialisation and loads the water shader from the engine
 * resource manager. It then reassigns the stored normal-map name, so the texture loads only after
 * the shader has loaded. The NormalMapName setter keeps at most one texture reference: it releases
 * the old one before loading a replacement, and releases it when given an invalid name. Update
 * accumulates elapsed seconds into Time, and Dispose releases the texture before the base cleanup.
 */
using VallaDor.Core;
using VallaDor.Shaders;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Materials
{
    public class MaterialWater: BaseMaterial
    {
        protected float m_fBumpHeight = 0.5f;
        protected Vector2 m_TextureScale = new Vector2(4.0f, 4.0f);
        protected Vector2 m_BumpSpeed = new Vector2(0.0f, 0.05f);
        protected float m_fFresnelBias = 0.025f;
        protected float m_fFresnelPower = 1.0f;
        protected Color m_DeepColor = new Color(0f, 0.4f, 0.5f);
        protected Color m_ShallowColor = new Color(0.55f, 0.75f, 0.75f);
        protected Color m_ReflectionColor = new Color(1f, 1f, 1f);
        protected float m_fReflectionAmount = 0.5f;
        protected float m_fWaterAmount = 0.5f;
        /// <summary>
        /// Starts as a default-constructed name; whether that name counts as valid decides if Init
        /// loads any texture.
        /// </summary>
        protected ResourceName m_NormalMapName = new ResourceName();
        protected VallaDor.Core.Texture m_NormalMap;
        
        /// <summary>
        /// Running total of the seconds passed to Update; nothing in this class resets it.
        /// </summary>
        protected float m_fTime;


        public float BumpHeight
        {
            get
            {
                return m_fBumpHeight;
            }
            set
            {
                m_fBumpHeight = value;
            }
        }

        public Vector2 BumpSpeed
        {
            get
            {
                return m_BumpSpeed;
            }
            set
            {
                m_BumpSpeed = value;
            }
        }

        public float FresnelBias
        {
            get
            {
                return m_fFresnelBias;
            }
            set
            {
                m_fFresnelBias = value;
            }
        }

        public float FresnelPower
        {
            get
            {
                return m_fFresnelPower;
            }
            set
            {
                m_fFresnelPower = value;
            }
        }

        public Color DeepColor
        {
            get
            {
                return m_DeepColor;
            }
            set
            {
                m_DeepColor = value;
            }
        }

        public Color ShallowColor
        {
            get
            {
                return m_ShallowColor;
            }
            set
            {
                m_ShallowColor = value;
            }
        }

        public Color ReflectionColor
        {
            get
            {
                return m_ReflectionColor;
            }
            set
            {
                m_ReflectionColor = value;
            }
        }

        public float ReflectionAmount
        {
            get { return m_fReflectionAmount; }
            set
            {
                m_fReflectionAmount = value;
            }
        }

        public float WaterAmount
        {
            get
            {
                return m_fWaterAmount;
            }
            set
            {
                m_fWaterAmount = value;
            }
        }

 

        public Vector2 TextureScale
        {
            get
            {
                return m_TextureScale;
            }
            set
            {
                m_TextureScale = value;
            }
        }

        public ResourceName NormalMapName
        {
            get { return m_NormalMapName; }

            set
            {
                // While the material is not yet valid, only the name is stored and no texture is
                // touched; Init later assigns the name back to itself to do the load.
                if (IsValid)
                {
                    if (value.IsValid)
                    {
                        if (m_NormalMap != null)
                        {
                            // The texture is reloaded only when the full name differs, so
                            // assigning the same name again keeps the current texture without a
                            // release and load pair.
                            if (value.FullName != m_NormalMap.ResourceName.FullName)
                            {
                                // The old texture is released before the load, so it is handed
                                // back even if the new load returns null.
                                Engine.Instance.ResourceMgr.ReleaseTexture(m_NormalMap);
                                m_NormalMap = Engine.Instance.ResourceMgr.LoadTexture(value);
                            }
                        }
                        else
                        {
                            m_NormalMap = Engine.Instance.ResourceMgr.LoadTexture(value);
                        }
                    }
                    else
                    {
                        if (m_NormalMap != null)
                        {
                            Engine.Instance.ResourceMgr.ReleaseTexture(m_NormalMap);
                            m_NormalMap = null;
                        }
                    }
                }

                // The name is stored in every branch, including an invalid name, so the getter
                // returns the last assigned value even when no texture is held.
                m_NormalMapName = value;
            }
        }

        public VallaDor.Core.Texture NormalMap
        {
            get { return m_NormalMap; }
        }

        public float Time
        {
            get
            {
                return m_fTime;
            }
        }

        public override bool Init(ResourceName resname)
        {
            m_bInit = base.Init(resname); // Call super-class Init method.

            if (m_bInit)
            {
                m_Shader =
                    (RenderGBufferWaterShader)
                    Engine.Instance.ResourceMgr.LoadShader(
                        new ResourceName("Engine.Shaders.RenderGBufferWaterMaterial"),
                        typeof (RenderGBufferWaterShader));
                // If the resource manager returns null, Init reports failure and no normal map is
                // loaded.
                m_bInit = (m_Shader != null);

                if (m_bInit)
                {
                    // This self-assignment runs the setter's load logic now that the shader has
                    // loaded.
                    NormalMapName = m_NormalMapName;
                }
            }

            return m_bInit;
        }

        public override void Dispose()
        {
            // The texture is released and nulled before base.Dispose, so a second Dispose call
            // does not release it again.
            if (m_NormalMap != null)
            {
                Engine.Instance.ResourceMgr.ReleaseTexture(m_NormalMap);
                m_NormalMap = null;
            }
            base.Dispose();
        }

        public override void Update(float fDeltaSeconds)
        {
            // Time has no wrap or reset; for example, 60 frames of 0.016 seconds each add 0.96.
            m_fTime += fDeltaSeconds;
        }
    }
}
