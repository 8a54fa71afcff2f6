/*
 * Makes a skeletal mesh act as a floor button that an R2RobotPawn presses when an upward trace
 * finds it. Outside the editor, each Tick sweeps a short cylinder over the button and goes to the
 * PRESSED state on a robot hit, or to IDLE otherwise. BeginState then recolours the shared
 * emissive material parameter and plays a positioned cue. Once PostBeginPlay has enabled it,
 * BeginState also raises Activate or Deactivate on each associated SeqEvent_ButtonActivated.
 */
using System;
using System.Collections.Generic;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using Microsoft.Xna.Framework;
using VallaDor.Sequences;
using VallaDor.Materials;
using VallaDor;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Audio;

namespace SampleGame
{
    /// <summary>
    /// Ground Button Actor : Global working of Actor
    /// </summary>
    public class GroundButtonActor : SkeletalMeshActor
    {
        #region Fields
        /// <summary>
        /// Stays false until PostBeginPlay, so the GotoState(IDLE) in InitDefaultValues cannot
        /// raise sequence events.
        /// </summary>
        protected bool m_bRaiseEvents = false;
        /// <summary>
        /// One parameter object is attached to every mesh part, so changing its Color in BeginState
        /// recolours all parts at once.
        /// </summary>
        protected MaterialParameterColor m_LightColorParameter = new MaterialParameterColor();
        #endregion

        #region Constructors
        public GroundButtonActor() : base() { }
        public GroundButtonActor(int id) : base(id) { }
        #endregion

        #region Methods
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();
            // Activation sequence
            m_SupportedEvents.Add(typeof(SeqEvent_ButtonActivated));

            // Set the initial state
            GotoState(EName.NAME_IDLE);
        }

        public override void PostBeginPlay()
        {
            base.PostBeginPlay();

            // Set the color
            m_LightColorParameter.Enabled = true;
            m_LightColorParameter.Color = Color.Red;
            // Targets the material property named EmissiveColor on each part it is added to.
            m_LightColorParameter.PropertyName = "EmissiveColor";

            // Assign the light color to all materials (each mesh part)
            for (int i = 0; i < Mesh.Mesh.Parts.Count; i++)
                Mesh.AddMaterialParameter(m_LightColorParameter, i);

            // Set only after the parameter is attached to every part; from here on each state
            // entry raises events.
            m_bRaiseEvents = true;
        }

        public override void Tick(TimeSpan DeltaTime)
        {
            base.Tick(DeltaTime);

            // No tracing in the editor, so buttons keep their state while a level is being edited.
            if (!Engine.Instance.IsEditor)
            {
                // Check for collision with the Player
                float stepUp = 0.0f;
                Vector3 impactPoint = Vector3.Zero;
                List<Actor> actorsToIgnore = new List<Actor>();
                CollisionComponent collownwer = null;
                // Starts 16 units below Location and sweeps 32 units straight up, so anything
                // standing on or just above the button is hit.
                collownwer = Level.World.TraceCylinder(this, Location - Vector3.Up * 16, 16, 32, Vector3.Up * 32, false, out stepUp, out impactPoint, ref actorsToIgnore);

                if (collownwer != null)
                {
                    // Only an R2RobotPawn presses the button; any other hit counts as released,
                    // the same as no hit.
                    if (collownwer.Owner is R2RobotPawn)
                    {
                        GotoState(EName.NAME_PRESSED);
                        return;
                    }
                    else
                        GotoState(EName.NAME_IDLE);
                }
                else
                    GotoState(EName.NAME_IDLE);
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Acts on the new m_CurrentStateName. IDLE turns the parameter red and raises Deactivate,
        /// and PRESSED turns it green and raises Activate, each with a null instigator on every
        /// associated SeqEvent_ButtonActivated.
        /// </summary>
        protected override void BeginState(EName prevState)
        {
            base.BeginState(prevState);

            if (m_CurrentStateName == EName.NAME_IDLE)
            {
                m_LightColorParameter.Color = Color.Red;
                Engine.Instance.AudioMgr.PlayPositionedCue("Compuerta_OFF", Location, Vector3.Forward, Vector3.Up);
                if (m_bRaiseEvents)
                {
                    foreach (SequenceEvent evt in m_AssociatedEvents)
                        if (evt is SeqEvent_ButtonActivated)
                        {
                            SeqEvent_ButtonActivated butEvt = (SeqEvent_ButtonActivated)evt;
                            butEvt.RaiseDeactivate(null);
                        }
                }
            }
            else if (m_CurrentStateName == EName.NAME_PRESSED)
            {
                m_LightColorParameter.Color = Color.Green;
                Engine.Instance.AudioMgr.PlayPositionedCue("Compuerta_ON", Location, Vector3.Forward, Vector3.Up);
                if (m_bRaiseEvents)
                {
                    foreach (SequenceEvent evt in m_AssociatedEvents)
                        if (evt is SeqEvent_ButtonActivated)
                        {
                            SeqEvent_ButtonActivated butEvt = (SeqEvent_ButtonActivated)evt;
                            butEvt.RaiseActivate(null);
                        }
                }
            }
        }
        #endregion
    }
}
