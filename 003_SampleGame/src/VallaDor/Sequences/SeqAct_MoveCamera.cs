/*
 * A latent sequence action that moves a player controller's location and rotation from where they
 * were at activation to a path node's over Time seconds. Activate resolves the controller from the
 * first variable link and the node from the second, caches the controller's starting pose and
 * fires the first output. Each later UpdateOp call advances elapsed time, eases position with
 * smooth step and rotation with slerp, and returns true to end the action, firing the second
 * output once the time has run out.
 */
using System;

using Microsoft.Xna.Framework;

using SampleGame;
using VallaDor;
using VallaDor.Objects;

namespace VallaDor.Sequences
{
    /// <summary>
    /// Moves the player to the specified path node.
    /// </summary>
    public class SeqAct_MoveCamera : SequenceAction
    {
        /// <summary>
        /// Interpolation time in seconds.
        /// </summary>
        public float Time { get { return m_fTime; } set { m_fTime = value; } }
        /// <summary>
        /// Interpolation time in seconds.
        /// </summary>
        protected float m_fTime = 1.0f;
        /// <summary>
        /// Elapsed time.
        /// </summary>
        protected float m_fElapsedTime;

        /// <summary>
        /// This is resolved in Activate and cleared in Dispose.
        /// </summary>
        SamplePlayerController m_Controller;

        /// <summary>
        /// The starting pose is captured in Activate, and every UpdateOp interpolates from it
        /// rather than from the current pose, so each result depends only on elapsed time.
        /// </summary>
        Vector3 m_CameraLocation = Vector3.Zero;
        Quaternion m_CameraRotation = Quaternion.Identity;

        PathNode m_Node = null;

        public SeqAct_MoveCamera()
            : base()
        {
            Caption = "Move Camera";

            m_bLatentAction = true;

            m_InputLinks.Add(CreateInputLink("In"));
            m_OutputLinks.Add(CreateOutputLink("Out"));
            m_OutputLinks.Add(CreateOutputLink("Finished"));

            m_VariableLinks.Add(CreateVariableLink("Target", typeof(SeqVar_Object), false));
            m_VariableLinks.Add(CreateVariableLink("PathNode", typeof(SeqVar_Object), false));
        }

        public override void Dispose()
        {
            m_Node = null;
            m_Controller = null;
            base.Dispose();
        }

        public override void Activate()
        {
            base.Activate();

            m_fElapsedTime = 0.0F;

            if (m_VariableLinks[0].VarObject != null)
            {
                SeqVar_Object varActor = (SeqVar_Object)m_VariableLinks[0].VarObject;
                if (varActor is SeqVar_Player)
                {
                    // The explicit cast assumes a SeqVar_Player holds a SamplePlayerController;
                    // any other object there throws InvalidCastException.
                    m_Controller = (SamplePlayerController)varActor.GetObject();
                }
                else
                {
                    VallaDor.Core.Log.LogWarning("SeqAct_SetCameraLocation: Variable is not a player object.");
                }
            }
            else
            {
                VallaDor.Core.Log.LogWarning("SeqAct_SetCameraLocation: No Player specified.");
            }

            if (m_VariableLinks[1].VarObject != null)
            {
                SeqVar_Object varActor = (SeqVar_Object)m_VariableLinks[1].VarObject;
                VallaDor.Objects.Object obj = varActor.GetObject();
                if (obj != null)
                {
                    if (obj is PathNode)
                    {
                        m_Node = (PathNode)obj;
                    }
                    else
                    {
                        VallaDor.Core.Log.LogWarning("SeqAct_SetCameraLocation: Invalid object class.");
                    }
                }
                else
                {
                    VallaDor.Core.Log.LogWarning("SeqAct_SetCameraLocation: PathNode is null.");
                }
            }
            else
            {
                VallaDor.Core.Log.LogWarning("SeqAct_SetCameraLocation: No PathNode specified.");
            }

            if (m_Controller != null)
            {
                m_CameraLocation = m_Controller.Location;
                m_CameraRotation = m_Controller.Rotation;
            }

            ActivateOutput(0);
        }

        public override bool UpdateOp(float fDeltaSeconds)
        {
            // If either object failed to resolve, the action ends at once through the first
            // output, and Finished does not fire.
            if (m_Node == null || m_Controller == null)
            {
                ActivateOutput(0);
                return true;
            }

            // Frame time is scaled by the engine's InvTimeDilatation before it accumulates toward
            // m_fTime.
            m_fElapsedTime += fDeltaSeconds * VallaDor.Engine.Instance.InvTimeDilatation;
            // With Time 1 and 0.25 seconds elapsed, amount is 0.25. The clamp holds it at 1 when
            // time overshoots, so the last pose set is exactly the node's.
            float amount = MathHelper.Clamp(m_fElapsedTime / m_fTime, 0, 1);

            m_Controller.Location = Vector3.SmoothStep(m_CameraLocation, m_Node.Location, amount);
            m_Controller.Rotation = Quaternion.Slerp(m_CameraRotation, m_Node.Rotation, amount);

            // Completion is judged after this frame's pose is applied, so the controller is
            // already at the node when Finished fires.
            if (m_fElapsedTime >= m_fTime)
            {
                ActivateOutput(1);
                return true;
            }

            return false;
        }
    }
}
