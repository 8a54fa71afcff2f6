/*
 * Base for animations that drive a UIObject: Init binds the target and Update advances the
 * animation by elapsed seconds. The scale animation pulses the target's Scale.
 */
using System;

namespace VallaDor.UI
{
    public class UIObjectAnimation
    {
        protected UIObject m_Target;

        public virtual void Update(float fDeltaSeconds)
        {

        }

        /// <summary>
        /// Until this runs there is no target, so the scale animation's Update does nothing.
        /// </summary>
        internal virtual void Init(UIObject target)
        {
            m_Target = target;
        }
    }

    public class UIAnimationScale : UIObjectAnimation
    {
        protected float m_fScaleMinValue = 0.5f;
        public float ScaleMinValue
        {
            get { return m_fScaleMinValue; }
            set { m_fScaleMinValue = value; }
        }

        protected float m_fScaleMaxValue = 1.5f;
        public float ScaleMaxValue
        {
            get { return m_fScaleMaxValue; }
            set { m_fScaleMaxValue = value; }
        }

        protected float m_fSinOffset;

        protected float m_fSpeed = 4.0f;
        public float Speed
        {
            get { return m_fSpeed; }
            set { m_fSpeed = value; }
        }

        public override void Update(float fDeltaSeconds)
        {
            if (m_Target != null)
            {
                m_fSinOffset += m_fSpeed * fDeltaSeconds;
                // Scale follows |sin| of the accumulated phase between min and max and returns to
                // min every π/Speed seconds, about 0.785 s with Speed 4.
                m_Target.Scale = m_fScaleMinValue + (m_fScaleMaxValue - m_fScaleMinValue)*(float)System.Math.Abs(System.Math.Sin(m_fSinOffset));
            }
        }
    }
}
