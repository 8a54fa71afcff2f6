/*
 * Animates a short laser hit at a world position. Each Update projects WorldLocation through the
 * owner scene's view to place a central flash, which shrinks and spins over m_fLifeTime. On the
 * first update with SparkCount above zero, that many sparks are spawned, and they then fall under
 * gravity in world space. Draw projects every spark, draws each one fading toward black and
 * transparent, then draws the flash on top. The effect reports itself alive until
 * m_fParticlesLifeTime has passed, so by default the sparks outlast the 0.25 second flash.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;

using VallaDor.Core;

namespace VallaDor.UI
{
	public class UILaserEffect : UIEffect
	{
		/// <summary>
		/// Seconds over which the flash shrinks from InitialScale to zero and turns half a
		/// revolution.
		/// </summary>
		protected float m_fLifeTime = 0.25f;

		private Vector3 m_WorldLocation = Vector3.Zero;
		public Vector3 WorldLocation
		{
			get { return m_WorldLocation; }
			set { m_WorldLocation = value; }
		}

		/// <summary>
		/// The direction the beam moves in
		/// </summary>
		private Vector3 m_WorldDirection = Vector3.Right;
		public Vector3 WorldDirection
		{
			get { return m_WorldDirection; }
			set { m_WorldDirection = value; }
		}

		protected int m_SparkCount = 0;
		/// <summary>
		/// Number of sparks that are produced at the end of the laser
		/// </summary>
		public int SparkCount
		{
			get { return m_SparkCount; }
			set { m_SparkCount = value; }
		}

		/// <summary>
		/// Total seconds the effect stays alive, which is also the span of the sparks' colour and
		/// alpha fade.
		/// </summary>
		protected float m_fParticlesLifeTime = 1.0f;
		protected float m_fElapsedTime;

		protected float m_fInitialScale = 5.0f;
		public float InitialScale
		{
			get { return m_fInitialScale; }
			set { m_fInitialScale = value; }
		}

		protected Color m_SecondColor = Color.Yellow;
		public Color SecondColor
		{
			get { return m_SecondColor; }
			set { m_SecondColor = value; }
		}

		/// <summary>
		/// angle of the cone that the sparks can fly in
		/// </summary>
		protected float m_fSpawnAngle = 120;
		public float SpawnAngle
		{
			get { return m_fSpawnAngle; }
			set { m_fSpawnAngle = value; }
		}

		protected float m_fMinVelocity = 200;
		protected float m_fMaxVelocity = 350;
		public float MinVelocity
		{
			get { return m_fMinVelocity; }
			set { m_fMinVelocity = value; }
		}
		public float MaxVelocity
		{
			get { return m_fMaxVelocity; }
			set { m_fMaxVelocity = value; }
		}

		private struct TParticle
		{
			public Vector3 location;
			public Vector3 velocity;
		}

		private List<TParticle> m_Particles = new List<TParticle>();

		public override bool Update(float fDeltaSeconds)
		{
			base.Update(fDeltaSeconds);

			Visible = true;

			m_fElapsedTime += fDeltaSeconds;

			// Clamped so the scale stops at zero after the flash ends; at 0.125 of 0.25 seconds
			// phase is 0.5, giving scale 2.5 with defaults.
			float phase = MathHelper.Clamp(m_fElapsedTime / m_fLifeTime, 0, 1);

			Scale = m_fInitialScale * (1.0f - phase);

			Vector3 fs = m_OwnerScene.OwnerView.ProjectWorldLocation(m_WorldLocation);

			Location = new Vector2(fs.X, fs.Y);

			if (m_SparkCount > 0)
			{
				// Sparks are created only while the list is empty, so later changes to SparkCount
				// add or remove none.
				if (m_Particles.Count == 0)
				{
					Random rnd = new Random();
					// generate the sparks
					for (int x = 0; x < m_SparkCount; x++)
					{
						TParticle p = new TParticle();
						p.location = m_WorldLocation;
						// Each spark starts heading opposite the beam, turned about the forward
						// axis by a random angle between zero and SpawnAngle degrees.
						p.velocity = Vector3.Transform(-m_WorldDirection,
							Quaternion.CreateFromAxisAngle(Vector3.Forward, MathHelper.ToRadians((float)rnd.NextDouble() * m_fSpawnAngle)));

						p.velocity = p.velocity * (m_fMinVelocity + m_fMaxVelocity * (float)rnd.NextDouble());

						m_Particles.Add(p);
					}
				}

				for (int x = 0; x < m_Particles.Count; x++)
				{
					TParticle p = m_Particles[x];

					// Constant downward acceleration of 1000 units per second squared, applied
					// before the position step.
					p.velocity -= Vector3.Up * 1000 * fDeltaSeconds;

					p.location += p.velocity * fDeltaSeconds;

					// TParticle is a struct, so the changed copy must be written back into the
					// list.
					m_Particles[x] = p;
				}
			}

			// By default this is false after 1 second, long after the flash has vanished.
			return (m_fElapsedTime < m_fParticlesLifeTime);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			if (m_Texture != null)
			{
				// Half the texture size is the origin, so every sprite rotates and scales about
				// its centre.
				int w = m_Texture.Width >> 1;
				int h = m_Texture.Height >> 1;

				Vector2 location = GetSceneLocation();

				// Not clamped, but Update stops reporting the effect alive once this reaches 1; at
				// 0.5 sparks are half faded toward black, with alpha 127.
				float phase = m_fElapsedTime / m_fParticlesLifeTime;
				Vector3 vColor = Vector3.Lerp(m_Color.ToVector3(), Color.Black.ToVector3(), phase);
				Color sparkColor = new Color(vColor.X, vColor.Y, vColor.Z);

				foreach (TParticle p in m_Particles)
				{
					Vector3 fs = m_OwnerScene.OwnerView.ProjectWorldLocation(p.location);

					// Each spark is a larger sprite in the fading colour with a smaller
					// SecondColor sprite drawn over it.
					spriteBatch.Draw(m_Texture.XnaTexture, new Vector2(fs.X, fs.Y), null,
						new Microsoft.Xna.Framework.Graphics.Color(sparkColor, (byte)(255.0f * (1.0f - phase))), 0, new Vector2(w, h), 0.4f, SpriteEffects.None, 0);
					spriteBatch.Draw(m_Texture.XnaTexture, new Vector2(fs.X, fs.Y), null,
						new Microsoft.Xna.Framework.Graphics.Color(m_SecondColor, (byte)(255.0f * (1.0f - phase))), 0, new Vector2(w, h), 0.2f, SpriteEffects.None, 0);
				}

				// Rotation runs from 0 to minus pi over m_fLifeTime and keeps turning afterwards,
				// while the scale is zero.
				spriteBatch.Draw(m_Texture.XnaTexture, new Vector2((int)location.X, (int)location.Y), null,
					m_Color, -(m_fElapsedTime / m_fLifeTime) * (float)System.Math.PI, new Vector2(w, h), m_fScale, SpriteEffects.None, 0);
			}
		}
	}
}
