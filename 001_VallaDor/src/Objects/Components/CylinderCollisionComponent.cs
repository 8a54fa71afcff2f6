using System;
using VallaDor.Objects;
using VallaDor.Core;
using VallaDor.Math;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Objects.Components
{
    /// <summary>
    /// Implements a collision cylinder.
    /// </summary>
    public class CylinderCollisionComponent : CollisionComponent
    {

        #region Properties

        /// <summary>
        /// The cylinder stands on the component's world position and extends upward by its height
        /// along the Y axis.
        /// </summary>
        float m_fHeight = 0f;
        float m_fRadius = 0f;

        /// <summary>
        /// The cylinder height.
        /// </summary>
        public float CylinderHeight
        {
            get { return m_fHeight; }
            set { m_fHeight = value; m_bBuildBoundingSphere = true; }
        }

        /// <summary>
        /// The cylinder radius.
        /// </summary>
        public float CylinderRadius
        {
            get { return m_fRadius; }
            set { m_fRadius = value; m_bBuildBoundingSphere = true; }
        }

        /// <summary>
        /// The bouding sphere of the cylinder.
        /// </summary>
        public override BoundingSphere BoundingSphere
        {
            get
            {
                if (m_bBuildBoundingSphere)
                {
                    m_BoundingSphere = ComputeLocalBoundingSphere();
                    m_bBuildBoundingSphere = false;
                }

                // Move the sphere's centerpoint based on this component's location.
                m_BoundingSphere.Center = WorldMatrix.Translation + new Vector3(0f, m_fHeight * 0.5f, 0f);

                return m_BoundingSphere;
            }
        }

        #endregion

        #region Public Methods

        public CylinderCollisionComponent() : base()
        {
            // Default values
            m_fHeight = 256.0f;
            m_fRadius = 164.0f;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Draws the collision cylinder.
        /// </summary>
        /// <param name="color">Draw color.</param>
        public override void Draw(Color color)
        {
            Vector3 bottom = WorldMatrix.Translation;
            Vector3 top = bottom + Vector3.Up * m_fHeight;
            Engine.Instance.RenderView.DebugDrawer.DrawCylinder(bottom, top, m_fRadius, 16, color);
            // The box outline encloses the cylinder and is 2 × radius wide and deep and height
            // tall.
            Engine.Instance.RenderView.DebugDrawer.DrawBox((top + bottom) * 0.5f, new Vector3(2.0f * m_fRadius, m_fHeight, 2.0f * m_fRadius), color);
        }

        /// <summary>
        /// Trace a sphere against the collision cylinder.
        /// </summary>
        /// <param name="c">The sphere center.</param>
        /// <param name="r">The sphere radius.</param>
        /// <param name="d">The sphere displacement.</param>
        /// <returns>true if overlap or blocking hit found.</returns>
        public override bool TestTrace(Vector3 c, float r, Vector3 d)
        {
            bool found = false;

            // A moving sphere is tested as the distance between its path and the cylinder axis; a
            // stationary one as point-to-axis distance. Both count a hit when that distance is
            // within the radius sum.
            if (d.LengthSquared() > 0.0f)
            {
                Vector3 start = c;
                Vector3 dir = d;
                dir.Normalize();
                float length = d.Length();

                Matrix tm = WorldMatrix;
                Vector3 p = tm.Translation;
                Vector3 q = Vector3.Up;
                float h = m_fHeight;
                float sc = 0f, tc = 0f;
                float dist = CollisionUtils.SegmentSegmentSqDistance(start, dir, length, p, q, h, out sc, out tc);
                // Squared distances are compared with the squared radius sum; for example, radii
                // 164 and 10 give a limit of 174², which is 30276.
                found = dist <= (m_fRadius + r) * (m_fRadius + r);
            }
            else
            {               
                Vector3 a = WorldMatrix.Translation;
                Vector3 b = a + new Vector3(0f, m_fHeight, 0f);
                float dist = RayUtils.SqDistPointSegment(a, b, c);
                found = dist <= (m_fRadius + r) * (m_fRadius + r);
            }

            return found;
        }


        /// <summary>
        /// Collision cylinder against collision cylinder.
        /// </summary>
        /// <param name="origin">Cylinder origin.</param>
        /// <param name="height">Cylinder height.</param>
        /// <param name="radius">Cylinder radius.</param>
        /// <param name="displacement">Displacement vector.</param>
        /// <param name="time">The normalized time when overlap starts.</param>
        /// <param name="hitNormal">Normal of the surface hit.</param>
        /// <returns>true if blocking hit found.</returns>
        public override bool TraceCylinder(Vector3 origin, float height, float radius, Vector3 displacement, out float time, out Vector3 hitNormal)
        {
            time = 1.0f;
            hitNormal = Vector3.Zero;
            float dispLength = displacement.Length();

            Vector3 bottom = WorldMatrix.Translation;
            Vector3 top = bottom + new Vector3(0f, m_fHeight, 0f);
            float minZ = bottom.Y;
            float maxZ = bottom.Y + m_fHeight;

            // The vertical range swept by the other cylinder covers its start and end heights, so
            // it can be rejected early against this cylinder's span.
            float minZB = (displacement.Y < 0f) ? (origin.Y + displacement.Y) : origin.Y;
            float maxZB = ((displacement.Y > 0f) ? (origin.Y + height + displacement.Y) : (origin.Y + height));
            // Test vertical extents first.
            if ((maxZB < minZ) || (minZB > maxZ))
            {
                return false;
            }

            // Test cylinders.
            float t1 = 0f;
            float t2 = 0f;

            Vector3 dir = displacement;
            dir.Normalize();
            // The axis is extended downward by the other cylinder's height, so any overlap with
            // its full height counts as a hit.
            Vector3 b = bottom - Vector3.Up * height;
            int result = RayUtils.IntersectLineCylinder(origin, dir, b, top, m_fRadius + radius, out t1, out t2);
            if (result > 0)
            {
                //  Check valid time interval.
                if (t1 >= 0.0f && t1 <= dispLength)
                {
                    time = System.Math.Abs(t1) / dispLength;
                    if (time < 0f)
                    {
                        time = 0f;
                    }

                    // Compute hit position.
                    Vector3 hitLocation = origin + dir * t1;
                    // A hit on the top cap gives an up normal, a hit on the extended bottom gives
                    // a down normal, and anything else gets a horizontal normal out from the axis.
                    if (System.Math.Abs(hitLocation.Y - top.Y) <= 0.0001f)
                    {
                        hitNormal = Vector3.Up;
                    }
                    else if (System.Math.Abs(hitLocation.Y - b.Y) <= 0.0001f)
                    {
                        hitNormal = -Vector3.Up;
                    }
                    else
                    {
                        hitNormal = hitLocation - bottom;
                        hitNormal.Y = 0f;
                        hitNormal.Normalize();

                        // When the hit lies on the axis itself, the horizontal normal has no
                        // direction, so the reversed move direction is used.
                        if (hitNormal.LengthSquared() <= 0f)
                        {
                            hitNormal = -displacement;
                            hitNormal.Normalize();
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collision cylinder against bounding box.
        /// </summary>
        /// <param name="box">Bounding box.</param>
        /// <param name="displacement">Displacement vector.</param>
        /// <param name="time">The normalized time when overlap starts.</param>
        /// <returns>true if the bounding-box intersects with this collision cylinder</returns>
        public override bool TraceBox(OBox box, Vector3 displacement, out float time)
        {
            time = 1.0f;

            Vector3 hitNormal = Vector3.Zero;
            Matrix worldMatrix = WorldMatrix;
            OBox cylinderBox = new OBox();
            // The cylinder is treated as a box of the same height with half-widths equal to its
            // radius.
            cylinderBox.Center = worldMatrix.Translation + new Vector3(0f, m_fHeight * 0.5f, 0f);
            cylinderBox.HalfForwardExtent = m_fRadius;
            cylinderBox.HalfRightExtent = m_fRadius;
            cylinderBox.HalfUpExtent = m_fHeight * 0.5f;

            bool collides = OBox.FindBoxBoxIntersection(box, displacement, cylinderBox, Vector3.Zero, 1.0f, out time, out hitNormal);

            return collides;
        }

        /// <summary>
        /// Trace a sphere against the collision cylinder.
        /// </summary>
        /// <param name="sphere">The sphere.</param> 
        /// <param name="displacement">The sphere displacement.</param>
        /// <param name="time">The hit time.</param>
        /// <returns>true if hit.</returns>
        public override bool TraceSphere(BoundingSphere sphere, Vector3 displacement, out float time)
        {
            time = 1.0f;
            Vector3 disp = displacement;

            Vector3 bottom = WorldMatrix.Translation;
            Vector3 top = bottom + Vector3.Up * m_fHeight;
            Vector3 start = sphere.Center;
            Vector3 end = sphere.Center + disp;

            // Test cylinder 
            if (RayUtils.IntersectSegmentCylinder(start, end, bottom, top, m_fRadius + sphere.Radius, out time))
            {
                Vector3 hitLocation = start + disp * time;
                Vector3 hitNormal = new Vector3(bottom.X, hitLocation.Y, bottom.Z);

                return true;
            }

            // Test spheres
            Vector3 hitNormal2 = Vector3.Zero;
            // These spheres, grown by the moving sphere's radius, cover the rounded ends that the
            // cylinder test misses.
            BoundingSphere topSphere = new BoundingSphere(top, m_fRadius + sphere.Radius);
            BoundingSphere botSphere = new BoundingSphere(bottom, m_fRadius + sphere.Radius);

            if (RayUtils.IntersectSegmentSphere(start, end, topSphere, out time, out hitNormal2))
            {
                return true;
            }

            if (RayUtils.IntersectSegmentSphere(start, end, botSphere, out time, out hitNormal2))
            {
                return true;
            }

            return false;
            
        }

        /// <summary>
        /// Collision cylinder vs. another collision primitive component.
        /// </summary>
        /// <param name="traceComponent">The other component.</param>
        /// <param name="displacement">Displacement vector.</param>
        /// <param name="time">The normalized time when overlap starts.</param>
        /// <returns>true if overlap or blocking hit found.</returns>
        public override bool TraceComponent(CollisionComponent traceComponent, Vector3 displacement, out float time)
        {
            Vector3 outNormal = Vector3.Zero;
            // The test is run from the other component's side with the move reversed, which is
            // equivalent to moving this cylinder by the displacement.
            return traceComponent.TraceCylinder(WorldMatrix.Translation, m_fHeight, m_fRadius, -displacement, out time, out outNormal);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The <see cref="BoundingSphere"/> enclosing the cylinder.
        /// </summary>
        public override BoundingSphere ComputeLocalBoundingSphere()
        {
            // The radius reaches from the centre to the rim at either end; for example, radius 164
            // and height 256 give √(164² + 128²) ≈ 208.0.
            float r = (float)System.Math.Sqrt(m_fRadius * m_fRadius + (m_fHeight * 0.5f) * (m_fHeight * 0.5f));
            return new BoundingSphere() { Radius = r };
        }

        #endregion
    }
}
