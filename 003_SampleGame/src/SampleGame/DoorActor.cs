/*
 * Implements a door actor that moves through the states closed, opening, open and closing,
 * changing state on animation ends and on calls from game code. OpenDoor and CloseDoor start a
 * transition and play a positioned sound, and OnAnimationEnd completes it. Each Tick, an open door
 * closes itself once no pawn is within 448 units. A single emissive color parameter, attached to
 * every mesh part in PostBeginPlay, shows the door's status: orange-red for the start door,
 * otherwise red when locked and green when unlocked. LockDoor keeps the lock flag, the light and
 * the closed state in step.
 */
using System;
using VallaDor.Core;
using VallaDor.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using VallaDor.Game;
using VallaDor;
using VallaDor.Materials;
using VallaDor.Objects.Controllers;
namespace SampleGame
{
    public class DoorActor : SkeletalMeshActor
    {
        #region Properties

        public bool StartDoor
        {
            get { return m_bIsStartDoor; }
            // Recolors immediately, so changing the start flag at runtime updates the light
            // without waiting for a lock change.
            set 
            {
                m_bIsStartDoor = value; 
                UpdateDoorLight(); 
            }
        }

        public bool IsLocked
        {
            get { return m_bIsLocked; }
            // Goes through LockDoor rather than the field, so locking also refreshes the light and
            // closes an open door.
            set { LockDoor(value); }
        }

        public Vector3 InteractIconOffset
        {
            get
            {
                return m_InteractIconOffset;
            }
            set
            {
                m_InteractIconOffset = value;
            }
        }

        public string SoundOpen
        {
            get
            {
                return m_SoundOpen;
            }
            set
            {
                m_SoundOpen = value;
            }
        }


        public string SoundClose
        {
            get
            {
                return m_SoundClose;
            }
            set
            {
                m_SoundClose = value;
            }
        }

        #endregion

        #region Fields

        protected bool m_bIsLocked;

        protected bool m_bIsStartDoor;

        /// <summary>
        /// One parameter instance shared by all mesh parts, so setting its Color recolors the whole
        /// door at once.
        /// </summary>
        protected MaterialParameterColor m_LightColorParameter = new MaterialParameterColor();

        protected Vector3 m_InteractIconOffset = Vector3.Zero;

        protected string m_SoundOpen = "Puerta_Open";

        protected string m_SoundClose = "Puerta_Close";

        #endregion

        #region Constructors

        public DoorActor()
            : base()
        {
        }

        public DoorActor(int id)
            : base(id)
        {
        }

        #endregion //CONSTRUCTORS

        #region Methods

        public override void InitDefaultValues()
        {
            base.InitDefaultValues();
            m_InteractIconOffset = new Vector3(0, 192, 0);
            // Doors start closed; later transitions rely on the current state name to decide what
            // to do.
            GotoState(EName.NAME_CLOSED);
        }

        public override void PostBeginPlay()
        {
            base.PostBeginPlay();

            m_LightColorParameter.Enabled = true;
            m_LightColorParameter.PropertyName = "EmissiveColor";
            // Attaches the same color parameter to each part of the mesh, so every part gets the
            // status light.
            for (int i = 0; i < Mesh.Mesh.Parts.Count; ++i)
            {
                Mesh.AddMaterialParameter(m_LightColorParameter, i);
            }

            // Reapplies the lock flag that was set before play began, so the light is colored and
            // a locked door is forced closed.
            LockDoor(m_bIsLocked);
        }

        public void LockDoor(bool bLock)
        {
            m_bIsLocked = bLock;
            UpdateDoorLight();

            if (m_bIsLocked)
            {
                // CloseDoor does nothing when the door is already closing or closed, so locking a
                // closed door plays no sound.
                CloseDoor();
            }
        }

        private void UpdateDoorLight()
        {
            if (m_bIsStartDoor)
            {
                m_LightColorParameter.Color = Color.OrangeRed;
            }
            else
            {
                m_LightColorParameter.Color = m_bIsLocked ? Color.Red : Color.Green;
            }
        }

        public bool IsOpen()
        {
            return m_CurrentStateName == EName.NAME_OPEN;
        }

        public void OpenDoor()
        {
            // Refuses locked doors, and skips doors that are already opening or open, so the sound
            // is not replayed mid-transition.
            if (!m_bIsLocked &&
                m_CurrentStateName != EName.NAME_OPENING &&
                m_CurrentStateName != EName.NAME_OPEN)
            {
                GotoState(EName.NAME_OPENING);

                Engine.Instance.AudioMgr.PlayPositionedCue(m_SoundOpen, Location, Vector3.Forward, Vector3.Up);
            }
           
        }

        public void CloseDoor()
        {
            if (m_CurrentStateName != EName.NAME_CLOSING
                && m_CurrentStateName != EName.NAME_CLOSED)
            {
                GotoState(EName.NAME_CLOSING);

                Engine.Instance.AudioMgr.PlayPositionedCue(m_SoundClose, Location, Vector3.Forward, Vector3.Up);
            }
        }

        public override void OnAnimationEnd(string sequenceName)
        {
            // The sequence name is ignored: whichever animation ends, the current transition state
            // is advanced to its resting state.
            if (m_CurrentStateName == EName.NAME_OPENING)
            {
                GotoState(EName.NAME_OPEN);
            }
            else if (m_CurrentStateName == EName.NAME_CLOSING)
            {
                GotoState(EName.NAME_CLOSED);
            }
        }

        //. Player can only interact with a closed, unlocked door that isn't the start door
        public bool CanInteract()
        {
			return !m_bIsStartDoor && !m_bIsLocked && IsInState(EName.NAME_CLOSED);
        }

        #endregion //METHODS

        #region Overrides
        public override void Tick(TimeSpan DeltaTime)
        {
            base.Tick(DeltaTime);

            // close automaticattly
            if (IsInState(EName.NAME_OPEN))
            {
                bool bIsActorInside = false;
    
                // Squared radius, compared against squared distances to avoid a square root; a
                // pawn 400 units away gives 160000, which is at most 200704, so the door stays
                // open.
                float fSafeDist = 448 * 448;

                foreach (Actor actor in Level.World.Actors.Values)
                {
                    if (actor is Pawn)
                    {
                        Pawn p = (Pawn)actor;
                        float distance = (Location - p.Location).LengthSquared();
                        if (distance <= fSafeDist)
                        {
                            bIsActorInside = true;
                            // One nearby pawn is enough to keep the door open, so the scan stops
                            // at the first hit.
                            break;
                        }
                    }
                }

                if (!bIsActorInside)
                {
                    CloseDoor();
                }

            }
        }
        #endregion

    }
}
