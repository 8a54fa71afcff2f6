/*
 * Base for skinned-mesh shaders. After loading it caches the effect's Bones parameter, and
 * SetBones uploads a matrix palette to it, such as an animation tree's skin transforms.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using VallaDor.Materials;
using VallaDor.Core;
using VallaDor.Shaders;

namespace VallaDor.Shaders
{
    public class ShaderSkin : Shader
    {
        protected EffectParameter m_Bones = null;

        public override void Dispose()
        {
            m_Bones = null;
            base.Dispose();
        }

        protected override void GetParameters()
        {
 	        base.GetParameters();
            // The lookup is by exact name.
            m_Bones = m_Effect.Parameters["Bones"];
        }

        public void SetBones(Matrix[] bones)
        {
            m_Bones.SetValue(bones);
        }

    }
}
