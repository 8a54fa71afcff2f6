using System;
using Microsoft.Xna.Framework;
using VallaDor.Core;
using VallaDor.Math;

namespace VallaDor.Objects
{
    /// <summary>
    /// This is the main class for moving platforms.  It has the ability to 
    /// follow path nodes and has unobstructed movement amongst other things.
    /// </summary>
    [Placeable(true, "MoverEditorActorFactory")] 
    public class Mover : StaticMeshActor
    {
        #region Members

        /// <summary>
        /// Indicates whether or not the destination location has been reached.
        /// </summary>
        protected bool m_bDestinationReached = false;

        /// <summary>
        /// Movers travel speed in world units/sec
        /// </summary>
        protected float m_fSpeed = 250.0f;

        /// <summary>
        /// Position we're moving to
        /// </summary>
        protected Vector3 m_CurrentGoal = Vector3.Zero;

        /// <summary>
        /// Id of the looping sound
        /// </summary>
        protected int m_iLoopSoundId = -1;

        /// <summary>
        /// Sound to be played when the mover starts moving
        /// </summary>
        protected string m_StartSound = "";

        /// <summary>
        /// Sound to be played when the mover stops
        /// </summary>
        protected string m_StopSound = "";

        /// <summary>
        /// Sound that loops while the mover moves
        /// </summary>
        protected string m_LoopSound = "";

        #region Path follow member

        /// <summary>
        /// Currently active path node
        /// </summary>
        protected PathNode m_CurrentPathNode = null;

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Movers speed in units per second
        /// </summary>
        public float MoverSpeed
        {
            get { return m_fSpeed; }
            set { m_fSpeed = value; }
        }

        /// <summary>
        /// Sound to be played when mover starts moving
        /// </summary>
        public string SoundStart
        {
            get { return m_StartSound; }
            set { m_StartSound = value; }
        }

        /// <summary>
        /// Sound to be played when mover stops
        /// </summary>
        public string SoundStop
        {
            get { return m_StopSound; }
            set { m_StopSound = value; }
        }

