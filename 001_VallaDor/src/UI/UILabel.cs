/*
 * Draws a text caption with a named font at the label's scene location. It can centre the text on
 * that point horizontally, vertically or both, and can draw a shadow copy one unit right and down
 * before the main text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace VallaDor.UI
{
    /*! \brief Holds information about a basic Label
     *
     */
    public class UILabel : UIObject
    {
        /// <summary>
        /// NONE places the text's top-left corner at the location. XY centres on both axes, X
        /// centres only horizontally and Y centres only vertically.
        /// </summary>
        public enum ECenterTextMode : int
        {
            CENTERTEXT_NONE = 0,
            CENTERTEXT_XY = 1,
            CENTERTEXT_X = 2,
            CENTERTEXT_Y = 3
        }

        public UILabel()
        {
        }

        public string Caption { get { return m_Caption; } set { m_Caption = value; } }
        public string FontName { get { return m_FontName; } set { m_FontName = value; } }
        public Color Color { get { return m_Color; } set { m_Color = value; } }
        public bool Shadow { get { return m_bShadow; } set { m_bShadow = value; } }
        public Color ShadowColor { get { return m_ShadowColor; } set { m_ShadowColor = value; } }

        public ECenterTextMode CenterTextMode { get { return m_eCenterTextMode; } set { m_eCenterTextMode = value; } }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // An empty caption draws nothing and skips the font lookup.
            if(m_Caption.Length > 0)
            {
                SpriteFont font = Engine.Instance.GetFontByName(m_FontName);
                Vector2 drawPosition = GetSceneLocation();
                if(m_eCenterTextMode != ECenterTextMode.CENTERTEXT_NONE)
                {
                    Vector2 textBounds = font.MeasureString(m_Caption);
                    // Every mode but Y shifts left by half the width, so 100-unit-wide text at x
                    // 200 starts at x 150.
                    if(m_eCenterTextMode != ECenterTextMode.CENTERTEXT_Y)
                    {
                        drawPosition.X -= textBounds.X * 0.5f;
                    }
                    // Every mode but X shifts up by half the text height.
                    if(m_eCenterTextMode != ECenterTextMode.CENTERTEXT_X)
                    {
                        drawPosition.Y -= textBounds.Y * 0.5f;
                    }
                }
                if(m_bShadow)
                {
                    // The shadow is drawn first so the main text lands on top of it.
                    spriteBatch.DrawString(font, m_Caption, drawPosition + Vector2.One, m_ShadowColor);
                }
                spriteBatch.DrawString(font, m_Caption, drawPosition, m_Color);
            }
        }

        protected string m_Caption = "";
        protected string m_FontName = "";
        protected Color m_Color = Color.White;
        protected Color m_ShadowColor = Color.Black;

        /// <summary>
        /// New labels centre on both axes by default.
        /// </summary>
        protected ECenterTextMode m_eCenterTextMode = ECenterTextMode.CENTERTEXT_XY;

        protected bool m_bShadow = false;
    }
}
