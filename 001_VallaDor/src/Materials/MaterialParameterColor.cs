/*
 * Overrides one Color property of a material, chosen by name through reflection, and puts the old
 * value back afterwards. UpdateMaterial saves the property's current value, then writes m_Color
 * into it. RestoreMaterial writes the saved value back, so it should follow UpdateMaterial;
 * otherwise it writes White. A second UpdateMaterial with no restore in between saves the color
 * already applied as the original.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Reflection;

using VallaDor.Animation;
using VallaDor.Objects.Components;

namespace VallaDor.Materials
{
    public class MaterialParameterColor : MaterialParameter
    {
        #region Properties
        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
        #endregion

        #region Members
        protected Color m_Color = Color.White;
        protected Color m_OriginalColor = Color.White;
        #endregion

        #region Methods
        public override void UpdateMaterial(BaseMaterial material)
        {
            if (material != null && m_PropertyName != null)
            {
                // The named property must exist on the material's runtime type and hold a Color,
                // or the cast or the call on propInfo fails.
                PropertyInfo propInfo = material.GetType().GetProperty(m_PropertyName);
                m_OriginalColor = (Color)propInfo.GetValue(material, null);
                propInfo.SetValue(material, m_Color, null);
            }
            
        }

        public override void RestoreMaterial(BaseMaterial material)
        {
            if (material != null && m_PropertyName != null)
            {
                PropertyInfo propInfo = material.GetType().GetProperty(m_PropertyName);
                propInfo.SetValue(material, m_OriginalColor, null);
            }
        }
        #endregion
    }
}
