using System;
using Microsoft.Xna.Framework;

namespace VallaDor.Animation
{
    /// <summary>
    /// An immutable pose sample that gives one bone its transform at one point in time.
    /// </summary>
    public class Keyframe
    {
        /// <summary>
        /// Index of the bone into the skeleton's bone arrays.
        /// </summary>
        public int Bone { get { return m_BoneValue; } }
        public TimeSpan Time { get { return m_TimeValue; } }
        public Matrix Transform { get { return m_TransformValue; } }
        //! Constructs a new Keyframe
        /*! \param bone Index of the bone that this keyframe refers to
         */
        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            m_BoneValue = bone;
            m_TimeValue = time;
            m_TransformValue = transform;
        }
        protected int m_BoneValue;
        protected TimeSpan m_TimeValue;
        protected Matrix m_TransformValue;
    }
}
