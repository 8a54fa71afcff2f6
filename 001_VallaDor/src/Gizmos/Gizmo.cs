/*
 * Holds a gizmo's placement and display settings: a location, a rotation, a Local flag, a
 * FixedScreenSize flag, a Visible flag and a size. Each property reads and writes its protected
 * field directly, so subclasses can use either the field or the property. Dispose and Render are
 * empty virtual hooks, so the base class draws nothing and frees nothing.
 */
using Microsoft.Xna.Framework;
using System;

namespace VallaDor.Gizmos
{
    public class Gizmo : IDisposable
    {
        protected Vector3 m_Location;

        /// <summary>
        /// Starts as a default struct with all components zero, not Quaternion.Identity, until a
        /// rotation is assigned.
        /// </summary>
        protected Quaternion m_Rotation;

        protected bool m_bLocal = true;

        protected bool m_bFixedScreenSize = true;

        protected bool m_bVisible = true;

        protected float m_fSize = 0.5f;

        public bool Local
        {
            get
            {
                return m_bLocal;
            }
            set
            {
                m_bLocal = value;
            }
        }

        public bool FixedScreenSize
        {
            get
            {
                return m_bFixedScreenSize;
            }
            set
            {
                m_bFixedScreenSize = value;
            }
        }

        public bool Visible
        {
            get
            {
                return m_bVisible;
            }
            set
            {
                m_bVisible = value;
            }
        }

        public float Size
        {
            get
            {
                return m_fSize;
            }
            set
            {
                m_fSize = value;
            }
        }

        public Vector3 Location
        {
            get
            {
                return m_Location;
            }
            set
            {
                m_Location = value;
            }
        }

        public Quaternion Rotation
        {
            get
            {
                return m_Rotation;
            }
            set
            {
                m_Rotation = value;
            }
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Because it is internal, only code in this assembly can call or override it, and the base
        /// version does nothing.
        /// </summary>
        internal virtual void Render()
        {
        }
    }
}
