/*
 * A robot pawn that, after Go, adds its forward speed to its velocity every tick. It eases its
 * roll toward the floor tilt, calls Die on touching obstacles, lava or other robot pawns, and
 * plays a looping sound only while walking. If HasBackLaserCanon is set before PostBeginPlay, it
 * spawns a laser canon attached to its mesh. That canon's enabled flag then follows
 * EnableBackShoot and its location is synced each tick. Dispose stops the loop sound.
 */
using System;
using System.Collections.Generic;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using VallaDor;

namespace SampleGame
{
    public class VagonPawn : BaseRobotPawn
    {
        #region properties
        
        /// <summary>
        /// Movement speed
        /// </summary>
        protected float m_fVagonSpeed = 200f;
        /// <summary>
        /// Movement speed
        /// </summary>
        public float VagonSpeed
        {
            // The speed is in centimetres and is converted with CmsToInches each tick before it is
            // added to the velocity.
            get { return m_fVagonSpeed; }
            set { m_fVagonSpeed = value; }
        }

        /// <summary>
        /// Stopped
        /// </summary>
        protected bool m_bIsStopped = true;
        
        /// <summary>
        /// Back canon can shoot
        /// </summary>
        protected bool m_bBackShootEnabled = false;
        /// <summary>
        /// Back canon can shoot
        /// </summary>
        public bool EnableBackShoot
        {
            get { return m_bBackShootEnabled; }
            set
            {
                // Before the canon exists, only the field is stored; PostBeginPlay copies it to
                // the canon when it spawns.
                m_bBackShootEnabled = value;
                if (m_LaserActor != null)
                {
                    m_LaserActor.CanonEnabled = value;
                }
            }
        }

        /// <summary>
        /// Shoot frequency
        /// </summary>
        protected float m_fBackShootFrequency = 1.75f;

        /// <summary>
        /// Seconds elapsed since last back shot
        /// </summary>
        protected float m_fBackShootElapsedSecs;
        #endregion properties

        /// <summary>
        /// Last value for the Y component of the floor normal
        /// </summary>
        protected float m_fLastValueY = 1f;

        /// <summary>
        /// Has back laser canon
        /// </summary>
        protected bool m_bHasBackLaserCanon = false;
        #region properties

        /// <summary>
        /// Has back laser canon
        /// </summary>
        public bool HasBackLaserCanon
        {
            // This only has an effect if set before PostBeginPlay, which is the one place the
            // canon is spawned.
            get { return m_bHasBackLaserCanon; }
            set { m_bHasBackLaserCanon = value; }
        }
        #endregion properties

        /// <summary>
        /// Laser Canon actor
        /// </summary>
        protected LaserCanonActor m_LaserActor;

        /// <summary>
        /// Loop sound id
        /// </summary>
        protected int m_iLoopSoundId = -1;        
        #region methods

        /// <summary>
        /// Constructor
        /// </summary>
        public VagonPawn()
		{
		}

        /// <summary>
        /// Constructor
        /// </summary>
        public VagonPawn(int id) : base(id)
		{
		}

        /// <summary>
        /// Called prior to destruction of an object in the engine's destructor.
        /// </summary>
        public override void Dispose()
        {
            // Stops the loop cue that Tick started and restores the -1 sentinel that means no cue
            // is playing.
            VallaDor.Engine.Instance.AudioMgr.StopSound(m_iLoopSoundId);
            m_iLoopSoundId = -1;
            base.Dispose();
        }

        /// <summary>
        /// Initializes default values
        /// </summary>
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            m_fMinWalkableY = 0f;
            m_bSpawnDefaultController = false;
            m_fGravityAccel = -1400f;
            m_fGroundDampingFactor = 2.5f;
            // Air damping and air speed copy their ground values, so the pawn handles the same on
            // the ground and in the air.
            m_fAirDampingFactor = m_fGroundDampingFactor;
            m_fMaxGroundSpeed = 300f;
            m_fMaxAirSpeed = m_fMaxGroundSpeed;
            m_fAccelRate = 2000f;
            m_fJumpImpulse = 850f;
            m_CylinderComponent.CylinderRadius = 32f;
            m_CylinderComponent.CylinderHeight = 120f;
            m_JumpSound = "Salto_Potente";

