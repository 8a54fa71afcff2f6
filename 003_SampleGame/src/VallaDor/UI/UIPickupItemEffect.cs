/*
 * Plays a rising sparkle burst over a world position. Eight fixed particles are split between two
 * lists, and each list is drawn with its own texture. The particles drift upward with a growing
 * sideways wobble while the shared colour's alpha fades over m_fLifeTime. Texture names may be set
 * before m_OwnerScene exists; Init reassigns them so the setters can load the textures through the
 * engine resource manager. Update moves the particles as offsets from the projected screen
 * location, and Draw renders nothing unless both textures are loaded.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using VallaDor.Core;

namespace VallaDor.UI
{
	public class UIPickupItemEffect : UIEffect
	{
		protected float m_fLifeTime = 2.5f;

		private Vector3 m_WorldLocation = Vector3.Zero;
		public Vector3 WorldLocation
		{
			get { return m_WorldLocation; }
			set { m_WorldLocation = value; }
		}

		protected float m_fElapsedTime;

		protected VallaDor.Core.Texture m_Texture1;
		protected VallaDor.Core.Texture m_Texture2;
		protected ResourceName m_TextureName1 = new ResourceName();
		protected ResourceName m_TextureName2 = new ResourceName();
		public ResourceName TextureName1
		{
			get
			{
				return m_TextureName1;
			}
			set
			{
				if (m_OwnerScene != null)
				{
					// A reload is needed when the name changes, when a valid name has no texture
					// yet, or when the loaded texture came from another name; setting the same
					// name again keeps the current texture.
					bool bReload = (m_TextureName1.FullName != value.FullName) || (value.IsValid && m_Texture1 == null);
					if (!bReload && m_Texture1 != null)
						if (m_Texture1.ResourceName.FullName != value.FullName)
							bReload = true;
					if (bReload)
					{
						// The old texture is released before the new one loads, so each slot holds
						// at most one texture; an invalid name leaves the slot empty.
						if (m_Texture1 != null)
						{
							VallaDor.Engine.Instance.ResourceMgr.ReleaseTexture(m_Texture1);
							m_Texture1 = null;
						}

						if (value.IsValid)
							m_Texture1 = VallaDor.Engine.Instance.ResourceMgr.LoadTexture(value);
					}

					m_TextureName1 = value;
				}
				else
					m_TextureName1 = value;
			}
		}
		public ResourceName TextureName2
		{
			get
			{
				return m_TextureName2;
			}
			set
			{
				if (m_OwnerScene != null)
				{
					// Same reload rule as TextureName1, applied to the second slot.
					bool bReload = (m_TextureName2.FullName != value.FullName) || (value.IsValid && m_Texture2 == null);
					if (!bReload && m_Texture2 != null)
						if (m_Texture2.ResourceName.FullName != value.FullName)
							bReload = true;
					if (bReload)
					{
						if (m_Texture2 != null)
						{
							VallaDor.Engine.Instance.ResourceMgr.ReleaseTexture(m_Texture2);
							m_Texture2 = null;
						}

						if (value.IsValid)
							m_Texture2 = VallaDor.Engine.Instance.ResourceMgr.LoadTexture(value);
					}

					m_TextureName2 = value;
				}
				else
					m_TextureName2 = value;
			}
		}

		private struct TParticle
		{
			public Vector2 offset;

			public float speed;

			/// <summary>
			/// Wobble phase in radians; amplitude starts at zero, so every particle begins with no
			/// sideways motion.
			/// </summary>
			public float sinOffset;
			public float amplitude;
		}

		private List<TParticle> m_Particles1 = new List<TParticle>();
		private List<TParticle> m_Particles2 = new List<TParticle>();

		/// <summary>
		/// Particles alternate between the two lists. Each has a fixed start offset that is halved,
		/// so (-20, 22) becomes (-10, 11), and a negative starting speed.
		/// </summary>
		public UIPickupItemEffect()
		{
			TParticle tParticle;

			tParticle = new TParticle();
			tParticle.offset = new Vector2(0, 10) * 0.5f;
			tParticle.speed = -32;
			m_Particles1.Add(tParticle);

			tParticle = new TParticle();
			tParticle.offset = new Vector2(-20, 22) * 0.5f;
			tParticle.speed = -42;
			tParticle.sinOffset = 1.5f;
			m_Particles2.Add(tParticle);

			tParticle = new TParticle();
			tParticle.offset = new Vector2(30, 16) * 0.5f;
			tParticle.speed = -50;
			tParticle.sinOffset = 2.5f;
			m_Particles1.Add(tParticle);

			tParticle = new TParticle();
			tParticle.offset = new Vector2(15, 30) * 0.5f;
			tParticle.speed = -66;
			tParticle.sinOffset = 0.5f;
			m_Particles2.Add(tParticle);

			tParticle = new TParticle();
			tParticle.offset = new Vector2(-10, 10) * 0.5f;
			tParticle.speed = -75;
			tParticle.sinOffset = 0.9f;
			m_Particles1.Add(tParticle);

			tParticle = new TParticle();
			tParticle.offset = new Vector2(20, 5) * 0.5f;
			tParticle.speed = -80;
			tParticle.sinOffset = 0.2f;
			m_Particles2.Add(tParticle);

			tParticle = new TParticle();
			tParticle.offset = new Vector2(-45, -10) * 0.5f;
			tParticle.speed = -99;
			tParticle.sinOffset = 0.3f;
			m_Particles1.Add(tParticle);

			tParticle = new TParticle();
			tParticle.offset = new Vector2(35, -15) * 0.5f;
			tParticle.speed = -22;
			tParticle.sinOffset = 2.0f;
			m_Particles2.Add(tParticle);
		}

		public override void Init()
		{
			base.Init();

			// Assigning the stored names runs the setters again, so textures named before
			// m_OwnerScene was set are loaded if it is set now.
			TextureName1 = m_TextureName1;
			TextureName2 = m_TextureName2;
		}

		public override bool Update(float fDeltaSeconds)
		{
			base.Update(fDeltaSeconds);

			Visible = true;

			m_fElapsedTime += fDeltaSeconds;

			float phase = m_fElapsedTime / m_fLifeTime;

			Vector3 fs = m_OwnerScene.OwnerView.ProjectWorldLocation(m_WorldLocation);

			Location = new Vector2(fs.X, fs.Y);

			for (int x = 0; x < m_Particles1.Count; x++)
			{
				TParticle p = m_Particles1[x];

				// Negative speed moves the offset up the screen, and subtracting 38 per second
				// makes the particle climb faster; a speed of -32 becomes -70 after one second.
				p.offset.Y += p.speed * fDeltaSeconds;
				p.speed -= 38.0f * fDeltaSeconds;
				p.amplitude += 2.5f * fDeltaSeconds;
				p.sinOffset += 6 * fDeltaSeconds;

				// The sideways push is added every update, scaled by an amplitude growing 2.5 per
				// second while the phase advances 6 radians per second.
				p.offset.X += p.amplitude * (float)System.Math.Sin(p.sinOffset);

				m_Particles1[x] = p;
			}

			for (int x = 0; x < m_Particles2.Count; x++)
			{
				TParticle p = m_Particles2[x];

				p.offset.Y += p.speed * fDeltaSeconds;
				p.speed -= 38.0f * fDeltaSeconds;
				p.amplitude += 2.5f * fDeltaSeconds;
				p.sinOffset += 6 * fDeltaSeconds;

				p.offset.X += p.amplitude * (float)System.Math.Sin(p.sinOffset);

				m_Particles2[x] = p;
			}

			// Only alpha changes, falling linearly from 255 over m_fLifeTime; at 1.25 of 2.5
			// seconds it is 127.
			m_Color = new Microsoft.Xna.Framework.Graphics.Color(m_Color.R, m_Color.G, m_Color.B, (byte)(255.0f * (1.0f - phase)));

			return (m_fElapsedTime < m_fLifeTime);
		}

		public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
		{
			// Both lists use the first texture's size, and w and h become half the scaled size, so
			// a 32-pixel texture at scale 1 draws 16 pixels wide.
			if (m_Texture1 != null && m_Texture2 != null)
			{
				int w = (int)(m_fScale * m_Texture1.Width);
				int h = (int)(m_fScale * m_Texture1.Height);
				w >>= 1;
				h >>= 1;

				Vector2 location = GetSceneLocation();

				foreach (TParticle p in m_Particles1)
				{
					Vector2 prtLoc = location + p.offset;
					// Subtracting half the drawn width and height centres the sprite on the
					// particle's position.
					int x = (int)prtLoc.X - (w >> 1);
					int y = (int)prtLoc.Y - (h >> 1);
					spriteBatch.Draw(m_Texture1.XnaTexture, new Microsoft.Xna.Framework.Rectangle(x, y, w, h), m_Color);
				}

				foreach (TParticle p in m_Particles2)
				{
					Vector2 prtLoc = location + p.offset;
					int x = (int)prtLoc.X - (w >> 1);
					int y = (int)prtLoc.Y - (h >> 1);
					spriteBatch.Draw(m_Texture2.XnaTexture, new Microsoft.Xna.Framework.Rectangle(x, y, w, h), m_Color);
				}
			}
		}
	}
}
