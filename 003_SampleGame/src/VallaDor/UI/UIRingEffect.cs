/*
 * A screen effect pinned to a world point that grows from InitialScale to EndScale, blends from
 * StartColor to EndColor and turns half a turn over LifeTime seconds. Update advances the clock,
 * reprojects the world point each call and reports whether the effect is still within its
 * lifetime. Draw renders the texture centred on that point.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VallaDor.Core;

namespace VallaDor.UI
{
	public class UIRingEffect : UIEffect
	{
		protected float		m_fElapsedTime = 0.0f;

		protected float		m_fLifeTime = 5.0f;
		protected float		m_fInitialScale = 0.5f;
		protected float		m_fEndScale = 5.0f;
		protected Color		m_StartColor = Color.White;
		protected Color		m_EndColor = Color.White;

		private Vector3		m_WorldLocation = Vector3.Zero;


		// properties
		public Vector3 WorldLocation { get { return m_WorldLocation; } set { m_WorldLocation = value; } }

		public float InitialScale { get { return m_fInitialScale; } set { m_fInitialScale = value; } }
		public float EndScale { get { return m_fEndScale; } set { m_fEndScale = value; } }

		public float LifeTime { get { return m_fLifeTime; } set { m_fLifeTime = value; } }

		public Color StartColor { get { return m_StartColor; } set { m_StartColor = value; } }
		public Color EndColor { get { return m_EndColor; } set { m_EndColor = value; } }


		public UIRingEffect()
		{
		}


		public override bool Update(float fDeltaSeconds)
		{
			base.Update(fDeltaSeconds);

			Visible = true;

			m_fElapsedTime += fDeltaSeconds;

			// With the defaults, at 2.5 s of a 5 s life the factor is 0.5, giving scale 0.5 + 4.5
			// * 0.5 = 2.75. Past the lifetime the factor stays at 1.
			float fTimeFactor = MathHelper.Clamp(m_fElapsedTime / m_fLifeTime, 0.0f, 1.0f);

			Vector4 vec4Color = Vector4.Lerp(m_StartColor.ToVector4(), m_EndColor.ToVector4(), fTimeFactor);
			Color = new Color(vec4Color.X, vec4Color.Y, vec4Color.Z, vec4Color.W);

			Scale = m_fInitialScale + (m_fEndScale - m_fInitialScale) * fTimeFactor;

			Vector3 vProjected = m_OwnerScene.OwnerView.ProjectWorldLocation(m_WorldLocation);
			Location = new Vector2(vProjected.X, vProjected.Y);


			return (m_fElapsedTime < m_fLifeTime);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			if(m_Texture != null)
			{
				int iOriginX = m_Texture.Width / 2;
				int iOriginY = m_Texture.Height / 2;

				Vector2 vLocation = GetSceneLocation();
				int iPosX = (int)vLocation.X;
				int iPosY = (int)vLocation.Y;

				// The origin is the texture centre, so rotation and scale happen around it. The
				// angle goes from 0 to -π over the lifetime.
				spriteBatch.Draw(m_Texture.XnaTexture, new Vector2(iPosX, iPosY),
					null, m_Color, -(m_fElapsedTime / m_fLifeTime) * ((float)System.Math.PI) * 1.0f, new Vector2(iOriginX, iOriginY), m_fScale, SpriteEffects.None, 0.0f);
			}
		}

	}
}
