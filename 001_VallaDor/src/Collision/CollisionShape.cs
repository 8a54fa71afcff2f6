/*
 * Base collision shape that holds a local transform, an optional bone name and a selection flag,
 * and gives default drawing and tracing that do nothing until a subclass overrides them. The three
 * rotation properties show the transform's rotation as yaw, pitch and roll in degrees. Each getter
 * turns the matrix into a quaternion and splits it with QuatUtils.GetEulerAngles. Each setter
 * replaces one angle, rebuilds the matrix from all three angles and then restores the old
 * translation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using VallaDor.Math;
using VallaDor.Core;

namespace VallaDor.Collision
{
    public class CollisionShape
    {
        /// <summary>
        /// Read only by Draw(Matrix) to pick the colour, and changed only through SetSelected.
        /// </summary>
        protected bool m_bIsSelected = false;
        protected Matrix m_Transform = Matrix.Identity;
        protected string m_BoneName = "";
        public string BoneName { get { return m_BoneName; } set { m_BoneName = value; } }

        // Accessors
        public Vector3 Translation { get { return m_Transform.Translation; } set { m_Transform.Translation = value; } }
        /// <summary>
        /// Takes degrees and converts them to radians for the quaternion, and converts back to
        /// degrees when read, so callers work in degrees while the matrix math stays in radians.
        /// </summary>
        public float RotationYaw
        { 
            get 
            {
                float yaw, pitch, roll;
                Quaternion quat = Quaternion.CreateFromRotationMatrix(m_Transform);
                VallaDor.Math.QuatUtils.GetEulerAngles(quat, out yaw, out pitch, out roll);
                return MathHelper.ToDegrees(yaw); 
            } 
            set 
            {
                float yaw, pitch, roll;
                Quaternion quat = Quaternion.CreateFromRotationMatrix(m_Transform);
                VallaDor.Math.QuatUtils.GetEulerAngles(quat, out yaw, out pitch, out roll);

                quat = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(value), pitch, roll);
                // Matrix.CreateFromQuaternion gives a pure rotation with zero translation, so the
                // translation is saved first and written back afterwards. Any scale in the old
                // matrix is not carried over.
                Vector3 t = m_Transform.Translation;
                m_Transform = Matrix.CreateFromQuaternion(quat);
                m_Transform.Translation = t;
            }
        }
        public float RotationPitch 
        { 
            get 
            {
                float yaw, pitch, roll;
                Quaternion quat = Quaternion.CreateFromRotationMatrix(m_Transform);
                VallaDor.Math.QuatUtils.GetEulerAngles(quat, out yaw, out pitch, out roll);
                return MathHelper.ToDegrees(pitch); 
            }
            set 
            {
                float yaw, pitch, roll;
                Quaternion quat = Quaternion.CreateFromRotationMatrix(m_Transform);
                VallaDor.Math.QuatUtils.GetEulerAngles(quat, out yaw, out pitch, out roll);

                // Same rebuild as RotationYaw, with only the pitch replaced and the other two
                // angles kept.
                quat = Quaternion.CreateFromYawPitchRoll(yaw, MathHelper.ToRadians(value), roll);
                Vector3 t = m_Transform.Translation;
                m_Transform = Matrix.CreateFromQuaternion(quat);
                m_Transform.Translation = t;
            }
        }
        public float RotationRoll 
        {
            get 
            {
                float yaw, pitch, roll;
                Quaternion quat = Quaternion.CreateFromRotationMatrix(m_Transform);
                VallaDor.Math.QuatUtils.GetEulerAngles(quat, out yaw, out pitch, out roll);
                return MathHelper.ToDegrees(roll); 
            }
            set 
            {
                float yaw, pitch, roll;
                Quaternion quat = Quaternion.CreateFromRotationMatrix(m_Transform);
                VallaDor.Math.QuatUtils.GetEulerAngles(quat, out yaw, out pitch, out roll);
                
                quat = Quaternion.CreateFromYawPitchRoll(yaw, pitch, MathHelper.ToRadians(value));
                Vector3 t = m_Transform.Translation;
                m_Transform = Matrix.CreateFromQuaternion(quat);
                m_Transform.Translation = t;
            }
        }
        public Matrix Transform { get { return m_Transform; } set { m_Transform = value; } }
        public virtual string FriendlyName { get { return "[Unknown]"; } }
        /// <summary>
        /// The default is a sphere at the origin with radius zero.
        /// </summary>
        public virtual BoundingSphere BoundingSphere { get { return new BoundingSphere(); } }

        public CollisionShape()
        {

        }

        /// <summary>
        /// Orange when selected and blue otherwise. The overload that takes a colour does the
        /// actual drawing, and in this class it draws nothing.
        /// </summary>
        public void Draw(Matrix ParentTransform)
        {
            Draw(ParentTransform, m_bIsSelected ? Color.Orange : Color.Blue);
        }

        public virtual void Draw(Matrix ParentTransform, Color color)
        {
        }

        public void SetSelected(bool bSelected)
        {
            m_bIsSelected = bSelected;
        }

        /// <summary>
        /// The base version never reports a hit and ignores all its arguments.
        /// </summary>
        public virtual bool TestTrace(Matrix ParentTransform, Vector3 c, float r, Vector3 d)
        {
            return false;
        }

        /// <summary>
        /// The default reports no hit, with time set to 1 and a zero normal.
        /// </summary>
        public virtual bool Trace(Matrix ParentTransform, Vector3 origin, float height, float radius, Vector3 displacement, out float time, out Vector3 hitNormal)
        {
            time = 1;
            hitNormal = Vector3.Zero;
            return false;
        }
    }
}
