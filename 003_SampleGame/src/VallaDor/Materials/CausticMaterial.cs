/*
 * Implements an animated caustic material that cycles its emissive map through 32 textures loaded
 * in Init and releases them all in Dispose. Update advances the frame at most once per call, once
 * more than FrameSpeed seconds have built up. The same call also runs a color pulse: after every 8
 * seconds of idle time, the emissive color swings from dark grey toward orange and back along half
 * a sine wave.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using VallaDor.Core;

namespace VallaDor.Materials
{
    public class CausticMaterial : StdMaterial
    {
        public float FrameSpeed
        {
            get { return m_fFrameSpeed; }
            set { m_fFrameSpeed = value; }
        }

        /// <summary>
        /// Idle time between pulses, in seconds; it is also the value the pulse timer starts at.
        /// </summary>
        protected const float CausticInterval = 8f;

        protected List<Texture> m_CausticTextures = new List<Texture>();

        /// <summary>
        /// Seconds per caustic frame; at 0.25, the 32 frames take a little more than 8 seconds per
        /// loop, because the overshoot is dropped on each step.
        /// </summary>
        protected float m_fFrameSpeed = 0.25f;
        protected float m_fFrameTime;
        protected int m_FrameIndex;

        /// <summary>
        /// Seconds since the last pulse ended.
        /// </summary>
        protected float m_fLastPulseElapsedTime = 0;
        /// <summary>
        /// Sine phase of the current pulse, going from 0 to pi.
        /// </summary>
        protected float m_fPulseSinOffset = 0;

        public override bool Init(ResourceName resname)
        {
            m_bInit = base.Init(resname);
            if (m_bInit)
            {
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust00")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust01")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust02")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust03")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust04")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust05")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust06")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust07")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust08")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust09")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust10")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust11")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust12")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust13")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust14")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust15")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust16")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust17")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust18")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust19")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust20")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust21")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust22")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust23")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust24")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust25")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust26")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust27")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust28")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust29")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust30")));
                m_CausticTextures.Add(Engine.Instance.ResourceMgr.LoadTexture(new ResourceName("SampleGame.caust31")));

                m_FrameIndex = 0;
                m_fFrameTime = 0f;

                // Shows the first frame right away, so the emissive map is set before the first
                // Update.
                m_EmissiveMap = m_CausticTextures[0];

                // Starting at the full interval makes the first pulse begin on the first Update,
                // with no initial wait.
                m_fLastPulseElapsedTime = CausticInterval;
            }

            return m_bInit;
        }

        public override void Dispose()
        {
            // Releases each texture through the resource manager and then empties the list, so a
            // second Dispose has nothing left to release.
            while (m_CausticTextures.Count > 0)
            {
                Engine.Instance.ResourceMgr.ReleaseTexture(m_CausticTextures[0]);
                m_CausticTextures.RemoveAt(0);
            }

            base.Dispose();
        }

        public override void Update(float fDeltaSeconds)
        {
            m_fFrameTime += fDeltaSeconds;
           
            if (m_fFrameTime > m_fFrameSpeed)
            {
                // Resets to zero instead of subtracting the period, so any time left over is
                // discarded and the frame rate never catches up after a long delta.
                m_fFrameTime = 0f;
                // Wraps around to frame 0 after the last texture, so the animation loops.
                m_FrameIndex = (m_FrameIndex + 1) % m_CausticTextures.Count;
                m_EmissiveMap = m_CausticTextures[m_FrameIndex];
            }

            //. Pulsation
            m_fLastPulseElapsedTime += fDeltaSeconds;
            // During the idle 8 seconds the color is left as it was, which is near grey because
            // the pulse ends at a phase where the sine is about zero.
            if (m_fLastPulseElapsedTime >= CausticInterval)
            {
                //. Lerp color
                m_fPulseSinOffset += 0.5f * fDeltaSeconds;
                float fSin = (float)System.Math.Sin(m_fPulseSinOffset);

                // The sine is the lerp weight: weight 0 gives grey 0.125, and weight 1 at the peak
                // gives full orange (1, 0.5, 0).
                Vector3 vLerpColor = Vector3.Lerp(new Vector3(0.125f, 0.125f, 0.125f),
                                        new Vector3(1f, 0.5f, 0f),
                                        fSin);

                m_EmissiveColor = new Microsoft.Xna.Framework.Graphics.Color(vLerpColor);

                //. update finish cycle
                if (m_fPulseSinOffset >= MathHelper.Pi)
                {
                    m_fLastPulseElapsedTime = 0f;
                    m_fPulseSinOffset = 0f;
                }
            }
        }
    }
}
