/*
 * A UI element with a name, location, scale and visibility flag that drives a list of animations.
 * AddAnimation appends an animation and then calls its Init with this object. Update advances
 * every animation by the elapsed seconds, but only while the object is visible, and always returns
 * true. Dispose removes the object from its owning scene if it has one, calls End, then clears the
 * animations and the scene reference.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.UI
{
    // Represents an instance of an object in a UIScene
    public class UIObject
    {
        // Gets/Sets OwnerScene
        public UIScene OwnerScene
        {
            get { return m_OwnerScene; }
            set { m_OwnerScene = value; }
        }

        // String representation of this object
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public Vector2 Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }

        public float Scale
        {
            get { return m_fScale; }
            set { m_fScale = value; }
        }

        public bool Visible
        {
            get { return m_bVisible; }
            set { m_bVisible = value; }
        }

        protected UIScene m_OwnerScene = null;

        protected string m_Name = "";
        
        protected Vector2 m_Location = Vector2.Zero;

        protected float m_fScale = 1.0f;

        protected bool m_bVisible = true;

        protected List<UIObjectAnimation> m_Animations =
            new List<UIObjectAnimation>();

        public virtual void Dispose()
        {
            // Remove myself from my scene
            if (m_OwnerScene != null)
            {
                // The removal has to happen before m_OwnerScene is set to null below, since it
                // goes through that reference.
                m_OwnerScene.RemoveUIObject(this);
            }

            End();

            m_Animations.Clear();
            m_OwnerScene    = null;
        }

        public virtual void Init()
        {
            
        }

        public virtual void End()
        {
            
        }

        public virtual bool Update(float fDeltaSeconds)
        {
            // Hidden objects keep their animations frozen, and time that passes while hidden is
            // not applied to them later.
            if (m_bVisible)
            {
                foreach (UIObjectAnimation anim in m_Animations)
                {
                    anim.Update(fDeltaSeconds);
                }
            }

            return true;
        }
        
        public virtual void Draw(SpriteBatch spriteBatch)
        {
            
        }

        public void AddAnimation(UIObjectAnimation animation)
        {
            m_Animations.Add(animation);
            animation.Init(this);
        }

        // Gets the object's location
        protected Vector2 GetSceneLocation()
        {
            // Returns the stored location as is, with no scene or scale offset applied.
            return m_Location;
        }
    } // ~UIObject
} // ~VallaDor.UI
