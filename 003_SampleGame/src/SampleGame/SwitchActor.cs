/*
 * A skeletal mesh actor with an on/off switch state. Writing IsOn goes through SetActive, which
 * enters the ON or OFF state. BeginState then raises the matching SeqEvent_SwitchChanged on
 * associated events and plays a positioned switch sound. PostBeginPlay applies the starting value
 * before it enables event raising, so the initial state plays its sound but fires no events.
 */
using VallaDor;
using VallaDor.Objects;
using VallaDor.Core;
using VallaDor.Sequences;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SampleGame
{
    /// <summary>
    /// Switch actor
    /// </summary>
    public class SwitchActor : SkeletalMeshActor
    {
        #region members
        /// <summary>
        /// This backing field is only written through SetActive, so every change also moves the
        /// actor into the matching state.
        /// </summary>
        protected bool m_bIsOn = false;
        public bool IsOn
        {
            get { return m_bIsOn; }
            // Assigning IsOn switches state and plays the sound, not just stores the flag.
            set { SetActive(value); }
        }

        /// <summary>
        /// This stays false until PostBeginPlay has applied the initial state, which keeps that
        /// first SetActive from raising SwitchChanged events.
        /// </summary>
        protected bool m_bRaiseEvents = false;

        protected Vector3 m_InteractIconOffset = Vector3.Zero;
        public Vector3 InteractIconOffset
        {
            get { return m_InteractIconOffset; }
            set { m_InteractIconOffset = value; }
        }
        #endregion members

        #region methods

        /// <summary>
        /// Constructor
        /// </summary>
        public SwitchActor()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SwitchActor(int id)
            : base(id)
        {
        }

        public override void InitDefaultValues()
        {
            base.InitDefaultValues();
            // BeginState only raises events of this registered type from m_AssociatedEvents; any
            // other associated event is ignored.
            m_SupportedEvents.Add(typeof(SeqEvent_SwitchChanged));
            // This overrides the zero field initializer, so the icon offset defaults to 196 units
            // up the Y axis.
            m_InteractIconOffset = new Vector3(0f, 196f, 0f);
        }

        public override void PostBeginPlay()
        {
            base.PostBeginPlay();
            // Re-applies whatever m_bIsOn held before play so the actor starts in the ON or OFF
            // state that matches it.
            SetActive(m_bIsOn);

            m_bRaiseEvents = true;
        }

        private void SetActive(bool bOn)
        {
            m_bIsOn = bOn;

            if (m_bIsOn)
            {
                GotoState(EName.NAME_ON);
            }
            else
            {
                GotoState(EName.NAME_OFF);
            }
        }

        protected override void BeginState(EName prevState)
        {
            base.BeginState(prevState);

            // States other than ON and OFF get only the base behaviour, with no event and no
            // sound.
            if (m_CurrentStateName == EName.NAME_ON)
            {
                if (m_bRaiseEvents)
                {
                    foreach (SequenceEvent obj in m_AssociatedEvents)
                    {
                        if (obj is SeqEvent_SwitchChanged)
                        {
                            SeqEvent_SwitchChanged ev = (SeqEvent_SwitchChanged)obj;
                            // Each associated SwitchChanged event is raised with a null argument.
                            ev.RaiseOn(null);
                        }
                    }
                }
                Engine.Instance.AudioMgr.PlayPositionedCue("Switch_ON", Location, Vector3.Forward, Vector3.Up);
            }
            else if (m_CurrentStateName == EName.NAME_OFF)
            {
                if (m_bRaiseEvents)
                {
                    foreach (SequenceEvent obj in m_AssociatedEvents)
                    {
                        if (obj is SeqEvent_SwitchChanged)
                        {
                            SeqEvent_SwitchChanged ev = (SeqEvent_SwitchChanged)obj;
                            ev.RaiseOff(null);
                        }
                    }
                }
                Engine.Instance.AudioMgr.PlayPositionedCue("Switch_OFF", Location, Vector3.Forward, Vector3.Up);
            }
        }

        /// <summary>
        /// Can interact?
        /// </summary>
        /// <returns></returns>
        public bool CanInteract()
        {
            // Always true; the switch never refuses interaction.
            return true;
        }
        #endregion methods
    }
}
