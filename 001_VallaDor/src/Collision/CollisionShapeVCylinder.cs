/*
 * Collision shape for an upright cylinder whose base sits at its transform's translation and which
 * rises Height units straight up. Each query combines the shape's own transform with the caller's
 * parent transform and reduces the cylinder to its vertical axis segment plus Radius. TestTrace
 * gives a yes/no overlap for a sphere that may be moving. Trace sweeps an upright character volume
 * and reports where it first hits and the surface normal there.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Math;
using System.Diagnostics;

namespace VallaDor.Collision
{
    /// <summary>
    /// Represents a vertical cylynder ( Keep in mind that the height
    /// of the cylinder can only increase upwards
    /// </summary>
    public class CollisionShapeVCylinder : CollisionShape
    {
        private float m_fHeight;
        public float Height
        {
            get { return m_fHeight; }
            set { m_fHeight = value; }
        }

        private float m_fRadius;
        public float Radius
        {
            get { return m_fRadius; }
            set { m_fRadius = value; }
        }

        public override String FriendlyName
        {
            get
            {
                return "Vertical cylinder";
            }
        }

        /// <summary>
        /// Centered on the axis midpoint, with a radius that reaches either cap's rim; Radius 1 and
        /// Height 2 give a center 1 above the base and a radius of sqrt(2) ≈ 1.414. Only the local
        /// transform is used here.
        /// </summary>
        public override BoundingSphere BoundingSphere
        {
            get 
            {
                return new BoundingSphere()
                {
                    Center = this.m_Transform.Translation + new Vector3(0, 0.5f * m_fHeight, 0),
                    Radius = (float)System.Math.Sqrt(m_fRadius*m_fRadius + (m_fHeight * 0.5f) * (m_fHeight * 0.5f))
                };
            }
        }

        public CollisionShapeVCylinder()
        {
            
        }

        public override void Draw(Matrix ParentTransform, Color color)
        {
            Matrix TransformedMatrix = this.m_Transform * ParentTransform;
            // The top is placed along world up from the combined base, so rotation in the
            // transform does not tilt the drawn shape; 16 is the segment count passed to the
            // drawer.
            Engine.Instance.RenderView.DebugDrawer.DrawCylinder(TransformedMatrix.Translation, TransformedMatrix.Translation + Vector3.Up * m_fHeight, m_fRadius, 16, color);
        }

        /// <summary>
        /// Both branches compare a squared distance from the sphere's center or path to the
        /// cylinder axis against (Radius + r) squared.
        /// </summary>
        public override bool TestTrace(Matrix ParentTransform, Vector3 c, float r, Vector3 d)
        {
            bool bCollided = false;

            Matrix CylinderTransform = this.m_Transform * ParentTransform;

            if (d.LengthSquared() > 0)
            {
                //  trace a ray with varying radius

                //  Convert ray to sphere params
                Vector3 SphereCenter = c;
                Vector3 SphereRay = d;
                SphereRay.Normalize();
                float fSphereRayLength = d.Length();

                //  Convert cylinder to line and radius params
                Vector3 LineStart = CylinderTransform.Translation; 
                Vector3 LineEnd = Vector3.Up;
                float fLineLength = m_fHeight;

                float fDistA;
                float fDistB;

                //  Find closest points
                float fMinimumDistSqr = CollisionUtils.SegmentSegmentSqDistance(SphereCenter, SphereRay,
                    fSphereRayLength, LineStart, LineEnd, fLineLength, out fDistA, out fDistB);

                bCollided = fMinimumDistSqr <= (m_fRadius + r) * (m_fRadius + r);
            }
            else
            {
                //  trace a sphere with constant radius
                Vector3 LineStart = CylinderTransform.Translation;
                Vector3 LineEnd = LineStart + new Vector3(0, m_fHeight, 0);

                float fMinDist = RayUtils.SqDistPointSegment(LineStart, LineEnd, c);

                bCollided = fMinDist <= (m_fRadius + r) * (m_fRadius + r);
            }

            return bCollided;
        }

        /// <summary>
        /// Sweeps a character with its base at origin, extending height up and with the given
        /// horizontal radius. A hit returns true, with time as the fraction of displacement
        /// travelled; a miss returns false with time 1 and a zero normal.
        /// </summary>
        public override bool Trace(Matrix ParentTransform, Vector3 origin, float height, float radius, Vector3 displacement, out float time, out Vector3 hitNormal)
        {
            time = 1.0f;
            hitNormal = Vector3.Zero;

            Matrix CylinderTransform = this.m_Transform * ParentTransform;

            Vector3 LineStart = CylinderTransform.Translation;
            Vector3 LineEnd = LineStart + new Vector3(0, m_fHeight, 0);

            float fMinZ = LineStart.Y;
            float fMaxZ = LineStart.Y + m_fHeight;

            // Vertical span covered over the whole move; origin.Y 0, height 2 and displacement.Y
            // -1 give [-1, 2]. If this span misses the cylinder's span, no hit is possible.
            float fMinCharacterZ = displacement.Y < 0 ? origin.Y + displacement.Y : origin.Y;
            float fMaxCharacterZ = displacement.Y > 0 ? origin.Y + height + displacement.Y : origin.Y + height;

            if (fMaxCharacterZ < fMinZ || fMinCharacterZ > fMaxZ)
            {
                return false;
            }
            
            float tmin = 0.0f;
            float tmax = 0.0f;
            float fDisplacementLength = displacement.Length();
            Vector3 vDirection = displacement;
            vDirection.Normalize();
            // Lowering the axis start by the character height and adding the radii grows the
            // cylinder, so the character can be treated as the single point at origin.
            Vector3 vLineEndMinusHeight = LineStart - Vector3.Up * height;

            int nCollidedPoints = RayUtils.IntersectLineCylinder(origin, vDirection, vLineEndMinusHeight, LineEnd, radius + m_fRadius, out tmin, out tmax);

            if (nCollidedPoints > 0)
            {
                // Only entry points between the start and the end of the move count; tmin 2 over a
                // displacement of length 4 gives time 0.5.
                if (tmin >= 0.0f && tmin <= fDisplacementLength)
                {
                    time = System.Math.Abs(tmin) / fDisplacementLength;
                    if (time < 0.0f)
                        time = 0.0f;

                    // A hit within 0.0001 of the grown top or lowered bottom gets an up or down
                    // normal; otherwise it gets the horizontal direction from the axis.
                    Vector3 vCollisionPoint = (origin + vDirection * tmin);

                    //  compute normal

                    if (System.Math.Abs(vCollisionPoint.Y - LineEnd.Y) <= 0.0001f)
                    {
                        hitNormal = Vector3.Up;
                    }
                    else if (System.Math.Abs(vCollisionPoint.Y - vLineEndMinusHeight.Y) <= 0.0001f)
                    {
                        hitNormal = -Vector3.Up;
                    }
                    else
                    {
                        hitNormal = vCollisionPoint - LineStart;
                        hitNormal.Y = 0;
                        hitNormal.Normalize();
                        if (hitNormal.LengthSquared() <= 0)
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

    }
}
