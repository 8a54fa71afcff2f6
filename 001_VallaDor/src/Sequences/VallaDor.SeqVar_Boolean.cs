/*
 * Holds a boolean sequence variable whose setter keeps the caption showing the value as text,
 * starting as False.
 */
namespace VallaDor.Sequences
{
	public class SeqVar_Boolean : SequenceVariable
	{
		protected bool m_Value;
		public bool ValueBool { get { return m_Value; } set { m_Value = value; Caption = m_Value. ToString(); } }
	
		public SeqVar_Boolean()
		{
			ValueBool = false;
		}
	}
}
