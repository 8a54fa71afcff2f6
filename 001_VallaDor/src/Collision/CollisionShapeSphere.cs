using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Models;
using VallaDor.Math;
using VallaDor.Core;
using System.Xml.Serialization;

namespace VallaDor.Collision
{
    /// <summary>
    /// Collision sphere whose center is the translation of its transform; rotation and scale do not
    /// change the radius.
    /// </summary>
    public class CollisionShapeSphere : CollisionShape
    {
        #region Properties
        public float Radius { get { return m_fRadius; } set { m_fRadius = value; } }
        #endregion
        #region Fields
        private float m_fRadius = 0.0f;
        #endregion
        #region Methods
        /// <summary>
        /// Draws three 32-segment circles on different axis pairs so the sphere can be seen from
        /// any angle.
        /// </summary>
        public override void Draw(Matrix ParentTransform, Color color)
        {
            Matrix absTransform = m_Transform * ParentTransform;
            Engine.Instance.RenderView.DebugDrawer.DrawCircle(absTransform.Translation, m_fRadius, Vector3.Forward, Vector3.Right, 32, color);
            Engine.Instance.RenderView.DebugDrawer.DrawCircle(absTransform.Translation, m_fRadius, Vector3.Right, Vector3.Forward, 32, color);
            Engine.Instance.RenderView.DebugDrawer.DrawCircle(absTransform.Translation, m_fRadius, Vector3.Up, Vector3.Right, 32, color);
        }
        /// <summary>
        /// Test if a ray trace is still going to hit the object or not.
        /// </summary>
        public override bool TestTrace(Matrix ParentTransform, Vector3 c, float r, Vector3 d)
        {
            // The shape transform is applied before the parent transform, giving the world-space
            // center.
            Matrix absTransform = m_Transform * ParentTransform;
            // Squared distance from the sphere center to the segment from c to c + d.
            float fdist = RayUtils.SqDistPointSegment(c, c + d, absTransform.Translation);
            // Compared squared against the sum of the radii to avoid a square root; e.g. r = 1 and
            // Radius = 2 hit when the squared distance is 9 or less.
            return fdist <= ((r + Radius) * (r + Radius));
        }
        /// <summary>
        /// Trace for a trace that goes through this object or collides with it.
        /// p is the origin of the ray, d is the direction in which we're going. Both are in world space.
        /// </summary>
        public override bool Trace(Matrix ParentTransform, Vector3 origin, float height, float radius, Vector3 displacement, out float time, out Vector3 hitNormal)
        {
            // Defaults returned when nothing is hit: full movement and no normal.
            time = 1.0f;
            hitNormal = Vector3.Zero;
            Matrix absTransform = m_Transform * ParentTransform;
            // Create a BoundingSphere representing our shape.
            // Absolute position is our own position translated with our own center relative
            // to our state.
            BoundingSphere sphere = new BoundingSphere(absTransform.Translation, m_fRadius);

            // The sphere is swept against the still mover instead of the mover against the sphere,
            // so the displacement is reversed.
            Vector3 d = -displacement;
            Vector3 start = origin;
            // 'Up' displacement is the starting point translated to match our height.
            Vector3 upEnd = start + (Vector3.Up * height);

            // Collision Cylinder vs Sphere
            Vector3 p = sphere.Center;
            // The swept sphere is reduced to a segment and the mover grows by the sphere radius,
            // so one segment test is enough.
            Vector3 q = sphere.Center + d;
            if (RayUtils.IntersectSegmentCylinder(p, q, start, upEnd, radius + sphere.Radius, out time) == true)
            {
                // Point on the reversed sweep where contact starts.
                Vector3 hit = p + d * time;
                // Point on the cylinder axis at the same height as the hit, so the normal is
                // horizontal.
                Vector3 intersectLine = new Vector3(start.X, hit.Y, start.Z);
                hitNormal = (intersectLine - hit);
                hitNormal.Normalize();
                return true;
            }
            Vector3 hitsphere = Vector3.Zero;
            // The capsule's rounded caps are checked only when the straight side of the cylinder
            // is missed.
            BoundingSphere topSphere = new BoundingSphere(upEnd, radius + sphere.Radius);
            BoundingSphere bottomSphere = new BoundingSphere(start, radius + sphere.Radius);

            // Collision Top Sphere vs Sphere

            if (RayUtils.IntersectSegmentSphere(p, q, topSphere, out time, out hitsphere) == true)
            {
                // The normal is taken from the top cap center of the capsule.
                hitNormal = (upEnd - hitsphere);
                hitNormal.Normalize();
                return true;
            }

            // Collision Bottom Sphere vs Sphere
            if (RayUtils.IntersectSegmentSphere(p, q, bottomSphere, out time, out hitsphere) == true)
            {
                hitNormal = (start - hitsphere);
                hitNormal.Normalize();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses only this shape's own transform, so the center is relative to the parent.
        /// </summary>
        public override BoundingSphere BoundingSphere
        {
            get 
            {
                BoundingSphere sphere = new BoundingSphere();
                sphere.Center = m_Transform.Translation;
                sphere.Radius = m_fRadius;
                return sphere;
            }
        }


        public override string FriendlyName
        {
            get { return "Sphere"; }
        }
        #endregion
    }
}
