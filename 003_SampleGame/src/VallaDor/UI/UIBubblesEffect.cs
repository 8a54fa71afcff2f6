/*
 * Runs a screen-space particle effect anchored at a world point. Update spawns batches of
 * particles in a square around that point and ages them. It moves them under a constant
 * acceleration and blends their scale and color over their life, then reports whether to keep the
 * effect. Draw projects each live particle through the owning scene's view and draws the base
 * class texture centered there. Emission stops at ParticleLimit unless the limit is 0, and the
 * effect ends at its LifeTime or once a limited run has fully died out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace VallaDor.UI
{
	public class UIBubblesEffect : UIEffect
	{
		public Vector3 WorldLocation
		{
			set { m_WorldLocation = value; }
			get { return m_WorldLocation; }
		}

		public float LifeTime
		{
			set { m_fLifeTime = value; }
			get { return m_fLifeTime; }
		}

		public float ParticleLifeTime
		{
			set { m_fParticleLifeTime = value; }
			get { return m_fParticleLifeTime; }
		}

		public Vector2 ScaleOverLife
		{
			set { m_ScaleOverLife = value; }
			get { return m_ScaleOverLife; }
		}

		public Color StartColor
		{
			set { m_StartColor = value; }
			get { return m_StartColor; }
		}

		public Color EndColor
		{
			set { m_EndColor = value; }
			get { return m_EndColor; }
		}

		public int SpawnCount
		{
			set { m_SpawnCount = value; }
			get { return m_SpawnCount; }
		}

		public Vector3 Velocity
		{
			set { m_Velocity = value; }
			get { return m_Velocity; }
		}

		public Vector3 Acceleration
		{
			set { m_Acceleration = value; }
			get { return m_Acceleration; }
		}

		public int ParticleLimit
		{
			set { m_ParticleLimit = value; }
			get { return m_ParticleLimit; }
		}

		public float EmissionRadius
		{
			set { m_fEmissionRadius = value; }
			get { return m_fEmissionRadius; }
		}

		public float EmissionFrequency
		{
			set { m_fEmissionFreq = value; }
			get { return m_fEmissionFreq; }
		}

		public float RotationSpeed
		{
			set { m_fRotationSpeed = value; }
			get { return m_fRotationSpeed; }
		}

		protected float m_fLifeTime = 10;
		protected float m_fParticleLifeTime = 3;
		protected float m_fEmissionRadius = 128;
		protected float m_fEmissionFreq = 0.25f;
		protected int m_SpawnCount = 1;
		protected Vector3 m_Velocity = new Vector3(0, 25, 0);
		protected Vector3 m_Acceleration = new Vector3(0, 100, 0);
		protected Vector2 m_ScaleOverLife = Vector2.One;
		protected Color m_StartColor = Color.White;
		protected Color m_EndColor = Color.White;
		protected float m_fRotationSpeed = 3f;

		protected float m_fElapsedTime = 0;
		/// <summary>
		/// 0 means no limit on the total number of particles spawned over the effect's life.
		/// </summary>
		protected int m_ParticleLimit = 0;
		protected int m_SpawnedCount = 0;
		/// <summary>
		/// Countdown to the next emission; starting at 0 makes the first Update emit at once.
		/// </summary>
		protected float m_fTimeToSpawn = 0;

		private Vector3 m_WorldLocation = Vector3.Zero;

		private struct TParticle
		{
			public Vector3 location;
			public float scale;
			public float rotation;
			/// <summary>
			/// Seconds this particle has lived; it is removed when this reaches ParticleLifeTime.
			/// </summary>
			public float lifeTime;
			public Color color;
			public Vector3 velocity;
		}

		private List<TParticle> m_Particles = new List<TParticle>();

		public UIBubblesEffect()
		{
		}

		public override bool Update(float fDeltaSeconds)
		{
			base.Update(fDeltaSeconds);
			// Visibility is forced on at every update, so an effect added hidden shows from its
			// first update.
			Visible = true;
			m_fElapsedTime += fDeltaSeconds;

			// Spawn as many as we need.
			m_fTimeToSpawn -= fDeltaSeconds;
			if (m_fTimeToSpawn <= 0)
			{
				if (m_ParticleLimit == 0 || m_SpawnedCount < m_ParticleLimit)
				{
					// Each emission spawns up to SpawnCount particles and restarts the countdown;
					// with limit 50 and count 4, it spawns 4 per emission and only 2 on the
					// thirteenth.
					m_fTimeToSpawn = m_fEmissionFreq;
					Random random = new Random();
					for (int i = 0; i < m_SpawnCount; ++i)
					{
						if (m_ParticleLimit != 0 && m_SpawnedCount >= m_ParticleLimit)
							break;

						TParticle particle = new TParticle();
						particle.scale = 1;
						// This color is replaced by the start-to-end blend in the loop below,
						// which also runs on particles spawned in this call.
						particle.color = m_Color;
						particle.lifeTime = 0;
						particle.velocity = m_Velocity;

						// The X and Z offsets are each uniform within ±EmissionRadius/2, so radius
						// 128 gives a 128-unit square; Y is not spread.
						Vector3 xzRandom = new Vector3(
							(float)(random.NextDouble() - 0.5),
							0,
							(float)(random.NextDouble() - 0.5)) * m_fEmissionRadius;
						particle.location = m_WorldLocation + xzRandom;

						m_Particles.Add(particle);
						++m_SpawnedCount;
					}
				}
			}

			// The index only advances when the particle is kept, because RemoveAt shifts the next
			// particle into slot i.
			for (int i = 0; i < m_Particles.Count; )
			{
				TParticle particle = m_Particles[i];
				particle.lifeTime += fDeltaSeconds;
				if (particle.lifeTime >= m_fParticleLifeTime)
				{
					m_Particles.RemoveAt(i);
				}
				else
				{
					// t stays in [0,1) here; with a 3 s particle life, at 1.5 s t is 0.5, and
					// scale and color are halfway between their start and end values.
					float t = particle.lifeTime / m_fParticleLifeTime;
					particle.scale = MathHelper.Lerp(m_ScaleOverLife.X, m_ScaleOverLife.Y, t);
					Vector4 color = Vector4.Lerp(m_StartColor.ToVector4(), m_EndColor.ToVector4(), t);
					particle.color = new Color(color.X, color.Y, color.Z, color.W);
					// Velocity is updated before position, so this step's acceleration already
					// moves the particle.
					particle.velocity += m_Acceleration * fDeltaSeconds;
					particle.location += particle.velocity * fDeltaSeconds;
					particle.rotation += m_fRotationSpeed * fDeltaSeconds;

					// TParticle is a struct, so the changed copy must be written back to the list.
					m_Particles[i] = particle;
					++i;
				}
			}

			// Deactivate when we have spawned them all and none of them is alive.
			if (m_ParticleLimit != 0 && m_SpawnedCount >= m_ParticleLimit && m_Particles.Count == 0)
				return false;

			// A lifetime of zero or less keeps the effect alive forever.
			if (m_fLifeTime <= 0)
				return true;

			// Keep alive the entire effect until we reach our lifetime.
			return (m_fElapsedTime < m_fLifeTime);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			// Nothing is drawn until the base texture is set.
			if (m_Texture != null)
			{
				int iTexHalfWidth = m_Texture.Width >> 1;
				int iTexHalfHeight = m_Texture.Height >> 1;

				foreach (TParticle particle in m_Particles)
				{
					// Only X and Y of the projection are used, truncated to whole pixels; the
					// depth value is ignored.
					Vector3 screenPos = m_OwnerScene.OwnerView.ProjectWorldLocation(particle.location);

					// Use the projected point as the sprite center.
					int x = (int)screenPos.X;
					int y = (int)screenPos.Y;
					// With the origin set to the texture center, the sprite is centered on the
					// projected point.
					spriteBatch.Draw(m_Texture.XnaTexture, new Vector2(x, y), null, particle.color, particle.rotation,
						new Vector2(iTexHalfWidth, iTexHalfHeight), particle.scale, SpriteEffects.None, 0.0f);
				}
			}
		}
	}
}
