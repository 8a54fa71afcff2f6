/*
 * Defines a placeable actor that marks a player start point and carries an arrow component and a
 * sprite component. Both constructors create the components, and Dispose detaches and releases
 * them before base disposal.
 */
using Microsoft.Xna.Framework;
using VallaDor.Core;
using VallaDor.Math;
using VallaDor.Objects.Components;

namespace VallaDor.Objects
{
    [Placeable(true)]
    public class PlayerStart : Actor
    {
        private SpriteComponent m_SpriteComponent;
        private ArrowComponent m_ArrowComponent;

        public SpriteComponent Sprite
        {
            get { return m_SpriteComponent; }
        }

        public ArrowComponent Arrow
        {
            get { return m_ArrowComponent; }
        }

        public PlayerStart()
            : base()
        {
            CreateComponents();
        }

        public PlayerStart(int id)
            : base(id)
        {
            CreateComponents();
        }

        /// <summary>
        /// Each component is removed from the actor before it is disposed, and its field is then
        /// nulled; the null checks skip any component that has already been released.
        /// </summary>
        public override void Dispose()
        {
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

        /// <summary>
        /// Both components are flagged HiddenGame. The arrow draws the facing along Forward, and
        /// the sprite uses the PlayerStart texture.
        /// </summary>
        private void CreateComponents()
        {
            m_ArrowComponent = new ArrowComponent();
            m_ArrowComponent.HiddenGame = true;
            AddComponent(m_ArrowComponent);

            m_SpriteComponent = new SpriteComponent();
            m_SpriteComponent.Texture = new ResourceName("Engine.Textures.PlayerStart");
            m_SpriteComponent.HiddenGame = true;
            AddComponent(m_SpriteComponent);
        }
    }
}