            m_iLoopSoundId = -1;
            // This squared distance equals 2048 squared, which is 4,194,304.
            m_fUpdatePhysicsDistanceSq = 4.194304E+6f;
        }

        /// <summary>
        /// Called when play begins for this object
        /// </summary>
        public override void PostBeginPlay()
        {
            base.PostBeginPlay();

            if (m_bHasBackLaserCanon)
            {
                // The canon is spawned at the pawn's transform, attached to the mesh socket, and
                // given its frequency and enabled flag from this pawn's fields.
                m_LaserActor = (LaserCanonActor)Level.SpawnActor(typeof(LaserCanonActor), Location, Rotation);
                m_LaserActor.Mesh.SkeletalMesh = new ResourceName("Platforms.Special.LaserCanon");
                m_LaserActor.Mesh.AttachToComponent(Mesh, "Bone_SocketA",
                    Vector3.Zero, Quaternion.Identity);
                m_LaserActor.CanonShootFrequency = m_fBackShootFrequency;
                m_LaserActor.CanonEnabled = m_bBackShootEnabled;

                m_LaserActor.Mesh.AnimationTree = new ResourceName("Platforms.Special.LaserCanon_AnimTree");
                m_LaserActor.Mesh.AddAnimationSet(new ResourceName("Platforms.Special.LaserCanon_AnimSet"));

                m_LaserActor.OverrideLaserSpeed(true, 400f);
            }
        }

        /// <summary>
        /// Sets pawn movement
        /// </summary>
        public void Go()
        {
            // Go and Stop only flip the flag that Tick reads; velocity is not changed here.
            m_bIsStopped = false;
        }

        /// <summary>
        /// Stops pawn movement
        /// </summary>
        public void Stop()
        {
            m_bIsStopped = true;
        }

        /// <summary>
        /// Make character jump
        /// </summary>
        public override void Jump()
        {
            Matrix matrix = WorldMatrix;

            float hitFraction = 0f;
            Vector3 hitNormal = Vector3.Zero;
            List<Actor> ignoreList = new List<Actor>();
            CollisionComponent CollPrim = null;
            // A cylinder is traced 96 cm downward from the pawn. The jump happens only if
            // something is hit, so the pawn cannot jump in mid-air.
            Vector3 ray = -Vector3.Up * 96f.CmsToInches();
            CollPrim = Level.World.TraceCylinder(this, matrix.Translation, m_CylinderComponent.CylinderHeight, m_CylinderComponent.CylinderRadius, ray, false, out hitFraction, out hitNormal, ref ignoreList);
            if (CollPrim != null)
            {
                // The vertical velocity is replaced, not added to, so every jump starts with the
                // same upward speed.
                m_LinearVelocity.Y = m_fJumpImpulse;
                Physics = EPhysics.PHYS_Falling;

                // An empty sound name skips the cue but the jump still happens.
                if (m_JumpSound.Length > 0)
                {
                    Engine.Instance.AudioMgr.PlayPositionedCue(m_JumpSound, Location, matrix.Forward, matrix.Up);
                }
            }
        }

