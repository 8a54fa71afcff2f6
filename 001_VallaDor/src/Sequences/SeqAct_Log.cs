/*
 * Defines two sequence actions. The log action writes its text to the world log and fires its
 * single output at once. The camera fade action is latent: Activate starts a fade on the target
 * player's view and fires "Out" immediately. After that, each UpdateOp call adds elapsed time
 * until FadeDuration is reached, fires "Finished" and returns true.
 */
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Controllers;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Sequences
{
    public class SeqAct_Log : SequenceAction
    {
        public string Text
        {
            get { return m_LogText; }
            set { m_LogText = value; }
        }

        private string m_LogText = "";

        public SeqAct_Log()
        {
            Caption = "Log";

            m_InputLinks.Add(CreateInputLink("In"));

            m_OutputLinks.Add(CreateOutputLink("Out"));

            m_VariableLinks.Add(CreateVariableLink("Target", typeof(SeqVar_Object), false));
        }

        /// <summary>
        /// The text goes to the level's world log and output 0 ("Out") is fired in the same call.
        /// The Target link has no part in this.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            m_LevelSequence.Level.World.Log(m_LogText);
            ActivateOutput(0);
        }
    }

    public class SeqAct_CameraFade : SequenceAction
    {
        private float m_fFadeTargetAlpha;
        private float m_fElapsedSecs;

        public Color FadeColor
        {
            get { return m_FadeColor; }
            set { m_FadeColor = value; }
        }

        public float FadeDuration
        {
            get { return m_fFadeDuration; }
            set { m_fFadeDuration = value; }
        }

        public float FadeTargetAlpha
        {
            get { return m_fFadeTargetAlpha; }
            set { m_fFadeTargetAlpha = value; }
        }

        private float m_fFadeDuration = 1.0f;
        private Color m_FadeColor = Color.Black;

        public SeqAct_CameraFade()
        {
            // Being latent lets UpdateOp keep running after Activate, which is what delivers the
            // "Finished" output later.
            m_bLatentAction = true;
            Caption = "Camera Fade";

            m_InputLinks.Add(CreateInputLink("Fade Out"));
            m_InputLinks.Add(CreateInputLink("Fade In"));

            m_OutputLinks.Add(CreateOutputLink("Out"));
            m_OutputLinks.Add(CreateOutputLink("Finished"));

            m_VariableLinks.Add(CreateVariableLink("Target", typeof(SeqVar_Object), false));
        }

        /// <summary>
        /// The chain runs as follows: the Target variable must be a SeqVar_Player, and its object
        /// is a PlayerController used to look up the LocalPlayer in the world. A null controller or
        /// a controller not in LocalPlayers starts no fade and logs no warning.
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            if (m_VariableLinks[0].VarObject != null)
            {
                SeqVar_Object objVar = (SeqVar_Object)m_VariableLinks[0].VarObject;
                if (objVar is SeqVar_Player)
                {
                    PlayerController playerController = (PlayerController)objVar.GetObject();
                    if (playerController != null)
                    {
                        LocalPlayer tempPlayer;
                        if (m_LevelSequence.Level.World.LocalPlayers.TryGetValue(playerController, out tempPlayer) == true)
                        {
                            // Input 0 is "Fade Out" and input 1 is "Fade In". Both are checked on
                            // their own, so if both carry an impulse then both calls are made,
                            // fade out first.
                            if (m_InputLinks[0].bHasImpulse == true)
                            {
                                tempPlayer.View.FadeOut(m_FadeColor, m_fFadeDuration, m_fFadeTargetAlpha);
                            }

                            if (m_InputLinks[1].bHasImpulse == true)
                            {
                                tempPlayer.View.FadeIn(m_FadeColor, m_fFadeDuration, m_fFadeTargetAlpha);
                            }
                        }
                    }
                }
                else
                {
                    Log.LogWarning("SeqAct_CameraFade: Variable is not a player object.");
                }
            }
            else
            {
                Log.LogWarning("SeqAct_CameraFade: No Player specified.");
            }

            // The timer restarts and "Out" fires on every activation, even when no fade was
            // started.
            m_fElapsedSecs = 0.0f;
            ActivateOutput(0);
        }

        /// <summary>
        /// Example with FadeDuration 1.0 and steps of 0.4 seconds: elapsed time goes 0.4, then 0.8,
        /// then 1.2, so "Finished" fires on the third call. A duration of 0 or less finishes on the
        /// first call.
        /// </summary>
        public override bool UpdateOp(float fDeltaSeconds)
        {
            m_fElapsedSecs += fDeltaSeconds;
            if (m_fElapsedSecs >= m_fFadeDuration)
            {
                ActivateOutput(1);
                return true;
            }
            return false;
        }
    }
}
