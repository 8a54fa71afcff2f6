#region Using Directives

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using VallaDor.Core;

#endregion Using Directives

namespace VallaDor.Shaders
{
    /// <summary>
    /// Selection Skin shader
    /// </summary>
    public class ShaderSelectionSkin : ShaderSkin
    {
        #region Variables

        /// <summary>
        /// ViewProjection matrix handle
        /// </summary>
        protected EffectParameter m_ViewProj;

        #endregion Variables

        #region Methods

        /// <summary>
        /// Dispose the shader
        /// </summary>
        public override void Dispose()
        {
            // The handle only points into the effect, so clearing it before the base dispose keeps
            // it from being used on a released effect.
            m_ViewProj = null;
            base.Dispose();
        }

        /// <summary>
        /// Get the effect parameter handles from the shader
        /// </summary>
        protected override void GetParameters()
        {
            base.GetParameters();
            // Base parameters are fetched first; this shader adds only the view-projection matrix
            // on top of the skinning parameters.
            m_ViewProj = m_Effect.Parameters["ViewProj"];
        }

        /// <summary>
        /// Set shader parameters from given material instance
        /// </summary>
        /// <param name="mat">Material instance</param>
        public override void SetParameters(Materials.BaseMaterial mat)
        {
            base.SetParameters(mat);
            // The engine's current view-projection is read on every call, so the camera must be
            // set before materials are bound.
            m_ViewProj.SetValue(Engine.Instance.ViewProjectionMatrix);
        }

        #endregion Methods
    }
}
