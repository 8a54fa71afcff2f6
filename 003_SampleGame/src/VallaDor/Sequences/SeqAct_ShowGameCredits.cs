/*
 * Sequence action that rolls end credits up player 0's view. The In input makes Activate build a
 * UIScene of title and name labels, one icon sprite and blank spacer entries. Activate opens it on
 * the view and stacks the items 32 pixels apart from the bottom edge down, and the Abort input
 * closes the scene. UpdateOp scrolls every item up, fading it in over the lower half of the view
 * and out over the top quarter. It fires Finished once the last item passes the top edge, or
 * whenever the scene is gone.
 */
using System;
using System.Collections.Generic;
using VallaDor.Core;
using VallaDor.UI;
using VallaDor.Objects;
using VallaDor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Sequences
{
    /// <summary>
    /// Show Game Credits Sequence Action
    /// </summary>
    public class SeqAct_ShowGameCredits : SequenceAction
    {
        #region Fields
        private UIScene m_Scene;
        /// <summary>
        /// Never added to m_Scene. It is inserted into m_CreditLabels as a blank entry, so each
        /// occurrence leaves a 32-pixel gap in the scroll.
        /// </summary>
        private UITextureFontLabel m_Dummy;
        /// <summary>
        /// Scrolling items in top-to-bottom order; the same m_Dummy instance appears several times.
        /// Activate fills it and UpdateOp moves it.
        /// </summary>
        private List<UIObject> m_CreditLabels = new List<UIObject>();
        private UISprite m_Prisano;
        #endregion

        #region Constructors
        public SeqAct_ShowGameCredits()
        {
            // Marked latent; after Activate, UpdateOp drives the scroll and reports completion.
            m_bLatentAction = true;
            Caption = "Show Game Credits";
            // Input 0 starts the credits and input 1 aborts them. Output 0 fires on every
            // Activate, and output 1 fires when the credits end or the scene is gone.
            m_InputLinks.Add(CreateInputLink("In"));
            m_InputLinks.Add(CreateInputLink("Abort"));
            m_OutputLinks.Add(CreateOutputLink("Out"));
            m_OutputLinks.Add(CreateOutputLink("Finished"));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Each field is checked for null, so this also works when Activate never built the credits
        /// or the scene was already released.
        /// </summary>
        public override void Dispose()
        {
            if (m_Scene != null)
            {
                if (m_Scene.OwnerView != null)
                {
                    m_Scene.OwnerView.CloseUIScene(m_Scene);
                }
                m_Scene.Dispose();
                m_Scene = null;
            }
            m_CreditLabels.Clear();
            if (m_Prisano != null)
            {
                m_Prisano.Dispose();
                m_Prisano = null;
            }
            if (m_Dummy != null)
            {
                m_Dummy.Dispose();
                m_Dummy = null;
            }

            base.Dispose();
        }

        public override void Activate()
        {
            base.Activate();
            // A latent action keeps its input impulses while it runs, so In is still set when Abort
            // arrives: the credits are built only while none are shown.
            if (m_InputLinks[0].bHasImpulse && m_Scene == null)
            {
                LocalPlayer player;
                player = new LocalPlayer();

                // Credits are built only when player 0 has a local player entry; otherwise m_Scene
                // stays null and UpdateOp fires Finished straight away.
                if (m_LevelSequence.Level.World.LocalPlayers.TryGetValue(m_LevelSequence.Level.World.GetPlayer(0), out player))
                {
                    m_CreditLabels.Clear();
                    m_Scene = new UIScene();
                    m_Dummy = new UITextureFontLabel();

                    AddCreditsTitle("Design");
                    AddCreditsLine("Alex Carter");
                    m_CreditLabels.Add(m_Dummy);
                    AddCreditsTitle("Programming");
                    AddCreditsLine("Alex Carter");
                    m_CreditLabels.Add(m_Dummy);
                    AddCreditsTitle("Characters Art");
                    AddCreditsLine("Sam Porter");
                    m_CreditLabels.Add(m_Dummy);
                    AddCreditsTitle("Animation");
                    AddCreditsLine("Alex Carter");
                    m_CreditLabels.Add(m_Dummy);
                    AddCreditsTitle("Levels Art");
                    AddCreditsLine("Alex Carter");
                    m_CreditLabels.Add(m_Dummy);
                    AddCreditsTitle("Additional Art");
                    AddCreditsLine("Alex Carter");
                    m_CreditLabels.Add(m_Dummy);
                    AddCreditsTitle("Music & Audio Effects");
                    m_CreditLabels.Add(m_Dummy);
                    m_Prisano = new UISprite();
                    m_Prisano.TextureName = new Core.ResourceName("SampleGame.Icons");
                    m_Prisano.Location = Vector2.Zero;
                    m_Prisano.Scale = 1.0f;
                    m_Prisano.Visible = false;
                    m_Prisano.UseSrcRect = true;
                    // Only the 128x128 region at (256, 128) of the icon texture is drawn.
                    m_Prisano.SrcRectangle = new Rectangle(256, 128, 128, 128);
                    m_Prisano.Color = Color.White;
                    m_Scene.AddUIObject(m_Prisano);

                    m_CreditLabels.Add(m_Prisano);
                    m_CreditLabels.Add(m_Dummy);
                    m_CreditLabels.Add(m_Dummy);
                    AddCreditsTitle("Special Thanks");
                    AddCreditsLine("Kim & Jo");
                    AddCreditsLine("My family");
                    AddCreditsLine("All my workmates");
                    player.View.OpenUIScene(m_Scene);
                    // Items start at the bottom edge, horizontally centred, 32 pixels apart: with
                    // 27 entries and a 720-pixel view the last one starts at y = 720 + 26 * 32 =
                    // 1552.
                    Vector2 initialPos = new Vector2(player.View.Width * 0.5f, player.View.Height);
                    for (int i = 0; i < m_CreditLabels.Count; i++)
                    {
                        m_CreditLabels[i].Visible = true;
                        if (m_CreditLabels[i] is UITextureFontLabel)
                        {
                            UITextureFontLabel label = (UITextureFontLabel)m_CreditLabels[i];
                            // Labels start fully transparent; UpdateOp sets their real alpha on
                            // its first pass.
                            label.Color = new Color(label.Color, (byte)0);
                        }

                        m_CreditLabels[i].Location = initialPos;
                        initialPos.Y += 32;
                    }
                }
            }

            // Abort closes and drops the scene; the next UpdateOp finds m_Scene null and fires
            // Finished.
            if (m_InputLinks[1].bHasImpulse)
            {
                if (m_Scene != null)
                {
                    if (m_Scene.OwnerView != null)
                    {
                        m_Scene.OwnerView.CloseUIScene(m_Scene);
                    }
                    m_Scene.Dispose();
                    m_Scene = null;
                }
            }

            // Out fires on every activation, including aborts and when no local player was found.
            ActivateOutput(0);
        }

        /// <summary>
        /// Moves every item up 48 pixels per second and fades it. Returns true after firing
        /// Finished, and false while scrolling continues.
        /// </summary>
        public override bool UpdateOp(float fDeltaSeconds)
        {
            // Covers an abort, a missing local player and the scene having been closed from its
            // view.
            if (m_Scene == null || m_Scene.OwnerView == null)
            {
                if (m_Scene != null)
                {
                    m_Scene.Dispose();
                    m_Scene = null;
                }
                ActivateOutput(1);
                return true;
            }

            for (int i = 0; i < m_CreditLabels.Count; i++)
            {
                Vector2 objPos = m_CreditLabels[i].Location;
                objPos.Y -= (48 * fDeltaSeconds);
                m_CreditLabels[i].Location = objPos;
                m_CreditLabels[i].Visible = true;
                
                // fade in and out control
                float fade = 1.0f;
                // For a 720-pixel view: at y 540 fade is 1 - 180/360 = 0.5, from 360 down to 180
                // it is 1, and at 90 it is 90/180 = 0.5.
                if (objPos.Y >= (m_Scene.OwnerView.Height * 0.5f))
                {
                    fade = MathHelper.Clamp(1.0f - ((objPos.Y - (m_Scene.OwnerView.Height * 0.5f)) / (m_Scene.OwnerView.Height * 0.5f)), 0, 1.0f);
                }
                else if (objPos.Y <= (m_Scene.OwnerView.Height * 0.25f))
                {
                    fade = MathHelper.Clamp(objPos.Y / (m_Scene.OwnerView.Height * 0.25f), 0, 1);
                }

                if (m_CreditLabels[i] is UITextureFontLabel)
                {
                    UITextureFontLabel label = (UITextureFontLabel)m_CreditLabels[i];
                    label.Color = new Color(label.Color, fade);
                }
                else if (m_CreditLabels[i] is UISprite)
                {
                    UISprite sprite = (UISprite)m_CreditLabels[i];
                    sprite.Color = new Color(sprite.Color, fade);
                }
            }
            // The last item is the bottom line of the list, so once it reaches the top edge
            // everything has scrolled off; from the 1552 start that takes about 1552 / 48 ≈ 32 s.
            if (m_CreditLabels[m_CreditLabels.Count - 1].Location.Y <= 0.0f)
            {
                if (m_Scene.OwnerView != null)
                {
                    m_Scene.OwnerView.CloseUIScene(m_Scene);
                }
                m_Scene.Dispose();
                m_Scene = null;
                ActivateOutput(1);
                return true;
            }
            return false;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Adds an orange, centred title at 0.8 scale to both the scene and m_CreditLabels.
        /// Activate repositions it, so the starting Y of 1000 only applies until then.
        /// </summary>
        private void AddCreditsTitle(string text)
        {
            UITextureFontLabel dummy = new UITextureFontLabel();
            dummy.Caption = text;
            dummy.Location = new Vector2(0.0f, 1000.0f);
            dummy.CenterText = true;
            dummy.Color = new Color(1.0f, 0.5f, 0.0f);
            dummy.Visible = false;
            dummy.Scale = 0.8f;
            m_Scene.AddUIObject(dummy);

            m_CreditLabels.Add(dummy);
        }

        /// <summary>
        /// Same as AddCreditsTitle, but WhiteSmoke at 0.7 scale for the entries under a title.
        /// </summary>
        private void AddCreditsLine(string text)
        {
            UITextureFontLabel dummy = new UITextureFontLabel();
            dummy.Caption = text;
            dummy.Location = new Vector2(0.0f, 1000.0f);
            dummy.CenterText = true;
            dummy.Color = Color.WhiteSmoke;
            dummy.Visible = false;
            dummy.Scale = 0.7f;
            m_Scene.AddUIObject(dummy);

            m_CreditLabels.Add(dummy);
        }
        #endregion
    }
}
