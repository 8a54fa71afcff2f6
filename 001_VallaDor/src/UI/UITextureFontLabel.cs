#region Using Directives

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using VallaDor.Core;

#endregion Using Directives

namespace VallaDor.UI
{
    /// <summary>
    /// Texture font based text clas
    /// </summary>
    public class UITextureFontLabel : UIObject
    {
        #region Variables

        /// <summary>
        /// Caption starts empty rather than null so Draw can read its Length without a null check;
        /// setting Caption to null makes Draw throw.
        /// </summary>
        protected string  m_Caption     = "";
        protected string  m_FontName    = "";
        protected Color   m_Color       = Color.White;
        protected bool    m_bCenterText = false;

        #endregion Variables

        #region Accessors

        /// <summary>
        /// Get/Set the string to display in the UI
        /// </summary>
        public string Caption
        {
            get { return m_Caption; }
            set { m_Caption = value; }
        }

        /// <summary>
        /// Get/Set the text color
        /// </summary>
        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        /// <summary>
        /// Get/Set center text flag
        /// </summary>
        public bool CenterText
        {
            get { return m_bCenterText; }
            set { m_bCenterText = value; }
        }
        
        #endregion Accessors

        #region Methods

        /// <summary>
        /// Blit the object using the given sprite batch
        /// VallaDor parameters are used.
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch to use</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // An empty caption draws nothing, so the label can be hidden by clearing its text.
            if (m_Caption.Length > 0)
            {
                // Get location in scene
                Vector2 Loc = GetSceneLocation();

                // Blit text out
                if (m_bCenterText == true)
                {
                    // The scene location is truncated to whole pixels before it reaches the font
                    // writer, and the label's own scale is applied.
                    TextureFont.WriteTextCentered((int)Loc.X, (int)Loc.Y, m_Caption, m_Color, m_fScale);
                }
                else
                {
                    TextureFont.WriteText((int)Loc.X, (int)Loc.Y, m_Caption, m_Color, m_fScale);
                }
            }
        }

        #endregion Methods
    }
}
