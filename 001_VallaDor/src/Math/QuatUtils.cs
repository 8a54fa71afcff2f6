/*
 * Static helpers for XNA quaternions. Axis queries convert the quaternion to a rotation matrix and
 * read its basis vectors. GetEulerAngles extracts yaw, pitch and roll, switching to a separate
 * formula near the poles. LookAt turns a direction into a yaw-pitch rotation with no roll.
 */
using System;
using Microsoft.Xna.Framework;

namespace VallaDor.Math
{
    public class QuatUtils
    {
        //
        // Euler support
        //
        private const float QUAT_POLE_EPSILON_FLOAT = 0.9999f;
        /// <summary>
        /// Builds the matrix once for all three axes instead of converting three times.
        /// </summary>
        public static void GetAxes(Quaternion rotation, out Vector3 forward, out Vector3 right, out Vector3 up)
        {
            Matrix m = Matrix.CreateFromQuaternion(rotation);
            forward = m.Forward;
            right = m.Right;
            up = m.Up;
        }

        public static Vector3 GetVectorBaseForward(Quaternion q)
        {
            return Matrix.CreateFromQuaternion(q).Forward;
        }

        public static Vector3 GetVectorBaseRight(Quaternion q)
        {
            return Matrix.CreateFromQuaternion(q).Right;
        }

        public static Vector3 GetVectorBaseUp(Quaternion q)
        {
            return Matrix.CreateFromQuaternion(q).Up;
        }

        public static void GetEulerAngles(Quaternion q, out float Yaw, out float Pitch, out float Roll)
        {
            float sinp;

            // Sine of the pitch, computed directly from the quaternion components.
            sinp = -2.0f * (q.Y * q.Z - q.W * q.X);

            // Near ±90° pitch (|sinp| above 0.9999), yaw and roll cannot be told apart. Roll is
            // set to 0 and the whole heading goes into yaw.
            if (System.Math.Abs(sinp) > QUAT_POLE_EPSILON_FLOAT)
            {   // Gimbal lock
                // Pitch snaps to roughly ±π/2, following the sign of sinp.
                Pitch = MathHelper.PiOver2 * sinp;
                Yaw = (float)System.Math.Atan2(-q.X * q.Z + q.W * q.Y, 0.5f - q.Y * q.Y - q.Z * q.Z);
                Roll = 0;
            }
            else
            {
                Pitch = (float)System.Math.Asin(sinp);
                Yaw = (float)System.Math.Atan2(q.X * q.Z + q.W * q.Y, 0.5f - q.X * q.X - q.Y * q.Y);
                Roll = (float)System.Math.Atan2(q.X * q.Y + q.W * q.Z, 0.5f - q.X * q.X - q.Z * q.Z);
            }
        }


        //
        // Utils
        //

        public static Quaternion LookAt(Vector3 position, Vector3 target)
        {
            Vector3 v = target - position;
            v.Normalize();
            // Elevation of the direction above the horizontal XZ plane; a target straight above
            // gives π/2.
            float fPitch = (float)System.Math.Atan2(v.Y, System.Math.Sqrt(v.X * v.X + v.Z * v.Z));
            // Heading measured from -Z. Straight ahead along -Z gives 0; a target along +X gives
            // π/2, which is passed in negated.
            float fYaw = (float)System.Math.Atan2(v.X, -v.Z);
            return Quaternion.CreateFromYawPitchRoll(-fYaw, fPitch, 0.0f);
        }
    }
}
