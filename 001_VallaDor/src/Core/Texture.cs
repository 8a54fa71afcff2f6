using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Core
{
    /// <summary>
    /// General class to store a XNA texture
    /// </summary>
    public class Texture : Resource
    {
        #region Constants
        protected const String m_DefaultExtension = "dds";
        #endregion

        /// <summary>
        /// Stores the precached half pixel size
        /// </summary>
        private Vector2 m_PrecaledHalfPixelSize = Vector2.Zero;

        protected int m_TexWidth = 0;
        /// <summary>
        /// Texture width property
        /// </summary>
        public int Width { get { return m_TexWidth; } }

        protected int m_TexHeight = 0;
        /// <summary>
        /// Texture height property
        /// </summary>
        public int Height { get { return m_TexHeight; } }

        public Rectangle GfxRectangle { get { return new Rectangle(0, 0, m_TexWidth, m_TexHeight); } }

        /// <summary>
        /// Half a texel in UV space, set by CalcHalfPixelSize after a successful Init.
        /// </summary>
        public Vector2 HalfPixelSize { get { return m_PrecaledHalfPixelSize; } }

        protected Texture2D m_XnaTexture = null;
        /// <summary>
        /// Texture2D
        /// </summary>
        public Texture2D XnaTexture { get { return m_XnaTexture; } }

        protected String m_Error = null;
        /// <summary>
        /// True if the texture has been loaded
        /// </summary>
        public bool Valid { get { return m_bLoaded && m_XnaTexture != null; } }

        //has alpha
        protected bool m_bHasAlpha = false;
        public bool HasAlphaPixels { get { return m_bHasAlpha; } }

        /// <summary>
        /// Starts true; Valid also needs the XNA texture, and Dispose sets it to false.
        /// </summary>
        protected bool m_bLoaded = true;

        #region Public Methods

        /// <summary>
        /// Init resource data
        /// </summary>
        /// <param name="resname"></param>
        /// <returns></returns>
        public override bool Init(ResourceName resname)
        {
            m_bInit = base.Init(resname);
            if (m_bInit == true)
            {
                // Load returns false when the asset comes back null, and then no sizes or flags
                // are set.
                m_bInit = Load();
                if (m_bInit)
                {
                    // Sizes must be set before CalcHalfPixelSize, which divides by them.
                    m_TexWidth = m_XnaTexture.Width;
                    m_TexHeight = m_XnaTexture.Height;

                    //check if the image has alpha data
                    m_bHasAlpha = m_XnaTexture.Format == SurfaceFormat.Dxt5 || m_XnaTexture.Format == SurfaceFormat.Dxt3 ||
                                  m_XnaTexture.Format.ToString().StartsWith("A");

                    m_bLoaded = true;

                    //calculate the half pixel sixe
                    CalcHalfPixelSize();
                }
            }
            return m_bInit;
        }

        /// <summary>
        /// Release all resources
        /// </summary>
        public override void Dispose()
        {
            // The texture is nulled after disposal, so a second Dispose skips it.
            if (m_XnaTexture != null)
            {
                m_XnaTexture.Dispose();
                m_XnaTexture = null;
            }
            m_bLoaded = false;

            base.Dispose();
        }

        /// <summary>
        /// Loads the resource from drive
        /// </summary>
        /// <returns></returns>
        public bool Load()
        {
            //load the file
            m_XnaTexture = Engine.Instance.LoadAsset<Texture2D>(this.m_ResourceName.LoadPath);

            //the resource has been loaded properly?
            return m_XnaTexture != null;
        }

        public override String ToString()
        {
            return m_ResourceName.FullName;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Calculates the pixel half size
        /// </summary>
        protected void CalcHalfPixelSize()
        {
            // Example: 256 x 128 gives (1/512, 1/256).
            m_PrecaledHalfPixelSize = new Vector2(1.0f / m_TexWidth / 2.0f, 1.0f / m_TexHeight / 2.0f);
        }
        #endregion
    }
}
