/*
 * Picks one child animation of a blend list from the owner's speed and blends to it. Each child
 * has a speed threshold and a blend-in time; Update gets the speed from ComputeSpeed, finds the
 * last child in list order whose threshold is below it, and switches only when that index changes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace VallaDor.AnimTree
{
    public class AnimNodeBlendBySpeed : AnimNodeBlendList
    {
        /// <summary>
        /// Speed is the threshold above which this child is chosen; BlendIn is the blend time used
        /// when switching to it.
        /// </summary>
        public class AnimNodeBlendBySpeedChildData : AnimNodeChildData
        {
            private float m_fBlendIn = 0.2f;
            public float BlendIn
            {
                get { return m_fBlendIn; }
                set { m_fBlendIn = value; }
            }

            private float m_fSpeed = 0;
            public float Speed
            {
                get { return m_fSpeed; }
                set { m_fSpeed = value; }
            }
        }

        public override Type AnimNodeChildDatatype
        {
            get
            {
                return typeof(AnimNodeBlendBySpeedChildData);
            }
        }

        public int ActiveChild
        {
            get { return m_CurrentActiveChild; }
            set
            {
                // Setting the index directly blends over a fixed 0.5, not the child's BlendIn.
                SetActiveChild(value, 0.5f);
            }
        }

        protected bool m_bUseVelocity2D = true;
        public bool UseVelocity2D
        {
            get { return m_bUseVelocity2D; }
            set { m_bUseVelocity2D = value; }
        }

        protected float m_fPreviewSpeed = 0;
        public float PreviewSpeed
        {
            get { return m_fPreviewSpeed; }
            set { m_fPreviewSpeed = value; }
        }

        public AnimNodeBlendBySpeed()
        {
            m_Name = "AnimNodeBlendBySpeed";

            AnimNodeBlendBySpeedChildData cd = new AnimNodeBlendBySpeedChildData();
            cd.Name = cd.Speed.ToString();
            m_Childs.Add(cd);
        }

        public override void Update(TimeSpan DeltaTime)
        {
            float fSpeed = ComputeSpeed();
            int iActiveIndex = -1;

            // The scan stops at the first threshold not below fSpeed, so thresholds should ascend;
            // thresholds 0, 2, 5 with speed 3 give index 1.
            foreach (AnimNodeBlendBySpeedChildData cd in m_Childs)
            {
                if (!(fSpeed > cd.Speed))
                    break;
                
                ++iActiveIndex;
            }

            if (iActiveIndex >= m_Childs.Count)
                iActiveIndex = m_Childs.Count - 1;
            else if (iActiveIndex < 0)
                iActiveIndex = 0;

            // Switching only on change keeps a running blend from restarting every frame.
            if (m_CurrentActiveChild != iActiveIndex)
            {
                SetActiveChild(iActiveIndex, ((AnimNodeBlendBySpeedChildData)m_Childs[iActiveIndex]).BlendIn);
            }

            base.Update(DeltaTime);
        }

        public override void AddOutput()
        {
            AnimNodeBlendBySpeedChildData cd = new AnimNodeBlendBySpeedChildData();
            cd.Name = cd.Speed.ToString();
            m_Childs.Add(cd);
        }

        /// <summary>
        /// Names are set from thresholds only at creation, so call this after changing a Speed.
        /// </summary>
        public override void UpdateChildNames()
        {
            foreach (AnimNodeBlendBySpeedChildData cd in m_Childs)
            {
                cd.Name = cd.Speed.ToString();
            }
        }

        public virtual float ComputeSpeed()
        {
            if (Engine.Instance.IsEditor)
            {
                return m_fPreviewSpeed;
            }
            
            Vector3 vel = m_AnimTree.OwnerComponent.Owner.LinearVelocity;

            if (m_bUseVelocity2D)
            {
                // Dropping Y means only X and Z movement counts toward speed.
                vel.Y = 0;
            }

            return vel.Length();
        }
    }
}
