/*
 * Holds the radius, brightness and color shared by light components, with defaults of 1000, 1.0
 * and white. Subclasses override Light to publish these values through a concrete light object.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;

namespace VallaDor.Objects.Components
{
    public class LightComponent : ActorComponent 
    {
        protected float m_fRadius = 1000.0f;
        public float Radius { 
            get { return m_fRadius; } 
            set { m_fRadius = value; } 
        } 

        protected float m_fBrightness = 1.0f;
        public float Brightness { 
            get { return m_fBrightness; } 
            set { m_fBrightness = value; } 
        }

        protected Color m_Color;
        public Color Color { 
            get { return m_Color; } 
            set { m_Color = value; } 
        }

        /// <summary>
        /// The base returns null; a light object comes only from a subclass that overrides this,
        /// such as DirectionalLightComponent.
        /// </summary>
        public virtual Light Light { get { return null; } }

        public LightComponent()
            : base()
        {
            m_Color = Color.White;
        }
    }
} 
