/*
 * Defines a placeable actor whose default setup gives it a box collision component with 128-unit
 * extents on all three axes, plus a sprite that is hidden during the game.
 */
using Microsoft.Xna.Framework;
using VallaDor.Core;
using VallaDor.Objects.Components;

namespace VallaDor.Objects
{
    [Placeable(true)]
    public class BlockingBoxActor : Actor
    {
        /// <summary>
        /// Assigned in InitDefaultValues and exposed read-only through the property below.
        /// </summary>
        protected BoxCollisionComponent m_BoxCollisionComponent;
        public BoxCollisionComponent BoxCollisionComponent { get { return m_BoxCollisionComponent; } }

        public BlockingBoxActor()
            : base()
        {

        }

        public BlockingBoxActor(int id)
            : base(id)
        {

        }

        public override void InitDefaultValues()
        {
            // Base defaults run first, before this actor adds its own components.
            base.InitDefaultValues();
     
            // Collision
            m_BoxCollisionComponent = new BoxCollisionComponent();
            m_BoxCollisionComponent.ExtentForward = 128;
            m_BoxCollisionComponent.ExtentRight = 128;
            m_BoxCollisionComponent.ExtentUp = 128;
            AddComponent(m_BoxCollisionComponent);

            // Sprite
            SpriteComponent sprite = new SpriteComponent();
            AddComponent(sprite);
            sprite.Texture = new ResourceName("Engine.Textures.BlockingBox");
            // The sprite only marks the box; HiddenGame keeps it from showing in the game.
            sprite.HiddenGame = true;
        }
    }
} 
