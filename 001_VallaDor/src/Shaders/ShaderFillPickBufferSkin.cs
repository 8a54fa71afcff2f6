/*
 * Skinned shader for a pick buffer. On top of the bone palette from its base class, it caches the
 * ViewProj and Id parameters, writes the engine's view-projection matrix on every SetParameters
 * call, and lets callers set an integer id per object before drawing.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using VallaDor.Materials;

namespace VallaDor.Shaders
{
    public class ShaderFillPickBufferSkin : ShaderSkin
    {
        protected EffectParameter m_ViewProj = null;
        protected EffectParameter m_Id = null;

        public override void Dispose()
        {
            m_ViewProj = null;
            m_Id = null;
            base.Dispose();
        }

        protected override void GetParameters()
        {
 	        base.GetParameters();
            m_ViewProj = m_Effect.Parameters["ViewProj"];
            m_Id = m_Effect.Parameters["Id"];
        }

        public override void SetParameters(BaseMaterial mat)
        {
            // The base call keeps the material handling of the parent shaders.
            base.SetParameters(mat);
            m_ViewProj.SetValue(Engine.Instance.ViewProjectionMatrix);
        }

        public void SetId(int id)
        {
            m_Id.SetValue(id);
        }

    }
}
