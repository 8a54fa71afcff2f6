/*
 * Shakes a camera for a fixed time by adding sine-wave offsets to its position, rotation and field
 * of view. Update is called once per frame with the camera state by reference: it counts down the
 * remaining time and turns it into a fade factor. It then advances per-channel phase accumulators
 * kept in fields and writes the faded offsets back into the caller's values. It returns true once
 * the time has run out and false while the shake continues.
 */
using System;
using Microsoft.Xna.Framework;

namespace VallaDor.CameraModifiers
{
    public class CameraModifier_Shake : CameraModifier
    {

        /// <summary>
        /// Per-axis positional amplitude; X is applied along the first vector from GetAxes, Y the
        /// second, Z the third. A zero component skips that axis completely, so its phase stops
        /// advancing.
        /// </summary>
        public Vector3 LocAmplitude
        {
            get { return m_LocAmplitude; }
            set { m_LocAmplitude = value; }
        }

        /// <summary>
        /// Phase rates in radians per second at full strength, because the accumulated phase goes
        /// straight into Math.Sin.
        /// </summary>
        public Vector3 LocFrequency
        {
            get { return m_LocFrequency; }
            set { m_LocFrequency = value; }
        }

        public Vector3 RotAmplitude
        {
            get { return m_RotAmplitude; }
            set { m_RotAmplitude = value; }
        }

        public Vector3 RotFrequency
        {
            get { return m_RotFrequency; }
            set { m_RotFrequency = value; }
        }

        public float FOVAmplitude
        {
            get { return m_fFOVAmplitude; }
            set { m_fFOVAmplitude = value; }
        }

        public float FOVFrequency
        {
            get { return m_fFOVFrequency; }
            set { m_fFOVFrequency = value; }
        }

        /// <summary>
        /// Defaults are a 2 s shake with sway of 7 and 9 units on Y and Z and none on X, tilts of
        /// 2, 2 and 3 degrees, and a 5 degree FOV swing. Rotation rates are converted to radians,
        /// so 150 becomes about 2.62 rad/s.
        /// </summary>
        public CameraModifier_Shake()
        {
            m_fTimeDuration = 2.0f;
            m_fTimeToGo     = m_fTimeDuration;

            m_LocAmplitude  = new Vector3( 0f, 7f, 9f );
            m_LocFrequency  = new Vector3( 1f, 10f, 20f );

            m_RotAmplitude  = new Vector3( MathHelper.ToRadians( 2f ), MathHelper.ToRadians( 2f ), MathHelper.ToRadians( 3f ) );
            m_RotFrequency  = new Vector3( MathHelper.ToRadians( 150f ), MathHelper.ToRadians( 150f ), MathHelper.ToRadians( 300f ) );

            m_fFOVAmplitude = MathHelper.ToRadians( 5f );
            m_fFOVFrequency = MathHelper.ToRadians( 10f );

            m_LocSinOffset  = Vector3.Zero;
            m_RotSinOffset  = Vector3.Zero;
            m_FOVSinOffset  = 0f;
        }

