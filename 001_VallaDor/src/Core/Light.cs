/*
 * Holds the placement and look of a static light: a world location, a rotation, a radius, a
 * brightness and a color. Each value sits behind a plain get/set property with no checks or side
 * effects.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
using VallaDor.Sequences;

namespace VallaDor.Core
{
    // Static Light Component
    public class Light
    {
        public Vector3 Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }
        public Quaternion Rotation
        {
            get { return m_Rotation; }
            set { m_Rotation = value; }
        }

        public float Radius
        {
            get { return m_fRadius; }
            set { m_fRadius = value; }
        }

        public float Brightness
        {
            get { return m_fBrightness; }
            set { m_fBrightness = value; }
        }

        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        protected Vector3 m_Location;
        protected Quaternion m_Rotation;
        protected float m_fRadius;
        /// <summary>
        /// Brightness starts at 1, so a new light is at full strength. The other fields keep their
        /// type defaults, so the color starts as transparent black.
        /// </summary>
        protected float m_fBrightness = 1.0f;
        protected Color m_Color;
    }
}
