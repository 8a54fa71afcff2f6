namespace VallaDor.UI
{
    using VallaDor.Game;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// UITutorialMsg class. UISprite with the capability of pausing the game.
    /// It is waiting for Button B to be pressed in order to be closed.
    /// </summary>
    public class UITutorialMsg : UISprite
    {
        /// <summary>
        /// Property PauseGame.
        /// </summary>
        public bool PauseGame
        {
            get
            {
                return m_bPauseGame;
            }

            set
            {
                m_bPauseGame = value;
            }
        }
        
        /// <summary>
        /// Indicates if should pause the game.
        /// </summary>
        protected bool m_bPauseGame;

        /// <summary>
        /// Button B is pressed.
        /// </summary>
        protected bool m_bButtonAPressed;

        /// <summary>
        /// Indicates that should been deleted.
        /// </summary>
        protected bool m_bPendingClose;

        /// <summary>
        /// Elapsed time while closing.
        /// </summary>
        protected float m_fElapsedTime;

        /// <summary>
        /// Initializes the object.
        /// </summary>
        public override void Init()
        {
            base.Init();
            GamePadState gamePadState = GamePad.GetState(Engine.Instance.GameInfo.ControllingPlayer);
            // Records whether B is already held when the message opens, so a press left over from
            // earlier input cannot close it at once.
            m_bButtonAPressed = gamePadState.IsButtonDown(Buttons.B);
        }

        /// <summary>
        /// Updates the sprite.
        /// </summary>
        /// <param name="fDeltaSeconds">Elapsed time.</param>
        /// <returns>False if object should be removed.</returns>
        public override bool Update(float fDeltaSeconds)
        {
            // The base update result is kept so the sprite still closes if the base asks for
            // removal.
            bool bRetVal = base.Update(fDeltaSeconds);

            m_fElapsedTime += fDeltaSeconds;

            if (m_bPendingClose)
            {
                // The message stays 0.5 seconds after the press before it is removed.
                if (m_fElapsedTime >= 0.5f)
                {
                    bRetVal = false;

                    // Only a message that paused play unpauses it; others leave the pause state
                    // alone.
                    if (m_bPauseGame)
                    {
                        BaseGame.GamePaused = false;
                    }
                }
            }
            else if (m_bPauseGame)
            {
                GamePadState gamePadState = GamePad.GetState(Engine.Instance.GameInfo.ControllingPlayer);
                // While the held press from opening is still down, only its release is tracked; a
                // close needs a fresh press after release.
                if (m_bButtonAPressed)
                {
                    m_bButtonAPressed = gamePadState.IsButtonDown(Buttons.B);
                }
                else
                {
                    m_bButtonAPressed = gamePadState.IsButtonDown(Buttons.B);

                    // A new press is accepted only after more than 0.5 seconds on screen, so a
                    // quick tap cannot dismiss the message before it is seen.
                    if (m_bButtonAPressed && m_fElapsedTime > 0.5f)
                    {
                        // The timer is reset so the close delay below counts from the press, not
                        // from opening.
                        m_fElapsedTime = 0.0f;

                        m_bPendingClose = true;
                        Engine.Instance.AudioMgr.PlayCue("Menu_Click");
                    }
                }
            }

            return bRetVal;
        }
    }
}
