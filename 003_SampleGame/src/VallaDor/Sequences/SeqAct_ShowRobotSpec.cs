/*
 * Runs a latent sequence action that types out a robot's identifier, description and a status line
 * on the first local player's view, above three green bars whose widths oscillate. Activate
 * handles the Show, Hide and Abort inputs and always fires Out. Show builds and opens the UI scene
 * and starts the text sound cue. UpdateOp then reveals 20 characters per second, halting the cue
 * and the typing for half a second after the identifier and again after the description. Hide lets
 * the scene close after a short delay and fire Finished, while Abort closes it at once, so the
 * next UpdateOp ends with Out instead.
 */
using System;
using VallaDor.Core;
using VallaDor.UI;
using Microsoft.Xna.Framework;
using VallaDor.Objects;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Sequences
{
    /// <summary>
    /// Sequence action to show robot configurated specifications
    /// </summary>
    public class SeqAct_ShowRobotSpec : SequenceAction
    {
        // Link indices
        private enum EInput
        {
            /// <summary>
            /// Values match the order in which the constructor adds the links.
            /// </summary>
            Show = 0,
            Hide = 1,
            Abort = 2
        }

        private enum EOutput
        {
            Out = 0,
            Finished = 1
        }

        /// <summary>
        /// Gets or sets the target robot identifier
        /// </summary>
        public string RobotIdentifier
        {
            get { return m_RobotIdentifier; }
            set { m_RobotIdentifier = value; }
        }

        /// <summary>
        /// Gets or sets the target robot description
        /// </summary>
        public string RobotDescription
        {
            get { return m_RobotDescription; }
            set { m_RobotDescription = value; }
        }

        // Members
        private float m_fElapsedSecs;
        private string m_RobotIdentifier = "";
        private string m_RobotDescription = "";
        /// <summary>
        /// Third typed line; fixed text with no setter.
        /// </summary>
        private string m_RobotExtra = "Status: Offline";
        private UIScene m_UIScene;
        private UITextureFontLabel m_LblIdentifier;
        private UITextureFontLabel m_LblDescription;
        private UITextureFontLabel m_LblExtra;
        private UIQuad m_Quad1;
        private UIQuad m_Quad2;
        private UIQuad m_Quad3;
        /// <summary>
        /// Characters of each string revealed so far; Show resets all three to zero.
        /// </summary>
        private int m_IdentifierCount;
        private int m_DescriptionCount;
        private int m_ExtraCount;
        /// <summary>
        /// Handle of the playing text cue, or -1 when no cue is playing.
        /// </summary>
        private int m_SoundId = -1;
        /// <summary>
        /// Seconds left in the pause after a line completes; while this is above zero the typing
        /// clock stops and the cue stays silent.
        /// </summary>
        private float m_fPauseSound;
        private bool m_bWaitClose;
        /// <summary>
        /// Phases in radians of the three bar animations, each advancing 3 per second.
        /// </summary>
        private float m_fSpeedSinOffset;
        private float m_fWeightSinOffset;
        private float m_fJumpSinOffset;
        /// <summary>
        /// Width swing in pixels around each bar's 64 px base: 32 gives widths 32 to 96, 16 gives
        /// 48 to 80 and 48 gives 16 to 112.
        /// </summary>
        private float m_fSpeedValue = 32f;
        private float m_fWeightValue = 16f;
        private float m_fJumpValue = 48f;


        /// <summary>
        /// Default constructor
        /// </summary>
        public SeqAct_ShowRobotSpec()
        {
            m_bLatentAction = true;
            Caption = "Show Robot Spec";

            // Input links
            m_InputLinks.Add(CreateInputLink("Show"));
            m_InputLinks.Add(CreateInputLink("Hide"));
            m_InputLinks.Add(CreateInputLink("Abort"));

            // Output links
            m_OutputLinks.Add(CreateOutputLink("Out"));
            m_OutputLinks.Add(CreateOutputLink("Finished"));
        }

        /// <summary>
        /// Releases scene UI.
        /// </summary>
        public override void Dispose()
        {
            // Check UI scene
            if (m_UIScene != null)
            {
                // Releases a scene that is still open when the action is disposed, for example if
                // Hide or Abort never arrived.
                m_UIScene.Close();
                m_UIScene.Dispose();
                m_UIScene = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Called when the action is activated.
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            // Check input links
            if (m_InputLinks[(int)EInput.Show].bHasImpulse)
            {
                // Start
                m_IdentifierCount = 0;
                m_DescriptionCount = 0;
                m_ExtraCount = 0;
                m_bWaitClose = false;
                // A second Show while the scene exists reuses its labels and bars and only
                // restarts the reveal counters.
                if (m_UIScene == null)
                {
                    LocalPlayer player;
                    // Needs player 0 among the world's local players; if it is absent no scene is
                    // made, and the next UpdateOp ends at once with Out.
                    if (m_LevelSequence.Level.World.LocalPlayers.TryGetValue(m_LevelSequence.Level.World.GetPlayer(0), out player))
                    {
                        m_UIScene = new UIScene();
                        Vector2 v2Pos = new Vector2(player.View.Width >> 1, player.View.Height >> 1);
                        m_LblIdentifier = new UITextureFontLabel();
                        m_LblIdentifier.Color = new Color(0f, 1f, 0f);
                        m_LblIdentifier.Caption = "";
                        // The text block is anchored 192 px left of and 128 px above the view
                        // centre; the description sits 32 px below it and the status line a
                        // further 24 px down.
                        m_LblIdentifier.Location = new Vector2(v2Pos.X - 192f, v2Pos.Y - 128f);
                        m_LblIdentifier.CenterText = false;
                        m_LblIdentifier.Scale = 0.75f;
                        m_UIScene.AddUIObject(m_LblIdentifier);
                        m_LblDescription = new UITextureFontLabel();
                        m_LblDescription.Color = new Color(0f, 0.6f, 0f);
                        m_LblDescription.Location = m_LblIdentifier.Location + new Vector2(0f, 32f);
                        m_LblDescription.Caption = "";
                        m_LblDescription.CenterText = false;
                        m_LblDescription.Scale = 0.6f;
                        m_UIScene.AddUIObject(m_LblDescription);
                        m_LblExtra = new UITextureFontLabel();
                        m_LblExtra.Color = new Color(0f, 0.6f, 0f);
                        m_LblExtra.Location = m_LblDescription.Location + new Vector2(0f, 24f);
                        m_LblExtra.Caption = "";
                        m_LblExtra.CenterText = false;
                        m_LblExtra.Scale = 0.6f;
                        m_UIScene.AddUIObject(m_LblExtra);
                        m_Quad1 = new UIQuad();
                        m_Quad1.Color = new Color(Color.Green, 0.7f);
                        // Bars sit 96 px below the status line and 18 px apart, each 14 px tall
                        // with a 64 px base width that UpdateOp animates.
                        m_Quad1.Rectangle = new Rectangle((int)m_LblIdentifier.Location.X, (int)(m_LblExtra.Location.Y + 96f), 64, 14);
                        m_UIScene.AddUIObject(m_Quad1);
                        m_Quad2 = new UIQuad();
                        m_Quad2.Color = new Color(Color.Green, 0.9f);
                        m_Quad2.Rectangle = new Rectangle((int)m_LblIdentifier.Location.X, m_Quad1.Rectangle.Y + 18, 64, 14);
                        m_UIScene.AddUIObject(m_Quad2);
                        m_Quad3 = new UIQuad();
                        m_Quad3.Color = new Color(Color.Green, 0.7f);
                        m_Quad3.Rectangle = new Rectangle((int)m_LblIdentifier.Location.X, m_Quad2.Rectangle.Y + 18, 64, 14);
                        m_UIScene.AddUIObject(m_Quad3);
                        player.View.OpenUIScene(m_UIScene);

                        // Play sound
                        Engine.Instance.AudioMgr.StopSound(m_SoundId);
                        m_SoundId = Engine.Instance.AudioMgr.PlayActorCue("Texto_02", null);
                    }
                }
                // Resetting the typing clock drops any time gathered before Show.
                m_fElapsedSecs = 0f;
            }
            if (m_InputLinks[(int)EInput.Hide].bHasImpulse)
            {
                // Hide keeps the scene up and leaves the close delay to UpdateOp.
                m_bWaitClose = true;
                m_fElapsedSecs = 0f;
            }
            if (m_InputLinks[(int)EInput.Abort].bHasImpulse)
            {
                m_bWaitClose = true;
                m_fElapsedSecs = 0f;
                // Abort closes immediately; the null scene makes the next UpdateOp fire Out and
                // return true, so Finished is not fired.
                if (m_UIScene != null && m_UIScene.OwnerView != null)
                {
                    m_UIScene.OwnerView.CloseUIScene(m_UIScene);
                    m_UIScene.Dispose();
                    m_UIScene = null;
                }
            }
            ActivateOutput((int)EOutput.Out);
        }

        /// <summary>
        /// Update the current latent action.
        /// </summary>
        /// <param name="fDeltaSeconds">Incremental time in seconds.</param>
        /// <returns>True if the action is finished.</returns>
        public override bool UpdateOp(float fDeltaSeconds)
        {
            // Check scene
            if (m_UIScene == null)
            {
                // Ends the action when Show found no player or Abort removed the scene.
                Engine.Instance.AudioMgr.StopSound(m_SoundId);
                m_SoundId = -1;
                ActivateOutput((int)EOutput.Out);
                return true;
            }

            // Update sound delay
            if (m_fPauseSound <= 0f || m_bWaitClose)
                m_fElapsedSecs += fDeltaSeconds * Engine.Instance.InvTimeDilatation;

            // Update speed quad
            m_fSpeedSinOffset += 3f * fDeltaSeconds;
            // Bar width is 64 plus the swing truncated to int; the angle grows 3 per second,
            // giving a cycle of about 2.1 s. The middle bar uses cosine, so it runs a quarter
            // cycle ahead of the others.
            float fSpeedOffset = m_fSpeedValue * (float)System.Math.Sin(m_fSpeedSinOffset);
            m_Quad1.Rectangle = new Rectangle(m_Quad1.Rectangle.X, m_Quad1.Rectangle.Y, 64 + (int)fSpeedOffset, 14);

            m_fWeightSinOffset += 3f * fDeltaSeconds;
            float fWeightOffset = m_fWeightValue * (float)System.Math.Cos(m_fWeightSinOffset);
            m_Quad2.Rectangle = new Rectangle(m_Quad2.Rectangle.X, m_Quad2.Rectangle.Y, 64 + (int)fWeightOffset, 14);

            m_fJumpSinOffset += 3f * fDeltaSeconds;
            float fJumpOffset = m_fJumpValue * (float)System.Math.Sin(m_fJumpSinOffset);
            m_Quad3.Rectangle = new Rectangle(m_Quad3.Rectangle.X, m_Quad3.Rectangle.Y, 64 + (int)fJumpOffset, 14);

            // Typing continues until all three strings are fully shown or closing starts; after
            // that, the else branch stops the cue.
            if (!m_bWaitClose && (m_IdentifierCount < m_RobotIdentifier.Length || m_DescriptionCount < m_RobotDescription.Length || m_ExtraCount < m_RobotExtra.Length))
            {
                // Update labels
                int iChars = (int)(20f * m_fElapsedSecs); 
                // Gathered time gives 20 characters per second, e.g. 0.07 s gives 1 character and
                // the leftover 0.02 s is dropped when the clock resets. Time gathers only while no
                // pause is pending or during closing, scaled by the engine's inverse time
                // dilation.
                if (iChars > 0)
                {
                    // Update identifier label
                    m_fElapsedSecs = 0f;
                    // The identifier fills first; characters left over in the same frame spill
                    // into the description and then the status line.
                    while (iChars > 0 && m_IdentifierCount < m_RobotIdentifier.Length)
                    {
                        iChars--;
                        m_IdentifierCount++;
                        // Completing the identifier stops the cue and arms a 0.5 s pause; the
                        // description does the same below.
                        if (m_IdentifierCount >= m_RobotIdentifier.Length)
                        {
                            // Wait for some seconds
                            m_fPauseSound = 0.5f;
                            Engine.Instance.AudioMgr.StopSound(m_SoundId);
                            m_SoundId = -1;
                        }
                    }

                    // Update description label
                    while (iChars > 0 && m_DescriptionCount < m_RobotDescription.Length)
                    {
                        iChars--;
                        m_DescriptionCount++;
                        if (m_DescriptionCount >= m_RobotDescription.Length)
                        {
                            // Wait for some seconds
                            m_fPauseSound = 0.5f;
                            Engine.Instance.AudioMgr.StopSound(m_SoundId);
                            m_SoundId = -1;
                        }
                    }

                    // Update extra label
                    while (iChars > 0 && m_ExtraCount < m_RobotExtra.Length)
                    {
                        iChars--;
                        m_ExtraCount++;
                    }

                    // Update labels
                    m_LblIdentifier.Caption = m_RobotIdentifier.Substring(0, m_IdentifierCount);
                    m_LblDescription.Caption = m_RobotDescription.Substring(0, m_DescriptionCount);
                    m_LblExtra.Caption = m_RobotExtra.Substring(0, m_ExtraCount);
                }

                // Check sound
                if (m_SoundId == -1 && m_fPauseSound > 0f)
                {
                    // Update counter
                    m_fPauseSound -= fDeltaSeconds * Engine.Instance.InvTimeDilatation;
                    if (m_fPauseSound <= 0f)
                    {
                        // Start sound
                        m_SoundId = Engine.Instance.AudioMgr.PlayActorCue("Texto_02", null);
                    }
                }
            }
            else if (m_SoundId != -1)
            {
                // Stop sound
                Engine.Instance.AudioMgr.StopSound(m_SoundId);
                m_SoundId = -1;
            }

            // Check finish
            if (m_bWaitClose)
            {
                // During closing, elapsed time also gains the frame time scaled by inverse time
                // dilation, so at a dilation of 1 it grows 3 per second and the scene closes about
                // 0.33 s after Hide.
                m_fElapsedSecs += 2f * fDeltaSeconds;
                if (m_fElapsedSecs >= 1f)
                {
                    if (m_SoundId != -1)
                    {
                        Engine.Instance.AudioMgr.StopSound(m_SoundId);
                        m_SoundId = -1;
                    }

                    LocalPlayer player;
                    if (m_LevelSequence.Level.World.LocalPlayers.TryGetValue(m_LevelSequence.Level.World.GetPlayer(0), out player))
                    {
                        // The scene is closed through player 0's view; if that player is gone, the
                        // reference is still dropped and Finished still fires.
                        player.View.CloseUIScene(m_UIScene);
                    }
                    m_LblIdentifier = null;
                    m_LblDescription = null;
                    m_UIScene = null;
                    ActivateOutput((int)EOutput.Finished);
                    return true;
                }
            }

            return false;
        }
    }
}