        /// <summary>
        /// Handles the tick
        /// </summary>
        /// <param name="DeltaTime">Time passed since last tick</param>
        public override void Tick(TimeSpan DeltaTime)
        {
            // Cleared before base.Tick so that any floor collision stored during this tick comes
            // from this tick.
            m_FloorCollisionCache = null;

            base.Tick(DeltaTime);

            Matrix mat = WorldMatrix;

            // Update lights color
            if (IsHumanControlled())
            {
                m_LightColorParameter.Color = ColorPlayer;
            }
            else
            {
                m_LightColorParameter.Color = ColorEnemy;
            }            

            if (!m_bIsStopped)
            {
                Vector3 dir = mat.Forward;
                dir.Y = 0f;
                dir.Normalize();

                // The forward push is added to the current velocity every tick rather than
                // assigned. Y is zeroed and the vector renormalized so a pitched pawn pushes only
                // horizontally.
                SetLinearVelocity(LinearVelocity + dir * m_fVagonSpeed.CmsToInches());
            }

            float oriLerpSpeed = 6f;
            // On the ground the floor normal is forced straight up and blending slows to 0.5 per
            // second, so the pawn eases back level. Otherwise it follows the floor normal at 6 per
            // second.
            if ((Physics == EPhysics.PHYS_Walking) || (Physics == EPhysics.PHYS_Moving))
            {
                oriLerpSpeed = 0.5f;
                m_vFloorNormal = Vector3.Up;
            }

            if (!m_bIsDead)
            {
                Vector3 euler = Vector3.Zero;
                Vector3 euler2 = Vector3.Zero;

                // The target roll is atan2(n.X, n.Y); for example, an up normal gives 0 and (1, 1,
                // 0) gives pi/4. The current yaw and roll are kept, and only the middle angle is
                // lerped toward the target by lerpSpeed * dt per tick.
                Quaternion newQ = Quaternion.CreateFromAxisAngle(Vector3.Forward, (float)Math.Atan2(m_vFloorNormal.X, m_vFloorNormal.Y));
                VallaDor.Math.QuatUtils.GetEulerAngles(newQ, out euler.X, out euler.Y, out euler.Z);
                VallaDor.Math.QuatUtils.GetEulerAngles(Rotation, out euler2.X, out euler2.Y, out euler2.Z);
                Rotation = Quaternion.CreateFromYawPitchRoll(euler2.X, MathHelper.Lerp(euler2.Y, euler.Z, oriLerpSpeed * (float)DeltaTime.TotalSeconds), euler2.Z);

                // The normal's Y is smoothed at twice real time, scaled by InvTimeDilatation. The
                // mesh then drops by 72 cm * (1 - Y) from an 8 cm rest height: a flat floor gives
                // +8 cm, Y = 0.5 gives -28 cm, and Y = 0 gives -64 cm.
                m_fLastValueY = MathHelper.Lerp(m_fLastValueY, m_vFloorNormal.Y, (float)DeltaTime.TotalSeconds * Engine.Instance.InvTimeDilatation * 2f);
                Mesh.Location = Vector3.Up * 8f.CmsToInches() - Vector3.Up * 72f.CmsToInches() * (1f - MathHelper.Clamp(m_fLastValueY, 0f, 1f));
            }
            
            foreach (Actor act in CollidingActors)
            {
                // Die is called once per qualifying contact, so several contacts call it several
                // times in the same tick.
                if ((act is VagonObstacleActor) || (act is LavaSputActor) || (act is BaseRobotPawn))
                {
                    Die();
                }
            }

            // Update back canon transformation
            if (m_LaserActor != null)
            {
                // Only the canon's location is copied each tick; its rotation is left as it is.
                m_LaserActor.Location = Location;
            }

            if (Physics == EPhysics.PHYS_Walking)
            {
                // The loop cue starts once on entering walking, with -1 meaning none is playing.
                // Any other physics state stops it and restores the sentinel.
                if (m_iLoopSoundId == -1)
                {
                    m_iLoopSoundId = Engine.Instance.AudioMgr.PlayActorCue("Vagon", this);
                }
            }
            else if (m_iLoopSoundId != -1)
            {
                Engine.Instance.AudioMgr.StopSound(m_iLoopSoundId);
                m_iLoopSoundId = -1;
            }
        }
        #endregion methods
    }
}
