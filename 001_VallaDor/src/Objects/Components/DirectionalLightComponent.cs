/*
 * Wraps a DirectionalLight object so the component can hand out a Light whose placement follows
 * the component's world matrix. Each read of Light copies location, rotation, color, radius and
 * brightness into the same wrapped instance before returning it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;

namespace VallaDor.Objects.Components
{
    public class DirectionalLightComponent : LightComponent 
    {
        protected DirectionalLight m_Light;
        public override Light Light
        {
            get
            {
                // Update World position from World Matrix
                Vector3 pos;
                Vector3 scale;
                Quaternion rot;
                // Scale is decomposed but discarded; only translation and rotation are copied to
                // the light.
                WorldMatrix.Decompose(out scale, out rot, out pos);

                m_Light.Location = pos;
                m_Light.Rotation = rot;
                m_Light.Color = m_Color;
                m_Light.Radius = m_fRadius;
                m_Light.Brightness = m_fBrightness;
                // The same object is returned on every read, so values it holds are current only
                // as of the latest read.
                return m_Light; 
            }
        }

        public DirectionalLightComponent()
            : base()
        {
            m_Light = new DirectionalLight();
        }

        public override void Dispose()
        {
            m_Light = null;
            base.Dispose();
        }
    }
} 
