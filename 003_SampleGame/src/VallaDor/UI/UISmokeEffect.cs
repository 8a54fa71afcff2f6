/*
 * Draws a smoke puff in screen space, anchored to a world point. Its particles come from the four
 * quadrants of one texture and are drawn at the projected location, each growing, spinning and
 * fading. The constructor cycles frames 0-3 and gives each particle a random spin. Update
 * reprojects WorldLocation through the owner scene's view, advances every particle and returns
 * true until LifeTime has passed. Draw renders each particle through DrawFrame when a texture is
 * set.
 */
using System;
using System.Collections.Generic;
using VallaDor.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.UI
{
	public class UISmokeEffect : UIEffect
	{
		/// <summary>
		/// Seconds the effect lives; also the span over which particle alpha falls from 255 towards
		/// 0.
		/// </summary>
		protected float m_fLifeTime = 1.5f;
		/// <summary>
		/// Scale added per second; starting at 0.1, a particle reaches 0.1 + 0.3*1.5 = 0.55 at the
		/// end of the default lifetime.
		/// </summary>
		protected float m_fScaleRate = 0.3f;
		/// <summary>
		/// Spin spread: each particle gets a speed in [-0.5, 0.5) times this value.
		/// </summary>
		protected float m_fRotationSpeed = 1.0f;

		protected float m_fElapsedTime;
		private Vector3 m_WorldLocation = Vector3.Zero;

		private struct TParticle
		{
			public Vector2 offset;
			public float scale;
			public int frame;
			public float rotation;
			public float rotationSpeed;
			public float lifeTime;
			public Color color;
		}
		/// <summary>
		/// Particles are structs, so each change copies one out, edits the copy and writes it back
		/// by index.
		/// </summary>
		private List<TParticle> m_Particles = new List<TParticle>();

		public Vector3 WorldLocation { get { return m_WorldLocation; } set { m_WorldLocation = value; } }
		public float LifeTime { get { return m_fLifeTime; } set { m_fLifeTime = value; } }
		public float ScaleRate { get { return m_fScaleRate; } set { m_fScaleRate = value; } }
		public float RotationSpeed
		{
			get { return m_fRotationSpeed; }
			set
			{
				m_fRotationSpeed = value;
				// Setting a new spread rerolls the spin speed of every existing particle.
				Random rand = new Random();

				for (int i = 0; i < m_Particles.Count; i++)
				{
					TParticle particle = m_Particles[i];
					particle.rotationSpeed = ((float)rand.NextDouble() - 0.5f) * m_fRotationSpeed;
					m_Particles[i] = particle;
				}
			}
		}
		
		public UISmokeEffect(int spawnCount) : base()
		{
			Random rand = new Random();
			int frame = 0;
			for (int i = 0; i < spawnCount; i++)
			{
				TParticle particle = new TParticle();
				particle.offset = Vector2.Zero;
				particle.scale = 0.1f;
				particle.frame = frame;
				particle.rotationSpeed = ((float)rand.NextDouble() - 0.5f) * m_fRotationSpeed;
				m_Particles.Add(particle);

				// Frames cycle 0,1,2,3,0,..., so 6 particles get frames 0,1,2,3,0,1.
				frame = (frame + 1) % 4;
			}
		}

		override public bool Update(float fDeltaSeconds)
		{
			base.Update(fDeltaSeconds);

			Visible = true;
			m_fElapsedTime += fDeltaSeconds;

			// Needs the effect to belong to a scene with a view; the projected X and Y become the
			// effect's screen location.
			Vector3 lcloc = m_OwnerScene.OwnerView.ProjectWorldLocation(m_WorldLocation);
			Location = new Vector2(lcloc.X, lcloc.Y);

			for (int i = 0; i < m_Particles.Count; i++)
			{
				TParticle particle = m_Particles[i];

				particle.rotation += particle.rotationSpeed * fDeltaSeconds;
				if (particle.rotation > MathHelper.TwoPi)
				{
					particle.rotation -= MathHelper.Pi;
				}

				particle.scale += m_fScaleRate * fDeltaSeconds;
				particle.lifeTime += fDeltaSeconds;
        		
				// Alpha falls linearly with particle age; e.g. at 0.75 s of a 1.5 s lifetime it is
				// (byte)(255*0.5) = 127.
				particle.color = new Color(m_Color.R, m_Color.G, m_Color.B, (byte)(255 * (1.0f - (particle.lifeTime / m_fLifeTime))));
				m_Particles[i] = particle;
			}

			// Returns true while elapsed time is below LifeTime; the frame that reaches it returns
			// false.
			return (m_fElapsedTime < m_fLifeTime);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			if (m_Texture != null)
			{
				Vector2 drawLocation = GetSceneLocation();
				
				foreach (TParticle particle in m_Particles)
				{
					DrawFrame(particle.frame, spriteBatch, drawLocation + particle.offset, particle.rotation, particle.scale, particle.color);
				}
			}
		}

		/// <summary>
		/// Treats the texture as a 2x2 grid: id 0 is top-left, 1 top-right, 2 bottom-left and any
		/// other value bottom-right; e.g. a 256x256 texture gives 128x128 cells.
		/// </summary>
		private void DrawFrame(int id, SpriteBatch spriteBatch, Vector2 location, float rotation, float scale, Color color)
		{
			int halfWidth = m_Texture.Width >> 1;
			int halfHeight = m_Texture.Height >> 1;

			Rectangle srcRect = new Rectangle();

			if (id == 0)
			{
				srcRect = new Rectangle(0, 0, halfWidth, halfHeight);
			}
			else if (id == 1)
			{
				srcRect = new Rectangle(halfWidth, 0, halfWidth, halfHeight);
			}
			else if (id == 2)
			{
				srcRect = new Rectangle(0, halfHeight, halfWidth, halfHeight);
			}
			else
			{
				srcRect = new Rectangle(halfWidth, halfHeight, halfWidth, halfHeight);
			}

			// The origin is the cell centre, so rotation and scale pivot on the particle's
			// location.
			spriteBatch.Draw(
				m_Texture.XnaTexture,
				location,
				srcRect,
				color,
				rotation,
				new Vector2(srcRect.Width >> 1, srcRect.Height >> 1),
				scale,
				SpriteEffects.None,
				0.0f
			);
		}
	}
}
