/*
 * Actor that spins two point lights around itself. The lights sit on opposite sides at LightRadius
 * along the forward direction, and each Tick rotates the actor about its own up axis at
 * LightRotationSpeed degrees per second. Setting LightRadius repositions both lights along the
 * forward vector of the current rotation.
 */
using Microsoft.Xna.Framework;
using VallaDor.Core;
using VallaDor.Objects.Components;
using VallaDor.Math;

namespace VallaDor.Objects
{
    [Placeable(true)]
    public class LightSpinnerActor : Actor
    {
        protected PointLightComponent m_LightComponent1;
        protected PointLightComponent m_LightComponent2;

        public PointLightComponent Light1
        {
            get { return m_LightComponent1; }
        }

        public PointLightComponent Light2
        {
            get { return m_LightComponent2; }
        }

        /// <summary>
        /// Distance of each light from the actor's center; the constructor places them with the
        /// default 128 along Vector3.Forward.
        /// </summary>
        private float m_fLightRadius = 128.0f;
        public float LightRadius
        {
            get { return m_fLightRadius; }
            set
            {
                m_fLightRadius = value;
                // The null checks matter because Dispose clears both light fields, and the setter
                // can still be called afterward.
                Vector3 lightDirection = QuatUtils.GetVectorBaseForward(Rotation);
                if (m_LightComponent1 != null)
                {
                    m_LightComponent1.Location = lightDirection * m_fLightRadius;
                }
                if (m_LightComponent2 != null)
                {
                    m_LightComponent2.Location = -lightDirection * m_fLightRadius;
                }
            }
        }

        /// <summary>
        /// Degrees per second, converted to radians in Tick; 180 gives half a turn each second.
        /// </summary>
        private float m_fRotSpeed = 180.0f;
        public float LightRotationSpeed
        {
            get { return m_fRotSpeed; }
            set { m_fRotSpeed = value; }
        }

        public LightSpinnerActor()
        {
            m_bStatic = false;

            m_LightComponent1 = new PointLightComponent();
            m_LightComponent1.Location = Vector3.Forward * m_fLightRadius;
            AddComponent(m_LightComponent1);

            m_LightComponent2 = new PointLightComponent();
            m_LightComponent2.Location = -Vector3.Forward * m_fLightRadius;
            AddComponent(m_LightComponent2);

            SpriteComponent editorSprite = new SpriteComponent();
            editorSprite.Texture = new ResourceName("Engine.Textures.PointLight");
            AddComponent(editorSprite);
        }

        public override void Dispose()
        {
            // Each light is removed, disposed and nulled before base.Dispose, so a second Dispose
            // call skips them.
            if (m_LightComponent1 != null)
            {
                RemoveComponent(m_LightComponent1);
                m_LightComponent1.Dispose();
                m_LightComponent1 = null;
            }

            if (m_LightComponent2 != null)
            {
                RemoveComponent(m_LightComponent2);
                m_LightComponent2.Dispose();
                m_LightComponent2 = null;
            }

            base.Dispose();
        }

        public override void Tick(System.TimeSpan DeltaTime)
        {
            base.Tick(DeltaTime);
            Vector3 RotAxis = QuatUtils.GetVectorBaseUp(Rotation);
            // The angle is ToRadians(speed) times the frame time; for example 180 degrees per
            // second over 0.5 seconds turns by pi/2.
            Rotation *= Quaternion.CreateFromAxisAngle(RotAxis, MathHelper.ToRadians(m_fRotSpeed) * (float)DeltaTime.TotalSeconds);
        }
    }
}
