/*
 * Holds one named animation: its duration, its keyframe list and the notifications to fire during
 * playback. The keyframe list given to the constructor is stored by reference, not copied. The
 * notification list starts empty and is filled by callers through the Notifications property.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace VallaDor.Animation
{
    public class AnimationClip
    {
        #region Properties
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public IList<Keyframe> Keyframes
        {
            get { return m_Keyframes; }
        }
        public TimeSpan Duration
        {
            get { return m_Duration; }
        }
        public List<AnimNotify> Notifications
        {
            get { return m_Notifications; }
        }
        #endregion

        #region Members
        protected string m_Name;
        protected TimeSpan m_Duration;
        protected IList<Keyframe> m_Keyframes;
        protected List<AnimNotify> m_Notifications = new List<AnimNotify>();
        #endregion

        #region Methods
        public AnimationClip(string name, TimeSpan duration, IList<Keyframe> keyframes)
        {
            m_Name = name;
            m_Duration = duration;
            m_Keyframes = keyframes;
        }
        #endregion
    }
}
