/*
 * A pickup actor that falls under gravity. Only human-controlled robots can push it. It is
 * destroyed when a push would drive it into something, or when the pusher is a robot flagged to
 * kill on push. Die turns physics off and sets a dead flag, and Tick then moves the item by hand:
 * it drifts along the game's reference right axis, with an upward speed that decays into a fall,
 * while spinning about the vertical axis. UpdatePhysics runs only outside the editor, and when a
 * positive squared radius is set, only while player 0's pawn is inside it. Subclasses such as the
 * pulse bomb reuse the cylinder and mesh components that InitDefaultValues creates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor;
using VallaDor.Core;
using VallaDor.CameraModifiers;
using VallaDor.Materials;
using VallaDor.Objects;
using VallaDor.Objects.Controllers;
using VallaDor.Objects.Components;
using VallaDor.UI;
using VallaDor.Sequences;
using System.Collections.Generic;

namespace SampleGame
{
    /// <summary>
    /// Objeto que puede ser cogido por los agentes y lanzado
    /// </summary>
    [Placeable(true, "GrabableItemEditorActorFactory")]
    public class GrabableItemActor : VallaDor.Objects.Actor
    {
        protected string m_SoundGrab = "Item_Coger";            //Sonido al coger
        protected string m_SoundRelease = "Item_Soltar";        //Sonido al soltar

        protected CylinderCollisionComponent m_CylinderComponent;       //Componente de colisión
        protected StaticMeshComponent m_StaticMeshComponent;            //Componente visual
        /// <summary>
        /// Set once by Die and never cleared in this class; while true, Tick moves the item
        /// directly instead of physics.
        /// </summary>
        protected bool m_bIsDead;
        /// <summary>
        /// Vertical speed of the death fling in units per second. It starts at 600 and loses 1000
        /// each second, so the item rises for 0.6 s and then falls.
        /// </summary>
        protected float m_fDeadSpeed;

        /// <summary>
        /// Compared against a squared distance so no square root is needed: 14 * 64 = 896 units,
        /// which squared gives 802816. Zero or a negative value turns off the distance check, so
        /// physics then runs at any range.
        /// </summary>
        protected float m_fUpdatePhysicsDistanceSq = 14.0f * 64.0f * 14.0f * 64.0f;

        /// <summary>
        /// Componente de colisión
        /// </summary>
        public CylinderCollisionComponent CylinderCollisionComponent
        {
            get { return m_CylinderComponent; }
        }

        /// <summary>
        /// Componente visual
        /// </summary>
        public StaticMeshComponent Mesh
        {
            get { return m_StaticMeshComponent; }
        }

        /// <summary>
        /// Nombre del sonido al coger
        /// </summary>
        public string SoundGrab
        {
            get { return m_SoundGrab; }
            set { m_SoundGrab = value; }
        }

        /// <summary>
        /// Nombre del sonido al soltar
        /// </summary>
        public string SoundRelease
        {
            get { return m_SoundRelease; }
            set { m_SoundRelease = value; }
        }

        public float UpdatePhysicsDistanceSq
        {
            get { return m_fUpdatePhysicsDistanceSq; }
            set { m_fUpdatePhysicsDistanceSq = value; }
        }

        public GrabableItemActor()
            : base()
        { }


        public GrabableItemActor(int id)
            : base(id)
        { }


        /// <summary>
        /// Inicializa los valores por defecto del objeto.
        /// </summary>
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            // Non-static with falling physics, so the item drops onto the ground when play starts.
            m_bStatic = false;
            Physics = EPhysics.PHYS_Falling;

            m_CylinderComponent = new CylinderCollisionComponent();
            m_CylinderComponent.CylinderHeight = 128;
            m_CylinderComponent.CylinderRadius = 32;

            AddComponent(m_CylinderComponent);
            // The cylinder also becomes the actor's collision component. PushedBy casts
            // m_CollisionComponent back to CylinderCollisionComponent, so it must stay a cylinder.
            m_CollisionComponent = m_CylinderComponent;

            m_StaticMeshComponent = new StaticMeshComponent();
            AddComponent(m_StaticMeshComponent);
        }

        /// <summary>
        /// Función Tick.
        /// </summary>
        /// <param name="DeltaTime">Tiempo transcurrido desde la última llamada</param>
        public override void Tick(TimeSpan DeltaTime)
        {
            //Llamada a la implementación de la clase base  (para la gestión de estados)
            base.Tick(DeltaTime);

            if (m_bIsDead)
            {
                // Example at 60 fps: DeltaTime is about 0.0167 s, so the speed drops by about 16.7
                // per frame, and the first dead frame moves up at about 583 units/s.
                m_fDeadSpeed -= 1000.0f * (float)DeltaTime.TotalSeconds;
                // Location is changed directly because Die set physics to none. The horizontal
                // drift is a constant 150 units/s along the reference Right vector.
                Location += (((SampleGameInfo)Engine.Instance.GameInfo).ReferenceTransform.Right * 150.0f + Vector3.Up * m_fDeadSpeed) * (float)DeltaTime.TotalSeconds;
                // Spins at -8 radians per second about world up, accumulated onto the current
                // rotation.
                Rotation *= Quaternion.CreateFromAxisAngle(Vector3.Up, -8.0f * (float)DeltaTime.TotalSeconds);
            }
        }

        /// <summary>
        /// Indica si este actor puede empujar al actor indicado.
        /// </summary>
        /// <returns>True si este actor puede empujar al actor indicado.</returns>
        public override bool CanPushActor(Actor actorToPush)
        {
            bool bCanPush = base.CanPushActor(actorToPush);
            // Robots can push only while human-controlled; other actor types keep the base class
            // rule.
            if (bCanPush && actorToPush is BaseRobotPawn)
                bCanPush = ((BaseRobotPawn)actorToPush).IsHumanControlled();
            return bCanPush;
        }

        public override void PushedBy(Actor pusher, Vector3 displacement)
        {
            if (pusher is BaseRobotPawn)
            {
                BaseRobotPawn bot = (BaseRobotPawn)pusher;
                // A kill-on-push robot destroys the item at once, skipping the sweep test below.
                if (bot.KillWhenPush)
                {
                    Die();
                    return;
                }
            }

            CollisionComponent hitComp = null;
            CylinderCollisionComponent cylCollision = (CylinderCollisionComponent)m_CollisionComponent;

            float fMinTime = 0.0f;
            Vector3 surfaceNormal = Vector3.Zero;
            List<Actor> ignoreActors = new List<Actor>();
            Matrix worldMat = cylCollision.WorldMatrix;

            // Sweeps the collision cylinder along the requested displacement before moving. Any
            // hit means the item would be pressed into something, so it dies instead of being
            // moved.
            hitComp = Level.World.TraceCylinder(this,
                                                    worldMat.Translation,
                                                    cylCollision.CylinderHeight,
                                                    cylCollision.CylinderRadius,
                                                    displacement,
                                                    true,
                                                    out fMinTime, out surfaceNormal, ref ignoreActors);
            if (hitComp == null)
                base.PushedBy(pusher, displacement);
            else
            {
                Die();
                return;
            }
        }

        /// <summary>
        /// Only the first call has an effect; later calls find m_bIsDead already set and leave the
        /// fling speed alone.
        /// </summary>
        public virtual void Die()
        {
            if (!m_bIsDead)
            {
                m_bIsDead = true;
                m_fDeadSpeed = 600.0f;
                Physics = EPhysics.PHYS_None;
            }
        }

        public override void UpdatePhysics(float DeltaSeconds)
        {
            if (!Engine.Instance.IsEditor)    //Sólo actualizar la física al ir corriendo el juego
            {
                // Distance gating is active only for a positive squared radius.
                if (m_fUpdatePhysicsDistanceSq > 0f)
                {
                    PlayerController player = Level.World.GetPlayer(0);
                    // With gating on and no player 0 pawn, physics is skipped entirely, so the
                    // item stays frozen in place.
                    if (player != null && player.Pawn != null)
                    {
                        float distSq = Vector3.DistanceSquared(player.Pawn.Location, Location);
                        if (distSq <= m_fUpdatePhysicsDistanceSq)
                            base.UpdatePhysics(DeltaSeconds);
                    }
                }
                else
                    base.UpdatePhysics(DeltaSeconds);
            }
        }
    }
}
