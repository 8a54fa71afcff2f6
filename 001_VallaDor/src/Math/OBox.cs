using Microsoft.Xna.Framework;
using System;

namespace VallaDor.Math
{
    /// <summary>
    /// Oriented box given by its centre, three unit axes and the half extent along each axis. A
    /// new box is aligned with the world: forward is Vector3.Forward (-Z), right is +X and up is
    /// +Y.
    /// </summary>
    public class OBox
    {
        #region Members

        private Vector3 m_Center = Vector3.Zero;
        private Vector3 m_AxisForward = Vector3.Forward;
        private Vector3 m_AxisRight = Vector3.Right;
        private Vector3 m_AxisUp = Vector3.Up;
        private float m_fHalfForwardExtent = 0.0f;
        private float m_fHalfRightExtent = 0.0f;
        private float m_fHalfUpExtent = 0.0f;

        #endregion

        #region Properties

        public Vector3 Center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 AxisForward { get { return m_AxisForward; } set { m_AxisForward = value; } }
        public Vector3 AxisRight { get { return m_AxisRight; } set { m_AxisRight = value; } }
        public Vector3 AxisUp { get { return m_AxisUp; } set { m_AxisUp = value; } }
        public float HalfForwardExtent { get { return m_fHalfForwardExtent; } set { m_fHalfForwardExtent = value; } }
        public float HalfRightExtent { get { return m_fHalfRightExtent; } set { m_fHalfRightExtent = value; } }
        public float HalfUpExtent { get { return m_fHalfUpExtent; } set { m_fHalfUpExtent = value; } }

        #endregion

        #region Methods

        /// <summary>
        /// Returns one of the eight corners, 0 to 7. Bit 0 picks the forward side, bit 1 the right
        /// side and bit 2 the upper side; a clear bit takes the opposite side.
        /// </summary>
        public Vector3 GetVextexLocation(int index)
        {
            Vector3 forward = m_AxisForward * m_fHalfForwardExtent;
            Vector3 right = m_AxisRight * m_fHalfRightExtent;
            Vector3 up = m_AxisUp * m_fHalfUpExtent;

            Vector3 location = m_Center;
            location += ((index & 1) != 0) ? forward : -forward;
            location += ((index & 2) != 0) ? right : -right;
            location += ((index & 4) != 0) ? up : -up;
            return location;
        }

        /// <summary>
        /// Half length of the box's shadow on an axis.
        /// </summary>
        private float ProjectedRadius(Vector3 axis)
        {
            return m_fHalfForwardExtent * System.Math.Abs(Vector3.Dot(m_AxisForward, axis)) +
                   m_fHalfRightExtent * System.Math.Abs(Vector3.Dot(m_AxisRight, axis)) +
                   m_fHalfUpExtent * System.Math.Abs(Vector3.Dot(m_AxisUp, axis));
        }

        /// <summary>
        /// Interval covered by the box on an axis.
        /// </summary>
        private void GetConfiguration(Vector3 axis, out CollisionUtils.IntrConfiguration config)
        {
            float center = Vector3.Dot(m_Center, axis);
            float radius = ProjectedRadius(axis);
            config = new CollisionUtils.IntrConfiguration();
            config.Min = center - radius;
            config.Max = center + radius;
        }

