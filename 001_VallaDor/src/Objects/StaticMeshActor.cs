using Microsoft.Xna.Framework;
using VallaDor.Core;
using VallaDor.Math;
using VallaDor.Objects.Components;

namespace VallaDor.Objects
{
    /// <summary>
    /// Placeable with a dedicated editor factory for previews. Subclasses inherit this unless they
    /// declare their own.
    /// </summary>
    [Placeable(true, "StaticMeshEditorActorFactory")] 
    public class StaticMeshActor : Actor
    {
        #region Members

        /// <summary>
        /// Component that holds a static mesh and its transform
        /// </summary>
        protected StaticMeshComponent m_StaticMeshComponent;

        /// <summary>
        /// Component that will test against a movable light or static mesh 
        /// </summary>
        protected StaticMeshCollisionComponent m_SMCollisionComponent;

        #endregion

        #region Properties
            
        /// <summary>
        /// Returns the component which holds the static mesh for this actor
        /// </summary>
        public StaticMeshComponent Mesh
        {
            get { return m_StaticMeshComponent; }
        }

        /// <summary>
        /// Returns the component class for the static mesh collision component
        /// </summary>
        public CollisionComponent SMCollisionComponent
        {
            // The property returns the base collision type. The same object is also stored in
            // m_CollisionComponent.
            get { return (CollisionComponent)m_SMCollisionComponent; }
        }

        #endregion
        
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public StaticMeshActor()
        {
            // Both constructors must build the components, or Mesh and collision would be null.
            CreateComponents();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        public StaticMeshActor(int id) : base(id)
        {
            CreateComponents();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Unloads the actor
        /// </summary>
        public override void Dispose()
        {
            if (m_StaticMeshComponent != null)
            {
                // Each component is detached before it is disposed, and the fields are nulled so a
                // second Dispose skips them.
                RemoveComponent(m_StaticMeshComponent);
                m_StaticMeshComponent.Dispose();
                m_StaticMeshComponent = null;
            }

            if (m_SMCollisionComponent != null)
            {
                RemoveComponent(m_SMCollisionComponent);
                m_SMCollisionComponent.Dispose();
                m_SMCollisionComponent = null;
            }

            // The base dispose runs last, after this actor's own components are released.
            base.Dispose();
        }

        /// <summary>
        /// Creates the components
        /// </summary>
        private void CreateComponents()
        {
            // Create the static mesh component
            m_StaticMeshComponent = new StaticMeshComponent();
            this.AddComponent(m_StaticMeshComponent);

            // Create the static mesh collision component
            m_SMCollisionComponent = new StaticMeshCollisionComponent();
            // The collision component is linked to the mesh component before it is added, so it
            // already has its mesh when registered.
            m_SMCollisionComponent.SetStaticMeshComponent(m_StaticMeshComponent);
            this.AddComponent(m_SMCollisionComponent);

            // Set its generic mesh collision component
            m_CollisionComponent = m_SMCollisionComponent;
        }

        #endregion
    }
}
