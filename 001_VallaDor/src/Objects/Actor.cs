/*
 * Actor is a level object that holds a transform, a list of owned components, movement and physics
 * tuning, and a named script state. Its ID is generated by Engine or passed in at construction.
 * SetLevel places it in a level, can give it a unique name, and tells its components. Tick
 * advances each component and ages the cached floor hit that the walking code reuses. AddComponent
 * and RemoveComponent keep the list, each component's Owner and the world's notifications in step.
 * Dispose leaves the level, then detaches and disposes every component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using VallaDor.Level;
using VallaDor.Core;
using VallaDor.Objects.Components;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Sequences;

namespace VallaDor.Objects
{
    public partial class Actor : VallaDor.Objects.Object
    {
        /// <summary>
        /// Chooses which per-frame routine UpdatePhysics runs. PHYS_None runs none of them, so the
        /// actor then moves only through push displacement, angular velocity or direct Location
        /// writes.
        /// </summary>
        public enum EPhysics
        {
            PHYS_None = 0,
            PHYS_Walking,
            PHYS_Falling,
            PHYS_Jumping,
            PHYS_Moving,//no collision
        }

        #region Members

        #region Common
        /// <summary>
        /// Stays -1 only until a constructor runs, because both constructors overwrite it.
        /// </summary>
        protected int m_ActorId = -1;

        /// <summary>
        /// Changed only through SetLevel and null while the actor is outside a level. The physics
        /// paths reach Level.World directly, so they need a level to be set first.
        /// </summary>
        protected VallaDor.Level.Level m_Level;
        
        //Transform
        protected Vector3 m_Location = Vector3.Zero;
        protected Quaternion m_Rotation = Quaternion.Identity;

        /// <summary>
        /// Set by MarkForDelete and read through IsPendingDelete. This class never clears it.
        /// </summary>
        protected bool m_bIsPendingDelete = false;
        protected bool m_bHidden = false;
        /// <summary>
        /// Static actors are refused by CanPushActor, and SetStatic(true) also drops the floor
        /// cache.
        /// </summary>
        protected bool m_bStatic = true;
        #endregion

        #region Physics

        /// <summary>
        /// Largest rise MoveActor will climb when a horizontal move hits a steep surface. It is
        /// compared with the rise measured by the step-up traces.
        /// </summary>
        protected float m_fMaxStepHeight = 36f;
        /// <summary>
        /// Minimum Y of a surface normal that counts as floor. A normal with Y of 0.8 is tilted
        /// about 37 degrees from vertical. Walking, falling and step-up all test against this
        /// value.
        /// </summary>
        protected float m_fMinWalkableY = 0.8f;

        
        /// <summary>
        /// MoveActor only sweeps for collisions when this is a CylinderCollisionComponent with
        /// BlockAll collision. Otherwise displacements are applied directly.
        /// </summary>
        protected CollisionComponent m_CollisionComponent;

        //Physics
        protected Vector3 m_vFloorNormal = Vector3.Zero;
        #endregion

        #region Components
        /// <summary>
        /// Kept in step with each component's Owner by AddComponent and RemoveComponent. Change it
        /// through those methods rather than through the list exposed by Components.
        /// </summary>
        protected List<ActorComponent> m_Components = new List<ActorComponent>();
        #endregion

        #region Movement
        protected EPhysics m_ePhysics = EPhysics.PHYS_None;
        protected Vector3 m_LinearVelocity = Vector3.Zero;
        protected Vector3 m_AngularVelocity = Vector3.Zero;
        protected float m_fAccelRate = 3250f;

        /// <summary>
        /// Caps in units per second, applied after damping. The air cap limits only horizontal
        /// speed.
        /// </summary>
        protected float m_fMaxGroundSpeed = 350f;
        protected float m_fMaxAirSpeed = 350f;

        /// <summary>
        /// Added to vertical velocity while falling or jumping, scaled by
        /// Engine.Instance.GravityFactor.
        /// </summary>
        protected float m_fGravityAccel = -1000f;

        /// <summary>
        /// Vertical velocity set by Jump. With gravity -1000 and GravityFactor 1 it takes 0.55 s to
        /// reach zero and rises about 550²/2000 ≈ 151 units.
        /// </summary>
        protected float m_fJumpImpulse = 550f;
        /// <summary>
        /// Each update removes speed × factor × dt. At 60 fps the ground factor 10 removes one
        /// sixth of the speed per frame, while the air factor 1 removes one sixtieth of the
        /// horizontal speed.
        /// </summary>
        protected float m_fGroundDampingFactor = 10f;
        protected float m_fAirDampingFactor = 1f;

        protected float m_fRotationSpeed = 85f;

        //Attachment
        protected bool m_bCanBase = false;
        /// <summary>
        /// Actor stood on this update. UpdatePhysWalking sets it when the floor's owner CanBase,
        /// and UpdatePhysics uses it and then clears it, so it lasts one update.
        /// </summary>
        protected Actor m_Base = null;
        /// <summary>
        /// Rebuilt every UpdatePhysics: cleared at the start, then filled without duplicates by the
        /// MoveActor and floor traces. SetLevel also clears it.
        /// </summary>
        protected List<Actor> m_CollidingActors = new List<Actor>();
        /// <summary>
        /// Summed by PushedBy and applied once at the start of the next UpdatePhysics, with no
        /// collision sweep, then reset.
        /// </summary>
        protected Vector3 m_PushDisplacement = Vector3.Zero;
        
        /// <summary>
        /// Seconds left before the cached floor is dropped. Tick counts it down, scaled by
        /// Engine.Instance.InvTimeDilatation.
        /// </summary>
        protected float m_fFloorCollisionCacheLifeTime = 0f;
        /// <summary>
        /// Last floor component found while walking. UpdatePhysWalking traces against it alone
        /// before falling back to a full world trace. Teleport, SetLevel, SetStatic(true) and
        /// expiry in Tick clear it.
        /// </summary>
        protected CollisionComponent m_FloorCollisionCache = null;
        #endregion

        #region Scripted
        /// <summary>
        /// NAME_NONE means no state. The value changes only through GotoState.
        /// </summary>
        protected EName m_CurrentStateName = EName.NAME_NONE;
        /// <summary>
        /// Filled by AssociateWithSequenceEvent, which does not filter duplicates.
        /// </summary>
        protected List<VallaDor.Sequences.SequenceEvent> m_AssociatedEvents = new List<VallaDor.Sequences.SequenceEvent>();
        protected List<Type> m_SupportedEvents = new List<Type>();
        #endregion

        #endregion

        #region Properties
        public bool IsStatic { get { return m_bStatic; } }

        public bool IsPendingDelete { get { return m_bIsPendingDelete;} }

        public int ActorId { get { return m_ActorId; } }

        public VallaDor.Level.Level Level { get { return m_Level; } }

        public bool Hidden 
        { 
            get { return m_bHidden; }
            set{m_bHidden = value;}
        }
        /// <summary>
        /// Assigning moves the actor with no collision check and leaves the floor cache in place.
        /// Teleport does the same move and also drops the cache.
        /// </summary>
        public Vector3 Location
        {
            get { return m_Location; }
            set 
            {
                Vector3 DeltaPos = value - m_Location;

                m_Location = value;
            }
        }

        public Quaternion Rotation
        {
            get { return m_Rotation; }
            set { m_Rotation = value; }
        }

        /// <summary>
        /// Assigning the current value does nothing. A change just swaps the mode, with no enter or
        /// exit hook.
        /// </summary>
        public Actor.EPhysics Physics
        {
            get { return m_ePhysics; }
            set
            {
                if (value != m_ePhysics)
                {
                    m_ePhysics = value;
                }
            }
        }

        public List<ActorComponent> Components { get { return m_Components; } }

        /// <summary>
        /// Rotation is applied before translation, so local points turn about the actor's origin
        /// and are then offset to Location.
        /// </summary>
        public Matrix WorldMatrix { get { return Matrix.CreateFromQuaternion(m_Rotation) * Matrix.CreateTranslation(m_Location); } }

        /// <summary>
        /// Read-only here. Velocity changes through SetLinearVelocity or the physics routines.
        /// </summary>
        public Vector3 LinearVelocity { get { return m_LinearVelocity; } }
        public Vector3 AngularVelocity { get { return m_AngularVelocity; } }

        public CollisionComponent CollisionComponent { get { return m_CollisionComponent; } }

        public Vector3 FloorNormal { get { return m_vFloorNormal; } }
        public float AccelRate { get { return m_fAccelRate; } set { m_fAccelRate = value; } }
        public float MaxGroundSpeed { get { return m_fMaxGroundSpeed; } set { m_fMaxGroundSpeed = value; } }
        public float MaxAirSpeed { get { return m_fMaxAirSpeed; } set { m_fMaxAirSpeed = value; } }

        public float RotationSpeed { get { return m_fRotationSpeed; } }
        
        public bool CanBase { get { return m_bCanBase; } }
        public Actor Base { get { return m_Base; } }
        public List<Actor> CollidingActors { get { return m_CollidingActors; } }

        public EName CurrentStateName { get { return m_CurrentStateName; } }

        public List<Type> SupportedEvents { get { return m_SupportedEvents; } }
        #endregion

        #region Inheritence
        /// <summary>
        /// Calls the virtual InitDefaultValues from the constructor, so an override runs before the
        /// derived constructor body.
        /// </summary>
        public Actor()
            :base()
        {
            m_Level = null;
            m_ActorId = Engine.GenerateActorId();
            InitDefaultValues();
        }

        /// <summary>
        /// Takes the ID as given. Nothing here checks it against IDs from Engine.GenerateActorId.
        /// </summary>
        public Actor(int id)
        {
            m_Level = null;
            m_ActorId = id;
            InitDefaultValues();
        }

        /// <summary>
        /// The base loads first, then components. UnloadResources reverses this order.
        /// </summary>
        public override void LoadResources()
        {
            base.LoadResources();

            foreach(Component c in m_Components)
            {
                c.LoadResources();
            }
        }

        public override void UnloadResources()
        {
            foreach (Component c in m_Components)
            {
                c.UnloadResources();
            }

            base.UnloadResources();
        }

        /// <summary>
        /// RemoveActor runs while Level is still set. Each component is then detached before it is
        /// disposed, so the world hears OnActorComponentRemoved if a level remains. The loop always
        /// takes index 0 because RemoveComponent shrinks the list, which relies on every listed
        /// component being owned by this actor.
        /// </summary>
        public override void Dispose()
        {
            m_Base = null;
            m_FloorCollisionCache = null;

            //Remove Actor from level
            if (this.Level != null)
                this.Level.RemoveActor(this);

            m_CollisionComponent = null;
            while (m_Components.Count > 0)
            {
                ActorComponent component = m_Components[0];
                this.RemoveComponent(component);
                component.Dispose();
            }
            base.Dispose();
        }
        #endregion

        #region Virtuals
        /// <summary>
        /// Both constructors call this. Overrides should call the base so velocities start at zero.
        /// </summary>
        public virtual void InitDefaultValues()
        {
            m_LinearVelocity = Vector3.Zero;
            m_AngularVelocity = Vector3.Zero;
        }

        public void MarkForDelete()
        {
            this.m_bIsPendingDelete = true;
        }

        /// <summary>
        /// Making the actor static drops the floor cache. Making it dynamic leaves the cache as it
        /// was.
        /// </summary>
        public void SetStatic(bool bStatic)
        {
            this.m_bStatic = bStatic;

            if(m_bStatic)
            {
                m_fFloorCollisionCacheLifeTime = 0f;
                m_FloorCollisionCache = null;
            }
        }


        /// <summary>
        /// Does nothing if the component is already owned here. Otherwise it is first detached from
        /// its old owner, which notifies that owner's world, then added and announced to this
        /// level's world. OnLevelChanged(true) fires only when this level differs from the old
        /// owner's; a component with no owner added to an actor with no level gets no call.
        /// </summary>
        public void AddComponent(ActorComponent component)
        {
            if (component.Owner != this)
            {
                VallaDor.Level.Level oldLevel = null;
                Actor oldOwner = component.Owner;
                if (oldOwner != null)
                {
                    oldLevel = oldOwner.Level;
                    oldOwner.RemoveComponent(component);
                }
                m_Components.Add(component);
                component.SetOwner(this);

                if (this.Level != null && this.Level.World != null)
                    this.Level.World.OnActorComponentAdded(this, component);

                if (this.Level != oldLevel)
                    component.OnLevelChanged(true);
            }
        }

        /// <summary>
        /// A component owned by another actor is only logged, and the list is left unchanged.
        /// </summary>
        public void RemoveComponent(ActorComponent component)
        {
            if (component.Owner == this)
            {
                m_Components.Remove(component);
                component.SetOwner(null);
                if (this.Level != null && this.Level.World != null)
                    this.Level.World.OnActorComponentRemoved(this, component);
            }
            else
                Log.LogWarning("RemoveComponent - Component " + component.Name + " not owned by actor " + this.Name);
        }

        /// <summary>
        /// Returns the first component whose Name matches, or null if none does.
        /// </summary>
        public ActorComponent FindComponent(string name)
        {
            foreach(ActorComponent a in m_Components)
            {
                if (a.Name == name)
                    return a;
            }
            return null;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Components tick before the cache ages. With a 0.25 s lifetime, dt of 1/60 s and
        /// InvTimeDilatation 1, the cache is dropped on the 15th tick.
        /// </summary>
        public virtual void Tick(TimeSpan DeltaTime)
        {
            foreach (ActorComponent c in m_Components)
            {
                c.Tick(DeltaTime);
            }

            if(m_FloorCollisionCache != null)
            {
                m_fFloorCollisionCacheLifeTime -= (float)DeltaTime.TotalSeconds * Engine.Instance.InvTimeDilatation;
                if(m_fFloorCollisionCacheLifeTime <= 0f)
                {
                    m_FloorCollisionCache = null;
                }
            }
        }

        public virtual void PostBeginPlay()
        {
        }

        public bool WriteToStream(Stream stream)
        {
            return false;
        }

        public bool ReadFromStream(Stream stream)
        {
            return false;
        }

        /// <summary>
        /// Overwrites any earlier base. UpdatePhysics clears it after its carry pass.
        /// </summary>
        public void SetBase(Actor baseActor)
        {
            m_Base = baseActor;
        }

        public virtual void OnAnimationEnd(string sequenceName)
        {
        }

        public void AssociateWithSequenceEvent(VallaDor.Sequences.SequenceEvent evt)
        {
            m_AssociatedEvents.Add(evt);
        }

        /// <summary>
        /// Moves without collision and clears the floor cache, so the next walking update traces
        /// the world afresh.
        /// </summary>
        public virtual void Teleport(Vector3 location, Quaternion rotation)
        {
            this.Location = location;
            this.Rotation = rotation;

            m_fFloorCollisionCacheLifeTime = 0f;
            m_FloorCollisionCache = null;
        }

        /// <summary>
        /// Each line moves tY down by 12 so the caller can keep drawing below. The Base line
        /// appears only while a base is set.
        /// </summary>
        public virtual void ShowDebugInfo(View view, ref int tX, ref int tY)
        {
            view.DebugDrawer.DrawDebugText(this.Name, tX, tY, Color.Yellow, false);
            tY += 12;
            view.DebugDrawer.DrawDebugText("Physics: " + this.Physics.ToString(), tX, tY, Color.Yellow, false);
            tY += 12;
            view.DebugDrawer.DrawDebugText("Speed: " + LinearVelocity.Length().ToString(), tX, tY, Color.Yellow, false);
            tY += 12;
            if(this.Base != null)
            {
                view.DebugDrawer.DrawDebugText("Base: " + this.Base.Name, tX, tY, Color.Yellow, false);
                tY += 12;
            }
        }
        #endregion
        #region Engine Only
        /// <summary>
        /// Nothing happens if the level is unchanged. On a change to a non-null level, a name is
        /// generated if asked and each component gets OnLevelChanged(bGenerateName). On any change,
        /// including to null, the colliding list and floor cache are reset.
        /// </summary>
        internal void SetLevel(VallaDor.Level.Level level, bool bGenerateName)
        {
            if (level!= this.m_Level)
            {
                m_Level = level;
                if (m_Level != null)
                {
                    //Set unique name for this object
                    if(bGenerateName)
                        this.m_Name = m_Level.GenerateObjectName(this.GetType());
                    
                    foreach(ActorComponent c in m_Components)
                    {
                        c.OnLevelChanged(bGenerateName);
                    }
                }
                m_CollidingActors.Clear();

                m_fFloorCollisionCacheLifeTime = 0f;
                m_FloorCollisionCache = null;
            }
        }
        #endregion
    }
}
