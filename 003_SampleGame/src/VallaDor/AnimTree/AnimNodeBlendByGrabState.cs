/*
 * Animation blend node with three fixed children, None, Grabing and Grabbed at indices 0, 1 and 2,
 * chosen on every Update from the owning BaseRobotPawn. Grabbed wins while the robot holds a
 * GrabingActor. Grabing applies when a human-controlled robot's controller reports IsGrabing, and
 * None applies otherwise, including for owners that are not robots. The chosen child's BlendIn
 * sets the blend time before the base update runs.
 */
using System;
using SampleGame;
using Microsoft.Xna.Framework;
using VallaDor.Animation;

namespace VallaDor.AnimTree
{
    /// <summary>
    /// Selects one of its children based on the Player's grab state
    /// </summary>
    public class AnimNodeBlendByGrabState : AnimNodeBlendList
    {
        public class AnimNodeBlendByGrabStateChildData : AnimNode.AnimNodeChildData
        {
            public float BlendIn
            {
                get { return m_fBlendIn; }
                set { m_fBlendIn = value; }
            }
            /// <summary>
            /// Blend time passed to SetActiveChild when Update picks this child; 0.2 unless
            /// changed.
            /// </summary>
            private float m_fBlendIn = 0.2f;
        }

        public override Type AnimNodeChildDatatype
        {
            get { return typeof(AnimNodeBlendByGrabStateChildData); }
        }

        public int ActiveChild
        {
            get { return m_CurrentActiveChild; }
            // Uses a fixed 0.5 blend, but the next Update picks the child again from the pawn's
            // state.
            set { SetActiveChild(value, 0.5f); }
        }

        public AnimNodeBlendByGrabState()
        {
            m_Name = "AnimNodeBlendByGrabState";
            // Outputs stay fixed because Update selects children by index, matching the order they
            // are added below.
            m_bEditableOutputs = false;

            AnimNodeBlendByGrabStateChildData child = new AnimNodeBlendByGrabStateChildData();
            child.Name = "None";
            m_Childs.Add(child);

            child = new AnimNodeBlendByGrabStateChildData();
            child.Name = "Grabing";
            m_Childs.Add(child);

            child = new AnimNodeBlendByGrabStateChildData();
            child.Name = "Grabbed";
            m_Childs.Add(child);
        }

        public override void Update(TimeSpan DeltaTime)
        {
            int iChild = 0;
            if (m_AnimTree.OwnerComponent.Owner is BaseRobotPawn)
            {
                BaseRobotPawn R = (BaseRobotPawn)m_AnimTree.OwnerComponent.Owner;

                // A held actor takes precedence over the controller's grab attempt.
                if (R.GrabingActor != null)
                    iChild = 2;
                else if (R.IsHumanControlled())
                {
                    // The cast throws InvalidCastException if a human-controlled robot's
                    // controller is not a SamplePlayerController.
                    SamplePlayerController PC = (SamplePlayerController)R.Controller;
                    if (PC.IsGrabing())
                        iChild = 1;
                }
            }

            // Select the active child
            SetActiveChild(iChild, ((AnimNodeBlendByGrabStateChildData)m_Childs[iChild]).BlendIn);
            base.Update(DeltaTime);
        }
    }
}
