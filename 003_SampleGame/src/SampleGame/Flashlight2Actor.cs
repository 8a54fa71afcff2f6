/*
 * Grabbable item carrying four point lights, all set up in InitDefaultValues. Each light has
 * radius 500 and brightness 1 and is attached to the item's static mesh 112 units along Y and 64
 * units out along plus or minus X or Z, forming a cross around the mesh. The collision cylinder is
 * sized to 128 high and 32 in radius, and the Light properties expose the four components read
 * only.
 */
using VallaDor;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using VallaDor.Objects.Controllers;

namespace SampleGame
{
    [Placeable(true, "GrabableItemEditorActorFactory")]
    public class Flashlight2Actor : GrabableItemActor
    {
        /// <summary>
        /// The four lights are created only in InitDefaultValues and are null before it runs.
        /// </summary>
        protected PointLightComponent m_LightComponent1;
        protected PointLightComponent m_LightComponent2;
        protected PointLightComponent m_LightComponent3;
        protected PointLightComponent m_LightComponent4;

        public PointLightComponent Light1
        {
            get { return m_LightComponent1; }
        }

        public PointLightComponent Light2
        {
            get { return m_LightComponent2; }
        }

        public PointLightComponent Light3
        {
            get { return m_LightComponent3; }
        }

        public PointLightComponent Light4
        {
            get { return m_LightComponent4; }
        }

        public Flashlight2Actor()
        { }

        public Flashlight2Actor(int id)
            : base(id)
        { }

        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            m_bStatic = false;
            // Falling physics lets the lamp be picked up and dropped; the lights follow
            // since they are attached to the mesh.
            Physics = EPhysics.PHYS_Falling;

            // Lights
            m_LightComponent1 = new PointLightComponent();
            m_LightComponent1.Radius = 500.0f;
            m_LightComponent1.Brightness = 1.0f;
            AddComponent(m_LightComponent1);

            m_LightComponent2 = new PointLightComponent();
            m_LightComponent2.Brightness = 1.0f;
            m_LightComponent2.Radius = 500.0f;
            AddComponent(m_LightComponent2);

            m_LightComponent3 = new PointLightComponent();
            m_LightComponent3.Brightness = 1.0f;
            m_LightComponent3.Radius = 500.0f;
            AddComponent(m_LightComponent3);

            m_LightComponent4 = new PointLightComponent();
            m_LightComponent4.Brightness = 1.0f;
            m_LightComponent4.Radius = 500.0f;
            AddComponent(m_LightComponent4);

            // The cylinder and mesh components used here are inherited fields, set after
            // base.InitDefaultValues has run.
            m_CylinderComponent.CylinderHeight = 128.0f;
            m_CylinderComponent.CylinderRadius = 32.0f;

            // Offsets are relative to the mesh with identity rotation: (64,112,0), (-64,112,0),
            // (0,112,64) and (0,112,-64).
            m_LightComponent1.AttachToComponent(m_StaticMeshComponent, null, new Microsoft.Xna.Framework.Vector3(64, 112, 0), Microsoft.Xna.Framework.Quaternion.Identity);
            m_LightComponent2.AttachToComponent(m_StaticMeshComponent, null, new Microsoft.Xna.Framework.Vector3(-64, 112, 0), Microsoft.Xna.Framework.Quaternion.Identity);
            m_LightComponent3.AttachToComponent(m_StaticMeshComponent, null, new Microsoft.Xna.Framework.Vector3(0, 112, 64), Microsoft.Xna.Framework.Quaternion.Identity);
            m_LightComponent4.AttachToComponent(m_StaticMeshComponent, null, new Microsoft.Xna.Framework.Vector3(0, 112, -64), Microsoft.Xna.Framework.Quaternion.Identity);
        }
    }
}
