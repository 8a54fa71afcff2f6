/*
 * A short-lived UI effect pinned to a world point. Each Update re-projects WorldLocation through
 * the owner view, grows the sprite and fades its cyan color, and returns false once 0.15 s have
 * passed. Draw renders the texture around its center, turning it up to half a turn over its
 * lifetime.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using VallaDor.Core;

namespace VallaDor.UI
{
	public class UICrashSprite : UIEffect
	{
        protected float             m_fElapsedTime	        = 0f;
		
		protected float             m_fLifeTime			    = 0.15f;
		
		
		public Vector3 WorldLocation
		{
			get { return m_WorldLocation; }  
            set { m_WorldLocation = value; }  
		}
		private Vector3             m_WorldLocation = Vector3.Zero; 
		
		
		public override bool Update(float fDeltaSeconds)
		{
			base.Update(fDeltaSeconds);
			
			m_fElapsedTime += fDeltaSeconds;
			// At 0.075 s the ratio is 0.5, which gives scale 0.35 and alpha 255 - 64 = 191.
			float fRatio = m_fElapsedTime / m_fLifeTime;

			base.Scale = 0.1f + 0.5f * fRatio;
			m_Color = new Color(Color.Cyan, (byte)(255f - 128f * fRatio));
			
			Vector3 LocalCoords = m_OwnerScene.OwnerView.ProjectWorldLocation(m_WorldLocation);
            Location = new Vector2(LocalCoords.X, LocalCoords.Y);

			return (m_fElapsedTime < m_fLifeTime);
		}
		
		public override void Draw(SpriteBatch spriteBatch)
		{
			if(m_Texture != null)
			{
				// Half the texture size is used as the origin, so scaling and rotation happen
				// about the center.
				int			xTexOff	= m_Texture.Width  >> 1;
				int			yTexOff	= m_Texture.Height >> 1;
			
				Vector2 SgLocation = GetSceneLocation();
				int xPos = (int)SgLocation.X;
				int yPos = (int)SgLocation.Y;
			
				spriteBatch.Draw(m_Texture.XnaTexture, new Vector2(xPos, yPos), null, m_Color, -(m_fElapsedTime / m_fLifeTime) * (float)System.Math.PI, new Vector2(xTexOff, yTexOff), m_fScale, SpriteEffects.None, 0f);
			}
		}
	}
}	
