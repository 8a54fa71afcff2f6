// Stand-in for XNA Framework 3.1: SpriteFont.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// A bitmap font: a texture, one glyph rectangle, cropping and kerning per character, the
	/// line spacing and the spacing between characters.
	/// </summary>
	public sealed class SpriteFont
	{
		private Texture2D m_Texture;
		private Dictionary<char, int> m_CharacterIndices = new Dictionary<char, int>();
		private List<Rectangle> m_Glyphs;
		private List<Rectangle> m_Cropping;
		private List<Vector3> m_Kerning;
		private int m_LineSpacing;
		private float m_Spacing;
		private char? m_DefaultCharacter;

		/// <summary>
		/// Kerning per glyph: X the space before it, Y its width, Z the space after it.
		/// </summary>
		internal SpriteFont(Texture2D texture, List<Rectangle> glyphs, List<Rectangle> cropping, List<char> characters, int lineSpacing, float spacing, List<Vector3> kerning, char? defaultCharacter)
		{
			m_Texture = texture;
			m_Glyphs = glyphs;
			m_Cropping = cropping;
			m_Kerning = kerning;
			m_LineSpacing = lineSpacing;
			m_Spacing = spacing;
			m_DefaultCharacter = defaultCharacter;
			for (int i = 0; i < characters.Count; i++)
			{
				m_CharacterIndices[characters[i]] = i;
			}
		}

		/// <summary>
		/// The size of text drawn at scale 1: the widest line (each character's kerning width, with
		/// the spacing between characters and no negative space before a line's first character) by
		/// the line spacing per line ('\n' starts a line, '\r' is skipped). A character the font lacks
		/// is measured as the default character, or throws when there is none.
		/// </summary>
		public Vector2 MeasureString(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}
			if (text.Length == 0)
			{
				return Vector2.Zero;
			}

			float width = 0f;
			float lineWidth = 0f;
			int lineCount = 1;
			bool bFirstInLine = true;
			foreach (char c in text)
			{
				if (c == '\r')
				{
					continue;
				}
				if (c == '\n')
				{
					width = Math.Max(width, lineWidth);
					lineWidth = 0f;
					lineCount++;
					bFirstInLine = true;
					continue;
				}

				Vector3 kerning = m_Kerning[GetIndex(c)];
				if (bFirstInLine)
				{
					lineWidth += Math.Max(kerning.X, 0f);
					bFirstInLine = false;
				}
				else
				{
					lineWidth += m_Spacing + kerning.X;
				}
				lineWidth += kerning.Y + kerning.Z;
			}
			width = Math.Max(width, lineWidth);
			return new Vector2(width, lineCount * m_LineSpacing);
		}

		private int GetIndex(char c)
		{
			int index;
			if (m_CharacterIndices.TryGetValue(c, out index))
			{
				return index;
			}
			if (m_DefaultCharacter.HasValue && m_CharacterIndices.TryGetValue(m_DefaultCharacter.Value, out index))
			{
				return index;
			}
			throw new ArgumentException("The character '" + c + "' (0x" + ((int)c).ToString("x4") + ") is not in the font and the font has no default character.", "text");
		}
	}
}
