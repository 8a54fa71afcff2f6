/*
 * Defines an oriented box collision shape whose three extents lie along the forward, right and up
 * axes of its local transform and serve as half extents. Each query combines the local transform
 * with the caller's parent transform, applying the local one first, and builds a world-space box
 * from the result. Draw hands that box to the debug drawer. TestTrace reduces it to an enclosing
 * axis-aligned box for a moving-sphere check. Trace sweeps an upright box for a mover against it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Math;

namespace VallaDor.Collision
{
    public class CollisionShapeBox : CollisionShape
    {
        /// <summary>
        /// Distance from the center to a face along the forward axis; the tests copy it straight
        /// into the box's half extent, and the right and up extents below work the same way.
        /// </summary>
        private float m_fExtentForward;
        public float ExtentForward
        {
            get { return m_fExtentForward; }
            set { m_fExtentForward = value; }
        }

        private float m_fExtentRight;
        public float ExtentRight
        {
            get { return m_fExtentRight; }
            set { m_fExtentRight = value; }
        }

        private float m_fExtentUp;
        public float ExtentUp
        {
            get { return m_fExtentUp; }
            set { m_fExtentUp = value; }
        }

        public override string FriendlyName
        {
            get { return "Oriented Box"; }
        }

        /// <summary>
        /// Built from the local transform only, so the center ignores any parent transform. The
        /// radius is the center-to-corner distance sqrt(f²+r²+u²), which encloses the box under any
        /// rotation: extents 1, 2 and 2 give sqrt(1+4+4) = 3.
        /// </summary>
        public override BoundingSphere BoundingSphere
        {
            get 
            {
                BoundingSphere Sphere = new BoundingSphere();
                Sphere.Center = m_Transform.Translation;
                float ForwardSq = m_fExtentForward*m_fExtentForward;
                float RightSq = m_fExtentRight*m_fExtentRight;
                float BodyRadSq = ForwardSq + RightSq;
                float UpSq = m_fExtentUp*m_fExtentUp;
                Sphere.Radius = (float)System.Math.Sqrt( BodyRadSq + UpSq );
                return Sphere; 
            }
        }

        public CollisionShapeBox() : base() { }

        #region Functions
        public override void Draw(Matrix ParentTransform, Color color)
        {
            // The local transform goes first and the parent second, so the box follows whatever
            // the shape is attached to.
            Matrix FullTransform = m_Transform * ParentTransform;

            Engine.Instance.RenderView.DebugDrawer.DrawBox(FullTransform.Translation, FullTransform.Forward * m_fExtentForward,
                FullTransform.Right * m_fExtentRight,
                FullTransform.Up * m_fExtentUp, 
                color);
        }

        /// <summary>
        /// c, r and d are the sphere's center, radius and displacement. The result says whether the
        /// moving sphere touches an axis-aligned box enclosing the oriented box, so for a rotated
        /// box it can report contact in the extra space the enclosing box adds.
        /// </summary>
        public override bool TestTrace(Matrix ParentTransform, Vector3 c, float r, Vector3 d)
        {
            Matrix FullTransform = m_Transform * ParentTransform;
            OBox Box = new OBox();
            Box.Center = FullTransform.Translation;
            Box.AxisForward = FullTransform.Forward;
            Box.AxisRight = FullTransform.Right;
            Box.AxisUp = FullTransform.Up;
            Box.HalfForwardExtent = m_fExtentForward;
            Box.HalfRightExtent = m_fExtentRight;
            Box.HalfUpExtent = m_fExtentUp;

            // Min and Max start at vertex 0 and are widened per axis by each of vertices 1 to 7
            // below, giving the world axis-aligned bounds.
            Vector3 Min = Box.GetVextexLocation(0);
            Vector3 Max = Min;

            Vector3 V = Box.GetVextexLocation(1);
            Vector3 B = Box.GetVextexLocation(2);
            Vector3 F = Box.GetVextexLocation(3);
            Vector3 R = Box.GetVextexLocation(4);
            Vector3 L = Box.GetVextexLocation(5);
            Vector3 U = Box.GetVextexLocation(6);
            Vector3 D = Box.GetVextexLocation(7);

            if (V.X < Min.X) Min.X = V.X;
            if (V.X > Max.X) Max.X = V.X;
            if (V.Y < Min.Y) Min.Y = V.Y;
            if (V.Y > Max.Y) Max.Y = V.Y;
            if (V.Z < Min.Z) Min.Z = V.Z;
            if (V.Z > Max.Z) Max.Z = V.Z;

            if (B.X < Min.X) Min.X = B.X;
            if (B.X > Max.X) Max.X = B.X;
            if (B.Y < Min.Y) Min.Y = B.Y;
            if (B.Y > Max.Y) Max.Y = B.Y;
            if (B.Z < Min.Z) Min.Z = B.Z;
            if (B.Z > Max.Z) Max.Z = B.Z;

            if (F.X < Min.X) Min.X = F.X;
            if (F.X > Max.X) Max.X = F.X;
            if (F.Y < Min.Y) Min.Y = F.Y;
            if (F.Y > Max.Y) Max.Y = F.Y;
            if (F.Z < Min.Z) Min.Z = F.Z;
            if (F.Z > Max.Z) Max.Z = F.Z;

            if (R.X < Min.X) Min.X = R.X;
            if (R.X > Max.X) Max.X = R.X;
            if (R.Y < Min.Y) Min.Y = R.Y;
            if (R.Y > Max.Y) Max.Y = R.Y;
            if (R.Z < Min.Z) Min.Z = R.Z;
            if (R.Z > Max.Z) Max.Z = R.Z;

            if (L.X < Min.X) Min.X = L.X;
            if (L.X > Max.X) Max.X = L.X;
            if (L.Y < Min.Y) Min.Y = L.Y;
            if (L.Y > Max.Y) Max.Y = L.Y;
            if (L.Z < Min.Z) Min.Z = L.Z;
            if (L.Z > Max.Z) Max.Z = L.Z;

            if (U.X < Min.X) Min.X = U.X;
            if (U.X > Max.X) Max.X = U.X;
            if (U.Y < Min.Y) Min.Y = U.Y;
            if (U.Y > Max.Y) Max.Y = U.Y;
            if (U.Z < Min.Z) Min.Z = U.Z;
            if (U.Z > Max.Z) Max.Z = U.Z;

            if (D.X < Min.X) Min.X = D.X;
            if (D.X > Max.X) Max.X = D.X;
            if (D.Y < Min.Y) Min.Y = D.Y;
            if (D.Y > Max.Y) Max.Y = D.Y;
            if (D.Z < Min.Z) Min.Z = D.Z;
            if (D.Z > Max.Z) Max.Z = D.Z;

            // The loop above ensures Min is not greater than Max on any axis, which is the order
            // BoundingBox takes.
            BoundingBox Box2 = new BoundingBox(Min, Max);
            BoundingSphere Sphere = new BoundingSphere(c, r);

            return CollisionUtils.TestIntersectBetweenMovingSphereAABB(Sphere, d, Box2);
        }

        /// <summary>
        /// Sweeps an upright box for a mover of the given height and radius from origin along
        /// displacement against this box, which stays still; time and hitNormal come from the
        /// box-box routine.
        /// </summary>
        public override bool Trace(Matrix ParentTransform, Vector3 origin, float height, float radius, Vector3 displacement,
            out float time, out Vector3 hitNormal)
        {
            time = 1.0f;
            hitNormal = Vector3.Zero;
            OBox Box = new OBox();
            // origin is the mover's base, so the center is lifted by half the height: origin
            // (0,0,0), height 2 and radius 0.5 give center (0,1,0) and half extents 0.5, 0.5 and
            // 1.
            Box.Center = origin + new Vector3(0, height * 0.5f, 0);
            Box.HalfForwardExtent = radius;
            Box.HalfRightExtent = radius;
            Box.HalfUpExtent = height * 0.5f;

            Matrix FullTransform = m_Transform * ParentTransform;
            OBox Box2 = new OBox();
            Box2.Center = FullTransform.Translation;
            Box2.AxisForward = FullTransform.Forward;
            Box2.AxisRight = FullTransform.Right;
            Box2.AxisUp = FullTransform.Up;
            Box2.HalfForwardExtent = m_fExtentForward;
            Box2.HalfRightExtent = m_fExtentRight;
            Box2.HalfUpExtent = m_fExtentUp;

            // This box gets zero displacement and 1.0 as the sweep limit.
            return OBox.FindBoxBoxIntersection(Box, displacement, Box2, Vector3.Zero, 1.0f, out time, out hitNormal);
        }
        #endregion
    }
}
