/*
 * Holds a free-text note and, from either constructor, attaches a sprite using the note texture
 * with HiddenGame set. The text has no effect on the sprite.
 */
namespace VallaDor.Objects
{
    using Microsoft.Xna.Framework.Graphics;
    using VallaDor.Core;
    using VallaDor.Objects.Components;

    [Placeable(true)]    
    public class NoteActor : Actor
    {
        private string m_Text;

        public string Text       
        { 
            get { 
                return m_Text; 
            } 
            set { 
                m_Text = value; 
            } 
        }

        public NoteActor()
        {
            CreateComponents();
        }

        public NoteActor(int id)
            : base(id)
        {
            CreateComponents();
        }

        private void CreateComponents()
        {
            SpriteComponent pSprite = new SpriteComponent();
            AddComponent(pSprite);
            // The texture and flag are set after AddComponent, on the same instance that was
            // added.
            pSprite.Texture = new ResourceName("Engine.Textures.Note");
            pSprite.HiddenGame = true;
        }
    }
}
