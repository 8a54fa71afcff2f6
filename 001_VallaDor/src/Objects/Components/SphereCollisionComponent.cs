/*
 * Models a collision sphere whose center is the component's world translation and whose radius is
 * SphereRadius. It draws itself as three debug circles and answers moving-sphere traces through
 * CollisionUtils.TestMovingSphereSphere. It also supplies the local bounding sphere that the
 * inherited BoundingSphere getter caches and then shifts by the world translation.
 */
namespace VallaDor.Objects.Components
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using VallaDor.Core;
    using VallaDor.Math;
    
    public class SphereCollisionComponent : CollisionComponent
    {
        private float m_fRadius;

        public float SphereRadius
        {
            get
            {
                return m_fRadius;
            }
            set
            {
                m_fRadius = value;
                // Raising the flag makes the inherited BoundingSphere getter call
                // ComputeLocalBoundingSphere again on its next read. Without it, the cached sphere
                // would keep the old radius.
                m_bBuildBoundingSphere = true;
            }
        }

        public SphereCollisionComponent()
        {
            // This radius applies until SphereRadius is set. The base field already starts the
            // rebuild flag as true, so the first BoundingSphere read picks this value up.
            m_fRadius = 164;
        }

        /// <summary>
        /// Draw this sphere component
        /// </summary>
        public override void Draw(Color color)
        {
            // Only the translation of WorldMatrix is used, so the component's rotation and scale
            // do not change the drawn circles.
            Vector3 center = WorldMatrix.Translation;
            // The three calls pass different axis pairs, so the circles outline the sphere in
            // three orientations, all around the same center and with the same radius.
            Engine.Instance.RenderView.DebugDrawer.DrawCircle(center, m_fRadius, Vector3.Forward,
                    Vector3.Right, 32, color);
            Engine.Instance.RenderView.DebugDrawer.DrawCircle(center, m_fRadius, Vector3.Right,
                    Vector3.Forward, 32, color);
            Engine.Instance.RenderView.DebugDrawer.DrawCircle(center, m_fRadius, Vector3.Up,
                    Vector3.Right, 32, color);
        }

        /// <summary>
        /// Tests a trace.
        /// http://www.realtimerendering.com/intersections.html#I7
        /// </summary>
        public override bool TestTrace(Vector3 c, float r, Vector3 d)
        {
            return false;
        }

        /// <summary>
        /// Test for Cylindrical Intersection
        /// http://www.realtimerendering.com/intersections.html#I12
        /// </summary>
        public override bool TraceCylinder(Vector3 origin, float height,
            float radius, Vector3 displacement, out float time,
            out Vector3 hitNormal)
        {
            time = 1.0f;
            hitNormal = Vector3.Zero;

            Log.LogWarning("SphereCollisionComponent - Unimplemented method TraceCylinder!");

            return false;
        }

        /// <summary>
        /// Test for moving Box intersections against this 
        /// SphereComponent
        /// </summary>
        public override bool TraceBox(OBox box, Vector3 displacement,
            out float time)
        {
            time = 1.0f;

            Log.LogWarning("SphereCollisionComponent - Unimplemented method TraceBox!");

            return false;
        }

        /// <summary>
        /// Test for moving Sphere intersections against this
        /// SphereComponent
        /// </summary>
        public override bool TraceSphere(BoundingSphere sphere,
            Vector3 displacement, out float time)
        {
            time = 1.0f;

            // The traced sphere moves by displacement, while this sphere is built at the world
            // translation with m_fRadius and given zero displacement. Both the hit result and time
            // come from the utility.
            return CollisionUtils.TestMovingSphereSphere(sphere, new BoundingSphere(WorldMatrix.Translation, m_fRadius),
                displacement, Vector3.Zero, out time);
        }

        /// <summary>
        /// Test for moving Component intersections against this
        /// SphereComponent
        /// </summary>
        public override bool TraceComponent(CollisionComponent traceComponent,
            Vector3 displacement, out float time)
        {
            time = 1.0f;

            Log.LogWarning("SphereCollisionComponent - Unimplemented method TraceComponent!");

            return false;
        }

        /// <summary>
        /// Compute the bounding sphere for this component
        /// </summary>
        public override BoundingSphere ComputeLocalBoundingSphere()
        {
            // The center stays at zero because this is the local sphere. For example, with radius
            // 164 and translation (10,0,0), the BoundingSphere getter returns center (10,0,0) and
            // radius 164.
            BoundingSphere result = new BoundingSphere();
            result.Radius = m_fRadius;
            return result;
        }
    }
}
