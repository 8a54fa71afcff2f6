// Stand-in for XNA Framework 3.1: SpriteBatch.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// Draws nothing. As in XNA, drawing needs Begin first, Begin needs the last batch ended,
	/// and the texture or font must be given.
	/// </summary>
	public class SpriteBatch : GraphicsResource
	{
		private bool m_bInBeginEndPair;

		/// <summary>
		/// Test-only: the text given to DrawString since the last Begin, in order.
		/// </summary>
		public readonly List<string> DrawnStrings = new List<string>();

		/// <summary>
		/// graphicsDevice is ignored, so null is accepted here, whereas XNA throws
		/// ArgumentNullException.
		/// </summary>
		public SpriteBatch(GraphicsDevice graphicsDevice)
		{
		}

		public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
		{
			if (m_bInBeginEndPair)
			{
				throw new InvalidOperationException("End must be called before Begin can be called again.");
			}
			m_bInBeginEndPair = true;
			DrawnStrings.Clear();
		}

		public void End()
		{
			if (!m_bInBeginEndPair)
			{
				throw new InvalidOperationException("Begin must be called before End can be called.");
			}
			m_bInBeginEndPair = false;
		}

		public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
		{
			CheckDraw(texture, "texture");
		}

		public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
		{
			CheckDraw(texture, "texture");
		}

		public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
		{
			CheckDraw(texture, "texture");
		}

		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			CheckDraw(texture, "texture");
		}

		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
		{
			CheckDraw(spriteFont, "spriteFont");
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}
			// A character that the font lacks is not checked here. XNA throws ArgumentException
			// when such a character is drawn with a font that has no default character; here only
			// SpriteFont.MeasureString makes that check.
			DrawnStrings.Add(text);
		}

		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			DrawString(spriteFont, text, position, color);
		}

		private void CheckDraw(object resource, string name)
		{
			if (resource == null)
			{
				throw new ArgumentNullException(name);
			}
			if (!m_bInBeginEndPair)
			{
				throw new InvalidOperationException("Begin must be called before Draw can be called.");
			}
		}
	}
}
