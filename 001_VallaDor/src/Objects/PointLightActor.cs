/*
 * Light actor built from two components: a point light, kept in a field and exposed through Light,
 * and a sprite showing the point-light texture with HiddenGame set. Both constructors build the
 * same pair. Dispose detaches the light component from the actor before disposing it, then nulls
 * the field, so a second Dispose skips that step.
 */
using Microsoft.Xna.Framework;

using VallaDor.Objects.Components;

namespace VallaDor.Objects
{
    [Placeable(true)]
    public class PointLightActor : Actor
    {
        #region Properties
        public PointLightComponent Light
        {
            get { return m_LightComponent; }
        }
        #endregion

        #region Members
        protected PointLightComponent m_LightComponent;
        #endregion

        #region Methods
        public PointLightActor()
        {
            CreateComponents();
        }

        public PointLightActor(int id) : base(id)
        {
            CreateComponents();
        }

        public override void Dispose()
        {
            if (m_LightComponent != null)
            {
                RemoveComponent(m_LightComponent);
                m_LightComponent.Dispose();
                m_LightComponent = null;
            }

            base.Dispose();
        }
        #endregion

        #region Internal
        private void CreateComponents()
        {
            m_LightComponent = new PointLightComponent();
            AddComponent(m_LightComponent);

            // The sprite is not kept in a field, so Dispose here has no direct handle to it.
            SpriteComponent light = new SpriteComponent();
            light.Texture = new Core.ResourceName("Engine.Textures.PointLight");
            light.HiddenGame = true;
            AddComponent(light);
        }
        #endregion
    }
}
