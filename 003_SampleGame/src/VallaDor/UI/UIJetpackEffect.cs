/*
 * Screen-space particle effect that emits puffs from a point above and behind an attached actor
 * and draws them projected into the owner view. While not stopped, Update spawns SpawnCount
 * particles every EmissionFrequency seconds into a fixed pool of up to 25, reusing dead slots. It
 * then ages every live particle, interpolating scale and color over its lifetime, and retires it
 * at ParticleLifeTime. A lifeTime of -1 marks a dead slot, and Draw renders only live ones.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VallaDor.Core;
using VallaDor.Objects;

namespace VallaDor.UI
{
    public class UIJetpackEffect : UIEffect
    {
        #region Public properties

        /// <summary>
        /// Seconds each particle lives; the particle's age divided by this value drives the scale
        /// and color interpolation.
        /// </summary>
        public float ParticleLifeTime
        {
            get { return m_fParticleLifeTime; }
            set { m_fParticleLifeTime = value; }
        }

        /// <summary>
        /// X is the scale at birth and Y the scale at death, interpolated linearly.
        /// </summary>
        public Vector2 ScaleOverLife
        {
            get { return m_ScaleOverLife; }
            set { m_ScaleOverLife = value; }
        }

        public Color StartColor
        {
            get { return m_StartColor; }
            set { m_StartColor = value; }
        }

        public Color EndColor
        {
            get { return m_EndColor; }
            set { m_EndColor = value; }
        }

        public int SpawnCount
        {
            get { return m_SpawnCount; }
            set { m_SpawnCount = value; }
        }

        public float EmissionRadius
        {
            get { return m_fEmissionRadius; }
            set { m_fEmissionRadius = value; }
        }

        /// <summary>
        /// Time between emissions.
        /// </summary>
        public float EmissionFrequency
        {
            get { return m_fEmissionFreq; }
            set { m_fEmissionFreq = value; }
        }

        public float RotationSpeed
        {
            get { return m_fRotationSpeed; }
            set { m_fRotationSpeed = value; }
        }

        public Actor ActorAttached
        {
            get { return m_ActorAttached; }
            set { m_ActorAttached = value; }
        }

        public bool IsStopped
        {
            get { return m_bStopped; }
            set { m_bStopped = value; }
        }

        #endregion


        #region Protected members

        /// <summary>
        /// Starts stopped, so nothing is emitted until IsStopped is cleared; existing particles
        /// still age and draw while stopped.
        /// </summary>
        protected bool m_bStopped = true;
        protected float m_fParticleLifeTime = 0.5f;
        protected float m_fEmissionFreq = 0.015f;
        protected int m_SpawnCount = 1;
        /// <summary>
        /// Pool capacity: the list grows up to this size, and after that dead slots are reused.
        /// </summary>
        protected int m_iMaxParticles = 25;
        /// <summary>
        /// Live particle count, raised on spawn and lowered on expiry; spawning halts when it
        /// reaches the pool size.
        /// </summary>
        protected int m_iAliveParticles = 0;
        protected float m_fEmissionRadius = 0.0f;
        protected float m_fRotationSpeed = 0.0f;
        /// <summary>
        /// Countdown in seconds to the next emission.
        /// </summary>
        protected float m_fTimeToSpawn = 0.0f;
        protected Vector2 m_ScaleOverLife = new Vector2(1.25f, 0.0f);
        protected Color m_StartColor = Color.WhiteSmoke;
        protected Color m_EndColor = new Color(245.0f, 245.0f, 245.0f, 0.0f);
        protected Actor m_ActorAttached = null;

        /// <summary>
        /// lifeTime holds the age in seconds while the particle is alive; a negative value marks a
        /// free slot.
        /// </summary>
        struct TParticle
        {
            public Vector3 location;
            public float scale;
            public float rotation;
            public float lifeTime;
            public Color color;
        }

        private List<TParticle> m_Particles = new List<TParticle>();

        #endregion


        public UIJetpackEffect()
        {
        }

        public override void Dispose()
        {
            m_ActorAttached = null;
            base.Dispose();
        }

        public override bool Update(float fDeltaSeconds)
        {
            base.Update(fDeltaSeconds);

            if (!m_bStopped)
            {
                m_fTimeToSpawn -= fDeltaSeconds;
                if (m_fTimeToSpawn <= 0.0f)
                {
                    // The timer is reset to the full interval rather than carrying over, so at
                    // most one emission happens per Update; a 0.033 s frame with a 0.015 s
                    // interval still emits once.
                    m_fTimeToSpawn = m_fEmissionFreq;

                    Random rndGen = new Random();
                    Vector3 Location = Vector3.Zero;

                    Matrix ParentMatrix;
                    if (m_ActorAttached != null)
                    {
                        ParentMatrix = m_ActorAttached.WorldMatrix;
                        // The emission point is 30 units up and 48 back along the actor's own
                        // axes. Without an attached actor it is the world origin.
                        Location = ParentMatrix.Translation + ParentMatrix.Up * 30.0f - ParentMatrix.Forward * 48.0f;
                    }

                    // Remembers the last reused slot so the next spawn in the same emission starts
                    // searching after it; -1 makes the first search start at slot 0.
                    int idWrite = -1;

                    for (int i = 0; i < m_SpawnCount; ++i)
                    {
                        if (m_iAliveParticles >= m_iMaxParticles) break;

                        TParticle particle = new TParticle();
                        particle.scale = 1.0f;
                        // The base effect's color is used only until the first aging pass replaces
                        // it.
                        particle.color = m_Color;
                        particle.lifeTime = 0.0f;

                        // Random offset in X and Z, each within plus or minus half the radius,
                        // e.g. radius 20 gives up to 10 units either way.
                        Vector3 distDir = new Vector3((float)(rndGen.NextDouble() - 0.5), 0.0f, (float)(rndGen.NextDouble() - 0.5)) * m_fEmissionRadius;
                        particle.location = Location + distDir;

                        // The list is filled before any slot is reused.
                        if (m_Particles.Count < m_iMaxParticles)
                        {
                            m_Particles.Add(particle);
                            m_iAliveParticles++;
                        }
                        else
                        {
                            // Circular search for a dead slot; if every slot is live, the new
                            // particle is dropped.
                            int start = (idWrite + 1) % m_iMaxParticles;
                            for (int j = 0; j < m_iMaxParticles; ++j)
                            {
                                if (m_Particles[start].lifeTime < 0.0f)
                                {
                                    idWrite = start;
                                    m_Particles[start] = particle;
                                    m_iAliveParticles++;
                                    break;
                                }
                                start = (start + 1) % m_iMaxParticles;
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < m_Particles.Count; ++i)
            {
                TParticle particle = m_Particles[i];

                if (particle.lifeTime >= 0.0f)
                {
                    // A particle spawned this frame also ages in the same Update.
                    particle.lifeTime += fDeltaSeconds;

                    if (particle.lifeTime >= m_fParticleLifeTime)
                    {
                        particle.lifeTime = -1.0f;
                        m_iAliveParticles--;
                    }
                    else
                    {
                        // Example: lifetime 0.5 s and age 0.25 s give 0.5, so the default scales
                        // (1.25 to 0) produce 0.625.
                        float normLife = particle.lifeTime / m_fParticleLifeTime;

                        particle.scale = MathHelper.Lerp(m_ScaleOverLife.X, m_ScaleOverLife.Y, normLife);
                        Vector4 colorVector4 = Vector4.Lerp(m_StartColor.ToVector4(), m_EndColor.ToVector4(), normLife);

                        particle.color = new Color(colorVector4.X, colorVector4.Y, colorVector4.Z, colorVector4.W);

                        particle.rotation += m_fRotationSpeed * fDeltaSeconds;
                    }

                    // TParticle is a struct, so the changed copy has to be written back into the
                    // list.
                    m_Particles[i] = particle;
                }
            }

            return true;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (m_Texture != null && m_Particles.Count > 0)
            {
                // The origin is the texture center, so rotation and scale pivot around the middle
                // of the sprite.
                int originX = m_Texture.Width >> 1;
                int originY = m_Texture.Height >> 1;

                foreach (TParticle particle in m_Particles)
                {
                    if (particle.lifeTime >= 0.0f)
                    {
                        // The world location is projected into the owner view, and the cast to int
                        // truncates it to whole pixels.
                        Vector3 vDrawLocation = m_OwnerScene.OwnerView.ProjectWorldLocation(particle.location);
                        int x = (int)vDrawLocation.X;
                        int y = (int)vDrawLocation.Y;
                        spriteBatch.Draw(m_Texture.XnaTexture,
                                         new Vector2(x, y),
                                         null,
                                         particle.color,
                                         particle.rotation,
                                         new Vector2(originX, originY),
                                         particle.scale,
                                         SpriteEffects.None, 0.0f);
                    }
                }
            }
        }
    }
}
