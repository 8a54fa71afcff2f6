namespace VallaDor.Objects.Components
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using VallaDor.Math;

    /// <summary>
    /// Base collision shape; every trace here reports no hit with time 1.0, meaning the full
    /// displacement, until a subclass overrides it.
    /// </summary>
    public class CollisionComponent : ActorComponent
    {
        public enum ECollisionType
        {
            NoCollision,    // Collision disable
            TouchAll,       // Collision only occurs with touch
            BlockAll        // Object will be blocked by this object
        };

        protected ECollisionType m_eCollicionType = ECollisionType.BlockAll;
        protected BoundingSphere m_BoundingSphere = new BoundingSphere();

        /// <summary>
        /// Starts true so the local sphere is computed on the first read.
        /// </summary>
        protected bool m_bBuildBoundingSphere = true;

        public ECollisionType CollisionType
        {
            get {
                return m_eCollicionType;
            }
            set { 
                m_eCollicionType = value;
            }
        }

        public virtual BoundingSphere BoundingSphere
        {
            get
            {
                // The local sphere is cached and recomputed only after a subclass sets the flag,
                // for example on a radius change.
                if (m_bBuildBoundingSphere)
                {
                    m_BoundingSphere = ComputeLocalBoundingSphere();
                    m_bBuildBoundingSphere = false;
                }

                BoundingSphere result = m_BoundingSphere;
                // Only the world translation is applied; rotation and scale in WorldMatrix do not
                // affect the returned radius.
                result.Center += WorldMatrix.Translation;
                return result;
            }
        }

        public virtual BoundingSphere ComputeLocalBoundingSphere()
        {
            // The default is a zero sphere at the origin.
            return new BoundingSphere();
        }

        public virtual void Draw(Color color)
        {
            /* Implemented by derived classes */
        }

        /// <summary>
        /// Tests a trace.
        /// </summary>
        public virtual bool TestTrace(Vector3 c, float r, Vector3 d)
        {
            return false;
        }

        /// <summary>
        /// Test for Cylindrical Intersection
        /// http://www.realtimerendering.com/intersections.html#I12
        /// </summary>
        public virtual bool TraceCylinder(Vector3 origin, float height,
            float radius, Vector3 displacement, out float time,
            out Vector3 hitNormal)
        {
            // Time 1.0 means no hit along the whole displacement.
            time = 1.0f;
            hitNormal = Vector3.Zero;
            return false;
        }

        /// <summary>
        /// Test for moving Box intersections against this 
        /// SphereComponent
        /// </summary>
        public virtual bool TraceBox(OBox box, Vector3 displacement,
            out float time)
        {
            time = 1.0f;
            return false;
        }

        /// <summary>
        /// Test for moving Sphere intersections against this
        /// SphereComponent
        /// </summary>
        public virtual bool TraceSphere(BoundingSphere sphere,
            Vector3 displacement, out float time)
        {
            time = 1.0f;
            return false;
        }

        /// <summary>
        /// Test for moving Component intersections against this
        /// SphereComponent
        /// </summary>
        public virtual bool TraceComponent(CollisionComponent traceComponent,
            Vector3 displacement, out float time)
        {
            time = 1.0f;
            return false;
        }
      
    }
}
