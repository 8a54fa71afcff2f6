/*
 * Defines a placeable actor that walks, owns a skeletal mesh and a cylinder collision component,
 * and is driven by a controller. A controller attaches through OnPossesed, which unposses any
 * previous one first, and PostBeginPlay can spawn a default controller when both the flag and the
 * class are set. Pushes are traced against the world and kill the pawn when the cylinder would hit
 * something; Die notifies the controller and raises every associated pawn-died sequence event.
 */
using System;
using Microsoft.Xna.Framework;
using VallaDor.Core;
using VallaDor.Objects.Components;
using VallaDor.Objects.Controllers;
using VallaDor.Sequences;

namespace VallaDor.Objects
{
    [Placeable(true, "PawnEditorActorFactory")]
    public class Pawn : Actor
    {
        protected Controllers.Controller m_Controller;
        /// <summary>
        /// The owner controller.
        /// </summary>
        public Controllers.Controller Controller { get { return m_Controller; } }

        protected SkeletalMeshComponent m_SkeletalMeshComponent;
        public SkeletalMeshComponent Mesh { get { return m_SkeletalMeshComponent; } }

        protected CylinderCollisionComponent m_CylinderComponent;
        public CylinderCollisionComponent CylinderCollisionComponent { get { return m_CylinderComponent; } }

        /// <summary>
        /// Both are left false and null in this class; a subclass must set them for PostBeginPlay
        /// to spawn a controller.
        /// </summary>
        protected bool m_bSpawnDefaultController;
        protected Type m_DefaultControllerClass;

        public Pawn() : base() { }
        public Pawn(int id) : base(id) { }

        public override void InitDefaultValues()
        {
            base.InitDefaultValues();
            m_bStatic = false;
            m_ePhysics = EPhysics.PHYS_Walking;

            // Events
            m_SupportedEvents.Add(typeof(SeqEvent_PawnDied));
            
            // Components are created here, so each call to InitDefaultValues builds a fresh mesh
            // and cylinder.
            CreateComponents();
        }

        public override void Dispose()
        {
            // The controller is disposed before the components and before base.Dispose.
            if (m_Controller != null)
            {
                m_Controller.Dispose();
                m_Controller = null;
            }
            if (m_SkeletalMeshComponent != null)
            {
                // Removed from the actor's component list before being disposed.
                RemoveComponent(m_SkeletalMeshComponent);
                m_SkeletalMeshComponent.Dispose();
                m_SkeletalMeshComponent = null;
            }
            base.Dispose();
        }

        public override void PostBeginPlay()
        {
            base.PostBeginPlay();

            //If default controller not spawned, createit.
            if (m_bSpawnDefaultController && m_Controller == null)
            {
                // Runs only when requested and no controller is attached yet; a null result means
                // no controller class was set.
                Controller newController = SpawnDefaultController();
                if (newController != null) newController.Posses(this);
            }
        }

        /// <summary>
        /// This method is called when the controller posseses this pawn.
        /// </summary>
        /// <param name="Controller">The controller.</param>
        public virtual void OnPossesed(Controllers.Controller Controller)
        {
            // The old controller is told to unposses before the new one is recorded.
            if (m_Controller != null)
            {
                m_Controller.Unposses();
                m_Controller = null;
            }
            m_Controller = Controller;
        }

        /// <summary>
        /// This method is called when this pawn is unhooked from its controller.
        /// </summary>
        public virtual void OnUnposses()
        {
            m_Controller = null;
        }

        /// <summary>
        /// Spawns a default controller for this pawn.
        /// </summary>
        /// <returns>The default controller spawned.</returns>
        public Controller SpawnDefaultController()
        {
            if (m_DefaultControllerClass != null)
            {
                // Level and world must exist, since the controller is spawned into the pawn's
                // level.
                if (m_Level == null) throw new Exception("The pawn does not belongs to any level.");
                if (m_Level.World == null) throw new Exception("The pawn does not belongs to a world.");

                // Spawned at the origin with no rotation; the type check follows the spawn.
                Actor newController = m_Level.SpawnActor(m_DefaultControllerClass, Vector3.Zero, Quaternion.Identity);
                if (!(newController is Controller)) throw new Exception("The DefaultControllerClass is not valid.");
                return newController as Controller;
            }
            return null;
        }

        public bool IsHumanControlled()
        {
            // Human control means the attached controller is a PlayerController; no controller
            // yields false.
            return (m_Controller != null && m_Controller is PlayerController);
        }

        public override bool CanPushActor(Actor actorToPush)
        {
            // Human-controlled pawns never push other actors.
            bool bValue = !IsHumanControlled() && base.CanPushActor(actorToPush);
            return bValue;
        }

        public virtual void Die()
        {
            // The controller is notified first, then each associated SeqEvent_PawnDied is raised;
            // other event types are ignored.
            if (Controller != null) Controller.PawnDied();
            foreach (SequenceEvent seqEvent in m_AssociatedEvents)
            {
                if (seqEvent is SeqEvent_PawnDied)
                {
                    SeqEvent_PawnDied pawnicEvent = (SeqEvent_PawnDied)seqEvent;
                    pawnicEvent.Raise();
                }
            }
        }

        void CreateComponents()
        {
            m_SkeletalMeshComponent = new SkeletalMeshComponent();
            AddComponent(m_SkeletalMeshComponent);

            m_CylinderComponent = new CylinderCollisionComponent();
            // Height 128 and radius 32; PushedBy casts m_CollisionComponent to a cylinder, relying
            // on this assignment.
            m_CylinderComponent.CylinderHeight = 128;
            m_CylinderComponent.CylinderRadius = 32;
            AddComponent(m_CylinderComponent);
            m_CollisionComponent = m_CylinderComponent;
        }

        public override void PushedBy(Actor pusher, Vector3 displacement)
        {
            VallaDor.Objects.Components.CollisionComponent hitPrim = null;
            CylinderCollisionComponent CylinderPrim = (CylinderCollisionComponent)m_CollisionComponent;
            float fraction = 0;
            Vector3 hitPoint = Vector3.Zero;
            Matrix objectMatrix = CylinderPrim.WorldMatrix;
            System.Collections.Generic.List<Actor> ignored = new System.Collections.Generic.List<Actor>();
            // Sweeps the cylinder from its current position along displacement; a hit means the
            // push is blocked.
            hitPrim = Level.World.TraceCylinder(this, objectMatrix.Translation, 
                CylinderPrim.CylinderHeight, CylinderPrim.CylinderRadius, 
                displacement, true, out fraction, out hitPoint, ref ignored);
            if (hitPrim == null)
            {
                // Nothing in the way, so the normal push proceeds.
                base.PushedBy(pusher, displacement);
                return;
            }
            Die(); //Die pawn for any kind of physical force to be applied (short, or long term).
        }

        public override void Teleport(Vector3 location, Quaternion rotation)
        {
            base.Teleport(location, rotation);
            // The controller is teleported to the same location and rotation.
            if (Controller != null) Controller.Teleport(location, rotation);
        }

        /// <summary>
        /// Empty here; subclasses override it to react to footsteps.
        /// </summary>
        public virtual void OnFootstepNotification(int footId)
        {

        }
    }
}
