namespace SampleGame
{
    using System;
    using VallaDor;
    using VallaDor.Objects;
    using VallaDor.Objects.Components;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Class LavaSputActor.
    /// Ball of lava that move up and down periodically.
    /// </summary>
    public class LavaSputActor : StaticMeshActor
    {
        /// <summary>
        /// LightComponent of this actor.
        /// </summary>
        protected PointLightComponent m_LightComponent;

        /// <summary>
        /// Radius of the sputting.
        /// </summary>
        protected float m_fSputRadius = 256.0f;

        /// <summary>
        /// Speed of the sputting.
        /// </summary>
        protected float m_fSputSpeed = 2.0f;

        /// <summary>
        /// Current time.
        /// </summary>
        protected float m_fSinOffset = 0;

        /// <summary>
        /// Current height.
        /// </summary>
        protected float m_fVerticalOffset = 0.0f;

        /// <summary>
        /// Gets or sets the sputting radius.
        /// </summary>
        public float SputRadius
        {
            get
            {
                return m_fSputRadius;
            }

            set
            {
                m_fSputRadius = value;
            }
        }

        /// <summary>
        /// Gets or sets the sputting speed.
        /// </summary>
        public float SputSpeed
        {
            get
            {
                return m_fSputSpeed;
            }

            set
            {
                m_fSputSpeed = value;
            }
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public LavaSputActor()
        {
        }

        /// <summary>
        /// Constructor with id.
        /// </summary>
        /// <param name="id">Actor's id.</param>
        public LavaSputActor(int id)
            : base(id)
        {
        }

        /// <summary>
        /// Initializes the object.
        /// </summary>
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();
            
            // Lava sputs can change height
            m_bStatic = false;

            m_LightComponent = new PointLightComponent();
            m_LightComponent.Radius = 500.0f;
            m_LightComponent.Brightness = 2.0f;
            m_LightComponent.Color = Color.Red;

            AddComponent(m_LightComponent);
        }

        /// <summary>
        /// Updates actor.
        /// </summary>
        /// <param name="DeltaTime">Elapsed time.</param>
        public override void Tick(TimeSpan DeltaTime)
        {
            base.Tick(DeltaTime);

            float fDeltaSeconds = (float)DeltaTime.TotalSeconds;

            // Sputting
            m_fSinOffset += m_fSputSpeed * fDeltaSeconds;
            // The offset swings between minus and plus SputRadius; with speed 2 one full cycle
            // takes about 3.14 seconds.
            float fVerticalOffset = m_fSputRadius * (float)System.Math.Sin(m_fSinOffset);

            // Moves along the actor's own up axis, so a tilted actor bobs along its tilt.
            Vector3 vUp = WorldMatrix.Up;
            // Only the change since the last frame is added, keeping the motion centred on the
            // placed location.
            Location += (fVerticalOffset - m_fVerticalOffset) * vUp;
            m_fVerticalOffset = fVerticalOffset;

            // Rotate
            Rotation *= Quaternion.CreateFromAxisAngle(vUp, 12.0f * fDeltaSeconds);
        }
    }
}
