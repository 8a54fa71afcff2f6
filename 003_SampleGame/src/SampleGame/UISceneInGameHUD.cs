/*
 * An in-game HUD scene that creates its sprites and labels once and seeds the score and timer
 * captions on Open. On each Update that needs drawing, it rebuilds the button prompts over world
 * objects projected to the screen, then animates the score and the timer. The displayed score
 * counts up toward the game-info score at 60 points per second while drawing a fading, growing
 * ghost copy as a pulse; the timer pulses once when the player's level timer starts. Update and
 * UpdateTime assume player 0 of the world is a SamplePlayerController and use it without a null
 * check.
 */
using VallaDor;
using VallaDor.UI;
using VallaDor.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace SampleGame
{
    public class UISceneInGameHUD : UIScene
    {
        #region members

        /// <summary>
        /// Sprite for X key
        /// </summary>
        private UISprite m_SpriteX;

        /// <summary>
        /// Sprite for Y key
        /// </summary>
        private UISprite m_SpriteY;

        /// <summary>
        /// Sprite for Right Trigger key
        /// </summary>
        private UISprite m_SpriteRT;

        /// <summary>
        /// Sprite for save
        /// </summary>
        private UISprite m_SaveIcon;

        /// <summary>
        /// Robot label
        /// </summary>
        private UITextureFontLabel m_LabelRobot;

        /// <summary>
        /// Contextual action label
        /// </summary>
        private UITextureFontLabel m_LabelContext;

        /// <summary>
        /// Score label
        /// </summary>
        private UITextureFontLabel m_LabelScore;

        /// <summary>
        /// Time label
        /// </summary>
        private UITextureFontLabel m_LabelTime;

        /// <summary>
        /// Time to show grab key
        /// </summary>
        private float m_fGrabMessageTime = 0f;

        /// <summary>
        /// Current fake score (for interpolation)
        /// </summary>
        private float m_fCurrentScore = 0f;

        /// <summary>
        /// Animation offset for score effects
        /// </summary>
        private float m_fScoreSinOffset = 0f;

        /// <summary>
        /// Animation offset for timer effects
        /// </summary>
        private float m_fTimerSinOffset = 0f;
        #endregion members

        #region constructor
        /// <summary>
        /// Every HUD element is built here and added to the scene. Update and the helpers only
        /// toggle visibility and move these elements; they are never recreated.
        /// </summary>
        public UISceneInGameHUD()
            :base()
        {
            m_SpriteX = new UISprite();
            m_SpriteX.TextureName = new ResourceName("SampleGame.xboxControllerButtonX");
            m_SpriteX.Scale = 0.5f;
            AddUIObject(m_SpriteX);
            {
                // The X and Y prompts get a scale animation ranging from 0.45 to 0.55 around their
                // 0.5 base scale. The braces scope each anim variable so the name can be reused.
                UIAnimationScale anim = new UIAnimationScale();
                anim.ScaleMinValue = 0.45f;
                anim.ScaleMaxValue = 0.55f;
                anim.Speed = 5.5f;
                m_SpriteX.AddAnimation(anim);
            }

            m_SpriteY = new UISprite();
            m_SpriteY.TextureName = new ResourceName("SampleGame.xboxControllerButtonY");
            m_SpriteY.Scale = 0.5f;
            AddUIObject(m_SpriteY);
            {
                UIAnimationScale anim = new UIAnimationScale();
                anim.ScaleMinValue = 0.45f;
                anim.ScaleMaxValue = 0.55f;
                anim.Speed = 5.5f;
                m_SpriteY.AddAnimation(anim);
            }

            m_SpriteRT = new UISprite();
            m_SpriteRT.TextureName = new ResourceName("SampleGame.Messages");
            m_SpriteRT.Scale = 0.7f;
            m_SpriteRT.UseSrcRect = true;
            // Only the 512x128 region at the top-left of the Messages texture is drawn.
            m_SpriteRT.SrcRectangle = new Rectangle(0, 0, 512, 128);
            AddUIObject(m_SpriteRT);

            m_LabelRobot = new UITextureFontLabel();
            m_LabelRobot.Color = Color.WhiteSmoke;
            m_LabelRobot.Scale = 0.65f;
            AddUIObject(m_LabelRobot);

            m_LabelContext = new UITextureFontLabel();
            m_LabelContext.Color = Color.WhiteSmoke;
            m_LabelContext.Scale = 0.65f;
            AddUIObject(m_LabelContext);

            m_LabelScore = new UITextureFontLabel();
            m_LabelScore.Color = Color.LimeGreen;
            // Seven zeros matches the seven-digit padding that Open and UpdateScore produce.
            m_LabelScore.Caption = "0000000";
            m_LabelScore.CenterText = true;
            m_LabelScore.Scale = 0.8f;
            AddUIObject(m_LabelScore);

            m_LabelTime = new UITextureFontLabel();
            m_LabelTime.Color = new Color(0f, 1f, 0f, 1f);
            m_LabelTime.Caption = "00:00:00";
            m_LabelTime.CenterText = true;
            m_LabelTime.Scale = 0.8f;
            AddUIObject(m_LabelTime);

            m_SaveIcon = new UISprite();
            m_SaveIcon.TextureName = new ResourceName("SampleGame.SaveIcon");
            m_SaveIcon.Scale = 0.5f;
            // The save icon stays hidden until BeginSave; EndSave hides it again.
            m_SaveIcon.Visible = false;
            AddUIObject(m_SaveIcon);
        }
        #endregion constructor

        #region methods
        /// <summary>
        /// Opens
        /// </summary>
        public override void Open(View view)
        {
            base.Open(view);
            SampleGameInfo sgi = (SampleGameInfo)Engine.Instance.GameInfo;
            // The caption is set right away so the first frame shows the current time. Visibility
            // is only updated when a world exists; otherwise the label keeps its previous
            // visibility.
            m_LabelTime.Caption = GetTimeString(sgi.CurrentTime);
            if (m_OwnerView.World != null)
            {
                SamplePlayerController spc = (SamplePlayerController)m_OwnerView.World.GetPlayer(0);
                if (spc != null)
                {
                    m_LabelTime.Visible = spc.IsLevelTimerStarted;
                }
            }
            // The count-up value snaps to the real score and the pulse is cleared, so opening the
            // scene does not animate from a stale score.
            m_fCurrentScore = sgi.CurrentScore;
            m_fScoreSinOffset = 0f;
            m_LabelScore.Caption = "";
            // The score is zero-padded to seven digits. For example, 1234 has length 4, so three
            // zeros are prepended to give "0001234". Scores longer than seven digits get no
            // padding.
            string tmp = ((int)m_fCurrentScore).ToString();
            int num = 7 - tmp.Length;
            while (num > 0)
            {
                num--;
                m_LabelScore.Caption += "0";
            }
            m_LabelScore.Caption += tmp;
        }

        /// <summary>
        /// Updates UI scene
        /// </summary>
        /// <param name="fDeltaSeconds"></param>
        /// <returns></returns>
        public override bool Update(float fDeltaSeconds)
        {
            // All HUD work happens only when the base scene reports that a draw is needed;
            // otherwise nothing is updated, including the grab timer.
            bool bNeedDraw = base.Update(fDeltaSeconds);
            if (bNeedDraw)
            {
                // Every prompt is hidden first and re-shown only if its condition holds this
                // frame. The grab timer is reset at the end unless a grab candidate was seen.
                bool bResetGrabMsgTime = true;
                m_SpriteX.Visible = false;
                m_SpriteY.Visible = false;
                m_SpriteRT.Visible = false;
                m_LabelRobot.Visible = false;
                m_LabelContext.Visible = false;

                // While a game-pausing tutorial message is present, all prompts stay hidden and
                // the grab timer resets.
                if (!HasTutorialMessages())
                {
                    SamplePlayerController spc = (SamplePlayerController)m_OwnerView.World.GetPlayer(0);

                    if (spc.Pawn != null)
                    {
                        if (spc.TransferCandidate != null)
                        {
                            m_SpriteX.Visible = true;
                            // The prompt anchor is projected from a point raised above the
                            // candidate's location by its cylinder height plus 64.
                            Vector3 pos = m_OwnerView.ProjectWorldLocation(
                                spc.TransferCandidate.Location + Vector3.Up * (spc.TransferCandidate.CylinderCollisionComponent.CylinderHeight + 64f));
                            m_SpriteX.Location = new Vector2(pos.X, pos.Y);

                            m_LabelRobot.Visible = true;
                            m_LabelRobot.Caption = "Control robot";
                            // The label sits 32 pixels right of and 4 pixels above the X sprite;
                            // screen Y grows downward.
                            m_LabelRobot.Location = m_SpriteX.Location + new Vector2(32f, -4f);
                        }

                        if (spc.ContextualTarget != null)
                        {
                            m_SpriteY.Visible = true;
                            Vector3 pos = m_OwnerView.ProjectWorldLocation(spc.ContextualTargetIconLocation);
                            m_SpriteY.Location = new Vector2(pos.X, pos.Y);

                            m_LabelContext.Visible = true;
                            m_LabelContext.Caption = spc.ContextualString;
                            m_LabelContext.Location = m_SpriteY.Location + new Vector2(32f, -4f);
                        }

                        if (spc.GrabCandidate != null)
                        {
                            bResetGrabMsgTime = false;
                            // The timer accumulates only while a grab candidate exists in
                            // consecutive drawn frames.
                            m_fGrabMessageTime += fDeltaSeconds;

                            // The prompt appears after 0.5 seconds and its alpha is clamp(0.5 * (t
                            // - 0.5), 0, 1). At t = 1.5 the alpha is 0.5, and it becomes fully
                            // opaque at t = 2.5.
                            if (m_fGrabMessageTime > 0.5f)
                            {
                                m_SpriteRT.Visible = true;
                                // The prompt is placed at half the view width, with Width >> 1
                                // halving the width, and at 90% of the view height.
                                m_SpriteRT.Location = new Vector2(m_OwnerView.Width >> 1, m_OwnerView.Height * 0.9f);
                                // Only the alpha changes; the RGB values are taken from the
                                // sprite's current colour.
                                m_SpriteRT.Color = new Color(m_SpriteRT.Color, MathHelper.Clamp(0.5f * (m_fGrabMessageTime - 0.5f), 0f, 1f));
                            }
                        }
                    }
                }

                // The score and timer update even while tutorial messages hide the prompts.
                UpdateScore(fDeltaSeconds);
                UpdateTime(fDeltaSeconds);

                // Losing the candidate, or a pausing tutorial, restarts the half-second delay the
                // next time a candidate appears.
                if (bResetGrabMsgTime)
                {
                    m_fGrabMessageTime = 0f;
                }

                // save
                if ((m_SaveIcon != null) && (m_SaveIcon.Visible))
                {
                    // While visible, the save icon is re-centred each frame so it follows view
                    // size changes.
                    m_SaveIcon.Location = new Vector2(m_OwnerView.Width >> 1, m_OwnerView.Height >> 1);
                }
            }
            return bNeedDraw;
        }

        /// <summary>
        /// Updates score
        /// </summary>
        /// <param name="fDeltaSeconds">Time passed since last tick</param>
        private void UpdateScore(float fDeltaSeconds)
        {
            // The score is placed relative to the viewport's title-safe area rather than the full
            // view.
            Rectangle tarea = m_OwnerView.Viewport.TitleSafeArea;

            SampleGameInfo sgi = (SampleGameInfo)Engine.Instance.GameInfo;
            // The displayed score advances by 60 points per second and is clamped to the target.
            // For example, showing 100 with a target of 130 and a delta of 0.1 gives 106. If the
            // target drops below the displayed value, the clamp snaps straight down to it in one
            // frame.
            if (m_fCurrentScore != sgi.CurrentScore)
            {
                m_fCurrentScore += fDeltaSeconds * 60f;
                if (m_fCurrentScore > sgi.CurrentScore)
                {
                    m_fCurrentScore = sgi.CurrentScore;
                }

                m_LabelScore.Caption = "";
                string tmp = ((int)m_fCurrentScore).ToString();
                int num = 7 - tmp.Length;
                while (num > 0)
                {
                    num--;
                    m_LabelScore.Caption += "0";
                }
                m_LabelScore.Caption += tmp;

                // The pulse advances at 2 per second, so one pulse lasts half a second. It wraps
                // back to 0 on reaching 1, so pulses repeat while the score is counting.
                m_fScoreSinOffset += 2f * fDeltaSeconds;

                m_LabelScore.Location = new Vector2(tarea.Left + tarea.Width - 65f, tarea.Top + 24);
                // Full green is used while counting, and the idle branch dims it to 0.75 green.
                m_LabelScore.Color = new Color(0f, 1f, 0f, 1f);
                m_LabelScore.Scale = 0.8f;
                
                // The ghost copy is drawn with alpha 0.4 * (1 - p) and scale 1 + 0.5p. At p = 0.5
                // that gives alpha 0.2 and scale 1.25, so the copy fades as it grows.
                TextureFont.WriteTextCentered(
                    (int)m_LabelScore.Location.X,
                    (int)m_LabelScore.Location.Y,
                    m_LabelScore.Caption,
                    new Color(m_LabelScore.Color, 0.4f * (1f - MathHelper.Clamp(m_fScoreSinOffset, 0f, 1f))),
                    1f + m_fScoreSinOffset * 0.5f);

                if (m_fScoreSinOffset >= 1f)
                {
                    m_fScoreSinOffset = 0f;
                }
            }
            else
            {
                // Animation
                if (m_fScoreSinOffset > 0f)
                {
                    // After the score reaches its target, an unfinished pulse keeps running until
                    // it reaches 1 and then stops, because an offset of 0 fails the test above.
                    m_fScoreSinOffset += 2f * fDeltaSeconds;

                    TextureFont.WriteTextCentered(
                        (int)m_LabelScore.Location.X,
                        (int)m_LabelScore.Location.Y,
                        m_LabelScore.Caption,
                        new Color(m_LabelScore.Color, 0.4f * (1f - MathHelper.Clamp(m_fScoreSinOffset, 0f, 1f))),
                        1f + m_fScoreSinOffset * 0.5f);

                    if (m_fScoreSinOffset >= 1f)
                    {
                        m_fScoreSinOffset = 0f;
                    }
                }

                // Position, dim colour and scale are reapplied every idle frame, because the
                // counting branch sets its own colour.
                m_LabelScore.Location = new Vector2(tarea.Left + tarea.Width - 65f, tarea.Top + 24);
                m_LabelScore.Color = new Color(0f, 0.75f, 0f, 1f);
                m_LabelScore.Scale = 0.8f;
            }
        }

        /// <summary>
        /// Updates time
        /// </summary>
        /// <param name="fDeltaSeconds">Time passed since last tick</param>
        private void UpdateTime(float fDeltaSeconds)
        {
            Rectangle tarea = m_OwnerView.Viewport.TitleSafeArea;

            SampleGameInfo sgi = (SampleGameInfo)Engine.Instance.GameInfo;
            // The timer is always drawn in dim green at the title-safe top-left, and its caption
            // is refreshed every frame.
            m_LabelTime.Color = new Color(0f, 0.75f, 0f, 1f);
            m_LabelTime.Location = new Vector2(tarea.Left + 65f, tarea.Top + 24);
            m_LabelTime.Caption = GetTimeString(sgi.CurrentTime);

            SamplePlayerController spc = (SamplePlayerController)m_OwnerView.World.GetPlayer(0);
            // Visibility follows the player's level-timer flag. The pulse starts only on the
            // transition to visible, not while the timer stays visible.
            if (m_LabelTime.Visible != spc.IsLevelTimerStarted)
            {
                m_LabelTime.Visible = spc.IsLevelTimerStarted;
                if (m_LabelTime.Visible)
                {
                    m_fTimerSinOffset = 1f;
                }
            }

            if (m_fTimerSinOffset > 0f)
            {
                // The offset counts down from 1 at 2 per second, so value rises from 0 to 1 over
                // half a second. At value 0.5 the ghost has alpha 0.2 and scale 1.25, the same
                // shape as the score pulse.
                m_fTimerSinOffset -= 2f * fDeltaSeconds;
                float value = 1f - MathHelper.Clamp(m_fTimerSinOffset, 0f, 1f);

                TextureFont.WriteTextCentered(
                    (int)m_LabelTime.Location.X,
                    (int)m_LabelTime.Location.Y,
                    m_LabelTime.Caption,
                    new Color(m_LabelTime.Color, 0.4f * (1f - MathHelper.Clamp(value, 0f, 1f))),
                    1f + value * 0.5f);
            }
        }

        /// <summary>
        /// Clears all effects
        /// </summary>
        public void ClearEffects()
        {
            // i advances only when nothing is removed, so the element that shifts into slot i is
            // still checked. Each effect has End called before it is removed.
            for (int i = 0; i < m_UIObjects.Count; )
            {
                if (m_UIObjects[i] is UIEffect)
                {
                    m_UIObjects[i].End();
                    m_UIObjects.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Clears Tutorial messages
        /// </summary>
        public void ClearTutorialMessages()
        {
            // This uses the same removal pattern as ClearEffects but targets tutorial messages,
            // which also clears the condition that HasTutorialMessages reports.
            for (int i = 0; i < m_UIObjects.Count; )
            {
                if (m_UIObjects[i] is UITutorialMsg)
                {
                    m_UIObjects[i].End();
                    m_UIObjects.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Checks whether there are tutorial zodes active
        /// </summary>
        public bool HasTutorialMessages()
        {
            // Only messages with PauseGame set count, so non-pausing tutorial messages make this
            // return false and do not hide the HUD prompts.
            foreach (UIObject o in m_UIObjects)
            {
                if (o is UITutorialMsg)
                {
                    UITutorialMsg msg = (UITutorialMsg)o;
                    if (msg.PauseGame)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Shows save icon
        /// </summary>
        public void BeginSave()
        {
            // Update only repositions the icon while it is visible, so centring starts on the next
            // drawn frame.
            if (m_SaveIcon != null)
            {
                m_SaveIcon.Visible = true;
            }
        }

        /// <summary>
        /// Hides save icon
        /// </summary>
        public void EndSave()
        {
            if (m_SaveIcon != null)
            {
                m_SaveIcon.Visible = false;
            }
        }

        /// <summary>
        /// Gets a time string
        /// </summary>
        /// <param name="t">TimeSpan object</param>
        public static string GetTimeString(TimeSpan t)
        {
            // Each part is zero-padded to two digits, and days are not shown. For example, 1 day
            // 2:03:04 gives "02:03:04", and 1:05:30 gives "01:05:30".
            string text = (t.Hours < 10) ? ("0" + t.Hours.ToString()) : t.Hours.ToString();
            text += ":";
            text += (t.Minutes < 10) ? ("0" + t.Minutes.ToString()) : t.Minutes.ToString();
            text += ":";
            text += (t.Seconds < 10) ? ("0" + t.Seconds.ToString()) : t.Seconds.ToString();
            return text;
        }

        #endregion methods
    }
}
