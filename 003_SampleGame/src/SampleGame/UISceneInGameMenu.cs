/*
 * Pause menu shown over gameplay and driven by the controlling player's gamepad. The constructor
 * builds every label and button sprite hidden. Each frame, Update detects A and B presses, then
 * runs one of four modes chosen by flags: closing, options, pending confirmation or the main list.
 * UpdateLabels makes the current mode's labels visible and animates the highlighted row. The show
 * and hide helpers switch between the main list, the confirmation prompt and the volume page.
 * Update returns false a quarter second after closing starts, with SelectedOption left holding the
 * chosen entry.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using VallaDor;
using VallaDor.Core;
using VallaDor.UI;
using VallaDor.Sequences;

#endregion

namespace SampleGame
{
    public class UISceneInGameMenu : UIScene
    {
        /// <summary>
        /// Main list entries in label order, as held in SelectedOption.
        /// </summary>
        public enum UI_GAME_MENU
        {
            /// <summary>
            /// Values 0 to 3 match the first four labels added to m_Labels; the fifth label, the
            /// exit entry, is handled as index 4 in Update.
            /// </summary>
            CONTINUE = 0,
            RESTART_LEVEL,
            RESTART_CHECKPOINT,
            OPTIONS
        }

        #region Fields

        // Flags
        private bool m_bClosing = false;
        /// <summary>
        /// Set when restart, checkpoint restart or exit is chosen. While it is set, Update only
        /// waits for A to confirm or B to go back, and the main labels stay hidden.
        /// </summary>
        private bool m_bPendingConfirm = false;
        /// <summary>
        /// True while the volume page is shown; m_iSelectedOption then indexes m_OptionsLabels
        /// instead of m_Labels.
        /// </summary>
        private bool m_bOptions = false;

        // Selected option index
        private int m_iSelectedOption = 0;

        // Button click offset
        private float m_fButtonTime = 0.0f;

        // Label text offsets
        private List<float> m_Offsets = new List<float>();

        // Seconds variables
        private float m_fSinOffset = 0.0f;
        /// <summary>
        /// Advances only in the main-list mode, and input there is ignored until it passes 0.25 s,
        /// so a button still down when the menu opens is consumed without acting.
        /// </summary>
        private float m_fElapsedTime = 0.0f;
        /// <summary>
        /// Counts up only after m_bClosing is set; Update keeps returning true until it reaches
        /// 0.25 s.
        /// </summary>
        private float m_fClosingTime = 0.0f;
        /// <summary>
        /// Starts true so that a Start button still held from opening the menu must be released and
        /// pressed again before it closes the menu.
        /// </summary>
        private bool m_bPausePressed = true;

        // Labels
        private List<UITextureFontLabel> m_Labels = new List<UITextureFontLabel>();
        /// <summary>
        /// Parallel lists: m_OptionsValues[i] is the value shown beside m_OptionsLabels[i], and
        /// UpdateLabels and the show/hide helpers index both with the same i, so they must keep the
        /// same length.
        /// </summary>
        private List<UITextureFontLabel> m_OptionsLabels = new List<UITextureFontLabel>();
        private List<UITextureFontLabel> m_OptionsValues = new List<UITextureFontLabel>();
        private UITextureFontLabel m_PauseTitle;
        private UITextureFontLabel m_ResumeGame;
        private UITextureFontLabel m_RestartLevel, m_RestartLevel2;
        private UITextureFontLabel m_Options;
        private UITextureFontLabel m_Exit;
        private UITextureFontLabel m_Ok, m_Cancel;
        private UITextureFontLabel m_ConfirmationLabel;
        private UITextureFontLabel m_MusicLabel, m_EffectsLabel;
        private UITextureFontLabel m_MusicVolume, m_EffectsVolume;

        // Sprites
        private bool m_bButtonAPressed = false, m_bButtonBPressed = false;
        private UISprite m_SpriteA, m_SpriteB;
        /// <summary>
        /// Set by any left or right step on the options page, even one the clamp leaves unchanged;
        /// it decides whether leaving the page writes the volumes to GameData.
        /// </summary>
        private bool m_bSaveOptions = false;

        #endregion

        #region Properties

        /// <summary>
        /// Its meaning depends on mode: an index into m_Labels on the main list, into
        /// m_OptionsLabels on the options page. After closing it is 0 for resume, Back or Start, or
        /// the confirmed entry 1, 2 or 4.
        /// </summary>
        public int SelectedOption { get { return m_iSelectedOption; } set { m_iSelectedOption = value; } }

        #endregion

        #region Constructors

        public UISceneInGameMenu( int viewWidth, int viewHeight )
        {
            // Integer halving of the view size, e.g. 1280x720 gives a centre of (640, 360), so the
            // first entry starts at y = 324 and each further one 24 px lower.
            Vector2 vCenter = new Vector2( (float)( viewWidth >> 1 ), (float)( viewHeight >> 1 ) );

            float fY = vCenter.Y * 0.9f;
            float fYStep = 24.0f;

            // Message label
            m_ConfirmationLabel = new UITextureFontLabel();
            // Shares its position with the first list entry; it is only made visible while the
            // main labels are hidden.
            m_ConfirmationLabel.Color = Color.WhiteSmoke;
            m_ConfirmationLabel.CenterText = true;
            m_ConfirmationLabel.Caption = "Exit to main menu?";
            m_ConfirmationLabel.Location = new Vector2( vCenter.X, fY );
            m_ConfirmationLabel.Scale = 0.7f;
            m_ConfirmationLabel.Visible = false;
            AddUIObject( m_ConfirmationLabel );

            // Pause title
            m_PauseTitle = new UITextureFontLabel();
            m_PauseTitle.Color = new Color( 0.0f, 1.0f, 0.0f, 1.0f );
            m_PauseTitle.CenterText = true;
            m_PauseTitle.Caption = "PAUSE";
            m_PauseTitle.Location = new Vector2( vCenter.X, ( viewHeight * 0.3f ) );
            m_PauseTitle.Scale = 0.8f;
            m_PauseTitle.Visible = false;
            AddUIObject( m_PauseTitle );

            // Resume game
            m_Offsets.Add( 0.0f );
            // Each main label gets a matching m_Offsets entry. The order of m_Labels fixes the
            // index Update switches on: 0 resume, 1 restart, 2 checkpoint, 3 options, 4 exit.
            // These starting positions are replaced by UpdateLabels on its first run.
            m_ResumeGame = new UITextureFontLabel();
            m_ResumeGame.Color = Color.WhiteSmoke;
            m_ResumeGame.CenterText = false;
            m_ResumeGame.Caption = "Resume game";
            m_ResumeGame.Location = new Vector2( vCenter.X, fY );
            m_ResumeGame.Scale = 0.7f;
            m_ResumeGame.Visible = false;
            AddUIObject( m_ResumeGame );
            m_Labels.Add( m_ResumeGame );
            fY += fYStep;

            // Restart level
            m_Offsets.Add( 0.0f );
            m_RestartLevel = new UITextureFontLabel();
            m_RestartLevel.Color = Color.WhiteSmoke;
            m_RestartLevel.CenterText = false;
            m_RestartLevel.Caption = "Restart level";
            m_RestartLevel.Location = new Vector2( vCenter.X, fY );
            m_RestartLevel.Scale = 0.7f;
            m_RestartLevel.Visible = false;
            AddUIObject( m_RestartLevel );
            m_Labels.Add( m_RestartLevel );
            fY += fYStep;

            // Restart level2
            m_Offsets.Add( 0.0f );
            m_RestartLevel2 = new UITextureFontLabel();
            m_RestartLevel2.Color = Color.WhiteSmoke;
            m_RestartLevel2.CenterText = false;
            m_RestartLevel2.Caption = "Start level from last checkpoint";
            m_RestartLevel2.Location = new Vector2( vCenter.X, fY );
            m_RestartLevel2.Scale = 0.7f;
            m_RestartLevel2.Visible = false;
            AddUIObject( m_RestartLevel2 );
            m_Labels.Add( m_RestartLevel2 );
            fY += fYStep;

            // Options
            m_Offsets.Add( 0.0f );
            m_Options = new UITextureFontLabel();
            m_Options.Color = Color.WhiteSmoke;
            m_Options.CenterText = false;
            m_Options.Caption = "Options";
            m_Options.Location = new Vector2( vCenter.X, fY );
            m_Options.Scale = 0.7f;
            m_Options.Visible = false;
            AddUIObject( m_Options );
            m_Labels.Add( m_Options );
            fY += fYStep;

            // Exit
            m_Offsets.Add( 0.0f );
            m_Exit = new UITextureFontLabel();
            m_Exit.Color = Color.WhiteSmoke;
            m_Exit.CenterText = false;
            m_Exit.Caption = "Exit to main menu";
            m_Exit.Location = new Vector2( vCenter.X, fY );
            m_Exit.Scale = 0.7f;
            m_Exit.Visible = false;
            AddUIObject( m_Exit );
            m_Labels.Add( m_Exit );
            fY += fYStep;

            // Sprite A
            m_SpriteA = new UISprite();
            m_SpriteA.TextureName = new ResourceName( "SampleGame.xboxControllerButtonA" );
            m_SpriteA.Location = new Vector2( viewWidth * 0.25f, viewHeight * 0.85f );
            m_SpriteA.Scale = 0.4f;
            m_SpriteA.Visible = false;
            AddUIObject( m_SpriteA );
            // OK
            m_Ok = new UITextureFontLabel();
            m_Ok.Color = Color.WhiteSmoke;
            m_Ok.Caption = "OK";
            // OK and Back captions sit 16 px to the right of and 4 px above their button sprite's
            // location.
            m_Ok.Location = new Vector2( m_SpriteA.Location.X + 16.0f, m_SpriteA.Location.Y - 4.0f );
            m_Ok.CenterText = false;
            m_Ok.Scale = 0.6f;
            m_Ok.Visible = false;
            AddUIObject( m_Ok );

            // Sprite B
            m_SpriteB = new UISprite();
            m_SpriteB.TextureName = new ResourceName( "SampleGame.xboxControllerButtonB" );
            m_SpriteB.Scale = 0.4f;
            m_SpriteB.Location = new Vector2( viewWidth * 0.75f, viewHeight * 0.85f );
            m_SpriteB.Visible = false;
            AddUIObject( m_SpriteB );
            // Back
            m_Cancel = new UITextureFontLabel();
            m_Cancel.Color = Color.WhiteSmoke;
            m_Cancel.Caption = "Back";
            m_Cancel.CenterText = false;
            m_Cancel.Scale = 0.6f;
            m_Cancel.Location = new Vector2( m_SpriteB.Location.X + 16.0f, m_SpriteB.Location.Y - 4.0f );
            m_Cancel.Visible = false;
            AddUIObject( m_Cancel );

            // Music volume label
            m_MusicLabel = new UITextureFontLabel();
            m_MusicLabel.Caption = "Music Volume:";
            m_MusicLabel.Visible = false;
            // Options rows sit at 35% of the width, the second 32 px below the first, with values
            // 192 px to the right and 4 px lower. UpdateLabels only recolours these and never
            // moves them.
            m_MusicLabel.Location = new Vector2( viewWidth * 0.35f, viewHeight * 0.4f );
            m_MusicLabel.CenterText = false;
            m_MusicLabel.Color = new Color( 0.35f, 0.35f, 0.35f );
            m_MusicLabel.Scale = 0.7f;
            AddUIObject( m_MusicLabel );
            m_OptionsLabels.Add( m_MusicLabel );
            // Music volume
            m_MusicVolume = new UITextureFontLabel();
            // These bar captions are overwritten from the audio manager by ShowOptionsLabels
            // whenever the page opens.
            m_MusicVolume.Caption = "IIIIIIIIII";
            m_MusicVolume.Visible = false;
            m_MusicVolume.Location = new Vector2( m_MusicLabel.Location.X + 192.0f, m_MusicLabel.Location.Y + 4.0f );
            m_MusicVolume.CenterText = false;
            m_MusicVolume.Color = new Color( 0.35f, 0.35f, 0.35f );
            m_MusicVolume.Scale = 0.7f;
            AddUIObject( m_MusicVolume );
            m_OptionsValues.Add( m_MusicVolume );

            // Effects volume label
            m_EffectsLabel = new UITextureFontLabel();
            m_EffectsLabel.Caption = "Effects Volume:";
            m_EffectsLabel.Visible = false;
            m_EffectsLabel.Location = new Vector2( viewWidth * 0.35f, m_MusicLabel.Location.Y + 32.0f );
            m_EffectsLabel.CenterText = false;
            m_EffectsLabel.Color = new Color( 0.35f, 0.35f, 0.35f );
            m_EffectsLabel.Scale = 0.7f;
            AddUIObject( m_EffectsLabel );
            m_OptionsLabels.Add( m_EffectsLabel );
            // Effects volume
            m_EffectsVolume = new UITextureFontLabel();
            m_EffectsVolume.Caption = "IIIII-----";
            m_EffectsVolume.Visible = false;
            m_EffectsVolume.Location = new Vector2( m_EffectsLabel.Location.X + 192.0f, m_EffectsLabel.Location.Y + 4.0f );
            m_EffectsVolume.CenterText = false;
            m_EffectsVolume.Color = new Color( 0.35f, 0.35f, 0.35f );
            m_EffectsVolume.Scale = 0.7f;
            AddUIObject( m_EffectsVolume );
            m_OptionsValues.Add( m_EffectsVolume );
        }

        #endregion


        #region Methods

        public override bool Update( float fDeltaSeconds )
        {
            // Once the base scene stops updating nothing below runs, and the final return is false
            // too.
            bool bRet = base.Update( fDeltaSeconds );

            if ( bRet )
            {
                GamePadState gpState = GamePad.GetState( Engine.Instance.GameInfo.ControllingPlayer );

                // Sprite A
                bool bButtonA = false;
                // Edge detection: bButtonA is true only on the frame A goes from up to down, so
                // holding A gives one press; B below works the same way. Both run in every mode,
                // so a press made while closing is still consumed.
                if ( m_bButtonAPressed )
                {
                    // Reset
                    m_bButtonAPressed = gpState.IsButtonDown( Buttons.A );
                }
                else
                {
                    // Detect change
                    m_bButtonAPressed = gpState.IsButtonDown( Buttons.A );
                    if ( m_bButtonAPressed )
                    {
                        bButtonA = true;
                    }
                }

                // Sprite B
                bool bButtonB = false;
                if ( m_bButtonBPressed )
                {
                    // Reset
                    m_bButtonBPressed = gpState.IsButtonDown( Buttons.B );
                }
                else
                {
                    // Detect change
                    m_bButtonBPressed = gpState.IsButtonDown( Buttons.B );
                    if ( m_bButtonBPressed )
                    {
                        bButtonB = true;
                    }
                }

                // Update time of previous click
                m_fButtonTime += fDeltaSeconds;

                // Closing
                if ( m_bClosing )
                {
                    // Update closing elapsed time
                    m_fClosingTime += fDeltaSeconds;
                }
                // Options
                else if ( m_bOptions )
                {
                    // Down
                    if ( gpState.IsButtonDown( Buttons.DPadDown ) || ( gpState.ThumbSticks.Left.Y < -0.5f ) )
                    {
                        // One repeat timer is shared by all directions: a held direction steps
                        // once per 0.25 s, and a step in one direction also delays the others.
                        if( m_fButtonTime >= 0.25f )
                        {
                            m_fButtonTime = 0.0f;
                            // Wraps around, so with two rows index 1 goes to 0.
                            m_iSelectedOption = ( m_iSelectedOption + 1 ) % m_OptionsLabels.Count;
                            Engine.Instance.AudioMgr.PlayCue( "Menu_Over" );
                        }
                    }

                    // Up
                    if ( gpState.IsButtonDown( Buttons.DPadUp ) || ( gpState.ThumbSticks.Left.Y > 0.5f ) )
                    {
                        if( m_fButtonTime >= 0.25f )
                        {
                            m_fButtonTime = 0.0f;
                            m_iSelectedOption--;
                            if ( m_iSelectedOption < 0 )
                            {
                                // Up from the first row wraps to the last.
                                m_iSelectedOption = m_OptionsLabels.Count - 1;
                            }
                            Engine.Instance.AudioMgr.PlayCue( "Menu_Over" );
                        }
                    }

                    // Right
                    if ( gpState.IsButtonDown( Buttons.DPadRight ) || ( gpState.ThumbSticks.Left.X > 0.5f ) )
                    {
                        if( m_fButtonTime >= 0.25f )
                        {
                            m_fButtonTime = 0.0f;
                            Engine.Instance.AudioMgr.PlayCue( "Menu_Over" );

                            // Music Volume
                            if ( m_iSelectedOption == 0 )
                            {
                                // Clamped to [0, 1], e.g. 0.95 + 0.1 = 1.05 becomes 1.0. Index 0
                                // is music and 1 is effects, matching the order of
                                // m_OptionsLabels.
                                Engine.Instance.AudioMgr.MusicVolume = MathHelper.Clamp( Engine.Instance.AudioMgr.MusicVolume + 0.1f, 0.0f, 1.0f );
                            }

                            // Effects Volume
                            if ( m_iSelectedOption == 1 )
                            {
                                Engine.Instance.AudioMgr.EffectsVolume = MathHelper.Clamp( Engine.Instance.AudioMgr.EffectsVolume + 0.1f, 0.0f, 1.0f );
                            }

                            m_bSaveOptions = true;

                            // Update music volume caption
                            m_MusicVolume.Caption = MainMenu.FormatVolumeString( Engine.Instance.AudioMgr.MusicVolume );
                            // Both captions are refreshed, whichever row changed.
                            m_EffectsVolume.Caption = MainMenu.FormatVolumeString( Engine.Instance.AudioMgr.EffectsVolume );
                        }
                    }

                    // Left
                    if ( gpState.IsButtonDown( Buttons.DPadLeft ) || ( gpState.ThumbSticks.Left.X < -0.5f ) )
                    {
                        if( m_fButtonTime >= 0.25f )
                        {
                            m_fButtonTime = 0.0f;
                            Engine.Instance.AudioMgr.PlayCue( "Menu_Over" );

                            // Music Volume
                            if ( m_iSelectedOption == 0 )
                            {
                                Engine.Instance.AudioMgr.MusicVolume = MathHelper.Clamp( Engine.Instance.AudioMgr.MusicVolume - 0.1f, 0.0f, 1.0f );
                            }

                            // Effects Volume
                            if ( m_iSelectedOption == 1 )
                            {
                                Engine.Instance.AudioMgr.EffectsVolume = MathHelper.Clamp( Engine.Instance.AudioMgr.EffectsVolume - 0.1f, 0.0f, 1.0f );
                            }

                            m_bSaveOptions = true;

                            // Update music volume caption
                            m_MusicVolume.Caption = MainMenu.FormatVolumeString( Engine.Instance.AudioMgr.MusicVolume );
                            m_EffectsVolume.Caption = MainMenu.FormatVolumeString( Engine.Instance.AudioMgr.EffectsVolume );
                        }
                    }

                    // Return
                    if ( bButtonB )
                    {
                        // Back from options restores the main list and selects index 3, so the
                        // Options entry stays highlighted. The volumes are saved only if a step
                        // was made.
                        m_bOptions = false;
                        ShowMainMenuLabels();
                        HideOptionsLabels();
                        m_PauseTitle.Caption = "PAUSE";
                        m_Ok.Visible = true;
                        m_SpriteA.Visible = true;
                        m_iSelectedOption = 3;

                        // Save options?
                        if ( m_bSaveOptions )
                        {
                            m_bSaveOptions = false;

                            GameData.SetMusicVolume( Engine.Instance.AudioMgr.MusicVolume );
                            GameData.SetEffectsVolume( Engine.Instance.AudioMgr.EffectsVolume );

                            GameData.Save();
                        }
                    }

                    // When B has just left the options page, this already draws the main list.
                    UpdateLabels( fDeltaSeconds );
                }
                // Pending confirmation
                else if ( m_bPendingConfirm )
                {
                    // Yes
                    if ( bButtonA )
                    {
                        // Exit level
                        m_bClosing = true;

                        // Play selection
                        Engine.Instance.AudioMgr.PlayCue( "Menu_Click" );

                        // No more pending confirmation
                        m_bPendingConfirm = false;
                    }
                    // No
                    else if ( bButtonB )
                    {
                        // Clear time
                        m_fButtonTime = 0.0f;

                        // No more pending confirmation
                        m_bPendingConfirm = false;
                        // Cancelling resets the repeat timer, so navigation waits 0.25 s. The
                        // prompt is hidden before the main labels come back.
                        m_ConfirmationLabel.Visible = false;

                        // Play cancel sound
                        Engine.Instance.AudioMgr.PlayCue( "Menu_Cancelar" );

                        // Confirming with A above only sets m_bClosing and keeps
                        // m_iSelectedOption, so the confirmed entry (1, 2 or 4) remains readable
                        // through SelectedOption.
                        ShowMainMenuLabels();
                    }
                }
                else
                {
                    // Update elapsed time
                    m_fElapsedTime += fDeltaSeconds;

                    // Menu loaded for some time?
                    if ( m_fElapsedTime > 0.25f )
                    {
                        // Down
                        if ( gpState.IsButtonDown( Buttons.DPadDown ) || ( gpState.ThumbSticks.Left.Y < -0.5f ) )
                        {
                            if( m_fButtonTime >= 0.25f )
                            {
                                m_fButtonTime = 0.0f;
                                // Wraps over the five entries, so 4 goes to 0.
                                m_iSelectedOption = ( m_iSelectedOption + 1 ) % m_Labels.Count;
                                Engine.Instance.AudioMgr.PlayCue( "Menu_Over" );
                            }
                        }

                        // Up
                        if ( gpState.IsButtonDown( Buttons.DPadUp ) || ( gpState.ThumbSticks.Left.Y > 0.5f ) )
                        {
                            if( m_fButtonTime >= 0.25f )
                            {
                                m_fButtonTime = 0.0f;
                                m_iSelectedOption--;
                                if ( m_iSelectedOption < 0 )
                                {
                                    // Up from 0 wraps to the last entry, 4.
                                    m_iSelectedOption = m_Labels.Count - 1;
                                }
                                Engine.Instance.AudioMgr.PlayCue( "Menu_Over" );
                            }
                        }

                        // Return
                        if ( bButtonB )
                        {
                            {
                                // Exit level
                                m_bClosing = true;
                                // B on the main list closes the menu like Resume, with the
                                // selection reset to 0.
                                m_iSelectedOption = 0;

                                // Play cancel sound
                                Engine.Instance.AudioMgr.PlayCue( "Menu_Cancelar" );
                            }
                        }

                        // Selection
                        if ( bButtonA )
                        {
                            // Restart, checkpoint and exit only open a confirmation here; the
                            // pending-confirmation branch decides on a later frame.
                            if ( m_iSelectedOption == 0 )
                            {
                                // Resume game
                                m_bClosing = true;
                            }
                            else if ( m_iSelectedOption == 1 )
                            {
                                // Restart level
                                m_bPendingConfirm = true;
                                m_ConfirmationLabel.Caption = "Restart level?";
                                m_ConfirmationLabel.Visible = true;
                                HideMainMenuLabels();
                            }
                            else if ( m_iSelectedOption == 2 )
                            {
                                // Select start level from last checkpoint
                                m_bPendingConfirm = true;
                                m_ConfirmationLabel.Caption = "Restart level from last checkpoint?";
                                m_ConfirmationLabel.Visible = true;
                                HideMainMenuLabels();
                            }
                            else if ( m_iSelectedOption == 3 )
                            {
                                // Options
                                m_bOptions = true;
                                HideMainMenuLabels();
                                ShowOptionsLabels();
                                m_PauseTitle.Caption = "OPTIONS";
                                m_Ok.Visible = false;
                                m_SpriteA.Visible = false;
                                // The selection moves to the first options row, music volume.
                                m_iSelectedOption = 0;
                            }
                            else if ( m_iSelectedOption == 4 )
                            {
                                // Exit level
                                m_bPendingConfirm = true;
                                m_ConfirmationLabel.Caption = "Exit to main menu?";
                                m_ConfirmationLabel.Visible = true;
                                HideMainMenuLabels();
                            }

                            // Play selection sound
                            Engine.Instance.AudioMgr.PlayCue( "Menu_Click" );
                        }

                        // Pause pressed to close
                        if ( m_bPausePressed )
                        {
                            // Reset
                            m_bPausePressed = gpState.IsButtonDown( Buttons.Start );
                        }
                        else
                        {
                            // Detect change
                            m_bPausePressed = gpState.IsButtonDown( Buttons.Start );
                            // A fresh Start press closes the menu as a resume.
                            if ( m_bPausePressed )
                            {
                                m_bClosing = true;
                                m_iSelectedOption = 0;
                            }
                        }

                        // UpdateLabels re-shows every main label, so it is skipped once a
                        // confirmation opens or closing starts; otherwise the labels just hidden
                        // would reappear.
                        if ( !m_bPendingConfirm && !m_bClosing )
                        {
                            UpdateLabels( fDeltaSeconds );
                        }
                    }
                }
            }

            // Keeps the scene alive for 0.25 s after closing begins; e.g. at 60 fps it returns
            // true for about 15 more frames, then false.
            return ( bRet && ( !m_bClosing || ( m_fClosingTime < 0.25f ) ) );
        }

        #endregion

        #region Private methods
        //--------------------------------------------------------------------------------------------------
        /// <summary>
        /// Menu label updater.
        /// </summary>
        private void UpdateLabels( float fDeltaSeconds )
        {
            // With no owner view, no label is shown, moved or recoloured.
            if ( m_OwnerView != null )
            {
                Vector2 vCenter = new Vector2( (float)( m_OwnerView.Width >> 1 ), (float)( m_OwnerView.Height >> 1 ) );

                // The main list is laid out from 80% of the view centre, e.g. (512, 288) for
                // 1280x720, with 24 px per row.
                float fX = vCenter.X * 0.8f;
                float fY = vCenter.Y * 0.8f;

                float fDeltaPos = fDeltaSeconds * 5.0f;
                float fDeltaOffset = fDeltaSeconds * 100.0f;

                // Grows by 5 radians per second; since |sin| repeats every π, the highlight pulses
                // about every 0.63 s.
                m_fSinOffset += 5.0f * fDeltaSeconds;

                if ( !m_bOptions )
                {
                    // Setting these visible each frame is what first reveals the menu, since the
                    // constructor creates everything hidden.
                    m_PauseTitle.Visible = true;
                    m_Cancel.Visible = true;
                    m_SpriteB.Visible = true;
                    m_Ok.Visible = true;
                    m_SpriteA.Visible = true;

                    // Main menu options messages
                    for ( int i = 0; i < m_Labels.Count; ++i )
                    {
                        // Color
                        Color labelColor = m_Labels[i].Color;
                        Vector3 v3Color = labelColor.ToVector3();

                        if ( m_iSelectedOption == i )
                        {
                            // The selected row pulses between grey 0.25 and white and slides left
                            // at 100 px/s, up to 16 px.
                            v3Color = Vector3.Lerp( new Vector3( 0.25f, 0.25f, 0.25f ), new Vector3( 1.0f, 1.0f, 1.0f ), (float)Math.Abs( Math.Sin( m_fSinOffset ) ) );
                            m_Offsets[i] = MathHelper.Clamp( m_Offsets[i] - fDeltaOffset, -16.0f, 0.0f );
                        }
                        else
                        {
                            // Unselected rows fade toward grey 0.35 by a factor of 5 times the
                            // frame time (about 0.08 per frame at 60 fps) and slide back to offset
                            // 0.
                            v3Color = Vector3.Lerp( v3Color, new Vector3( 0.35f, 0.35f, 0.35f ), fDeltaPos );
                            m_Offsets[i] = MathHelper.Clamp( m_Offsets[i] + fDeltaOffset, -16.0f, 0.0f );
                        }

                        // Show label
                        m_Labels[i].Visible = true;
                        // Only RGB changes; alpha is kept by converting the byte A back to the 0-1
                        // range.
                        m_Labels[i].Color = new Color( new Vector4( v3Color, m_Labels[i].Color.A / 255.0f ) );

                        // Update position
                        m_Labels[i].Location = new Vector2( fX + m_Offsets[i], fY );

                        // Next message
                        fY += 24.0f;
                    }
                }
                else
                {
                    // Options messages
                    for ( int i = 0; i < m_OptionsLabels.Count; ++i )
                    {
                        // Color
                        Color labelColor = m_OptionsLabels[i].Color;
                        Vector3 v3Color = labelColor.ToVector3();

                        // Selected label
                        if ( m_iSelectedOption == i )
                        {
                            v3Color = Vector3.Lerp( new Vector3( 0.25f, 0.25f, 0.25f ), new Vector3( 1.0f, 1.0f, 1.0f ), (float)Math.Abs( Math.Sin( m_fSinOffset ) ) );
                        }
                        // Unselected label
                        else
                        {
                            v3Color = Vector3.Lerp( v3Color, new Vector3( 0.35f, 0.35f, 0.35f ), fDeltaPos );
                        }

                        m_OptionsLabels[i].Color = new Color( new Vector4( v3Color, m_OptionsLabels[i].Color.A / 255.0f ) );
                        // The value text takes the same colour as its label.
                        m_OptionsValues[i].Color = new Color( new Vector4( v3Color, m_OptionsValues[i].Color.A / 255.0f ) );
                    }
                }
            }
        }

        private void ShowMainMenuLabels()
        {
            // Restore labels
            for ( int i = 0; i < m_Labels.Count; ++i )
            {
                m_Labels[i].Visible = true;
            }
        }

        /// <summary>
        /// Hides only the five list entries; the title, OK/Back captions and sprites stay as they
        /// are around the confirmation prompt or options page.
        /// </summary>
        private void HideMainMenuLabels()
        {
            // Hide labels
            for ( int i = 0; i < m_Labels.Count; ++i )
            {
                m_Labels[i].Visible = false;
            }
        }

        private void ShowOptionsLabels()
        {
            // Show options
            for ( int i = 0; i < m_OptionsLabels.Count; ++i )
            {
                m_OptionsLabels[i].Visible = true;
                m_OptionsValues[i].Visible = true;
            }

            // Update music volume caption
            m_MusicVolume.Caption = MainMenu.FormatVolumeString( Engine.Instance.AudioMgr.MusicVolume );
            // Captions are rebuilt from the current audio volumes each time the page opens.
            m_EffectsVolume.Caption = MainMenu.FormatVolumeString( Engine.Instance.AudioMgr.EffectsVolume );
        }

        private void HideOptionsLabels()
        {
            // Hide options
            for ( int i = 0; i < m_OptionsLabels.Count; ++i )
            {
                m_OptionsLabels[i].Visible = false;
                m_OptionsValues[i].Visible = false;
            }
        }
        #endregion
    }
}
