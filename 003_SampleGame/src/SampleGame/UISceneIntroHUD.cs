namespace SampleGame
{
    using VallaDor;
    using VallaDor.Core;
    using VallaDor.UI;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Class UISceneIntroHUD.
    /// </summary>
    public class UISceneIntroHUD : UIScene
    {
        /// <summary>
        /// Sprite for the skip intro text.
        /// </summary>
        private UISprite m_SkipSprite;

        /// <summary>
        /// Gets or sets value indicating to show skip intro or not.
        /// </summary>
        public bool ShowSkip
        {
            get
            {
                return m_bShowSkip;
            }

            set
            {
                m_bShowSkip = value;
                // The sprite may not exist yet while the field initializer runs, so the flag alone
                // is stored then.
                if (m_SkipSprite != null)
                {
                    m_SkipSprite.Visible = m_bShowSkip;
                }
            }
        }

        /// <summary>
        /// Value indicating to show skip intro or not.
        /// </summary>
        private bool m_bShowSkip = true;

        /// <summary>
        /// Constructor.
        /// </summary>
        public UISceneIntroHUD()
        {
            m_SkipSprite = new UISprite();
            m_SkipSprite.TextureName = new ResourceName("SampleGame.Icons");
            m_SkipSprite.UseSrcRect = true;
            m_SkipSprite.SrcRectangle = new Rectangle(0, 448, 256, 64);
            m_SkipSprite.Scale = 0.8f;
            // Copies the default of true so the prompt shows until told otherwise.
            m_SkipSprite.Visible = m_bShowSkip;

            AddUIObject(m_SkipSprite);
        }

        /// <summary>
        /// Update the scene.
        /// </summary>
        /// <param name="fDeltaSeconds">Elapsed time in seconds.</param>
        /// <returns>Return value indicating if must continue the update.</returns>
        public override bool Update(float fDeltaSeconds)
        {
            bool bRetVal = base.Update(fDeltaSeconds);
            if (bRetVal)
            {
                // Placed each update so the prompt follows viewport changes; the title safe area
                // keeps it clear of screen edges that can be cut off.
                Rectangle TitleSafeArea = m_OwnerView.Viewport.TitleSafeArea;

                // Skip sprite.
                m_SkipSprite.Location = new Vector2(TitleSafeArea.Left + (m_SkipSprite.SrcRectangle.Width >> 1), TitleSafeArea.Bottom - (m_SkipSprite.SrcRectangle.Height >> 1));
            }

            return bRetVal;
        }
    }
}
