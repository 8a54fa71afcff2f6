/*
 * Builds a loading screen: a green "LOADING" label over three arc sprites. The arcs share one
 * centre and one region of the icons texture, at scales 0.8, 1.0 and 1.2. Update drives an alpha
 * pulse and a spin from two accumulators, but only while the base scene update returns true, and
 * it hands that same result back to the caller.
 */
using System;
using VallaDor.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;

namespace SampleGame
{
	public class UISceneLoading : UIScene
	{
		/// <summary>
		/// Phase of the alpha pulse in radians; it advances at 2 per second, so the pulse of |sin|
		/// repeats every pi/2 seconds, about 1.57 s.
		/// </summary>
		private float m_fSinOffset;
		/// <summary>
		/// Base spin angle in radians; it grows by one per second and is never wrapped.
		/// </summary>
		private float m_fRotation1;

		private UITextureFontLabel m_LoadingMsg;
		private UISprite m_Arc1Sprite;
		private UISprite m_Arc2Sprite;
		private UISprite m_Arc3Sprite;

		public UISceneLoading(int viewWidth, int viewHeight)
			: base()
		{
			// A right shift halves each dimension to give the view centre, e.g. 1280x720 gives
			// (640, 360).
			Vector2 location = new Vector2(viewWidth >> 1, viewHeight >> 1);

			// "LOADING" text
			m_LoadingMsg = new UITextureFontLabel();
			m_LoadingMsg.Color = new Color(0.0f, 1.0f, 0.0f, 1.0f);
			m_LoadingMsg.Caption = "LOADING";
			// The text sits 5 units below the arcs' shared centre.
			m_LoadingMsg.Location = new Vector2(location.X, location.Y + 5.0f);
			m_LoadingMsg.CenterText = true;
			AddUIObject(m_LoadingMsg);

			// Arc 1
			m_Arc1Sprite = new UISprite();
			m_Arc1Sprite.TextureName = new ResourceName("SampleGame.Icons");
			m_Arc1Sprite.Color = new Color(0.0f, 1.0f, 0.0f, 1.0f);
			m_Arc1Sprite.Location = new Vector2(location.X, location.Y);
			m_Arc1Sprite.Scale = 0.8f;
			m_Arc1Sprite.UseSrcRect = true;
			m_Arc1Sprite.SrcRectangle = new Rectangle(0, 128, 256, 256);
			AddUIObject(m_Arc1Sprite);

			// Arc 2
			m_Arc2Sprite = new UISprite();
			m_Arc2Sprite.TextureName = new ResourceName("SampleGame.Icons");
			m_Arc2Sprite.Color = new Color(0.0f, 1.0f, 0.0f, 1.0f);
			m_Arc2Sprite.Location = new Vector2(location.X, location.Y);
			m_Arc2Sprite.Scale = 1.0f;
			m_Arc2Sprite.UseSrcRect = true;
			m_Arc2Sprite.SrcRectangle = new Rectangle(0, 128, 256, 256);
			AddUIObject(m_Arc2Sprite);

			// Arc 3
			m_Arc3Sprite = new UISprite();
			m_Arc3Sprite.TextureName = new ResourceName("SampleGame.Icons");
			m_Arc3Sprite.Color = new Color(0.0f, 1.0f, 0.0f, 1.0f);
			m_Arc3Sprite.Location = new Vector2(location.X, location.Y);
			m_Arc3Sprite.Scale = 1.2f;
			m_Arc3Sprite.UseSrcRect = true;
			m_Arc3Sprite.SrcRectangle = new Rectangle(0, 128, 256, 256);
			AddUIObject(m_Arc3Sprite);
		}

		public override bool Update(float fDeltaSeconds)
		{
			bool b = base.Update(fDeltaSeconds);

			if (b)
			{
				m_fSinOffset += 2.0f * fDeltaSeconds;
				m_fRotation1 += fDeltaSeconds;

				// color runs from 0 to 1. The label alpha moves between 0.2 and 1.0. Arcs 1 and 3
				// move between 0.2 and 0.7 opposite to arc 2: at color 1 the label is opaque, arc
				// 2 is at 0.7 and arcs 1 and 3 are at 0.2.
				float color =  (float)Math.Abs(Math.Sin(m_fSinOffset));
				m_LoadingMsg.Color = new Color(m_LoadingMsg.Color, 0.2f + 0.8f * color);

				m_Arc1Sprite.Color = new Color(m_Arc1Sprite.Color, 0.2f + 0.5f * (1.0f - color));
				m_Arc2Sprite.Color = new Color(m_Arc1Sprite.Color, 0.2f + 0.5f * color);
				m_Arc3Sprite.Color = new Color(m_Arc1Sprite.Color, 0.2f + 0.5f * (1.0f - color));

				// Arc 2 spins backwards at 1.5 times the base rate and arc 3 forwards at twice it.
				m_Arc1Sprite.Rotation = m_fRotation1;
				m_Arc2Sprite.Rotation = -m_fRotation1 * 1.5f;
				m_Arc3Sprite.Rotation = m_fRotation1 * 2.0f;
			}

			return b;
		}
	}
}
