using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
using VallaDor.Math;

namespace VallaDor.Objects.Components
{
    /// <summary>
    /// Represents a point light component
    /// </summary>
    public class PointLightComponent : LightComponent
    {
        #region Members

        /// <summary>
        /// Point light we basically use as a container
        /// </summary>
        protected PointLight m_Light;

        #endregion

        #region Properties

        /// <summary>
        /// Returns a light object.
        /// </summary>
        public override Core.Light Light
        {
            get 
            {
                Quaternion Rotation;
                Vector3 Scale;
                Vector3 Position;

                // Location and rotation come from the current world matrix on every read, so the
                // returned light follows the component. Scale is discarded.
                WorldMatrix.Decompose(out Scale, out Rotation, out Position);
                m_Light.Location = Position;
                m_Light.Rotation = Rotation;
                // The same PointLight instance is refreshed and returned on each call. Callers
                // holding it see later changes.
                m_Light.Color = m_Color;
                m_Light.Radius = m_fRadius;
                m_Light.Brightness = m_fBrightness;

                return m_Light; 
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public PointLightComponent()
        {
            m_Light = new PointLight();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Unloads the actor
        /// </summary>
        public override void Dispose()
        {
            // After dispose, reading Light will throw, because m_Light is null.
            m_Light = null;
            base.Dispose();
        }

        #endregion
    }
}