        public override bool Update( ref Vector3 CamLoc, ref Quaternion CamRot, ref float CamFOV, float fDeltaSeconds )
        {
            // This class sets m_fTimeToGo only in the constructor, so an instance runs through its
            // countdown once.
            m_fTimeToGo -= fDeltaSeconds;
            if ( m_fTimeToGo <= 0f )
            {
                return true;
            }

            // The fraction of time remaining is 1 on the first frame and falls toward 0. With the
            // default 2 s and 1.5 s left, Scale is 0.75, and the curve below gives 0.5625 * 1.5 =
            // 0.84375.
            float Scale = MathHelper.Clamp( m_fTimeToGo / m_fTimeDuration, 0f, 1f );

            // Wave forms use bubic splines to slowly increase the intensity of camera motions early in the shake, 
            // and then reduce them at the end of the shake. Ease In / Out Cubic f(t) = 3t^2 - 2t^3
            Scale = Scale * Scale * ( 3.0f - 2.0f * Scale );
            if( Scale <= 0f )
            {
                return true;
            }

            if( m_LocAmplitude.LengthSquared() > 0f)
            {
                Vector3 Loc = Vector3.Zero;
                if( m_LocAmplitude.X != 0f )
                {
                    // The phase step is also multiplied by Scale, so the wave slows as it shrinks.
                    // Keeping the phase in a field keeps the motion continuous from frame to
                    // frame.
                    m_LocSinOffset.X += fDeltaSeconds * m_LocFrequency.X * Scale;
                    Loc.X = m_LocAmplitude.X * (float)System.Math.Sin( m_LocSinOffset.X ) * Scale;
                }
                if( m_LocAmplitude.Y != 0f )
                {
                    m_LocSinOffset.Y += fDeltaSeconds * m_LocFrequency.Y * Scale;
                    Loc.Y = m_LocAmplitude.Y * (float)System.Math.Sin( m_LocSinOffset.Y ) * Scale;
                }
                if( m_LocAmplitude.Z != 0f )
                {
                    m_LocSinOffset.Z += fDeltaSeconds * m_LocFrequency.Z * Scale;
                    Loc.Z = m_LocAmplitude.Z * (float)System.Math.Sin( m_LocSinOffset.Z ) * Scale;
                }

                Vector3 f = Vector3.Zero;
                Vector3 r = Vector3.Zero;
                Vector3 u = Vector3.Up;
                // The offset is expressed relative to the current CamRot, so these vectors are
                // read again each frame before being added to CamLoc.
                Math.QuatUtils.GetAxes( CamRot, out f, out r, out u );

                CamLoc += Loc.X * f + Loc.Y * r + Loc.Z * u;
            }

            if( m_RotAmplitude.LengthSquared() > 0f )
            {
                Vector3 Rot = Vector3.Zero;
                if( m_RotAmplitude.X != 0f )
                {
                    m_RotSinOffset.X += fDeltaSeconds * m_RotFrequency.X * Scale;
                    Rot.X = m_RotAmplitude.X * (float)System.Math.Sin( m_RotSinOffset.X );
                }
                if( m_RotAmplitude.Y != 0f )
                {
                    m_RotSinOffset.Y += fDeltaSeconds * m_RotFrequency.Y * Scale;
                    Rot.Y = m_RotAmplitude.Y * (float)System.Math.Sin( m_RotSinOffset.Y );
                }
                if( m_RotAmplitude.Z != 0f )
                {
                    m_RotSinOffset.Z += fDeltaSeconds * m_RotFrequency.Z * Scale;
                    Rot.Z = m_RotAmplitude.Z * (float)System.Math.Sin( m_RotSinOffset.Z );
                }

                // Here the sines are computed unfaded, and the whole vector is faded in one step.
                Rot *= Scale;

                float cYaw = 0.0f, cPitch = 0.0f, cRoll = 0.0f;
                Math.QuatUtils.GetEulerAngles( CamRot, out cYaw, out cPitch, out cRoll );
                // Rot.X, Rot.Y and Rot.Z are added to the yaw, pitch and roll read from CamRot,
                // and the quaternion is rebuilt from the sums, replacing the caller's rotation.
                CamRot = Quaternion.CreateFromYawPitchRoll( Rot.X + cYaw, Rot.Y + cPitch, Rot.Z + cRoll );
            }

            if( m_fFOVAmplitude != 0 )
            {
                m_FOVSinOffset  += fDeltaSeconds * m_fFOVFrequency * Scale;
                CamFOV += Scale * m_fFOVAmplitude * (float)System.Math.Sin( m_FOVSinOffset );
            }

            return false;
        }

        protected float m_fTimeDuration;
        protected float m_fTimeToGo;

        protected Vector3 m_LocAmplitude;
        protected Vector3 m_LocFrequency;

        protected Vector3 m_RotAmplitude;
        protected Vector3 m_RotFrequency;

        protected float m_fFOVAmplitude;
        protected float m_fFOVFrequency;

        /// <summary>
        /// Phases start at zero, so every channel begins at sin(0) = 0 and the first frame moves
        /// the camera only slightly.
        /// </summary>
        protected Vector3 m_LocSinOffset;
        protected Vector3 m_RotSinOffset;
        protected float m_FOVSinOffset;
    }
}
