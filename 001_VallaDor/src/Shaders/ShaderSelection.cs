/*
 * On every SetParameters call, writes the engine's current world-view-projection matrix into the
 * effect's worldViewProj parameter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Shaders
{
    public class ShaderSelection : Shader
    {
        protected EffectParameter m_WorldViewProj = null;

        public override void Dispose()
        {
            m_WorldViewProj = null;
            base.Dispose();
        }

        protected override void GetParameters()
        {
 	        base.GetParameters();
            // The handle is fetched once, right after the effect loads.
            m_WorldViewProj = m_Effect.Parameters["worldViewProj"];
        }

        public override void SetParameters(Materials.BaseMaterial mat)
        {
            base.SetParameters(mat);
            // The matrix is read from the engine at call time, so it must already be set when
            // Render runs.
            m_WorldViewProj.SetValue(Engine.Instance.WorldViewProjectionMatrix);
        }


    }
}
