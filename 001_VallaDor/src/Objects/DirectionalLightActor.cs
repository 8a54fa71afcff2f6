using VallaDor.Core;
using VallaDor.Objects.Components;
using Microsoft.Xna.Framework;

namespace VallaDor.Objects
{
    /// <summary>
    /// Light source object emitting parallel light rays in one direction.
    /// Light rays come at a specified direction. 
    /// </summary>
    [Placeable(true)]
    public class DirectionalLightActor : Actor
    {
        #region Properties

        DirectionalLightComponent m_LightComponent = null;

        /// <summary>
        /// Get the directional light component of this directional light actor.
        /// </summary> 
        public DirectionalLightComponent Light
        {
            get { return m_LightComponent; }
        }

        /// <summary>
        /// Gets the sprite component that displays the icon of this directional light actor in the editor.
        /// </summary>
        public SpriteComponent Sprite
        {
            get { return m_SpriteComponent; }
        }

        /// <summary>
        /// Gets the arrow component that indicates the direction of this directional light actor.
        /// </summary>
        public ArrowComponent Arrow
        {
            get { return m_ArrowComponent; }
        }

        #endregion

        #region Private Members

        SpriteComponent m_SpriteComponent = null;
        ArrowComponent m_ArrowComponent = null;

        #endregion

        #region Public Methods

        public DirectionalLightActor()
            : base()
        {
            CreateComponents();
        }

        public DirectionalLightActor(int id)
            : base(id)
        {
            CreateComponents();
        }

        /// <summary>
        /// Each component is removed from the actor before it is disposed, and the field is nulled
        /// so a second Dispose does nothing.
        /// </summary>
        public override void Dispose()
        {
            if (m_LightComponent != null)
            {
                RemoveComponent(m_LightComponent);
                m_LightComponent.Dispose();
                m_LightComponent = null;
            }

            if (m_SpriteComponent != null)
            {
                RemoveComponent(m_SpriteComponent);
                m_SpriteComponent.Dispose();
                m_SpriteComponent = null;
            }

            if (m_ArrowComponent != null)
            {
                RemoveComponent(m_ArrowComponent);
                m_ArrowComponent.Dispose();
                m_ArrowComponent = null;
            }

            base.Dispose();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Both constructors call this, so every instance owns exactly these three components until
        /// Dispose.
        /// </summary>
        void CreateComponents()
        {
            // Create light component
            m_LightComponent = new DirectionalLightComponent();
            AddComponent(m_LightComponent);

            // Create arrow component
            m_ArrowComponent = new ArrowComponent();
            // The arrow and sprite are editor aids and are hidden while the game runs.
            m_ArrowComponent.HiddenGame = true;
            AddComponent(m_ArrowComponent);

            // Create sprite component
            m_SpriteComponent = new SpriteComponent();
            m_SpriteComponent.Texture = new ResourceName("Engine.Textures.DirectionalLight");
            m_SpriteComponent.HiddenGame = true;
            AddComponent(m_SpriteComponent);

            // The sprite is attached to the light, so it follows the light's transform; the arrow
            // is not attached.
            m_SpriteComponent.AttachToComponent(m_LightComponent, null, Vector3.Zero, Quaternion.Identity);
        }

        #endregion
    }
}
