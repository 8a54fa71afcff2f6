/*
 * UI element that draws one texture, whole or through a source rectangle, scaled, tinted and
 * placed at its scene location. The texture is loaded through the resource manager by the
 * TextureName setter, but only once the sprite has an owner scene. Before that only the name is
 * kept, and Init reapplies it so the load happens then. End releases the texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using VallaDor.Core;

namespace VallaDor.UI
{
    public class UISprite : UIObject
    {
        /// <summary>
        /// Name of the texture; it can be set before the sprite belongs to a scene.
        /// </summary>
        protected ResourceName m_TextureName = default(ResourceName);
        /// <summary>
        /// Null when no valid name is set or before loading; Draw then draws nothing.
        /// </summary>
        protected VallaDor.Core.Texture m_Texture = null;
        protected Color m_Color = Color.White;
        protected float m_fRotation = 0.0f;

        private Rectangle m_SrcRectangle = new Rectangle();
        /// <summary>
        /// Chooses between drawing m_SrcRectangle with rotation and drawing the whole texture.
        /// </summary>
        private bool m_bUseSrcRect = false;

        public ResourceName TextureName
        {
            get { return m_TextureName; }
            set
            {
                // Without an owner scene only the name is stored; Init calls this setter again to
                // load it.
                if (m_OwnerScene != null)
                {
                    // Reloads when the name changes, or when a valid name has no texture loaded
                    // yet.
                    bool bLoad = m_TextureName.FullName != value.FullName || (value.IsValid == true && m_Texture == null);
                    if (!bLoad && m_Texture != null)
                    {
                        // Also reloads if the loaded texture's own name does not match the
                        // requested one.
                        if (m_Texture.ResourceName.FullName != value.FullName)
                            bLoad = true;
                    }

                    if (bLoad)
                    {
                        // The old texture is released before any new load, even when the new name
                        // is invalid.
                        if (m_Texture != null)
                        {
                            Engine.Instance.ResourceMgr.ReleaseTexture(m_Texture);
                            m_Texture = null;
                        }
                        // An invalid name leaves the sprite without a texture.
                        if (value.IsValid == true)
                            m_Texture = Engine.Instance.ResourceMgr.LoadTexture(value);
                    }

                    m_TextureName = value;
                }
                else
                {
                    m_TextureName = value;
                }
            }
        }

        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
        
        public bool UseSrcRect
        {
            get { return m_bUseSrcRect; }
            set { m_bUseSrcRect = value; }

        }
        public Rectangle SrcRectangle
        {
            get { return m_SrcRectangle; }
            set { m_SrcRectangle = value; }
        }

        public float Rotation
        {
            get { return m_fRotation; }
            set { m_fRotation = value; }
        }

        public override void Init()
        {
            base.Init();
            // Reassigns the current name to run the setter, which loads the texture when the
            // sprite has an owner scene.
            this.TextureName = m_TextureName;
        }

        public override void End()
        {
            // Releases the texture through the resource manager so the setter or a later Init can
            // load it again.
            if (m_Texture != null)
            {
                Engine.Instance.ResourceMgr.ReleaseTexture(m_Texture);
                m_Texture = null;
            }

            base.End();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (m_Texture != null)
            {
                if (m_bUseSrcRect)
                {
                    // Destination size is the scale times the source rectangle, e.g. scale 2 with
                    // a 32×16 source gives 64×32.
                    int iWidth = (int)(m_fScale * m_SrcRectangle.Width);
                    int iHeight = (int)(m_fScale * m_SrcRectangle.Height);
                    Vector2 v = this.GetSceneLocation();
                    int iLocX = (int)v.X;
                    int iLocY = (int)v.Y;

                    // The origin is half the source rectangle, so the sprite is centered on its
                    // scene location and rotates about its center.
                    spriteBatch.Draw(m_Texture.XnaTexture, new Rectangle(iLocX, iLocY, iWidth, iHeight), m_SrcRectangle, m_Color, m_fRotation, new Vector2(m_SrcRectangle.Width >> 1, m_SrcRectangle.Height >> 1), SpriteEffects.None, 0.0f);
                }
                else
                {
                    // Uses the whole texture, scaled. Rotation is not applied on this path.
                    int iWidth = (int)(m_fScale * m_Texture.Width);
                    int iHeight = (int)(m_fScale * m_Texture.Height);
                    Vector2 v = this.GetSceneLocation();
                    // With no origin given, half the scaled size is subtracted to center the
                    // sprite, e.g. a width of 64 at x = 100 starts at x = 68.
                    int iLocX = (int)v.X - (iWidth >> 1);
                    int iLocY = (int)v.Y - (iHeight >> 1);

                    spriteBatch.Draw(m_Texture.XnaTexture, new Rectangle(iLocX, iLocY, iWidth, iHeight), m_Color);
                }
            }
        }
    }
}
