/*
 * Moves a laser projectile forward each tick and finds a hit in one of two ways: a cylinder sweep
 * through the world, or a fallback distance test against robot pawns and grabbable items. Tick
 * works out the frame's movement and resolves which actor was hit. It then kills a robot or
 * triggers a pulse bomb, or advances the location if nothing was hit; a life timer also ends the
 * laser. Explode, reached from either ending, adds a distance-scaled camera shake for player 0,
 * plays an impact cue, spawns a spark effect on the HUD and marks the actor for deletion.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using VallaDor.Objects.Controllers;
using VallaDor.Math;
using VallaDor.UI;
using VallaDor.Sequences;
using VallaDor.CameraModifiers;

namespace SampleGame
{
    public class LaserActor : Actor
    {
        #region Public properties

        /// <summary>
        /// Speed in world units per second along the actor's forward axis; Tick multiplies it by
        /// the frame time, so at the default 750 and a 1/60 s frame the laser moves 12.5 units.
        /// </summary>
        public float LaserSpeed
        {
            get { return m_fLaserSpeed; }
            set { m_fLaserSpeed = value; }
        }

        /// <summary>
        /// Seconds left before the laser explodes on its own; Tick subtracts from it every frame,
        /// so setting it mid-flight changes the remaining time, not the total.
        /// </summary>
        public float LaserLifeTime
        {
            get { return m_fLifeTime; }
            set { m_fLifeTime = value; }
        }

        public StaticMeshComponent Mesh
        {
            get { return m_StaticMeshComponent; }
        }

        #endregion


        #region Protected fields

        protected float m_fLaserSpeed = 750.0f;
        protected float m_fLifeTime = 25.0f;

        protected StaticMeshComponent m_StaticMeshComponent;
        protected PointLightComponent m_LightComponent;

        #endregion

        public LaserActor()
        {
        }

        public LaserActor(int id)
            : base(id)
        {
        }

        /// <summary>
        /// Init the default values of the Actor
        /// </summary>
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            // The laser changes its location every tick, so it is flagged as not static.
            m_bStatic = false;

            m_StaticMeshComponent = new StaticMeshComponent();

            AddComponent(m_StaticMeshComponent);

            // An orange point light with a 500 unit radius is added as a second component next to
            // the mesh.
            m_LightComponent = new PointLightComponent();
            m_LightComponent.Radius = 500.0f;
            m_LightComponent.Brightness = 2.0f;
            m_LightComponent.Color = Color.Orange;
            AddComponent(m_LightComponent);
        }

        public override void Tick(TimeSpan DeltaTime)
        {
            base.Tick(DeltaTime);

            Matrix mtxWorld = WorldMatrix;
            float fHitTime = 0.0f;
            Vector3 vHitLocation = Vector3.Zero;
            // The ignore list starts empty and is handed to the trace by reference.
            List<Actor> IgnoreList = new List<Actor>();
            CollisionComponent collisionResult = null;
            Vector3 vForward = mtxWorld.Forward;
            // Frame displacement: forward times speed times seconds, e.g. 750 * 0.02 s gives a 15
            // unit step.
            Vector3 vMove = vForward * m_fLaserSpeed * (float)DeltaTime.TotalSeconds;
            // The world sweep tests a cylinder sized by the two constants, starting at the current
            // translation and moving along this frame's step. A non-null result is the collision
            // component that was hit, and fHitTime and vHitLocation are outputs that are not read
            // afterwards.
            collisionResult = m_Level.World.TraceCylinder(this, mtxWorld.Translation, 18.0f, 28.0f, vMove, false, out fHitTime, out vHitLocation, ref IgnoreList);
            if (collisionResult == null)
            {
                // Fallback when the sweep hits nothing: every actor whose physics is not PHYS_None
                // is checked, only robot pawns and grabbable items are tested, and the first match
                // ends the scan.
                foreach (Actor actor in m_Level.World.Actors.Values)
                {
                    if (actor.Physics != Actor.EPhysics.PHYS_None)
                    {
                        if (actor is BaseRobotPawn)
                        {
                            BaseRobotPawn robot = (BaseRobotPawn)actor;
                            // The laser point takes the robot's Z. Its squared distance is
                            // measured to the segment that runs from the robot's location along
                            // Vector3.Up for the cylinder height.
                            Vector3 vLaserLocation = Location;
                            vLaserLocation.Z = robot.Location.Z;
                            float fDistSq = RayUtils.SqDistPointSegment(
                                                        robot.Location,
                                                        robot.Location + Vector3.Up * robot.CylinderCollisionComponent.CylinderHeight,
                                                        vLaserLocation);
                            float fRadiusSq = robot.CylinderCollisionComponent.CylinderRadius;
                            // The cylinder radius is squared here to match the squared distance.
                            // For example, radius 20 gives 400, so a point 15 units off (225)
                            // counts as a hit.
                            if (fDistSq <= fRadiusSq * fRadiusSq)
                            {
                                collisionResult = robot.CylinderCollisionComponent;
                                break;
                            }
                        }
                        else if (actor is GrabableItemActor)
                        {
                            GrabableItemActor item = (GrabableItemActor)actor;
                            // Same flattened point-to-segment test as for robots, using the item's
                            // cylinder.
                            Vector3 vLaserLocation = Location;
                            vLaserLocation.Z = item.Location.Z;
                            float fDistSq = RayUtils.SqDistPointSegment(
                                                        item.Location,
                                                        item.Location + Vector3.Up * item.CylinderCollisionComponent.CylinderHeight,
                                                        vLaserLocation);
                            float fRadiusSq = item.CylinderCollisionComponent.CylinderRadius;
                            if (fDistSq <= fRadiusSq * fRadiusSq)
                            {
                                collisionResult = item.CylinderCollisionComponent;
                                break;
                            }
                        }
                    }
                }
            }

            if (collisionResult != null)
            {
                // A robot dies unless it is human-controlled, its controller holds a grabbed
                // actor, and it faces the incoming laser.
                if (collisionResult.Owner is BaseRobotPawn)
                {
                    bool bAssass = true;
                    BaseRobotPawn robot = (BaseRobotPawn)collisionResult.Owner;
                    if (robot.IsHumanControlled())
                    {
                        // For a human-controlled robot the controller must be a
                        // SamplePlayerController, or this cast throws InvalidCastException.
                        SamplePlayerController player = (SamplePlayerController)robot.Controller;
                        if (player.GrabbedActor != null)
                        {
                            // A dot product below -0.5 means the laser direction and the pawn's
                            // forward direction are more than 120 degrees apart, so the pawn
                            // roughly faces the shot and survives.
                            if (Vector3.Dot(vForward, player.Pawn.WorldMatrix.Forward) < -0.5f)
                            {
                                bAssass = false;
                            }
                        }
                    }

                    if (bAssass)
                    {
                        robot.Die();
                    }
                }
                else if (collisionResult.Owner is PulseBombActor)
                {
                    PulseBombActor bomb = (PulseBombActor)collisionResult.Owner;
                    // The countdown is zeroed before activation so the hit bomb uses no delay.
                    bomb.SecsToExplode = 0.0f;
                    bomb.ActivateBomb();
                }

                // Any hit ends the laser, including a grabbable item that gets no other handling.
                Explode();
            }
            else
            {
                // The laser moves only when nothing was hit, so on a hit it explodes at its
                // location from before the move.
                Location += vMove;
            }

            // Lifetime runs down on every tick, hit or not; at or below zero the laser explodes
            // where it is.
            m_fLifeTime -= (float)DeltaTime.TotalSeconds;
            if (m_fLifeTime <= 0.0f)
            {
                Explode();
            }
        }

        private void Explode()
        {
            LocalPlayer player;
            PlayerController controller = m_Level.World.GetPlayer(0);
            // The shake is added only when player 0 has a local player entry and a pawn.
            if (m_Level.World.LocalPlayers.TryGetValue(controller, out player) && controller.Pawn != null)
            {
                float fDist = (controller.Pawn.Location - Location).Length();
                // Shake strength falls off linearly with distance: 1 at the laser, 0.5 at 375
                // units, 0 at 750 or more, and it scales every amplitude and frequency below.
                float fPerc = 1.0f - MathHelper.Clamp(fDist / 750.0f, 0.0f, 1.0f);
                CameraModifier_Shake shake = new CameraModifier_Shake();
                shake.LocAmplitude = new Vector3(0.0f, 7.0f, 9.0f) * fPerc;
                shake.LocFrequency = new Vector3(1.0f, 10.0f, 20.0f) * fPerc;
                shake.RotAmplitude = new Vector3(MathHelper.ToRadians(2.0f), MathHelper.ToRadians(2.0f), MathHelper.ToRadians(3.0f)) * fPerc;
                shake.RotFrequency = new Vector3(MathHelper.ToRadians(150.0f), MathHelper.ToRadians(150.0f), MathHelper.ToRadians(300.0f)) * fPerc;
                shake.FOVAmplitude = MathHelper.ToRadians(5.0f) * fPerc;
                shake.FOVFrequency = MathHelper.ToRadians(10.0f) * fPerc;
                player.View.Camera.AddCameraModifier(shake);
            }

            // Play an explosion cue
            VallaDor.Engine.Instance.AudioMgr.PlayPositionedCue("Laser_Impact", Location, Vector3.Forward, Vector3.Up);

            // The game info must be a SampleGameInfo. The spark effect is added only if the HUD is
            // attached to a view.
            UISceneInGameHUD gameHUD = ((SampleGameInfo)VallaDor.Engine.Instance.GameInfo).GameHUD;
            if (gameHUD.OwnerView != null)
            {
                UILaserEffect LaserSparkEffect = new UILaserEffect();
                LaserSparkEffect.TextureName = new ResourceName("SampleGame.Dot");
                LaserSparkEffect.WorldDirection = WorldMatrix.Forward;
                // Sparks start 32 units ahead of the laser along its forward axis.
                LaserSparkEffect.WorldLocation = Location + LaserSparkEffect.WorldDirection * 32.0f;
                LaserSparkEffect.Color = new Color(1.0f, 0.75f, 0.0f, 1.0f);
                LaserSparkEffect.Visible = false;
                LaserSparkEffect.SparkCount = 25;
                LaserSparkEffect.InitialScale = 3.25f;
                LaserSparkEffect.SecondColor = Color.Yellow;
                LaserSparkEffect.SpawnAngle = 120.0f;
                LaserSparkEffect.MinVelocity = 200.0f;
                LaserSparkEffect.MaxVelocity = 350.0f;
                gameHUD.AddUIObject(LaserSparkEffect);
            }

            // Delete this actor
            MarkForDelete();
        }

    }
}
