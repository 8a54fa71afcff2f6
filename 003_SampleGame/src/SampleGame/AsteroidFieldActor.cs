/*
 * Spawns asteroid actors at this actor's location on a timer while the game runs outside the
 * editor. PostBeginPlay seeds a countdown, and each Tick lowers it by the elapsed time scaled by
 * the engine's InvTimeDilatation. When the countdown reaches zero it is reseeded to the frequency
 * plus a random fraction of the random interval, and EmitAsteroid runs. Each asteroid gets its
 * mesh, a direction along this actor's negative up axis, the collision flag and a randomized
 * speed.
 */
using VallaDor;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Components;

namespace SampleGame
{
    [Placeable(true)]
    public class AsteroidFieldActor : Actor
    {
        /// <summary>
        /// Base speed handed to each asteroid; EmitAsteroid adds up to
        /// m_fAsteroidSpeedRandomInterval on top of it.
        /// </summary>
        protected float m_fAsteroidSpeed = 500f;
        public float AsteroidSpeed
        {
            get { return m_fAsteroidSpeed; }
            set { m_fAsteroidSpeed = value; }
        }

        /// <summary>
        /// Minimum delay in seconds between spawns; with a frequency of 2 and a random interval of
        /// 1 each delay falls in the range 2 to 3 seconds.
        /// </summary>
        protected float m_fAsteroidFrequency = 2f;
        protected float m_fAsteroidRandomInterval;
        protected float m_fAsteroidSpeedRandomInterval;
        /// <summary>
        /// Countdown in seconds to the next spawn, first seeded in PostBeginPlay and reseeded after
        /// each emission.
        /// </summary>
        protected float m_fTimeToSpawn = 0f;
        protected bool m_bIsEnabled = true;
        public bool AsteroisFieldEnabled
        {
            get { return m_bIsEnabled; }
            set { m_bIsEnabled = value; }
        }

        protected bool m_bAsteroidsCheckCollisions = true;
        public bool AsteroidsCheckCollisions
        {
            get { return m_bAsteroidsCheckCollisions; }
            set { m_bAsteroidsCheckCollisions = value; }
        }

        public float AsteroidFrequency
        {
            get { return m_fAsteroidFrequency; }
            set { m_fAsteroidFrequency = value; }
        }

        public float AsteroidRandomTimeInterval
        {
            get { return m_fAsteroidRandomInterval; }
            set { m_fAsteroidRandomInterval = value; }
        }

        public float AsteroidRandomSpeedInterval
        {
            get { return m_fAsteroidSpeedRandomInterval; }
            set { m_fAsteroidSpeedRandomInterval = value; }
        }

        public AsteroidFieldActor()
        { }

        public AsteroidFieldActor(int id)
            : base(id)
        { }

        public override void InitDefaultValues()
        {
            base.InitDefaultValues();
            m_bStatic = false;

            SpriteComponent sprite = new SpriteComponent();
            sprite.Texture = new ResourceName("SampleGame.AsteroidField");
            sprite.HiddenGame = true;
            AddComponent(sprite);
        }

        public override void PostBeginPlay()
        {
            base.PostBeginPlay();

            System.Random rand = new System.Random();
            // With the defaults (frequency 2, random interval 0) the first asteroid comes after 2
            // seconds.
            m_fTimeToSpawn = m_fAsteroidFrequency + m_fAsteroidRandomInterval * (float)rand.NextDouble();
        }

        public override void Tick(System.TimeSpan DeltaTime)
        {
            base.Tick(DeltaTime);
            if (m_bIsEnabled)
            {
                // Elapsed seconds are multiplied by the engine's InvTimeDilatation before being
                // taken off the countdown.
                m_fTimeToSpawn -= (float)DeltaTime.TotalSeconds * Engine.Instance.InvTimeDilatation;
                if (m_fTimeToSpawn <= 0f)
                {
                    System.Random rand = new System.Random();
                    // The countdown is reset rather than added to, so any amount it went below
                    // zero is dropped.
                    m_fTimeToSpawn = m_fAsteroidFrequency + m_fAsteroidRandomInterval * (float)rand.NextDouble();
                    EmitAsteroid();
                }
            }
        }

        public void EmitAsteroid()
        {
            // In the editor nothing is spawned, although Tick still runs the countdown.
            if (!Engine.Instance.IsEditor)
            {
                AsteroidActor A = (AsteroidActor)m_Level.SpawnActor(typeof(AsteroidActor), Location, Rotation);
                A.Mesh.StaticMesh = new ResourceName("GlobalEffects.Asteroid");

                // Asteroids travel opposite to the actor's up axis, so rotating the placed actor
                // aims the whole field.
                Microsoft.Xna.Framework.Vector3 HitDir = -WorldMatrix.Up;
                HitDir.Normalize();

                A.TargetDirection = HitDir;
                A.CheckCollisions = m_bAsteroidsCheckCollisions;
                System.Random rand = new System.Random();
                // For example a base speed of 500, a random interval of 100 and a draw of 0.25
                // give 525.
                A.AsteroidSpeed = m_fAsteroidSpeed + m_fAsteroidSpeedRandomInterval * (float)rand.NextDouble();
            }
        }
    }
}
