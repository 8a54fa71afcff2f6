using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace VallaDor.Animation
{
    /// <summary>
    /// Plays one clip on a skeleton and builds the bone, world and skin matrices from it. With no
    /// clip it holds the bind pose, so a mesh without an animation tree is still posed and drawn.
    /// </summary>
    public class AnimationPlayer
    {
        #region Properties
        /// <summary>
        /// The clip being played, or null when none is.
        /// </summary>
        public AnimationClip CurrentClip
        {
            get { return m_CurrentClip; }
        }

        /// <summary>
        /// Playback position in the current clip.
        /// </summary>
        public TimeSpan CurrentTime
        {
            get { return m_CurrentTime; }
        }
        #endregion

        #region Members
        protected SkinningData m_SkinningData;

        protected AnimationClip m_CurrentClip;
        protected TimeSpan m_CurrentTime;
        protected int m_CurrentKeyframe;

        // Bone transforms relative to the parent bone.
        protected Matrix[] m_BoneTransforms;
        // Bone transforms in world space (relative to the root transform given to Update).
        protected Matrix[] m_WorldTransforms;
        // The matrix palette for the skin shaders.
        protected Matrix[] m_SkinTransforms;
        #endregion

        #region Methods
        /// <summary>
        /// Builds a player for the skeleton, posed in its bind pose at the origin until the first
        /// Update.
        /// </summary>
        public AnimationPlayer(SkinningData skinningData)
        {
            m_SkinningData = skinningData;
            m_BoneTransforms = new Matrix[skinningData.BindPose.Count];
            m_WorldTransforms = new Matrix[skinningData.BindPose.Count];
            m_SkinTransforms = new Matrix[skinningData.BindPose.Count];

            m_SkinningData.BindPose.CopyTo(m_BoneTransforms, 0);
            UpdateWorldTransforms(Matrix.Identity);
            UpdateSkinTransforms();
        }

        /// <summary>
        /// Starts playing a clip from its beginning.
        /// </summary>
        public void StartClip(AnimationClip clip)
        {
            m_CurrentClip = clip;
            m_CurrentTime = TimeSpan.Zero;
            m_CurrentKeyframe = 0;
            m_SkinningData.BindPose.CopyTo(m_BoneTransforms, 0);
        }

        /// <summary>
        /// Stops playing; the next Update poses the skeleton in its bind pose.
        /// </summary>
        public void ClearClip()
        {
            m_CurrentClip = null;
            m_CurrentTime = TimeSpan.Zero;
            m_CurrentKeyframe = 0;
            m_SkinningData.BindPose.CopyTo(m_BoneTransforms, 0);
        }

        /// <summary>
        /// Advances (relativeToCurrentTime true) or sets (false) the playback position, then
        /// rebuilds the world and skin matrices under the given root transform. The clip loops when
        /// advanced; a set position is kept within the clip, its duration included.
        /// </summary>
        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            UpdateBoneTransforms(time, relativeToCurrentTime);
            UpdateWorldTransforms(rootTransform);
            UpdateSkinTransforms();
        }

        /// <summary>
        /// Bone world transforms; the array is reused by the next Update.
        /// </summary>
        public Matrix[] GetWorldTransforms()
        {
            return m_WorldTransforms;
        }

        /// <summary>
        /// The skinning matrix palette; the array is reused by the next Update.
        /// </summary>
        public Matrix[] GetSkinTransforms()
        {
            return m_SkinTransforms;
        }
        #endregion

        #region Internal
        private void UpdateBoneTransforms(TimeSpan time, bool relativeToCurrentTime)
        {
            if (m_CurrentClip == null)
            {
                // No clip: the bones keep the bind pose.
                m_SkinningData.BindPose.CopyTo(m_BoneTransforms, 0);
                return;
            }

            TimeSpan duration = m_CurrentClip.Duration;
            if (relativeToCurrentTime)
            {
                time += m_CurrentTime;

                // Wrap past the end back to the start; a clip without length stays at zero.
                if (duration > TimeSpan.Zero)
                {
                    while (time >= duration)
                        time -= duration;
                }
                else
                {
                    time = TimeSpan.Zero;
                }
            }
            else
            {
                if (time < TimeSpan.Zero)
                    time = TimeSpan.Zero;
                else if (time > duration)
                    time = duration;
            }

            // Keyframes are consumed forward only, so going back replays from the bind pose.
            if (time < m_CurrentTime)
            {
                m_CurrentKeyframe = 0;
                m_SkinningData.BindPose.CopyTo(m_BoneTransforms, 0);
            }

            m_CurrentTime = time;

            // Apply every keyframe up to the current time; keyframes are sorted by time.
            IList<Keyframe> keyframes = m_CurrentClip.Keyframes;
            while (m_CurrentKeyframe < keyframes.Count)
            {
                Keyframe keyframe = keyframes[m_CurrentKeyframe];
                if (keyframe.Time > m_CurrentTime)
                    break;

                m_BoneTransforms[keyframe.Bone] = keyframe.Transform;
                m_CurrentKeyframe++;
            }
        }

        private void UpdateWorldTransforms(Matrix rootTransform)
        {
            // Bone 0 is the root; every parent index is lower than its child's, so the parent's
            // world matrix is already built.
            for (int bone = 0; bone < m_WorldTransforms.Length; bone++)
            {
                if (bone == 0)
                {
                    m_WorldTransforms[bone] = m_BoneTransforms[bone] * rootTransform;
                }
                else
                {
                    int parentBone = m_SkinningData.SkeletonHierarchy[bone];
                    m_WorldTransforms[bone] = m_BoneTransforms[bone] * m_WorldTransforms[parentBone];
                }
            }
        }

        private void UpdateSkinTransforms()
        {
            for (int bone = 0; bone < m_SkinTransforms.Length; bone++)
            {
                m_SkinTransforms[bone] = m_SkinningData.InverseBindPose[bone] * m_WorldTransforms[bone];
            }
        }
        #endregion
    }
}