        /// <summary>
        /// Sound to loop while mover moves
        /// </summary>
        public string SoundLoop
        {
            get { return m_LoopSound; }
            set { m_LoopSound = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Unloads the actor
        /// </summary>
        public override void Dispose()
        {
            // Kill looping sound
            Engine.Instance.AudioMgr.StopSound(m_iLoopSoundId);
            // The sound id is reset so a second Dispose or a later state change does not stop a
            // stale id.
            m_iLoopSoundId = -1;

            base.Dispose();

            // The path node is cleared after the base dispose, so state changes during teardown
            // still see it.
            m_CurrentPathNode = null;
        }

        /// <summary>
        /// Sets the default values
        /// </summary>
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            // Movers are dynamic, can act as a base for standing objects, and use moving physics.
            m_bStatic = false;
            m_bCanBase = true;
            m_ePhysics = EPhysics.PHYS_Moving;

            // Start off at idle
            GotoState(EName.NAME_IDLE);

            // Initialize sound stuff
            m_iLoopSoundId = -1;
        }

        /// <summary>
        /// Updates the object
        /// </summary>
        /// <param name="DeltaTime">Time since last update</param>
        public override void Tick(TimeSpan DeltaTime)
        {
            if (m_CurrentStateName == EName.NAME_MOVINGTOLOCATION)
            {
                UpdateMoveToGoal((float) DeltaTime.TotalSeconds);
            }
            else if (m_CurrentStateName == EName.NAME_DOINGROUTE)
            {
                UpdatePathFollow((float) DeltaTime.TotalSeconds);
            }
            else if (m_CurrentStateName == EName.NAME_IDLE)
            {
                // On the first idle tick after arriving, velocity is zeroed and the mover snaps
                // exactly onto the goal, removing any drift left from the last step.
                if (m_bDestinationReached)
                {
                    m_bDestinationReached = false;
                    SetLinearVelocity(Vector3.Zero);
                    Location = m_CurrentGoal;
                }
            }
            
            // Move mover etc
            base.Tick(DeltaTime);
        }

        /// <summary>
        /// Moves the mover to the specified goal
        /// </summary>
        /// <param name="goal">Goal location</param>
        public void MoveToGoal(Vector3 goal)
        {
            m_CurrentGoal = goal;

            GotoState(EName.NAME_MOVINGTOLOCATION);
        }

        /// <summary>
        /// Sets a new route to follow.  
        /// </summary>
        /// <param name="node">Node to follow</param>
        public void SetRoute(PathNode node)
        {
            m_CurrentPathNode = node;

            // If the mover is already on a route, switching still calls GotoState. Whether
            // BeginState runs again depends on GotoState.
            GotoState(EName.NAME_DOINGROUTE);
        }

        /// <summary>
        /// Updates the movement, makes this mover move towards the goal
        /// </summary>
        /// <param name="fDeltaSeconds">Delta time in seconds</param>
        private void UpdateMoveToGoal(float fDeltaSeconds)
        {
            Vector3 DirectionToGoal = m_CurrentGoal - Location;
            float fDistanceToGoal = DirectionToGoal.Length();
            // A zero vector, when the mover is already at the goal, is left unnormalized so it
            // stays zero.
            if (fDistanceToGoal > 0.0f)
                DirectionToGoal.Normalize();

            // When the goal lies within one frame's travel, velocity is chosen to land exactly on
            // it. For example, distance 100, speed 250 and dt 0.5 gives 100 / 0.5 = 200 units/sec.
            if (fDistanceToGoal <= (m_fSpeed * fDeltaSeconds))
            {
                m_bDestinationReached = true;
                SetLinearVelocity(fDeltaSeconds > 0.0f ? DirectionToGoal * (fDistanceToGoal / fDeltaSeconds) : Vector3.Zero);
                GotoState(EName.NAME_IDLE);
            }
            else
                SetLinearVelocity(DirectionToGoal * m_fSpeed);
        }

        /// <summary>
        /// Update path follow 
        /// </summary>
        /// <param name="fDeltaTime">Time since last update in seconds</param>
        private void UpdatePathFollow(float fDeltaTime)
        {
            if (m_CurrentPathNode != null)
            {
                Vector3 OrientedVectorToNode = m_CurrentPathNode.Location - Location;
                // A node counts as reached within 32 units, compared squared to avoid a square
                // root (32² = 1024).
                if (OrientedVectorToNode.LengthSquared() <= (32.0f * 32.0f))
                {
                    // Only one node is advanced per tick, even if the next one is also within
                    // range.
                    m_CurrentPathNode = m_CurrentPathNode.GetNextNode();
                    // The end of the route is reached when the last node has no next node, and the
                    // mover goes idle.
                    if (m_CurrentPathNode == null)
                    {
                        // We are going to stop!
                        SetLinearVelocity(Vector3.Zero);
                        GotoState(EName.NAME_IDLE);
                        return;
                    }
                    OrientedVectorToNode = m_CurrentPathNode.Location - Location;
                }
                OrientedVectorToNode.Normalize();
                // Following a route always moves at full speed. There is no slowdown on arrival,
                // unlike MoveToGoal.
                SetLinearVelocity(OrientedVectorToNode * m_fSpeed);
            }
        }

        /// <summary>
        /// Called right before we start executing a new state
        /// </summary>
        /// <param name="prevState">Previous state</param>
        protected override void BeginState(EName prevState)
        {
            base.BeginState(prevState);

            // Entering idle plays the stop sound and ends the loop. This happens even when idle is
            // entered from idle.
            if (m_CurrentStateName == EName.NAME_IDLE)
            {
                // play stop sound
                if (m_StopSound.Length > 0)
                {
                    Engine.Instance.AudioMgr.PlayActorCue(m_StopSound, this);
                }

                // If a sound is playing, stop it
                Engine.Instance.AudioMgr.StopSound(m_iLoopSoundId);
                m_iLoopSoundId = -1;
            }
            else if (prevState == EName.NAME_IDLE)
            {
                if (m_CurrentStateName == EName.NAME_MOVINGTOLOCATION ||
                    m_CurrentStateName == EName.NAME_DOINGROUTE)
                {
                    // play start sound
                    if (m_StartSound.Length > 0)
                    {
                        Engine.Instance.AudioMgr.PlayActorCue(m_StartSound, this);
                    }

                    // play looping sound 
                    if (m_LoopSound.Length > 0)
                    {
                        // Any previous loop is stopped first, so a loop id is never overwritten
                        // while its sound still plays.
                        Engine.Instance.AudioMgr.StopSound(m_iLoopSoundId);
                        m_iLoopSoundId = Engine.Instance.AudioMgr.PlayActorCue(m_LoopSound, this);
                    }
                }
            }
        }

        #endregion
    }
}
