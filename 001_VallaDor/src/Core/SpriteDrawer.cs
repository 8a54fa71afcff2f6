using System;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Core
{
    /// <summary>
    /// Sprite drawing helper owned by one view; it holds the view and a sprite batch of its own.
    /// </summary>
    public class SpriteDrawer : IDisposable
    {
        protected View m_View;

        protected SpriteBatch m_SpriteBatch;

        public SpriteDrawer(View view)
        {
            m_View = view;
            m_SpriteBatch = new SpriteBatch(Engine.Instance.Device);
        }

        /// <summary>
        /// Each field is set to null after disposal, so a second Dispose call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_SpriteBatch != null)
            {
                m_SpriteBatch.Dispose();
                m_SpriteBatch = null;
            }

            m_View = null;
        }
    }
}
