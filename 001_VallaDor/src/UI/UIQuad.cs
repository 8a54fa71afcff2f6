/*
 * Draws a UI element as a solid rectangle. The resource manager's white default texture is
 * stretched over Rectangle and tinted with Color, which is white unless set.
 */
#region using
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
#endregion

namespace VallaDor.UI
{
	public class UIQuad : UIObject
	{
		#region Fields...
		protected Color			m_Color = Color.White;
		private Rectangle		m_Rectangle = new Rectangle();
		#endregion

		#region Properties...
		public Color			Color { get { return m_Color; } set { m_Color = value; } }
		public Rectangle		Rectangle { get { return m_Rectangle; } set { m_Rectangle=value; }}
		public override void Draw(SpriteBatch spriteBatch)
		{
			spriteBatch.Draw(Engine.Instance.ResourceMgr.DefaultTextureWhite.XnaTexture, m_Rectangle,m_Color);
		}
		#endregion
	}
}
