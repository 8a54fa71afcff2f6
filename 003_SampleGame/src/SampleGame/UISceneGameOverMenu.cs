/*
 * Shows a GAME OVER title with Retry and Exit options bound to gamepad buttons A and B. Open
 * resets two timers. For the first half second Update draws an expanding, fading copy of the
 * title, and after two seconds it reveals the options and polls the controlling player's gamepad.
 * A button counts only when it goes down after having been seen up, so a press held across the
 * screen change is ignored. A choice sets SelectedOption, 1 for A and 0 for B, and makes Update
 * return false.
 */
using System;
using VallaDor.UI;
using VallaDor.Core;
using VallaDor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using VallaDor.Objects;

namespace SampleGame
{
    public class UISceneGameOverMenu : UIScene
    {
        /// <summary>
        /// Value of SelectedOption when B exits (A retries: 1).
        /// </summary>
        public enum UI_GAME_OVER_MENU
        {
            EXIT_TO_MAIN_MENU = 0
        }

        #region Fields
        // Member variables to store various UI controls
        private UITextureFontLabel m_MenuTitle;
        private UITextureFontLabel m_Retry;
        private UITextureFontLabel m_Exit;
        private UISprite m_SpriteA;
        private UISprite m_SpriteB;
        /// <summary>
        /// True while the button has been seen held; a choice is made only on a frame where it goes
        /// down after having been up.
        /// </summary>
        private bool m_bButtonAPressed;
        private bool m_bButtonBPressed;
        /// <summary>
        /// Grows at 0.5 per second; the options appear once it passes 1.0, two seconds after Open.
        /// </summary>
        private float m_fFlushTime;
        /// <summary>
        /// Grows at 2 per second; the fading title copy is drawn until it reaches 1, about half a
        /// second after Open.
        /// </summary>
        private float m_fSinOffset;
        private int m_iSelectedOption;
        public int SelectedOption
        {
            get { return m_iSelectedOption; }
            set { m_iSelectedOption = value; }
        }
        #endregion

        #region Constructors
        public UISceneGameOverMenu(Int32 viewWidth, Int32 viewHeight) 
            : base()
        {
            // Calculate the position for the first option entry.
            Vector2 position = new Vector2(viewWidth >> 1, viewHeight >> 1);

            // Create our fonts and textures.
            m_MenuTitle = new UITextureFontLabel();
            m_MenuTitle.Color = Color.LimeGreen;
            m_MenuTitle.Caption = "GAME OVER";
            m_MenuTitle.Location = new Vector2(position.X, position.Y);
            m_MenuTitle.CenterText = true;
            AddUIObject(m_MenuTitle);

            // Prepare and add the sprite that represents the controller A button
            m_SpriteA = new UISprite();
            m_SpriteA.TextureName = new VallaDor.Core.ResourceName("SampleGame.xboxControllerButtonA");
            m_SpriteA.Scale = 0.4f;
            m_SpriteA.Location = new Vector2(position.X + 64, position.Y + 96);
            m_SpriteA.Visible = false;
            AddUIObject(m_SpriteA);

            m_Retry = new UITextureFontLabel();
            m_Retry.Color = Color.WhiteSmoke;
            m_Retry.Caption = "Retry";
            // Retry sits 24 right of and 8 above the A sprite; Exit uses the same offsets from B.
            m_Retry.Location = new Vector2(m_SpriteA.Location.X + 24, m_SpriteA.Location.Y - 8);
            m_Retry.Visible = false;
            m_Retry.Scale = 0.8f;
            AddUIObject(m_Retry);

            // Prepare and add the sprite that represents the controller B button
            m_SpriteB = new UISprite();
            m_SpriteB.TextureName = new VallaDor.Core.ResourceName("SampleGame.xboxControllerButtonB");
            m_SpriteB.Scale = 0.4f;
            m_SpriteB.Location = new Vector2(position.X - 96, position.Y + 96);
            m_SpriteB.Visible = false;
            AddUIObject(m_SpriteB);

            m_Exit= new UITextureFontLabel();
            m_Exit.Color = Color.WhiteSmoke;
            m_Exit.Caption = "Exit";
            m_Exit.Location = new Vector2(m_SpriteB.Location.X + 24, m_SpriteB.Location.Y - 8);
            m_Exit.Visible = false;
            m_Exit.Scale = 0.8f;
            AddUIObject(m_Exit);
        }
        #endregion

        #region Methods
        public override void Open(View view)
        {
            base.Open(view);

            // Both timers reset so the title animation and the two-second delay replay each time
            // the scene opens.
            m_fFlushTime = 0;
            m_fSinOffset = 0;

            // Starting as pressed means a button still held from the previous screen must be
            // released before it can select anything.
            m_bButtonAPressed = true;
            m_bButtonBPressed = true;
        }

        public override bool Update(float fDeltaSeconds)
        {
            bool ret = base.Update(fDeltaSeconds);

            m_fFlushTime += 0.5f * fDeltaSeconds;

            if (m_fSinOffset < 1)
            {
                m_fSinOffset += 2 * fDeltaSeconds;
                // The copy uses alpha 0.5 * (1 - offset) and scale 1 + 2 * offset: at offset 0.25
                // that is alpha 0.375 at scale 1.5, ending transparent at scale 3.
                TextureFont.WriteTextCentered((int)m_MenuTitle.Location.X,
                    (int)m_MenuTitle.Location.Y,
                    m_MenuTitle.Caption,
                    new Color(m_MenuTitle.Color, 0.5f * (1 - MathHelper.Clamp(m_fSinOffset, 0, 1))),
                    1 + m_fSinOffset * 2);
            }

            // Input is read only when the base update returned true and the two-second delay has
            // passed.
            if (ret && m_fFlushTime > 1.0f)
            {
                m_SpriteA.Visible = true;
                m_SpriteB.Visible = true;
                m_Retry.Visible = true;
                m_Exit.Visible = true;

                SampleGameInfo gameInfo = (SampleGameInfo)Engine.Instance.GameInfo;
                // Only the controlling player's gamepad is polled, and the cast requires GameInfo
                // to be a SampleGameInfo.
                GamePadState gamepadState = GamePad.GetState(gameInfo.ControllingPlayer);

                if (m_bButtonAPressed)
                {
                    // Only records the current state, so holding A never selects; A must be
                    // released first.
                    m_bButtonAPressed = gamepadState.IsButtonDown(Buttons.A);
                }
                else
                {
                    // Check for exiting.
                    m_bButtonAPressed = gamepadState.IsButtonDown(Buttons.A);
                    if (m_bButtonAPressed)
                    {
                        ret = false;
                        m_iSelectedOption = 1;
                    }
                }

                // Check for control pressed
                if (m_bButtonBPressed)
                {
                    // Check for key releases
                    m_bButtonBPressed = gamepadState.IsButtonDown(Buttons.B);
                }
                else
                {
                    // Check for exiting.
                    m_bButtonBPressed = gamepadState.IsButtonDown(Buttons.B);
                    // B is checked after A, so if both are freshly pressed in the same frame
                    // SelectedOption ends as 0.
                    if (m_bButtonBPressed)
                    {
                        ret = false;
                        m_iSelectedOption = 0;
                    }
                }
            }
            // False means an option was chosen this frame or the base update returned false.
            return ret;
        }
        #endregion
    }
}