        /// <summary>
        /// Sweeps box0 (moving by vel0) against box1 (moving by vel1) over the time span 0 to
        /// tMax, with a separating axis test on the 15 candidate axes: the three axes of each box
        /// and the nine cross products of one axis from each. On a hit, time is the first contact
        /// time and hitNormal the unit contact normal, pointing from box1 towards box0 (against
        /// the motion: a box falling onto a floor gets +Y). Boxes that already overlap at time 0
        /// give a hit at time 0, with the normal of the axis of least penetration, unless box0 moves
        /// out along that normal. Boxes that only touch count as a hit only while moving into each
        /// other. Without a hit, time is tMax and the normal is zero.
        /// </summary>
        public static bool FindBoxBoxIntersection(OBox box0, Vector3 vel0, OBox box1, Vector3 vel1, float tMax,
            out float time, out Vector3 hitNormal)
        {
            time = tMax;
            hitNormal = Vector3.Zero;

            // Box1 stands still in this frame, box0 moves by the difference.
            Vector3 velocity = vel0 - vel1;

            Vector3[] axes0 = new Vector3[] { box0.AxisForward, box0.AxisRight, box0.AxisUp };
            Vector3[] axes1 = new Vector3[] { box1.AxisForward, box1.AxisRight, box1.AxisUp };
            Vector3[] axes = new Vector3[15];
            for (int i = 0; i < 3; ++i)
            {
                axes[i] = axes0[i];
                axes[3 + i] = axes1[i];
                for (int j = 0; j < 3; ++j)
                {
                    axes[6 + i * 3 + j] = Vector3.Cross(axes0[i], axes1[j]);
                }
            }

            float tFirst = 0.0f;
            float tLast = float.MaxValue;
            Vector3 firstNormal = Vector3.Zero;
            bool bSeparatedAtStart = false;

            float minPenetration = float.MaxValue;
            Vector3 penetrationNormal = Vector3.Zero;

            for (int i = 0; i < axes.Length; ++i)
            {
                Vector3 axis = axes[i];
                float lengthSq = axis.LengthSquared();
                // Cross products of (nearly) parallel axes give no direction; the face axes
                // already cover those cases.
                if (lengthSq < 1e-6f)
                {
                    continue;
                }
                axis /= (float)System.Math.Sqrt(lengthSq);

                CollisionUtils.IntrConfiguration config0;
                CollisionUtils.IntrConfiguration config1;
                box0.GetConfiguration(axis, out config0);
                box1.GetConfiguration(axis, out config1);
                float speed = Vector3.Dot(velocity, axis);

                CollisionUtils.IntrConfiguration.EContactSide side = CollisionUtils.IntrConfiguration.EContactSide.None;
                float tEnter = 0.0f;
                float tExit = float.MaxValue;

                if (config0.Max <= config1.Min)
                {
                    // Box0 is on the lower side of box1 and must move up the axis to meet it.
                    if (speed <= 0.0f)
                    {
                        return false;
                    }
                    side = CollisionUtils.IntrConfiguration.EContactSide.Left;
                    tEnter = (config1.Min - config0.Max) / speed;
                    tExit = (config1.Max - config0.Min) / speed;
                }
                else if (config1.Max <= config0.Min)
                {
                    // Box0 is on the upper side of box1 and must move down the axis to meet it.
                    if (speed >= 0.0f)
                    {
                        return false;
                    }
                    side = CollisionUtils.IntrConfiguration.EContactSide.Right;
                    tEnter = (config0.Min - config1.Max) / -speed;
                    tExit = (config0.Max - config1.Min) / -speed;
                }
                else
                {
                    // Overlapping on this axis now; it only limits how long the overlap lasts.
                    if (speed > 0.0f)
                    {
                        tExit = (config1.Max - config0.Min) / speed;
                    }
                    else if (speed < 0.0f)
                    {
                        tExit = (config0.Max - config1.Min) / -speed;
                    }

                    // Pushing box0 out along the shorter way gives the overlap normal.
                    float pushUp = config1.Max - config0.Min;
                    float pushDown = config0.Max - config1.Min;
                    if (pushUp < minPenetration)
                    {
                        minPenetration = pushUp;
                        penetrationNormal = axis;
                    }
                    if (pushDown < minPenetration)
                    {
                        minPenetration = pushDown;
                        penetrationNormal = -axis;
                    }
                }

                if (side != CollisionUtils.IntrConfiguration.EContactSide.None)
                {
                    bSeparatedAtStart = true;
                    if (tEnter > tFirst || firstNormal == Vector3.Zero)
                    {
                        tFirst = tEnter;
                        firstNormal = (side == CollisionUtils.IntrConfiguration.EContactSide.Left) ? -axis : axis;
                    }
                }

                if (tExit < tLast)
                {
                    tLast = tExit;
                }

                // Contact would begin after it ends, or too late.
                if (tFirst > tLast || tFirst > tMax)
                {
                    return false;
                }
            }

            if (!bSeparatedAtStart)
            {
                // Moving out along the normal leaves the overlap: nothing blocks that move.
                if (Vector3.Dot(velocity, penetrationNormal) > 0.0f)
                {
                    return false;
                }
                time = 0.0f;
                hitNormal = penetrationNormal;
                return true;
            }

            time = tFirst;
            hitNormal = firstNormal;
            return true;
        }

        #endregion
    }
}
