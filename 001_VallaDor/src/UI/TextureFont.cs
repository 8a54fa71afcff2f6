using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.UI
{
    /// <summary>
    /// Screen text that can be queued from anywhere (UI updates included) and is drawn by the view
    /// at the end of its UI pass. The queue is shared: the first view that draws empties it.
    /// </summary>
    public class TextureFont : IDisposable
    {
        private struct TextData
        {
            public int x;
            public int y;
            public string text;
            public Color color;
            public float scale;
            public bool bCentered;
        }

        private static List<TextData> m_QueuedText = new List<TextData>();

        private SpriteFont m_Font;

        public TextureFont()
        {
            // The glyphs are drawn with the engine's debug font.
            m_Font = Engine.Instance.DebugFont;
        }

        public void Dispose()
        {
            m_Font = null;
        }

        /// <summary>
        /// Queues text whose top left corner is at x, y.
        /// </summary>
        public static void WriteText(int x, int y, string text, Color color, float scale)
        {
            QueueText(x, y, text, color, scale, false);
        }

        /// <summary>
        /// Queues text centred on x, y; scaling grows it around that point.
        /// </summary>
        public static void WriteTextCentered(int x, int y, string text, Color color, float scale)
        {
            QueueText(x, y, text, color, scale, true);
        }

        private static void QueueText(int x, int y, string text, Color color, float scale, bool bCentered)
        {
            TextData data = new TextData();
            data.x = x;
            data.y = y;
            data.text = text;
            data.color = color;
            data.scale = scale;
            data.bCentered = bCentered;
            m_QueuedText.Add(data);
        }

        /// <summary>
        /// Draws every queued text into a sprite batch that the caller has already begun, then
        /// clears the queue.
        /// </summary>
        public void WriteAll(SpriteBatch spriteBatch)
        {
            foreach (TextData data in m_QueuedText)
            {
                Vector2 origin = Vector2.Zero;
                if (data.bCentered)
                {
                    origin = m_Font.MeasureString(data.text) * 0.5f;
                }
                spriteBatch.DrawString(m_Font, data.text, new Vector2(data.x, data.y), data.color, 0.0f, origin, data.scale, SpriteEffects.None, 0.0f);
            }
            m_QueuedText.Clear();
        }
    }
}
