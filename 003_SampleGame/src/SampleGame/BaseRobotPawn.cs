/*
 * Shared robot pawn that sets the robots' movement and collision defaults and runs their light
 * colour, grabbing, death, sounds and distance-limited physics. TurnOff, TurnOn and the
 * player-transfer pair only set countdown timers. Tick turns those timers into the colour written
 * to one material parameter, which PostBeginPlay attaches to every mesh part. Die marks the pawn
 * dead once; after that, Tick flashes the light and moves the pawn along a scripted arc. Tick also
 * detects landings by comparing the previous and current physics modes, and kills the pawn when it
 * drops below a set height.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor;
using VallaDor.Materials;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using VallaDor.Objects.Controllers;

namespace SampleGame
{
    public class BaseRobotPawn : Pawn
    {
        /// <summary>
        /// Shared, mutable colours. AI-controlled robots glow with ColorEnemy and human-controlled
        /// ones with ColorPlayer, and the light effects in Tick scale these by a factor from 0 to
        /// 1.
        /// </summary>
        public static Color ColorEnemy = new Color(255, 4, 0);
        public static Color ColorPlayer = new Color(0, 255, 16);

        protected float m_fRobotWalkSpeed = 150.0f;
        protected float m_fRobotTurnSpeed = 4.5f;
        protected bool m_bFlyCapable;
        protected bool m_bJumpCapable = true;

        protected AIController m_AIController;

        /// <summary>
        /// One parameter instance is attached to every mesh part in PostBeginPlay, so each write to
        /// its Color recolours the whole mesh.
        /// </summary>
        protected MaterialParameterColor m_LightColorParameter = new MaterialParameterColor();
        /// <summary>
        /// Countdown timers in seconds for the three light effects. A positive value means the
        /// effect is running, and Tick lowers it each frame.
        /// </summary>
        protected float m_RobotOffLightEffectTime = 0;
        protected float m_PlayerOnLightEffectTime = 0;
        protected float m_PlayerOffLightEffectTime = 0;
        /// <summary>
        /// Phase for the flashing effects. It advances at 15 rad/s during the first part of the off
        /// effect and at 40 rad/s while dead.
        /// </summary>
        protected float m_LightSinOffset = 0;

        protected int m_iScore = 100;

        /// <summary>
        /// Set by SetGrabingActor; null means nothing holds this robot.
        /// </summary>
        protected Actor m_GrabingActor = null;

        protected bool m_bShakesCamera = false;

        protected bool m_bKillWhenPush = false;

        protected string m_JumpSound = "Salto01";
        protected string m_FootStepASound = "Paso_A";
        protected string m_FootStepBSound = "Paso_B";
        protected string m_LandSound = "Caida";
        protected string m_SoundDie = "Muerte_Toque";
        protected string m_SoundGrab = "Item_Coger";
        protected string m_SoundRelease = "Item_Soltar";
        protected string m_SoundActivate = "Robot_Activacion";

        /// <summary>
        /// Squared radius around player 0's pawn inside which UpdatePhysics runs (896 * 896 =
        /// 802816). Zero or a negative value turns the distance check off.
        /// </summary>
        protected float m_fUpdatePhysicsDistanceSq = 896 * 896;

        /// <summary>
        /// Physics mode seen on the previous Tick, used to detect the change from Falling to
        /// Walking.
        /// </summary>
        protected Actor.EPhysics m_eOldPhysics;
        /// <summary>
        /// Height limit used by Tick. Only a negative value enables it, so the default of 0 never
        /// kills.
        /// </summary>
        protected float m_fVerticalDieDistance;

        protected bool m_bIsDead = false;
        /// <summary>
        /// Vertical speed of the death arc. Die sets it to 600 and Tick lowers it by 1000 per
        /// second.
        /// </summary>
        protected float m_fDeadSpeed;

        #region Properties

        public float RobotWalkSpeed
        {
            get { return m_fRobotWalkSpeed; }
            set { m_fRobotWalkSpeed = value; }
        }
        public float RobotTurnSpeed
        {
            get { return m_fRobotTurnSpeed; }
            set { m_fRobotTurnSpeed = value; }
        }
        public Actor GrabingActor { get { return m_GrabingActor; } }
        public bool JumpCapable { get { return m_bJumpCapable; } set { m_bJumpCapable = value; } }
        public bool FlyCapable { get { return m_bFlyCapable; } set { m_bFlyCapable = value; } }
        public bool ShakesCamera { get { return m_bShakesCamera; } set { m_bShakesCamera = value; } }
        public bool KillWhenPush { get { return m_bKillWhenPush; } set { m_bKillWhenPush = value; } }
        public int Score { get { return m_iScore; } set { m_iScore = value; } }
        public bool IsDead { get { return m_bIsDead; } }

        public string JumpSound { get { return m_JumpSound; } set { m_JumpSound = value; } }
        public string LandSound { get { return m_LandSound; } set { m_LandSound = value; } }
        public string FootstepASound { get { return m_FootStepASound; } set { m_FootStepASound = value; } }
        public string FootstepBSound { get { return m_FootStepBSound; } set { m_FootStepBSound = value; } }
        public string SoundDie { get { return m_SoundDie; } set { m_SoundDie = value; } }
        public string SoundGrab { get { return m_SoundGrab; } set { m_SoundGrab = value; } }
        public string SoundRelease { get { return m_SoundRelease; } set { m_SoundRelease = value; } }
        public string SoundActivate { get { return m_SoundActivate; } set { m_SoundActivate = value; } }

        public float UpdatePhysicsDistanceSq { get { return m_fUpdatePhysicsDistanceSq; } set { m_fUpdatePhysicsDistanceSq = value; } }
        public float VerticalDieDistance { get { return m_fVerticalDieDistance; } set { m_fVerticalDieDistance = value; } }
        #endregion

        public BaseRobotPawn()
            : base()
        {
        }

        public BaseRobotPawn(int id)
            : base(id)
        {
        }

        /// <summary>
        /// Applies the robot movement and collision defaults after the base values; R2RobotPawn
        /// calls this first and then overrides some of them.
        /// </summary>
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            m_fMaxStepHeight = 16.0f;
            m_fGravityAccel = -1300.0f;
            m_fRobotWalkSpeed = 150.0f;
            m_fRobotTurnSpeed = 4.5f;
            m_fAirDampingFactor = 2.0f;
            m_fGroundDampingFactor = 5.0f;
            m_fMaxGroundSpeed = 250.0f;
            // Air speed is capped at the same 250 as ground speed.
            m_fMaxAirSpeed = m_fMaxGroundSpeed;
            m_fAccelRate = 1750.0f;
            m_fJumpImpulse = 770.0f;

            m_bSpawnDefaultController = true;

            // When no controller is given, the pawn spawns a BaseRobotAIController.
            m_DefaultControllerClass = typeof(BaseRobotAIController);

            m_CylinderComponent.CylinderRadius = 36.0f;
            m_CylinderComponent.CylinderHeight = 116.0f;

            // Starts the 1.5 s off effect, so a new robot begins with its light flashing and then
            // fading to dark.
            TurnOff();
        }

        /// <summary>
        /// Chooses the light colour once, from whoever controls the pawn at this point, and binds
        /// the parameter to EmissiveColor on each mesh part.
        /// </summary>
        public override void PostBeginPlay()
        {
            base.PostBeginPlay();

            m_LightColorParameter.Enabled = true;
            m_LightColorParameter.Color = (IsHumanControlled() ? ColorPlayer : ColorEnemy);
            m_LightColorParameter.PropertyName = "EmissiveColor";

            for (int i = 0; i < Mesh.Mesh.Parts.Count; i++)
            {
                Mesh.AddMaterialParameter(m_LightColorParameter, i);
            }
        }

        public override void Tick(TimeSpan DeltaTime)
        {
            base.Tick(DeltaTime);

            /// Interpolate light color
            if (m_RobotOffLightEffectTime > 1)
            {
                // While more than 1 s remains of the 1.5 s off effect (its first 0.5 s), the enemy
                // colour flashes as |sin(phase)|. At 15 rad/s, one bright-to-dark cycle takes
                // about 0.21 s.
                m_RobotOffLightEffectTime -= (float)DeltaTime.TotalSeconds;
                m_LightSinOffset += (float)DeltaTime.TotalSeconds * 15.0f;
                m_LightColorParameter.Color = new Color(ColorEnemy.ToVector3() * (Math.Abs((float)Math.Sin(m_LightSinOffset))));
            }
            else if (m_RobotOffLightEffectTime > 0)
            {
                // In the last second the factor is sin(t·π/2). For example, t = 0.5 gives about
                // 0.71 of the enemy colour, and the final frame, with t clamped to 0, gives black.
                m_RobotOffLightEffectTime -= (float)DeltaTime.TotalSeconds;
                m_LightColorParameter.Color = new Color(ColorEnemy.ToVector3() * (Math.Abs((float)Math.Sin(MathHelper.Clamp(m_RobotOffLightEffectTime, 0, 1) * MathHelper.Pi * 0.5f))));

            }
            // These blocks are not chained with else, so when several timers run at once, the last
            // block evaluated sets the colour for that frame.
            if (m_PlayerOnLightEffectTime > 0)
            {
                // The player-on fade uses cos(t·π/2) over 1 s. It rises from 0 at t = 1 to the
                // full player colour once the timer reaches 0.
                m_PlayerOnLightEffectTime -= (float)DeltaTime.TotalSeconds;
                m_LightColorParameter.Color = new Color(ColorPlayer.ToVector3() * (Math.Abs((float)Math.Cos(MathHelper.Clamp(m_PlayerOnLightEffectTime, 0, 1) * MathHelper.Pi * 0.5f))));
            }
            if (m_PlayerOffLightEffectTime > 0)
            {
                // The player-off fade starts at 0.5 s, so it begins at sin(π/4), about 0.71 of the
                // player colour, and ends at black.
                m_PlayerOffLightEffectTime -= (float)DeltaTime.TotalSeconds;
                m_LightColorParameter.Color = new Color(ColorPlayer.ToVector3() * (Math.Abs((float)Math.Sin(MathHelper.Clamp(m_PlayerOffLightEffectTime, 0, 1) * MathHelper.Pi * 0.5f))));
            }
            // The dead effect runs after the timers, so it overrides any light effect still
            // counting down.
            if (m_bIsDead)
            {
                m_LightSinOffset += (float)DeltaTime.TotalSeconds * 40.0f;
                if (IsHumanControlled())
                {
                    // Clamping sin to the range 0..1 keeps the light dark for half of each cycle.
                    // Human-controlled robots flash the player colour; others flash cyan.
                    m_LightColorParameter.Color = new Color(ColorPlayer.ToVector3() * MathHelper.Clamp((float)Math.Sin(m_LightSinOffset), 0, 1));
                }
                else
                {
                    m_LightColorParameter.Color = new Color(Color.Cyan.ToVector3() * MathHelper.Clamp((float)Math.Sin(m_LightSinOffset), 0, 1));
                }

                // Death arc: a constant 150 units/s along the game's reference right vector, plus
                // a vertical speed that starts at 600 and drops by 1000/s. The pawn rises for 0.6
                // s (about 180 units) and then falls, while spinning at 8 rad/s about the up axis.
                m_fDeadSpeed -= 1000 * (float)DeltaTime.TotalSeconds;
                Location = Location + (((SampleGameInfo)Engine.Instance.GameInfo).ReferenceTransform.Right * 150.0f + Vector3.Up * m_fDeadSpeed) * (float)DeltaTime.TotalSeconds;
                Rotation = Rotation * Quaternion.CreateFromAxisAngle(Vector3.Up, -8.0f * (float)DeltaTime.TotalSeconds);
            }

            // Landing detection
            if (m_eOldPhysics == Actor.EPhysics.PHYS_Falling && Physics == Actor.EPhysics.PHYS_Walking)
            {
                // Fires once per landing, because m_eOldPhysics is refreshed every tick right
                // after this check.
                OnLanded();
            }
            m_eOldPhysics = Physics;

            // Check if we are below the limit
            if (!m_bIsDead && m_fVerticalDieDistance < 0 && (Location.Y < m_fVerticalDieDistance))
            {
                // Example: with VerticalDieDistance = -500, a Y of -501 kills the pawn. The IsDead
                // test stops this from firing again after Die.
                Die();
            }
        }

        #region New Functionality

        /// <summary>
        /// Returns true when there is no controller. Otherwise it returns true if the pawn is dead,
        /// or if it is AI-controlled and its controller is in the idle, deactivated or grabbed
        /// state. A human-controlled robot counts as deactivated only when dead.
        /// </summary>
        public bool IsDeactivated()
        {
            bool bResult = true;
            if (Controller != null)
            {
                bResult = m_bIsDead || (
                (!IsHumanControlled()) &&
                ((Controller.IsInState(EName.NAME_IDLE)) ||
                (Controller.IsInState(EName.NAME_DEACTIVATED)) ||
                (Controller.IsInState(EName.NAME_GRABBED))
                ));
            }
            
            return bResult;
        }

        public virtual bool CanBeGrabbed()
        {
            // R2RobotPawn instances are never grabbable, whatever their state.
            return !(this is R2RobotPawn) && IsDeactivated();
        }

        /// <summary>
        /// Only robots whose CanBeGrabbed is true, and grab items with BlockAll collision, qualify.
        /// Any other actor, including null, returns false.
        /// </summary>
        public virtual bool CanGrabActor(Actor actor)
        {
            bool bResult = false;
            if (actor is BaseRobotPawn)
            {
                BaseRobotPawn robot = (BaseRobotPawn)actor;
                bResult = robot.CanBeGrabbed();
            }
            else if (actor is GrabableItemActor)
            {
                GrabableItemActor grabItem = (GrabableItemActor)actor;
                // Grabbable items only count while their collision type is BlockAll.
                bResult = (grabItem.CollisionComponent.CollisionType == CollisionComponent.ECollisionType.BlockAll);
            }
            return bResult;
        }

        /// <summary>
        /// Records the grabber and switches the controller's state: grabbed when an actor is given,
        /// deactivated when null is passed to release.
        /// </summary>
        public void SetGrabingActor(Actor actor)
        {
            m_GrabingActor = actor;
            if (Controller != null)
            {
                if (m_GrabingActor != null)
                {
                    Controller.GotoState(EName.NAME_GRABBED);
                }
                else
                {
                    Controller.GotoState(EName.NAME_DEACTIVATED);
                }
            }
        }

        /// <summary>
        /// Saves the current AI controller in m_AIController so EndPlayerTransfer can restore it,
        /// and freezes it with SetStatic. It then starts the 1 s player-on fade, cancels the other
        /// light effects and plays the activation cue at the pawn.
        /// </summary>
        public void BeginPlayerTransfer()
        {
            m_AIController = Controller as AIController;
            m_AIController.SetStatic(true);

            m_PlayerOnLightEffectTime = 1.0f;
            m_PlayerOffLightEffectTime = 0;
            m_RobotOffLightEffectTime = 0;

            Engine.Instance.AudioMgr.PlayPositionedCue(m_SoundActivate, Location, Vector3.Forward, Vector3.Up);

        }

        /// <summary>
        /// Reverses BeginPlayerTransfer. It unfreezes the saved AI controller, has it possess this
        /// pawn again and puts it in the deactivated state, then starts the 0.5 s player-off fade.
        /// Possession is skipped if no controller was saved.
        /// </summary>
        public void EndPlayerTransfer()
        {
            if (m_AIController != null)
            {
                m_AIController.SetStatic(false);
                m_AIController.Posses(this);
                m_AIController.GotoState(EName.NAME_DEACTIVATED);
            }
            m_PlayerOffLightEffectTime = 0.5f;
            m_RobotOffLightEffectTime = 0;
            m_PlayerOnLightEffectTime = 0;
        }

        /// <summary>
        /// Sets the full enemy colour at once and cancels all light timers, so Tick leaves the
        /// colour alone.
        /// </summary>
        public void TurnOn()
        {
            m_LightColorParameter.Color = ColorEnemy;
            m_RobotOffLightEffectTime = 0;
            m_PlayerOnLightEffectTime = 0;
            m_PlayerOffLightEffectTime = 0;
        }

        /// <summary>
        /// Starts the 1.5 s off effect (0.5 s of flashing, then a 1 s fade to black) and cancels
        /// the player fades.
        /// </summary>
        public void TurnOff()
        {
            m_RobotOffLightEffectTime = 1.5f;
            m_PlayerOnLightEffectTime = 0;
            m_PlayerOffLightEffectTime = 0;
        }

        public override void Die()
        {
            // base.Die runs on every call, but the block below runs only on the first, so repeated
            // kills do not restart the death arc or duplicate its effects.
            base.Die();

            if (!m_bIsDead)
            {
                m_bIsDead = true;

                m_fDeadSpeed = 600;
                // Physics is set to None and Tick then moves the dead pawn directly; landing
                // detection can no longer match, because Physics is not Walking.
                Physics = Actor.EPhysics.PHYS_None;
                Engine.Instance.AudioMgr.PlayActorCue(m_SoundDie, this);

                // FX
                UISceneInGameHUD GameHUD = ((SampleGameInfo)Engine.Instance.GameInfo).GameHUD;
                // The laser effect is added only when the HUD has an owner view. It starts 120
                // units above the pawn and points straight down.
                if (GameHUD.OwnerView != null)
                {
                    VallaDor.UI.UILaserEffect Laser = new VallaDor.UI.UILaserEffect();
                    Laser.TextureName = new VallaDor.Core.ResourceName("SampleGame.Dot");
                    Laser.WorldDirection = -Vector3.Up;
                    Laser.WorldLocation = Location + Vector3.Up * 120.0f;
                    Laser.Color = Color.Cyan;
                    Laser.SecondColor = Color.White;
                    Laser.Visible = false;
                    Laser.SparkCount = 15;
                    Laser.InitialScale = 2.5f;
                    Laser.SpawnAngle = 20;
                    Laser.MinVelocity = 300;
                    Laser.MaxVelocity = 350;

                    GameHUD.AddUIObject(Laser);
                }
            }
        }

        /// <summary>
        /// Base push handling runs once on every path. When the pusher is a robot with KillWhenPush
        /// set, this pawn dies first.
        /// </summary>
        public override void PushedBy(Actor pusher, Vector3 displacement)
        {
            if (pusher is BaseRobotPawn)
            {
                BaseRobotPawn robot = (BaseRobotPawn)pusher;
                if (robot.KillWhenPush)
                {
                    Die();
                }
                else
                {
                    base.PushedBy(pusher, displacement);
                    return;
                }
            }
            base.PushedBy(pusher, displacement);
        }

        public override void Jump()
        {
            base.Jump();

            // An empty cue name turns off the jump sound. The cue is oriented by the pawn's world
            // matrix.
            if (m_JumpSound.Length > 0)
            {
                Matrix mat = WorldMatrix;
                Engine.Instance.AudioMgr.PlayPositionedCue(m_JumpSound, Location, mat.Forward, mat.Up);
            }
        }

        /// <summary>
        /// Called from Tick on each change from Falling to Walking; R2RobotPawn overrides it to add
        /// camera shake.
        /// </summary>
        public virtual void OnLanded()
        {
            Matrix mat = WorldMatrix;
            Engine.Instance.AudioMgr.PlayPositionedCue(m_LandSound, Location, mat.Forward, mat.Up);
        }

        public override void OnFootstepNotification(int footId)
        {
            // Foot id 0 plays the A cue and any other id plays the B cue. An empty name skips that
            // foot.
            if (footId == 0)
            {
                if (m_FootStepASound.Length > 0)
                {
                    Engine.Instance.AudioMgr.PlayActorCue(m_FootStepASound, this);
                }
            }
            else
            {
                if (m_FootStepBSound.Length > 0)
                {
                    Engine.Instance.AudioMgr.PlayActorCue(m_FootStepBSound, this);
                }
            }
        }

        /// <summary>
        /// Physics never updates in the editor. In game, with a positive limit, the pawn updates
        /// only when player 0 has a pawn within range; at the default, a player 900 units away
        /// gives 810000 &gt; 802816, so the step is skipped. A limit of zero or less updates every
        /// time.
        /// </summary>
        public override void UpdatePhysics(float DeltaSeconds)
        {
            if (!Engine.Instance.IsEditor)
            {
                if (m_fUpdatePhysicsDistanceSq > 0)
                {
                    PlayerController player = Level.World.GetPlayer(0);
                    if (player != null && player.Pawn != null)
                    {
                        float fDistSq = Vector3.DistanceSquared(player.Pawn.Location, Location);
                        if (fDistSq <= m_fUpdatePhysicsDistanceSq)
                        {
                            base.UpdatePhysics(DeltaSeconds);
                        }
                    }
                }
                else
                {
                    base.UpdatePhysics(DeltaSeconds);
                }
            }
        }

        #endregion
    }
}
