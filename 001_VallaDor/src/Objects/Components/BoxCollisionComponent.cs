/*
 * Provides an oriented box collider whose position and axes come from the component's world matrix
 * and whose three extents serve as half-sizes. Each trace method rebuilds the world-space box from
 * the current matrix on every call, so the box follows the component without any caching. Changing
 * an extent raises the inherited bounding-sphere flag, because the local bounding sphere is
 * derived from the extents.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
using VallaDor.Audio;
using VallaDor.Math;

namespace VallaDor.Objects.Components
{
    public class BoxCollisionComponent : CollisionComponent
    {
        /// <summary>
        /// Half-sizes along the local Forward, Right and Up axes; the default of 128 makes the box
        /// 256 units across on each axis.
        /// </summary>
        private float m_fExtentForward;
        private float m_fExtentRight;
        private float m_fExtentUp;

        public float ExtentForward
        {
            get { return m_fExtentForward; }
            // The sphere radius in ComputeLocalBoundingSphere depends on all three extents, so
            // each setter raises the inherited m_bBuildBoundingSphere flag.
            set { m_fExtentForward = value; m_bBuildBoundingSphere = true; }
        }

        public float ExtentRight
        {
            get { return m_fExtentRight; }
            set { m_fExtentRight = value; m_bBuildBoundingSphere = true; }
        }

        public float ExtentUp
        {
            get { return m_fExtentUp; }
            set { m_fExtentUp = value; m_bBuildBoundingSphere = true; }
        }

        public BoxCollisionComponent()
        {
            m_fExtentForward = 128.0f;
            m_fExtentRight = 128.0f;
            m_fExtentUp = 128.0f;
        }

        public override void Draw(Color color)
        {
            Matrix mtxLocalToWorld = this.WorldMatrix;
            Engine.Instance.RenderView.DebugDrawer.DrawBox(mtxLocalToWorld.Translation, mtxLocalToWorld.Forward * m_fExtentForward, mtxLocalToWorld.Right * m_fExtentRight, mtxLocalToWorld.Up * m_fExtentUp, color);
        }

        /// <summary>
        /// Tests a sphere of centre c and radius r moving by d against an axis-aligned box that
        /// encloses the oriented box. Because that box is larger than the oriented box whenever the
        /// box is rotated, a true result can occur even when the sphere never touches the box
        /// itself.
        /// </summary>
        public override bool TestTrace(Vector3 c, float r, Vector3 d)
        {
            Matrix mtxLocalToWorld = this.WorldMatrix;

            // The world-space oriented box is built only so that its eight corners can be read.
            OBox box = new OBox();
            box.Center = mtxLocalToWorld.Translation;
            box.AxisForward = mtxLocalToWorld.Forward;
            box.AxisRight = mtxLocalToWorld.Right;
            box.AxisUp = mtxLocalToWorld.Up;
            box.HalfForwardExtent = m_fExtentForward;
            box.HalfRightExtent = m_fExtentRight;
            box.HalfUpExtent = m_fExtentUp;

            #region Calculate AABB with OBox

            // p0 starts as the first corner and ends up holding the per-axis minimum; maxV starts
            // as the same corner and ends up holding the per-axis maximum.
            Vector3 p0 = box.GetVextexLocation(0);
            Vector3 maxV = p0; ;
            Vector3 p2 = box.GetVextexLocation(1);
            Vector3 p3 = box.GetVextexLocation(2);
            Vector3 p4 = box.GetVextexLocation(3);
            Vector3 p5 = box.GetVextexLocation(4);
            Vector3 p6 = box.GetVextexLocation(5);
            Vector3 p7 = box.GetVextexLocation(6);
            Vector3 p8 = box.GetVextexLocation(7);

            // Each remaining corner widens the minimum and maximum on X, Y and Z independently, so
            // the resulting box encloses all eight corners.
            if (p2.X < p0.X)
            {
                p0.X = p2.X;
            }
            if (p2.X > maxV.X)
            {
                maxV.X = p2.X;
            }
            if (p2.Y < p0.Y)
            {
                p0.Y = p2.Y;
            }
            if (p2.Y > maxV.Y)
            {
                maxV.Y = p2.Y;
            }
            if (p2.Z < p0.Z)
            {
                p0.Z = p2.Z;
            }
            if (p2.Z > maxV.Z)
            {
                maxV.Z = p2.Z;
            }

            if (p3.X < p0.X)
            {
                p0.X = p3.X;
            }
            if (p3.X > maxV.X)
            {
                maxV.X = p3.X;
            }
            if (p3.Y < p0.Y)
            {
                p0.Y = p3.Y;
            }
            if (p3.Y > maxV.Y)
            {
                maxV.Y = p3.Y;
            }
            if (p3.Z < p0.Z)
            {
                p0.Z = p3.Z;
            }
            if (p3.Z > maxV.Z)
            {
                maxV.Z = p3.Z;
            }

            if (p4.X < p0.X)
            {
                p0.X = p4.X;
            }
            if (p4.X > maxV.X)
            {
                maxV.X = p4.X;
            }
            if (p4.Y < p0.Y)
            {
                p0.Y = p4.Y;
            }
            if (p4.Y > maxV.Y)
            {
                maxV.Y = p4.Y;
            }
            if (p4.Z < p0.Z)
            {
                p0.Z = p4.Z;
            }
            if (p4.Z > maxV.Z)
            {
                maxV.Z = p4.Z;
            }

            if (p5.X < p0.X)
            {
                p0.X = p5.X;
            }
            if (p5.X > maxV.X)
            {
                maxV.X = p5.X;
            }
            if (p5.Y < p0.Y)
            {
                p0.Y = p5.Y;
            }
            if (p5.Y > maxV.Y)
            {
                maxV.Y = p5.Y;
            }
            if (p5.Z < p0.Z)
            {
                p0.Z = p5.Z;
            }
            if (p5.Z > maxV.Z)
            {
                maxV.Z = p5.Z;
            }

            if (p6.X < p0.X)
            {
                p0.X = p6.X;
            }
            if (p6.X > maxV.X)
            {
                maxV.X = p6.X;
            }
            if (p6.Y < p0.Y)
            {
                p0.Y = p6.Y;
            }
            if (p6.Y > maxV.Y)
            {
                maxV.Y = p6.Y;
            }
            if (p6.Z < p0.Z)
            {
                p0.Z = p6.Z;
            }
            if (p6.Z > maxV.Z)
            {
                maxV.Z = p6.Z;
            }

            if (p7.X < p0.X)
            {
                p0.X = p7.X;
            }
            if (p7.X > maxV.X)
            {
                maxV.X = p7.X;
            }
            if (p7.Y < p0.Y)
            {
                p0.Y = p7.Y;
            }
            if (p7.Y > maxV.Y)
            {
                maxV.Y = p7.Y;
            }
            if (p7.Z < p0.Z)
            {
                p0.Z = p7.Z;
            }
            if (p7.Z > maxV.Z)
            {
                maxV.Z = p7.Z;
            }

            if (p8.X < p0.X)
            {
                p0.X = p8.X;
            }
            if (p8.X > maxV.X)
            {
                maxV.X = p8.X;
            }
            if (p8.Y < p0.Y)
            {
                p0.Y = p8.Y;
            }
            if (p8.Y > maxV.Y)
            {
                maxV.Y = p8.Y;
            }
            if (p8.Z < p0.Z)
            {
                p0.Z = p8.Z;
            }
            if (p8.Z > maxV.Z)
            {
                maxV.Z = p8.Z;
            }

            // For an unrotated box centred at the origin with extents 128, the corners give a min
            // of (-128,-128,-128) and a max of (128,128,128).
            BoundingBox boundingBox = new BoundingBox(p0, maxV);

            #endregion

            BoundingSphere boundingSphere = new BoundingSphere(c, r);

            // The moving-sphere test receives the displacement d, so the whole sweep is checked
            // and not only the sphere's start position.
            return CollisionUtils.TestIntersectBetweenMovingSphereAABB(boundingSphere, d, boundingBox);
        }

        /// <summary>
        /// Sweeps an upright cylinder, whose base centre is origin, by displacement against this
        /// box, with the cylinder stood in for by a box. time is 1 and hitNormal is zero unless the
        /// intersection call sets them.
        /// </summary>
        public override bool TraceCylinder(Vector3 origin, float height, float radius, Vector3 displacement, out float time, out Vector3 hitNormal)
        {
            time = 1.0f;
            hitNormal = Vector3.Zero;

            OBox cylinderAsBox = new OBox();
            // The centre is raised by half the height because origin is the cylinder's base. For
            // example, origin y 0 and height 180 give a centre at y 90 with a half-height of 90.
            cylinderAsBox.Center = origin + new Vector3(0.0f, height * 0.5f, 0.0f);
            // Half-extents equal to the radius make the box's footprint enclose the cylinder's
            // circular cross-section.
            cylinderAsBox.HalfForwardExtent = radius;
            cylinderAsBox.HalfRightExtent = radius;
            cylinderAsBox.HalfUpExtent = height * 0.5f;

            Matrix mtxLocalToWorld = this.WorldMatrix;
            OBox boxWorld = new OBox();
            boxWorld.Center = mtxLocalToWorld.Translation;
            boxWorld.AxisForward = mtxLocalToWorld.Forward;
            boxWorld.AxisRight = mtxLocalToWorld.Right;
            boxWorld.AxisUp = mtxLocalToWorld.Up;
            boxWorld.HalfForwardExtent = m_fExtentForward;
            boxWorld.HalfRightExtent = m_fExtentRight;
            boxWorld.HalfUpExtent = m_fExtentUp;

            // Only the cylinder box is given a displacement; this box gets Vector3.Zero and so is
            // treated as stationary.
            return OBox.FindBoxBoxIntersection(cylinderAsBox, displacement, boxWorld, Vector3.Zero, 1.0f, out time, out hitNormal);
        }

        /// <summary>
        /// Sweeps a caller-supplied oriented box against this box. The hit normal is computed, then
        /// dropped, because this signature has no place for it.
        /// </summary>
        public override bool TraceBox(OBox box, Vector3 displacement, out float time)
        {
            time = 1.0f;
            Vector3 hitNormal = Vector3.Zero;

            Matrix mtxLocalToWorld = this.WorldMatrix;
            OBox boxWorld = new OBox();
            boxWorld.Center = mtxLocalToWorld.Translation;
            boxWorld.AxisForward = mtxLocalToWorld.Forward;
            boxWorld.AxisRight = mtxLocalToWorld.Right;
            boxWorld.AxisUp = mtxLocalToWorld.Up;
            boxWorld.HalfForwardExtent = m_fExtentForward;
            boxWorld.HalfRightExtent = m_fExtentRight;
            boxWorld.HalfUpExtent = m_fExtentUp;

            return OBox.FindBoxBoxIntersection(box, displacement, boxWorld, Vector3.Zero, 1.0f, out time, out hitNormal);
        }

        /// <summary>
        /// Reports no hit and leaves time at 1, logging a warning on each call.
        /// </summary>
        public override bool TraceSphere(BoundingSphere sphere, Vector3 displacement, out float time)
        {
            time = 1.0f;
            Log.LogWarning("BoxCollisionComponent - Unimplemented method TraceSphere!");
            return false;
        }

        /// <summary>
        /// Hands the work to the other component by passing it this box and the negated
        /// displacement. Moving the other shape by d against a fixed box is the same relative
        /// motion as moving this box by -d against the fixed other shape. For example, moving it
        /// +10 on X equals moving this box -10 on X.
        /// </summary>
        public override bool TraceComponent(CollisionComponent traceComponent, Vector3 displacement, out float time)
        {
            time = 1.0f;

            Matrix mtxLocalToWorld = this.WorldMatrix;
            OBox boxWorld = new OBox();
            boxWorld.Center = mtxLocalToWorld.Translation;
            boxWorld.AxisForward = mtxLocalToWorld.Forward;
            boxWorld.AxisRight = mtxLocalToWorld.Right;
            boxWorld.AxisUp = mtxLocalToWorld.Up;
            boxWorld.HalfForwardExtent = m_fExtentForward;
            boxWorld.HalfRightExtent = m_fExtentRight;
            boxWorld.HalfUpExtent = m_fExtentUp;

            return traceComponent.TraceBox(boxWorld, -displacement, out time);
        }

        /// <summary>
        /// The radius is the length of the half-diagonal, sqrt(ef² + er² + eu²), which encloses all
        /// eight corners. The centre is left at the default local origin. With the default extents
        /// of 128, the radius is about 221.7.
        /// </summary>
        public override BoundingSphere ComputeLocalBoundingSphere()
        {
            BoundingSphere sphere = new BoundingSphere();

            float n = m_fExtentForward * m_fExtentForward + m_fExtentRight * m_fExtentRight;
            float f = m_fExtentUp;
            sphere.Radius = (float)System.Math.Sqrt(n + f * f);

            return sphere;
        }
    }
}
