/*
 * Builds the end-of-level screen. The constructor lays out the fixed result labels once: score,
 * time grade, best scores and nut count. A three-entry menu of Continue, Replay and Exit starts
 * hidden. Open checks whether the level after the current map is locked and, if so, keeps Continue
 * hidden and preselects Replay. Each Update reads the controlling player's gamepad and moves the
 * selection with the D-pad or left stick; after a quarter second it also calls UpdateLabels, which
 * reveals, animates and places the menu entries. A fresh press of A makes Update return false,
 * with SelectedOption holding the chosen entry index.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor;
using VallaDor.Audio;
using VallaDor.UI;
using VallaDor.Core;
using Microsoft.Xna.Framework.Input;

namespace SampleGame
{
    /// <summary>
    /// Menu opened at the end of a level
    /// </summary>
    public class LevelCompletedMenu : UIScene
    {
        /// <summary>
        /// Entries in label order, as held in SelectedOption.
        /// </summary>
        public enum VALID_OPTIONS
        {
            NEXT_LEVEL = 0,
            RESTART_LEVEL
        }

        /// <summary>
        /// Gets/sets the current selected option in the menu
        /// </summary>
        public int SelectedOption
        {
            get { return m_iSelectedOption; }
            set { m_iSelectedOption = value; }
        }

        // Members
        private int m_iSelectedOption;
        /// <summary>
        /// Seconds since the last selection move; a move needs at least 0.25 here, which sets the
        /// repeat rate while the stick or D-pad is held.
        /// </summary>
        private float m_fButtonTime;
        /// <summary>
        /// Phase in radians for the selected label's brightness pulse, advanced 5 per second in
        /// UpdateLabels.
        /// </summary>
        private float m_fSinOffset;
        /// <summary>
        /// Seconds since the menu began updating; navigation, selection and label animation all
        /// wait until it exceeds 0.25.
        /// </summary>
        private float m_fElapsedTime;
        /// <summary>
        /// A-button state from the previous frame, so a held button counts as one press only.
        /// </summary>
        private bool m_bButtonAPressed;
        /// <summary>
        /// Set in Open when the following level is locked; index 0 (Continue) is then skipped in
        /// navigation and never made visible.
        /// </summary>
        private bool m_bNextLevelLocked;
        /// <summary>
        /// Per-label horizontal slide in pixels, kept in [-16, 0] and matched to m_Labels by index.
        /// </summary>
        private List<float> m_Offsets = new List<float>();
        /// <summary>
        /// Menu entries in selection order: 0 Continue, 1 Replay, 2 Exit.
        /// </summary>
        private List<UITextureFontLabel> m_Labels = new List<UITextureFontLabel>();

        // UI
        private UITextureFontLabel m_Title;
        private UITextureFontLabel m_Continue;
        private UITextureFontLabel m_Replay;
        private UITextureFontLabel m_Exit;
        private UITextureFontLabel m_Ok;
        private UITextureFontLabel m_Time;
        private UITextureFontLabel m_Score;
        private UITextureFontLabel m_YourBestScore;
        private UITextureFontLabel m_AbsoluteBestScore;
        private UITextureFontLabel m_Nuts;
        private UISprite m_SpriteA;
        private UISprite m_NutIcon;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LevelCompletedMenu(int viewWidth, int viewHeight, int currentScore, int timeBonus, TimeSpan currentTime, int levelBestScore, int levelAbsoluteBestScoreValue, string levelAbsoluteBestScoreName, bool bNewAbsoluteBestScore, int levelNuts)
        {
            // Setup data
            SampleGameInfo gameInfo = (SampleGameInfo)Engine.Instance.GameInfo;
            // View centre by integer halving, e.g. 1280x720 gives (640, 360); menu labels start at
            // this height but UpdateLabels later moves them.
            Vector2 v2Pos = new Vector2(viewWidth >> 1, viewHeight >> 1);
            float fPosY = v2Pos.Y;
            float fSpaceY = 24f;

            // Create title
            m_Title = new UITextureFontLabel();
            m_Title.Color = new Color(0f, 1f, 0f, 1f);
            m_Title.CenterText = true;
            m_Title.Caption = "LEVEL COMPLETED";
            m_Title.Location = new Vector2(v2Pos.X, viewHeight * 0.15f);
            m_Title.Scale = 1f;
            m_Title.Visible = true;
            AddUIObject(m_Title);

            // Create score
            m_Score = new UITextureFontLabel();
            m_Score.Color = Color.WhiteSmoke;
            m_Score.CenterText = true;
            m_Score.Location = new Vector2(v2Pos.X, m_Title.Location.Y + 56f);
            m_Score.Scale = 0.9f;
            m_Score.Visible = true;
            m_Score.Caption = "Level Score: " + currentScore.ToString();
            AddUIObject(m_Score);

            // Create time
            m_Time = new UITextureFontLabel();
            m_Time.Color = Color.WhiteSmoke;
            m_Time.CenterText = true;
            m_Time.Location = new Vector2(v2Pos.X, m_Score.Location.Y + 32f);
            m_Time.Scale = 0.7f;
            m_Time.Visible = true;
            AddUIObject(m_Time);
            m_Time.Caption = "Time: " + UISceneInGameHUD.GetTimeString(currentTime);
            // timeBonus picks the grade: 0, 1 and 2 add bonus A, B or C from the game info, in
            // shades running from green to red, while any other value shows only the time in dark
            // red.
            if (timeBonus == 0)
            {
                m_Time.Caption += "    Score +" + gameInfo.TimeBonusA.ToString() + " A";
                m_Time.Color = new Color(0f, 0.75f, 0f);
            }
            else if (timeBonus == 1)
            {
                m_Time.Caption += "    Score +" + gameInfo.TimeBonusB.ToString() + " B";
                m_Time.Color = new Color(0.75f, 0.3f, 0f);
            }
            else if (timeBonus == 2)
            {
                m_Time.Caption += "    Score +" + gameInfo.TimeBonusC.ToString() + " C";
                m_Time.Color = new Color(0.75f, 0f, 0f);
            }
            else
                m_Time.Color = new Color(0.5f, 0f, 0f);

            // Create best scores
            m_YourBestScore = new UITextureFontLabel();
            m_YourBestScore.Color = Color.WhiteSmoke;
            m_YourBestScore.CenterText = true;
            m_YourBestScore.Location = new Vector2(v2Pos.X, m_Time.Location.Y + 40f);
            m_YourBestScore.Scale = 0.7f;
            m_YourBestScore.Visible = true;
            AddUIObject(m_YourBestScore);
            m_AbsoluteBestScore = new UITextureFontLabel();
            m_AbsoluteBestScore.CenterText = true;
            m_AbsoluteBestScore.Location = new Vector2(v2Pos.X, m_YourBestScore.Location.Y + 32f);
            m_AbsoluteBestScore.Scale = 0.7f;
            m_AbsoluteBestScore.Visible = true;
            AddUIObject(m_AbsoluteBestScore);

            // On a new absolute record the upper line shows levelBestScore as the new record, and
            // the stored record value and name are not displayed.
            if (bNewAbsoluteBestScore)
            { 
                m_AbsoluteBestScore.Color = Color.Orange;
                m_AbsoluteBestScore.Caption = "CONGRATULATIONS!";
                m_YourBestScore.Caption = "New level absolute best score: " + levelBestScore.ToString();
            }
            else
            {
                m_AbsoluteBestScore.Color = Color.WhiteSmoke;
                m_AbsoluteBestScore.Caption = "Absolute best score in this level: " + levelAbsoluteBestScoreValue.ToString() + "  (" + levelAbsoluteBestScoreName + ")";
                m_YourBestScore.Caption = "Your best score in this level: " + levelBestScore.ToString();
            }

            m_NutIcon = new UISprite();
            m_NutIcon.TextureName = new ResourceName("SampleGame.Icons");
            m_NutIcon.Location = new Vector2(v2Pos.X * 0.95f, m_AbsoluteBestScore.Location.Y + 48.0f);
            m_NutIcon.Scale = 0.35f;
            m_NutIcon.Visible = true;
            m_NutIcon.UseSrcRect = true;
            // Only the top-left 128x128 cell of the icon texture is drawn, scaled to 0.35.
            m_NutIcon.SrcRectangle = new Rectangle(0, 0, 128, 128);
            AddUIObject(m_NutIcon);

            m_Nuts = new UITextureFontLabel();
            m_Nuts.Color = new Color(1f, 1f, 1f);
            m_Nuts.CenterText = true;
            m_Nuts.Location = new Vector2(m_NutIcon.Location.X + 52f, m_AbsoluteBestScore.Location.Y + 52f);
            m_Nuts.Scale = 0.7f;
            m_Nuts.Visible = true;
            // The collected count is shown against a fixed total of 4.
            m_Nuts.Caption = levelNuts.ToString() + " / 4";
            AddUIObject(m_Nuts);

            // Menu labels

            // Label 0
            m_Offsets.Add(0f);

            m_Continue = new UITextureFontLabel();
            m_Continue.Color = Color.WhiteSmoke;
            m_Continue.CenterText = false;
            m_Continue.Caption = "Continue";
            m_Continue.Location = new Vector2(v2Pos.X, fPosY);
            m_Continue.Scale = 0.7f;
            // Menu entries start hidden; UpdateLabels shows them once the quarter-second delay has
            // passed, which lets Continue stay hidden when the next level is locked.
            m_Continue.Visible = false;
            AddUIObject(m_Continue);
            m_Labels.Add(m_Continue);
            fPosY += fSpaceY;

            // Label 1
            m_Offsets.Add(0f);

            m_Replay = new UITextureFontLabel();
            m_Replay.Color = Color.WhiteSmoke;
            m_Replay.CenterText = false;
            m_Replay.Caption = "Replay";
            m_Replay.Location = new Vector2(v2Pos.X, fPosY);
            m_Replay.Scale = 0.7f;
            m_Replay.Visible = false;
            AddUIObject(m_Replay);
            m_Labels.Add(m_Replay);
            fPosY += fSpaceY;

            // Label 2
            m_Offsets.Add(0f);

            m_Exit = new UITextureFontLabel();
            m_Exit.Color = Color.WhiteSmoke;
            m_Exit.CenterText = false;
            m_Exit.Caption = "Exit to main menu";
            m_Exit.Location = new Vector2(v2Pos.X, fPosY);
            m_Exit.Scale = 0.7f;
            m_Exit.Visible = false;
            AddUIObject(m_Exit);
            m_Labels.Add(m_Exit);
            fPosY += fSpaceY;

            // Button A
            m_SpriteA = new UISprite();
            m_SpriteA.TextureName = new ResourceName("SampleGame.xboxControllerButtonA");
            m_SpriteA.Location = new Vector2(v2Pos.X, viewHeight * 0.85f);
            m_SpriteA.Scale = 0.4f;
            m_SpriteA.Visible = true;
            AddUIObject(m_SpriteA);

            // Label Ok
            m_Ok = new UITextureFontLabel();
            m_Ok.Color = Color.WhiteSmoke;
            m_Ok.Caption = "OK";
            m_Ok.Location = new Vector2(m_SpriteA.Location.X + 16f, m_SpriteA.Location.Y - 4f);
            m_Ok.CenterText = false;
            m_Ok.Scale = 0.6f;
            m_Ok.Visible = true;
            AddUIObject(m_Ok);
        }

        /// <summary>
        /// Called to activate the scene
        /// </summary>
        public override void Open(View view)
        {
            base.Open(view);

            // Hide continue option if next level is locked
            SampleGameInfo gameInfo = (SampleGameInfo)Engine.Instance.GameInfo;
            // With no next map the lock flag keeps its current value, so on a first open Continue
            // stays visible and selected.
            string strNextMap = gameInfo.GetNextMapName(view.World.CurrentMap);
            if (strNextMap != null)
            {
                int iNextLevel = gameInfo.GetLevelIndex(strNextMap);
                m_bNextLevelLocked = GameData.IsLevelLocked(iNextLevel);
                if (m_bNextLevelLocked)
                {
                    m_Continue.Visible = false;
                }
            }

            // Select first visible option
            m_iSelectedOption = m_bNextLevelLocked ? 1 : 0;
        }

        /// <summary>
        /// Called to update the menu
        /// </summary>
        public override bool Update(float fDeltaSeconds)
        {
            // Dont update scene abort menu if signaled
            bool bUpdate = base.Update(fDeltaSeconds);

            // Handle pad
            if (bUpdate)
            {
                // Get game info
                SampleGameInfo gameInfo = (SampleGameInfo)Engine.Instance.GameInfo;
                GamePadState gamePadState = GamePad.GetState(gameInfo.ControllingPlayer);

                // Check for button A
                bool bSelect = false;
                // Edge detection: bSelect becomes true only on the frame A goes from up to down;
                // holding A afterwards does nothing more.
                if (m_bButtonAPressed)
                {
                    m_bButtonAPressed = gamePadState.IsButtonDown(Buttons.A);
                }
                else
                {
                    m_bButtonAPressed = gamePadState.IsButtonDown(Buttons.A);
                    if (m_bButtonAPressed)
                    {
                        bSelect = true;
                    }
                }
                m_fButtonTime += fDeltaSeconds;
                // Nothing reacts to input before 0.25 seconds; an A press that starts earlier is
                // recorded as held and is not acted on until A is released and pressed again.
                m_fElapsedTime += fDeltaSeconds;


                // Check for button changes
                if (m_fElapsedTime > 0.25f)
                {
                    // Moving down wraps 2 to 0; when locked, landing on 0 steps once more, so from
                    // Exit (2) the selection goes to Replay (1).
                    if (gamePadState.IsButtonDown(Buttons.DPadDown) || gamePadState.ThumbSticks.Left.Y < -0.5f)
                    {
                        if (m_fButtonTime >= 0.25f)
                        {
                            // Resetting the move timer here limits a held direction to one move
                            // per 0.25 seconds.
                            m_fButtonTime = 0f;
                            m_iSelectedOption = (m_iSelectedOption + 1) % m_Labels.Count;
                            if (m_bNextLevelLocked && m_iSelectedOption == 0)
                                m_iSelectedOption = (m_iSelectedOption + 1) % m_Labels.Count;
                            Engine.Instance.AudioMgr.PlayCue("Menu_Over");
                        }
                    }
                    if (gamePadState.IsButtonDown(Buttons.DPadUp) || gamePadState.ThumbSticks.Left.Y > 0.5f)
                    {
                        if (m_fButtonTime >= 0.25f)
                        {
                            m_fButtonTime = 0f;
                            // Moving up wraps 0 to 2; when locked, landing on 0 jumps to 2, so
                            // from Replay (1) the selection goes straight to Exit.
                            m_iSelectedOption--;
                            if (m_iSelectedOption < 0)
                            {
                                m_iSelectedOption = m_Labels.Count - 1;
                            }
                            if (m_bNextLevelLocked && m_iSelectedOption == 0)
                                m_iSelectedOption = m_Labels.Count - 1;
                            Engine.Instance.AudioMgr.PlayCue("Menu_Over");
                        }
                    }

                    // Check for chosen option
                    if (bSelect)
                    {
                        // Returning false reports the choice; SelectedOption already holds the
                        // index of the highlighted entry.
                        bUpdate = false;
                    }

                    // Update labels
                    UpdateLabels(fDeltaSeconds);
                }
            }
            return bUpdate;
        }

        // Helpers
        private void UpdateLabels(float fDeltaSeconds)
        {
            // Runs only once the scene has an owner view, whose size sets the layout.
            if (m_OwnerView != null)
            {
                Vector2 v2Pos = new Vector2(m_OwnerView.Width >> 1, m_OwnerView.Height >> 1);
                // Entries sit at 0.8 of the centre x and start at 1.3 of the centre y, 24 px
                // apart; for a 1280x720 view that is x 512 and y 468, 492 and 516 before offsets.
                float fPosX = v2Pos.X * 0.8f;
                float fPosY = v2Pos.Y * 1.3f;
                float fColorDelta = fDeltaSeconds * 5f;
                // Slide speed of 100 px per second, so reaching the full 16 px offset takes 0.16
                // s.
                float fOffsetDelta = fDeltaSeconds * 100f;

                // Update sin offset
                m_fSinOffset += 5f * fDeltaSeconds;

                // Iterate each label
                for (int i = 0; i < m_Labels.Count; i++)
                {
                    // Update colors and offsets
                    Vector3 v3Color = m_Labels[i].Color.ToVector3();
                    if (m_iSelectedOption == i)
                    {
                        // The selected entry pulses between grey 0.25 and white using |sin|, which
                        // repeats every pi/5 s (about 0.63 s) at 5 radians per second.
                        v3Color = Vector3.Lerp(new Vector3(0.25f, 0.25f, 0.25f), new Vector3(1, 1, 1), (float)Math.Abs(Math.Sin(m_fSinOffset)));
                        m_Offsets[i] = MathHelper.Clamp(m_Offsets[i] - fOffsetDelta, -16f, 0f);
                    }
                    else
                    {
                        // Other entries ease toward grey 0.35 by fDeltaSeconds*5 per frame (about
                        // 0.083 at 60 fps) and slide back to offset 0.
                        v3Color = Vector3.Lerp(v3Color, new Vector3(0.35f, 0.35f, 0.35f), fColorDelta);
                        m_Offsets[i] = MathHelper.Clamp(m_Offsets[i] + fOffsetDelta, -16f, 0f);
                    }

                    // Continue is left hidden and uncoloured when the next level is locked, though
                    // its position is still updated below.
                    if (i != 0 || !m_bNextLevelLocked)
                    {
                        m_Labels[i].Visible = true;
                        // Alpha is carried over from the current colour; only RGB is replaced.
                        m_Labels[i].Color = new Color(new Vector4(v3Color.X, v3Color.Y, v3Color.Z, m_Labels[i].Color.A / 255f));
                    }
                    
                    m_Labels[i].Location = new Vector2(fPosX + m_Offsets[i], fPosY);

                    fPosY += 24f;
                }
            }
        }
    }
}
