/*
 * A piece of an actor that can sit in a hierarchy. It has an owning Actor and may be attached to
 * another component, optionally at a named bone of a skeletal mesh component, and it builds its
 * world transform from that chain. An attached component applies its relative rotation and
 * location to the parent's world matrix or bone matrix. An unattached one applies its own Location
 * and Rotation to the owner's world matrix. Attaching, detaching and setting the owner only change
 * references, and both stream methods report false.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;

namespace VallaDor.Objects.Components
{
    // An ActorComponent is a piece of an actor and can be wrapped and attached to an actor.
    public class ActorComponent : Component
    {
        public Actor Owner { get { return m_Owner; } }

        // Returns Actor Component which it is attached to
        public ActorComponent BaseComponent { get { return m_BaseComponent; } }

        // Returns Local to World Transform
        public Vector3 Location { get { return m_Location; } set { m_Location = value; } }
        // Returns Local to World Rotation
        public Quaternion Rotation { get { return m_Rotation; } set { m_Rotation = value; } }

        // Returns Relative to Component it is attached to
        public Vector3 RelativeLocation { get { return m_RelativeLocation; } set { m_RelativeLocation = value; } }
        // Returns Relative to Component it is attached to
        public Quaternion RelativeRotation { get { return m_RelativeRotation; } set { m_RelativeRotation = value; } }

        // Returns the Transform of local to world transform
        public Matrix WorldMatrix
        {
            get
            {
                // XNA multiplies row vectors, so rotation, then translation, then the parent
                // matrix applies the local offset first and the parent transform last.
                Matrix rel = Matrix.Identity;
                if (m_BaseComponent != null)
                {
                    rel = Matrix.CreateFromQuaternion(m_RelativeRotation) * Matrix.CreateTranslation(m_RelativeLocation);

                    // check for bone index which allows to attach this component directly to a bone!
                    if ( m_BoneIndex != -1 )
                    {
                        SkeletalMeshComponent smc = (SkeletalMeshComponent)m_BaseComponent;
                        return rel * smc.GetBoneWorldMatrix(m_BoneIndex);
                    }

                    return rel * m_BaseComponent.WorldMatrix;
                }
                else
                {
                    // Without a base component, the absolute Location and Rotation are used and
                    // the relative fields are ignored.
                    rel = Matrix.CreateFromQuaternion(m_Rotation) * Matrix.CreateTranslation(m_Location);

                    // With no owner, the local transform is returned as the world transform.
                    if ( m_Owner != null )
                    return rel * m_Owner.WorldMatrix;
                }

                return rel;
            }
        }

        public override void Dispose()
        {
            // References are dropped before UnloadResources runs, so an override of it sees a null
            // Owner and BaseComponent.
            m_Owner = null;
            m_BaseComponent = null;
            UnloadResources();

            base.Dispose();
        }

        public void AttachToComponent(ActorComponent OtherComponent, string BoneName, Vector3 relativeLocation, Quaternion relativeRotation)
        {
            m_BaseComponent = OtherComponent;
            // A bone name is looked up only on a skeletal mesh parent. For any other parent the
            // name is ignored and the component follows the whole parent.
            if (BoneName != null && OtherComponent is SkeletalMeshComponent)
            {
                SkeletalMeshComponent smc = (SkeletalMeshComponent)OtherComponent;
                m_BoneIndex = smc.FindBone(BoneName);
                // A missing bone leaves the index at -1, so the component still follows the mesh
                // as a whole and only a warning is logged.
                if (m_BoneIndex == -1)
                {
                    Log.LogWarning("Can't find bone " + BoneName + " in SkeletalMesh " + smc.SkeletalMesh.FullName);
                }
            }
            else
            {
                m_BoneIndex = -1;
            }
            m_RelativeLocation = relativeLocation;
            m_RelativeRotation = relativeRotation;
        }

        /// <summary>
        /// Clears only the parent link; the bone index and relative transform stay until the next
        /// attach. With no parent, WorldMatrix falls back to Location and Rotation.
        /// </summary>
        public void DettachFromComponent()
        {
            m_BaseComponent = null;
        }

        /// <summary>
        /// Unhooks a child only if this component is its current parent; otherwise nothing changes
        /// except a warning.
        /// </summary>
        public void DetachComponent(ActorComponent component)
        {
            if ( component.m_BaseComponent == this )
            {
                component.m_BaseComponent = null;
            }
            else
            {
                Log.LogWarning("DetachComponent - Component " + component.Name + " not attached to component " + Name);
            }
        }

        public virtual void Tick(TimeSpan DeltaTime)
        { }

        /// <summary>
        /// Both stream methods return false and do not touch the stream.
        /// </summary>
        public bool WriteToStream( Stream stream )
        {
            return false;
        }

        public bool ReadFromStream( Stream stream )
        {
            if (stream == null) return false;
            return false;
        }

        internal void SetOwner(Actor actor)
        {
            m_Owner = actor;
        }

        /// <summary>
        /// Gives the component a level-generated name only when asked to and when the owner is in a
        /// level; otherwise the current name stays.
        /// </summary>
        internal void OnLevelChanged(bool bGenerateName)
        {
            if (Owner != null && Owner.Level != null)
            {
                if (bGenerateName)
                {
                    m_Name = Owner.Level.GenerateObjectName(GetType());
                }
            }
        }

        public override String ToString()
        {
            return Name;
        }

        protected Actor m_Owner;
        protected ActorComponent m_BaseComponent;
        protected Vector3 m_Location = Vector3.Zero;
        protected Quaternion m_Rotation = Quaternion.Identity;
        /// <summary>
        /// -1 means the component is not attached to a bone.
        /// </summary>
        protected int m_BoneIndex = -1;
        protected Vector3 m_RelativeLocation = Vector3.Zero;
        protected Quaternion m_RelativeRotation = Quaternion.Identity;
    }
}
