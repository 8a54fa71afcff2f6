/*
 * Shader for filling a pick buffer. SetParameters uploads only the engine's world-view-projection
 * matrix. The integer id is written separately through SetId, so the effect keeps whatever id was
 * set last until SetId is called again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;
using VallaDor.Materials;

namespace VallaDor.Shaders
{
    public class ShaderFillPickBuffer : Shader
    {
        protected EffectParameter m_WorldViewProj;
        protected EffectParameter m_Id;

        public override void Dispose()
        {
            m_WorldViewProj = null;
            m_Id = null;
            base.Dispose();
        }

        protected override void GetParameters()
        {
            base.GetParameters();
            m_WorldViewProj = m_Effect.Parameters["worldViewProj"];
            m_Id = m_Effect.Parameters["Id"];
        }

        public override void SetParameters(BaseMaterial mat)
        {
            base.SetParameters(mat);
            // Only the matrix is set here; the material passed in goes only to the base.
            m_WorldViewProj.SetValue(Engine.Instance.WorldViewProjectionMatrix);
        }

        public void SetId(int id)
        {
            // The id goes straight into the effect's "Id" parameter.
            m_Id.SetValue(id);
        }
    }
}
