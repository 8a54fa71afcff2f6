using Microsoft.Xna.Framework.Graphics;
using VallaDor.Materials;

namespace VallaDor.Objects
{
    /// <summary>
    /// Static mesh actor whose emissive colour can be switched at run time (by the
    /// SeqAct_SMEmissiveToggeableControl sequence action). Until the first SetEmissiveColor call
    /// the parts keep their materials' own emissive colour.
    /// </summary>
    public class StaticMeshEmissiveToggeableActor : StaticMeshActor
    {
        #region Members

        /// <summary>
        /// One parameter shared by every mesh part, so one colour change updates all of them.
        /// </summary>
        protected MaterialParameterColor m_EmissiveColorParameter = new MaterialParameterColor();

        protected bool m_bEmissiveColorParameterAdded = false;

        #endregion

        #region Constructors

        public StaticMeshEmissiveToggeableActor()
            : base()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the emissive colour of every part of the mesh.
        /// </summary>
        public void SetEmissiveColor(Color color)
        {
            m_EmissiveColorParameter.Color = color;

            if (!m_bEmissiveColorParameterAdded)
            {
                m_EmissiveColorParameter.Enabled = true;
                m_EmissiveColorParameter.PropertyName = "EmissiveColor";
                for (int i = 0; i < Mesh.Mesh.Parts.Count; ++i)
                {
                    Mesh.AddMaterialParameter(m_EmissiveColorParameter, i);
                }
                m_bEmissiveColorParameterAdded = true;
            }
        }

        #endregion
    }
}
