/*
 * Latent level-sequence action that shows up to three centred lines of text on the intro HUD,
 * fading them in, holding them and fading them out. Activate builds the labels fully transparent
 * and fires Out at once. UpdateOp, run on later updates, advances a timer through the fade-in,
 * hold and fade-out phases, then disposes the labels and fires Finished. With a 3 s Duration the
 * text shows for about 4 s: the 1 s fade-in falls inside the hold, and a 1 s fade-out follows it.
 */
using System.Collections.Generic;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Sequences;

namespace VallaDor.Sequences
{
    public class SeqAct_ShowIntroText : SequenceAction
    {
        #region Properties

        public string Text { get { return m_Text; } set { m_Text = value; } }
        public string Text2 { get { return m_Text2; } set { m_Text2 = value; } }
        public string Text3 { get { return m_Text3; } set { m_Text3 = value; } }
        public float Duration { get { return m_fDuration; } set { m_fDuration = value; } }
        public Color Color { get { return m_Color; } set { m_Color = value; } }
        public float Scale { get { return m_fScale; } set { m_fScale = value; } }

        #endregion

        private string m_Text = "";
        private string m_Text2 = "";
        private string m_Text3 = "";
        private float m_fDuration = 3.0f;
        private float m_fScale = 0.7f;
        private Color m_Color = Color.WhiteSmoke;

        private List<UITextureFontLabel> m_Labels = new List<UITextureFontLabel>();
        private float m_fFadeDuration = 1.0f;

        private float m_fElapsedSecs;
        private bool m_bFadeIn;
        private bool m_bFadeOut;

        public SeqAct_ShowIntroText()
        {
            // Latent flag; after Activate, UpdateOp drives the fades.
            m_bLatentAction = true;

            Caption = "Show Intro Text";

            m_InputLinks.Add(CreateInputLink("In"));

            m_OutputLinks.Add(CreateOutputLink("Out"));
            // Out (index 0) fires on activation; Finished (index 1) fires when the text is gone or
            // was never shown.
            m_OutputLinks.Add(CreateOutputLink("Finished"));
        }

        public override void Activate()
        {
            base.Activate();

            SampleGame.SampleGameInfo GameInfo = (SampleGame.SampleGameInfo)Engine.Instance.GameInfo;
            if (GameInfo.IntroHUD != null)
            {
                LocalPlayer player = new LocalPlayer();
                if (m_LevelSequence.Level.World.LocalPlayers.TryGetValue(m_LevelSequence.Level.World.GetPlayer(0), out player))
                {
                    // Layout example: on a view 720 high the centre is at 360, so with three lines
                    // the first sits at 360 - 2*24 - 64 = 248 and the others at 272 and 296. Each
                    // extra line moves the block up by 24.
                    Vector2 viewCenter = new Vector2(player.View.Width >> 1, player.View.Height >> 1);
                    float fLineSeparation = 24;
                    // The first line is always added, even when Text is empty. Text2 and Text3
                    // each add a line only if non-empty, and Text3 takes the second slot when
                    // Text2 is empty.
                    int nLineCount = 1 + (m_Text2.Length > 0 ? 1 : 0) + (m_Text3.Length > 0 ? 1 : 0);
                    float fY = viewCenter.Y - (nLineCount - 1) * fLineSeparation - 64;
                    UITextureFontLabel Label = null;

                    Label = new UITextureFontLabel();
                    // Alpha starts at 0, so the labels appear only as UpdateOp fades them in.
                    Label.Color = new Color(m_Color, (byte)0);
                    Label.Caption = m_Text;
                    Label.Location = new Vector2(viewCenter.X, fY);
                    Label.CenterText = true;
                    Label.Scale = m_fScale;
                    GameInfo.IntroHUD.AddUIObject(Label);
                    m_Labels.Add(Label);

                    fY += fLineSeparation;

                    if (m_Text2.Length > 0)
                    {
                        Label = new UITextureFontLabel();
                        Label.Color = new Color(m_Color, (byte)0);
                        Label.Caption = m_Text2;
                        Label.Location = new Vector2(viewCenter.X, fY);
                        Label.CenterText = true;
                        Label.Scale = m_fScale;
                        GameInfo.IntroHUD.AddUIObject(Label);
                        m_Labels.Add(Label);
                        fY += fLineSeparation;
                    }
                    if (m_Text3.Length > 0)
                    {
                        Label = new UITextureFontLabel();
                        Label.Color = new Color(m_Color, (byte)0);
                        Label.Caption = m_Text3;
                        Label.Location = new Vector2(viewCenter.X, fY);
                        Label.CenterText = true;
                        Label.Scale = m_fScale;
                        GameInfo.IntroHUD.AddUIObject(Label);
                        m_Labels.Add(Label);
                        fY += fLineSeparation;
                    }
                }
            }

            // The phase flags are reset even when no labels were made; in that case UpdateOp
            // finishes on its first call.
            m_bFadeIn = true;
            m_bFadeOut = false;
            m_fElapsedSecs = 0;
            ActivateOutput(0);
        }

        public override bool UpdateOp(float fDeltaSeconds)
        {
            // No labels, either because nothing was shown or because cleanup already ran, means
            // finishing at once with Finished and a return of true.
            if (m_Labels.Count == 0)
            {
                ActivateOutput(1);
                return true;
            }

            // Elapsed time is scaled by the engine's inverse time dilation.
            m_fElapsedSecs += fDeltaSeconds * Engine.Instance.InvTimeDilatation;
            if (m_bFadeIn)
            {
                // The timer is not reset when the fade-in ends, so the hold below measures
                // Duration from activation, fade-in included.
                if (m_fElapsedSecs >= m_fFadeDuration)
                {
                    m_bFadeIn = false;
                }
                foreach (UITextureFontLabel UITFL in m_Labels)
                {
                    // Keeps each label's RGB and sets its alpha to the elapsed time over the 1 s
                    // fade, clamped to 1.
                    UITFL.Color = new Color(UITFL.Color, MathHelper.Clamp(m_fElapsedSecs / m_fFadeDuration, 0, 1));
                }
            }
            else if (m_bFadeOut)
            {
                foreach (UITextureFontLabel UITFL in m_Labels)
                {
                    // Alpha falls from 1 to 0 over the 1 s fade-out, timed from the reset at the
                    // end of the hold.
                    UITFL.Color = new Color(UITFL.Color, 1.0f - MathHelper.Clamp(m_fElapsedSecs / m_fFadeDuration, 0, 1));
                }

                if (m_fElapsedSecs >= m_fFadeDuration)
                {
                    // Remove UIs
                    foreach (UIObject UIObj in m_Labels)
                    {
                        // Labels are disposed and the list is cleared before Finished fires. True
                        // is returned on this path and on the empty path; false is returned while
                        // the action is still running.
                        UIObj.Dispose();
                    }
                    m_Labels.Clear();

                    ActivateOutput(1);
                    return true;
                }
            }
            else
            {
                if (m_fElapsedSecs >= m_fDuration)
                {
                    m_bFadeOut = true;
                    // Reset so the fade-out is timed from zero.
                    m_fElapsedSecs = 0;
                }
            }
            return false;
        }
    }
}
