/*
 * Plays one named animation clip as an animation tree node and produces world matrices for each
 * bone for skinning. Update moves a clip clock forward by the delta scaled by PlayRate, wraps it
 * or clamps it at the clip end, fires the clip's notifications and marks the pose as stale.
 * GetWorldTransforms then applies keyframes up to that clock and composes the bones down the
 * skeleton, but only when the pose is stale. Setting SequenceName only raises a flag, and the clip
 * is looked up on the next Update. Init must run first, because it sizes the bone arrays from the
 * owner mesh's bind pose and every later step writes into them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using VallaDor.Animation;
using VallaDor.Objects.Components;

namespace VallaDor.AnimTree
{

    public class AnimNodeSequence : AnimNode
    {
        #region Properties
        /// <summary>
        /// Name of the sequence
        /// </summary>
        public string SequenceName
        {
            get { return m_SequenceName; }
            // Assigning the same name does nothing, so the running clip keeps playing. A different
            // name makes the next Update look up the clip again and restart it from time zero.
            set 
            { 
                if (m_SequenceName != value)
                {
                    m_SequenceName = value;
                    m_bUpdateClip = true;
                }
            }
        }

        /// <summary>
        /// Set if this animation plays in looping
        /// </summary>
        public bool Loop
        {
            get { return m_bLoop; }
            set
            {
                m_bLoop = value;
            }
        }

        /// <summary>
        /// Set the rate of playing animation
        /// </summary>
        public float PlayRate
        {
            get { return m_fPlayRate; }
            set 
            { 
                m_fPlayRate = value; 
            }
        }

        /// <summary>
        /// When true, a clip that does not loop reports reaching its end to the owner component, at
        /// most once per play.
        /// </summary>
        public bool NotifyAnimEnd
        {
            get { return m_bNotifyAnimEnd; }
            set { m_bNotifyAnimEnd = value; }
        }
        #endregion

        #region Members
        protected string m_SequenceName = "";
        protected bool m_bNotifyAnimEnd = false;
        protected bool m_bLoop = true;
        protected float m_fPlayRate = 1f;
        /// <summary>
        /// Keeps the end notice to one call. Play and StartSequence clear it.
        /// </summary>
        protected bool m_bNotified = false;

        /// <summary>
        /// m_bUpdateClip means a clip lookup is pending. m_bNeedBuild means the pose is stale since
        /// the last GetWorldTransforms.
        /// </summary>
        protected bool m_bUpdateClip = true;
        protected bool m_bNeedBuild = true;

        protected AnimationClip m_CurrentClip;
        protected TimeSpan m_CurrentTime;
        protected TimeSpan m_LastTime;
        /// <summary>
        /// Index of the next keyframe to apply. Keyframes are only applied forward from here, so
        /// going back in time needs this index and the bone array reset together.
        /// </summary>
        protected int m_CurrentKeyframe;
        /// <summary>
        /// Local bone matrices, built up from the bind pose by keyframes. m_WorldTransforms holds
        /// them composed with their parents and the owner's world matrix.
        /// </summary>
        protected Matrix[] m_BoneTransforms;
        protected Matrix[] m_WorldTransforms;
        #endregion

        #region Methods
        public AnimNodeSequence()
        {
            m_Name = "AnimSequence";
        }

        public override void Dispose()
        {
            m_BoneTransforms = null;
            m_WorldTransforms = null;

            base.Dispose();
        }

        public override void Init(AnimTree animTree)
        {
            base.Init(animTree);

            // Without an owner component the arrays stay null and the node cannot build a pose.
            if (m_AnimTree.OwnerComponent != null)
            {
                m_bUpdateClip = true;
                SkinningData sdata = m_AnimTree.OwnerComponent.Mesh.SkinningData;
                m_BoneTransforms = new Matrix[sdata.BindPose.Count];
                m_WorldTransforms = new Matrix[sdata.BindPose.Count];
            }
        }

        public override void Update(TimeSpan DeltaTime)        
        {
            if (m_bUpdateClip == true)
            {
                StartSequence();
            }

            // base.Update also receives this scaled delta. For example, 16 ms at PlayRate 0.5
            // moves the clock 8 ms.
            DeltaTime = TimeSpan.FromSeconds(DeltaTime.TotalSeconds * m_fPlayRate);
            
            if (m_CurrentClip != null)
            {
                TimeSpan time = DeltaTime + m_CurrentTime;

                // With a duration of 2 s, a clock at 1.5 s and a delta of 0.7 s give 2.2 s, which
                // wraps to 0.2 s. A time exactly equal to Duration wraps to zero.
                if (m_bLoop)
                {
                    // time is beyond duration, so warp to the start.
                    while (time >= m_CurrentClip.Duration)
                    {
                        time -= m_CurrentClip.Duration;
                    }
                }
                else
                {
                    // A clip that does not loop holds on its last frame. The end notice also needs
                    // a positive blend weight, so a node that is fully blended out stays silent.
                    if (time > m_CurrentClip.Duration)
                    {
                        time = m_CurrentClip.Duration;

                        if (m_bNotifyAnimEnd == true
                            && m_bNotified == false
                            && m_fWeight > 0)
                        {
                            m_bNotified = true;
                            m_AnimTree.OwnerComponent.OnAnimationEnd(m_SequenceName);
                        }
                    }
                }

                // Validity check.
                if ((time < TimeSpan.Zero) || (time > m_CurrentClip.Duration))
                    throw new ArgumentOutOfRangeException("time");

                // A wrap makes the new time smaller than the old one. Keyframes are applied one
                // after another, so the pose restarts from the bind pose and keyframe zero, and
                // UpdateBoneTransforms replays them up to the new time.
                if (time < m_CurrentTime)
                {
                    // Seek backward, reset keyframe and bone transform
                    m_CurrentKeyframe = 0;
                    m_AnimTree.OwnerComponent.Mesh.SkinningData.BindPose.CopyTo(m_BoneTransforms, 0);
                }

                // can not trigger AnimNotify when fWeight < 0.25f as it could be blend out in the middle animation.
                if (m_fWeight > 0.25f)
                {
                    // Check notifies
                    foreach (var notify in m_CurrentClip.Notifications)
                    {
                        // The window checked runs from m_LastTime, exclusive, to m_CurrentTime,
                        // inclusive, which is the span of the previous update. When that span
                        // wrapped, say last 1.8 s and current 0.1 s in a 2 s clip, a notify at 1.9
                        // s or 0.05 s fires and one at 1.0 s does not.
                        if (m_LastTime > m_CurrentTime)
                        {
                            if (notify.Time > (float)m_LastTime.TotalSeconds ||
                                notify.Time <= (float)m_CurrentTime.TotalSeconds)
                            {
                                notify.OnNotify(m_AnimTree.OwnerComponent);
                            }
                        }
                        else
                        {
                            // In a window that did not wrap, a notify at 0.5 s fires for the span
                            // 0.4 s to 0.6 s. The window includes only its end point, so a notify
                            // on the shared point of two spans fires once.
                            if (notify.Time > (float)m_LastTime.TotalSeconds &&
                            notify.Time <= (float)m_CurrentTime.TotalSeconds)
                            {
                                notify.OnNotify(m_AnimTree.OwnerComponent);
                            }
                        }
                    }
                }

                m_LastTime = m_CurrentTime;
                m_CurrentTime = time;
            }

            // Marks the pose for rebuilding on the next GetWorldTransforms, even when no clip is
            // loaded.
            m_bNeedBuild = true;

            base.Update(DeltaTime);
        }

        /// <summary>
        /// Restarts the current clip from zero without looking it up again. With no clip loaded,
        /// only the clock and the notify flag are reset.
        /// </summary>
        public override void Play()
        {
            m_bNotified = false;
            m_CurrentTime = TimeSpan.Zero;
            m_LastTime = TimeSpan.Zero;
            if (m_CurrentClip != null)
            {
                m_CurrentKeyframe = 0;
                m_AnimTree.OwnerComponent.Mesh.SkinningData.BindPose.CopyTo(m_BoneTransforms, 0);
            }
        }
        
        /// <summary>
        /// update bone transform
        /// </summary>
        public void UpdateBoneTransforms()
        {
            if (m_CurrentClip != null)
            {
                IList<Keyframe> keyframes = m_CurrentClip.Keyframes;
                // Relies on keyframes being sorted by time. Every keyframe at or before the clock
                // is applied, so after a reset this replays the whole clip up to now.
                while (m_CurrentKeyframe < keyframes.Count)
                {
                    Keyframe keyframe = keyframes[m_CurrentKeyframe];

                    // Stop when we've read up to the current time position.
                    if (keyframe.Time > m_CurrentTime)
                        break;

                    // Use this keyframe.
                    m_BoneTransforms[keyframe.Bone] = keyframe.Transform;

                    m_CurrentKeyframe++;
                }
            }
        }

        // convert bone from local space to model space
        public void UpdateWorldTransforms(Matrix rootTransform)
        {
            // Root bone.
            m_WorldTransforms[0] = m_BoneTransforms[0] * rootTransform;
            
            // Each parent's world matrix must be computed before its children, so this needs every
            // parent index in SkeletonHierarchy to be lower than its child's index.
            for (int bone = 1; bone < m_WorldTransforms.Length; bone++)
            {
                int parentBone = m_AnimTree.OwnerComponent.Mesh.SkinningData.SkeletonHierarchy[bone];

                m_WorldTransforms[bone] = m_BoneTransforms[bone] * m_WorldTransforms[parentBone];
            }
        }

        /// <summary>
        /// Repeated calls between updates return the same array without rebuilding it. The array is
        /// shared with callers and is overwritten by the next build.
        /// </summary>
        public override Matrix[] GetWorldTransforms()
        {
            if (m_bNeedBuild == true)
            {
                BuildTransforms();
                m_bNeedBuild = false;
            }
            return m_WorldTransforms;
        }

        /// <summary>
        /// The weight gates notifications: clip notifies need more than 0.25 and the end notice
        /// needs more than zero.
        /// </summary>
        public override void UpdateWeight(float fWeight)
        {
            m_fWeight = fWeight;
        }
        #endregion

        #region Internal
        /// <summary>
        /// Runs inside Update after the name changed. If FindAnimation yields null, the clock stays
        /// at zero and later updates leave the pose at the bind pose.
        /// </summary>
        private void StartSequence()
        {
            m_bNotified = false;

            if (m_AnimTree.OwnerComponent != null)
            {
                AnimationClip newClip = m_AnimTree.OwnerComponent.FindAnimation(m_SequenceName);

                m_bUpdateClip = false;
                m_CurrentClip = newClip;
                m_CurrentTime = TimeSpan.Zero;
                m_LastTime = TimeSpan.Zero;
                m_CurrentKeyframe = 0;
                m_AnimTree.OwnerComponent.Mesh.SkinningData.BindPose.CopyTo(m_BoneTransforms, 0);
            }
        }

        /// <summary>
        /// Applies pending keyframes, then composes them with the owner's WorldMatrix as it is at
        /// build time.
        /// </summary>
        private void BuildTransforms()
        {
            UpdateBoneTransforms();
            UpdateWorldTransforms(m_AnimTree.OwnerComponent.WorldMatrix);
        }
        #endregion
    }
}
