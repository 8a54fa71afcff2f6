/*
 * Shakes a camera continuously by adding sine waves to its location, rotation and field of view
 * each time Update runs. Each shaken axis keeps its own phase accumulator, which advances by delta
 * time times frequency times the shake percentage, so the waves continue smoothly from frame to
 * frame. The shake percentage scales both how fast each phase moves and how large each offset is.
 * FadeIn and FadeOut start a one-second ramp of that percentage, which Update advances after
 * applying the shake. Assigning ShakePct directly cancels any ramp in progress.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using VallaDor.Math;
using VallaDor.Core;

namespace VallaDor.CameraModifiers
{
    public class CameraModifier_ContinousShake : CameraModifier
    {
        /// <summary>
        /// Gets or sets the shake percentage.
        /// </summary>
        public float ShakePct { get { return m_ShakePct; } set { m_ShakePct = value; m_bFadeIn = false; m_bFadeOut = false; } }
        /// <summary>
        /// Location amplitudes are in world units along the camera's right (X), forward (Y) and up
        /// (Z) axes, and an axis with zero amplitude is skipped entirely.
        /// </summary>
        public Vector3 LocAmplitude { get { return m_LocAmplitude; } set { m_LocAmplitude = value; } }
        public Vector3 LocFrequency { get { return m_LocFrequency; } set { m_LocFrequency = value; } }
        /// <summary>
        /// Rotation amplitudes and frequencies are in radians, with X shaking yaw, Y pitch and Z
        /// roll.
        /// </summary>
        public Vector3 RotAmplitude { get { return m_RotAmplitude; } set { m_RotAmplitude = value; } }
        public Vector3 RotFrequency { get { return m_RotFrequency; } set { m_RotFrequency = value; } }
        /// <summary>
        /// Stored in radians and added straight onto the field of view passed to Update.
        /// </summary>
        public float FOVAmplitude { get { return m_fFOVAmplitude; } set { m_fFOVAmplitude = value; } }
        public float FOVFrequency { get { return m_fFOVFrequency; } set { m_fFOVFrequency = value; } }

        /// <summary>
        /// Percentage of the shake that has to be applied.
        /// </summary>
        protected float m_ShakePct = 1.0f;
        protected Vector3 m_LocAmplitude;
        protected Vector3 m_LocFrequency;
        protected Vector3 m_RotAmplitude;
        protected Vector3 m_RotFrequency;
        protected float m_fFOVAmplitude;
        protected float m_fFOVFrequency;
        protected bool m_bFadeOut = false;
        protected bool m_bFadeIn = false;
        /// <summary>
        /// Length of the current fade in seconds; FadeIn and FadeOut both set it to 1.
        /// </summary>
        protected float m_fFadeTime = 0.0f;
        /// <summary>
        /// Seconds left in the fade; Update counts it down and stops changing the percentage once
        /// it is no longer positive.
        /// </summary>
        protected float m_fFadeTimeToGo = 0.0f;

        // View shake offsets.
        protected Vector3 m_LocSinOffset = Vector3.Zero;
        /// <summary>
        /// Phase accumulators in radians, one per shaken channel; they persist between calls so the
        /// sine waves stay continuous.
        /// </summary>
        protected Vector3 m_RotSinOffset = Vector3.Zero;
        protected float m_FOVSinOffset = 0.0f;

        public CameraModifier_ContinousShake()
        {
            m_LocAmplitude = new Vector3(0.0f, 7.0f, 9.0f);
            m_LocFrequency = new Vector3(1.0f, 10.0f, 20.0f);
            // Default rotation shake is 2 degrees of yaw and pitch and 3 degrees of roll,
            // converted to radians.
            m_RotAmplitude = new Vector3(MathHelper.ToRadians(2f), MathHelper.ToRadians(2f), MathHelper.ToRadians(3f));
            m_RotFrequency = new Vector3(MathHelper.ToRadians(150f), MathHelper.ToRadians(150f), MathHelper.ToRadians(300));
            m_fFOVAmplitude = MathHelper.ToRadians(5.0f);
            m_fFOVFrequency = MathHelper.ToRadians(10.0f);
        }
        public override bool Update(ref Vector3 CamLoc, ref Quaternion CamRot, ref float CamFOV, float fDeltaSeconds)
        {
            // All channels scale by the same percentage. At 0 the phases freeze and every offset
            // is zero, so location and field of view pass through unchanged and the rotation is
            // rebuilt from its own Euler angles.
            float factor = m_ShakePct;
            if (m_LocAmplitude.LengthSquared() > 0.0f)
                {
                    Vector3 ShakeOffset = Vector3.Zero;
                    if( m_LocAmplitude.X != 0.0f )
                        {
                            // Worked example with the default Y values: frequency 10 and a 0.016 s
                            // frame at full percentage advance the phase by 0.16 radians, and the
                            // offset swings between -7 and 7 units.
                            m_LocSinOffset.X += fDeltaSeconds * m_LocFrequency.X * factor;
                            ShakeOffset.X = m_LocAmplitude.X * (float)System.Math.Sin(m_LocSinOffset.X) * factor;
                        }
                    if (m_LocAmplitude.Y != 0.0f)
                        {
                            m_LocSinOffset.Y += fDeltaSeconds * m_LocFrequency.Y * factor;
                            ShakeOffset.Y = m_LocAmplitude.Y * (float)System.Math.Sin(m_LocSinOffset.Y) * factor;
                        }
                    if (m_LocAmplitude.Z != 0.0f)
                        {
                            m_LocSinOffset.Z += fDeltaSeconds * m_LocFrequency.Z * factor;
                            ShakeOffset.Z = m_LocAmplitude.Z * (float)System.Math.Sin(m_LocSinOffset.Z) * factor;
                        }
                    // If we shake, we need to convert our vector to world-space
                    Vector3 right, forward, up;
                    right = Vector3.Zero;
                    forward = Vector3.Zero;
                    up = Vector3.Up;
                    // The out parameters replace the zero and up values assigned above, so the
                    // offset is applied along the camera's own axes rather than the world axes.
                    QuatUtils.GetAxes(CamRot, out right, out forward, out up);
                    
                    CamLoc += (right * ShakeOffset.X) + (forward * ShakeOffset.Y) + (up * ShakeOffset.Z);
                }
            if (m_RotAmplitude.LengthSquared() > 0.0f)
                {
                    Vector3 ShakeOffset = Vector3.Zero;
                    if( m_RotAmplitude.X != 0.0f )
                        {
                            m_RotSinOffset.X += (fDeltaSeconds * m_RotFrequency.X) * factor;
                            // Unlike the location branch, this branch applies the percentage to
                            // the whole offset after all three axes are computed, through the
                            // multiply below.
                            ShakeOffset.X = m_RotAmplitude.X * (float)System.Math.Sin(m_RotSinOffset.X);
                        }
                    if (m_RotAmplitude.Y != 0.0f)
                        {
                            m_RotSinOffset.Y += (fDeltaSeconds * m_RotFrequency.Y) * factor;
                            ShakeOffset.Y = m_RotAmplitude.Y * (float)System.Math.Sin(m_RotSinOffset.Y);
                        }
                    if (m_RotAmplitude.Z != 0.0f)
                        {
                            m_RotSinOffset.Z += (fDeltaSeconds * m_RotFrequency.Z) * factor;
                            ShakeOffset.Z = m_RotAmplitude.Z * (float)System.Math.Sin(m_RotSinOffset.Z);
                        }
                    // We don't actually need to convert the rotation because the calculations are done
                    // from its previous state.
                    ShakeOffset *= factor;
                    float fYaw = 0.0f;
                    float fPitch = 0.0f;
                    float fRoll = 0.0f;
                    // The rotation is split into yaw, pitch and roll so each offset can be added
                    // to its own angle before the rotation is rebuilt.
                    QuatUtils.GetEulerAngles(CamRot, out fYaw, out fPitch, out fRoll);
                    // The shaken euler angles are rebuilt into a new rotation; X is added to yaw,
                    // Y to pitch and Z to roll.
                    CamRot = Quaternion.CreateFromYawPitchRoll(ShakeOffset.X + fYaw, ShakeOffset.Y + fPitch, ShakeOffset.Z + fRoll);
                }
            if (m_fFOVAmplitude != 0.0f)
            {
                m_FOVSinOffset += (fDeltaSeconds * m_fFOVFrequency) * factor;
                // This assumes CamFOV is in radians, because the constructor converts the
                // amplitude to radians.
                CamFOV += factor * m_fFOVAmplitude * ((float)System.Math.Sin(m_FOVSinOffset));
            }

            // Handle views shake fading.
            if(m_bFadeIn == true)
                {
                // The fade runs after the shake has been applied, so a changed percentage only
                // takes effect on the next Update.
                m_fFadeTimeToGo -= fDeltaSeconds;
                if (m_fFadeTimeToGo > 0.0f)
                    {
                    // Each frame moves the percentage toward 1 by the fraction of the fade already
                    // elapsed. Starting from 0 with 0.25 s frames, it becomes 0.25 and then 0.625.
                    // Once the remaining time reaches zero the percentage stops changing, and the
                    // fade flag stays set.
                    m_ShakePct = MathHelper.Lerp(m_ShakePct, 1.0f, 1.0f - (m_fFadeTimeToGo / m_fFadeTime));
                    }
                }
            else if (m_bFadeOut == true)
                {
                m_fFadeTimeToGo -= fDeltaSeconds;
                if (m_fFadeTimeToGo > 0.0f)
                    {
                    // This uses the same easing toward 0. Starting from 1 with 0.25 s frames, the
                    // percentage becomes 0.75 and then 0.375.
                    m_ShakePct = MathHelper.Lerp(m_ShakePct, 0.0f, 1.0f - (m_fFadeTimeToGo / m_fFadeTime));
                    }
                }

            // Returns false on every call, while the base class returns true.
            return false;
        }

        /// <summary>
        /// Fade in the camera shake.
        /// </summary>
        public void FadeIn()
        {
            // Calling FadeIn while a fade-in is already running does nothing, so repeated calls
            // don't restart the one-second ramp; otherwise it cancels any running fade-out.
            if (m_bFadeIn == false)
            {
                m_bFadeOut = false;
                m_bFadeIn = true;
                m_fFadeTime = 1.0f;
                m_fFadeTimeToGo = m_fFadeTime;
            }
        }
        /// <summary>
        /// Fade out the camera shake.
        /// </summary>
        public void FadeOut()
        {
            // Works like FadeIn: it is ignored while a fade-out is already running, and otherwise
            // cancels any fade-in.
            if (m_bFadeOut == false)
            {
                m_bFadeIn = false;
                m_bFadeOut = true;
                m_fFadeTime = 1.0f;
                m_fFadeTimeToGo = m_fFadeTime;
            }
        }
    }
}
