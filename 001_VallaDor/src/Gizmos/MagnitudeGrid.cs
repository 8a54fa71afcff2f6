/*
 * Snaps a stream of increments to whole multiples of Gap while Active, carrying the leftover into
 * later calls; when inactive, increments pass through unchanged.
 */
using Microsoft.Xna.Framework;
using VallaDor.Core;
using VallaDor.Math;

namespace VallaDor.Gizmos
{
    public class MagnitudeGrid
    {
        private bool m_bActive;
        private float m_fDelta;
        private float m_fGap = 0.1f;

        public bool Active
        {
            get { return m_bActive; }
            set 
            { 
                m_bActive = value;
                this.Reset();
            }
        }

        public float Gap
        {
            get { return m_fGap; }
            set { m_fGap = value; }
        }

        public void Reset()
        {
            m_fDelta = 0.0f;
        }

        /// <summary>
        /// Example with Gap 0.1: an increment of 0.25 returns 0.2 and keeps 0.05; a following 0.06
        /// brings the total to 0.11 and returns 0.1. The int cast truncates toward zero, so -0.25
        /// returns -0.2.
        /// </summary>
        public float IncGrid(float fInc)
        {
            float fResult = 0.0f;

            if (m_bActive == true)
            {
                this.m_fDelta += fInc;
                float fSections = m_fDelta / m_fGap;
                int iSections = (int)fSections;
                fResult = (float)iSections * m_fGap;
                this.m_fDelta -= fResult;
            }
            else
            {
                fResult = fInc;
            }

            return fResult;
        }
    }
}
