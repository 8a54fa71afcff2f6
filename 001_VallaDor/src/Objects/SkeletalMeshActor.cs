/*
 * Placeable actor that carries a skeletal mesh component and a collision component tied to that
 * mesh. InitDefaultValues marks the actor as not static and creates both components. The mesh must
 * exist first, because the collision component receives it before it is added. Dispose removes,
 * disposes and nulls each component, then calls the base dispose.
 */
using VallaDor.Shaders;
using VallaDor.Materials;
using VallaDor.Core;
using VallaDor.Objects.Components;
using Microsoft.Xna.Framework;

namespace VallaDor.Objects
{
    [Placeable(true, "SkeletalMeshEditorActorFactory")]
    public class SkeletalMeshActor : Actor
    {
        protected SkeletalMeshComponent m_SkeletalMeshComponent;
        protected SkeletalMeshCollisionComponent m_SkelCollisionComponent;

        public SkeletalMeshComponent Mesh { get { return m_SkeletalMeshComponent; } }
        /// <summary>
        /// Exposes the collision component under its base CollisionComponent type.
        /// </summary>
        public CollisionComponent SMCollisionComponent { get { return m_SkelCollisionComponent; } }


        public SkeletalMeshActor()
        {
        }

        public SkeletalMeshActor(int id)
            : base(id)
        { }

        public override void InitDefaultValues()
        {
            base.InitDefaultValues();
            // Cleared before the components are created.
            m_bStatic = false;
            CreateComponents();
        }

        public override void Dispose()
        {
            // The null checks let Dispose run safely even if the components were never created, or
            // if Dispose is called a second time.
            if (m_SkeletalMeshComponent != null)
            {
                RemoveComponent(m_SkeletalMeshComponent);
                m_SkeletalMeshComponent.Dispose();
                m_SkeletalMeshComponent = null;
            }

            if (m_SkelCollisionComponent != null)
            {
                RemoveComponent(m_SkelCollisionComponent);
                m_SkelCollisionComponent.Dispose();
                m_SkelCollisionComponent = null;
            }

            base.Dispose();
        }

        private void CreateComponents()
        {
            m_SkeletalMeshComponent = new SkeletalMeshComponent();
            AddComponent(m_SkeletalMeshComponent);

            m_SkelCollisionComponent = new SkeletalMeshCollisionComponent();
            // The link is made before AddComponent, so the collision component already has its
            // mesh when it is added.
            m_SkelCollisionComponent.SetSkeletalMeshComponent(m_SkeletalMeshComponent);
            AddComponent(m_SkelCollisionComponent);
        }
    }
}
