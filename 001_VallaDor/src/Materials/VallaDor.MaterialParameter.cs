/*
 * Base for a named material parameter with an enabled flag; its update and restore hooks do
 * nothing unless overridden.
 */
namespace VallaDor.Materials
{
    public class MaterialParameter
    {
		protected string m_PropertyName;
		protected bool m_bEnabled;

		public string PropertyName { get { return m_PropertyName; } set { m_PropertyName = value; } }
		public bool Enabled { get { return m_bEnabled; } set { m_bEnabled = value; } }

		public virtual void UpdateMaterial(BaseMaterial material) { }
		public virtual void RestoreMaterial(BaseMaterial material) { }
    }
}
